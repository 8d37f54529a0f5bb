namespace Xcam.LandAllocators;

using System;
using System.Collections.Generic;
using System.Xml;
using Xcam.Containers;
using Xcam.Utils;
using Xcam.CarbonModels;
using Xcam.Functions;
using Xcam.Markets;
using Xcam.Sectors;

/// <summary>
/// Represents a LandNode which can have children.
/// </summary>
public class LandNode: LandAllocatorItem
{
    /// <summary>
    /// Recorded land areas and carbon densities for this node; stays null when the XML has no
    /// land-use-history element.
    /// </summary>
    private LandUseHistory _landUseHistory;
    /// <summary>
    /// Zero or less means not set; the first average profit rate passed down is then stored here
    /// and reused in later periods.
    /// </summary>
    protected double _unManagedLandValue;

    private NodeCarbonCalc _carbonCalc;
    protected IDiscreteChoice _choiceFn;
    protected List<LandAllocatorItem> _children = new List<LandAllocatorItem>();

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="parent">Parent LandAllocatorItem.</param>
    public LandNode( LandAllocatorItem parent ) : base( parent, Type.Node )
    {

    }

    public static string XmlNameStatic => "LandNode";

    public override string XmlName => XmlNameStatic;

    /// <summary>
    /// Each child element's name chooses the item type to build; the new item gets this node as its
    /// parent.
    /// </summary>
    public override void ParseXml( XmlNode aNode )
    {
        _name = XmlHelper.GetAttr<string>( aNode, "name" );

        foreach( XmlNode node in aNode.ChildNodes )
        {
            if( node.Name == XmlNameStatic )
            {
                XmlHelper.ParseContainerNode( node, _children, new LandNode( this ) );
            }
            else if( node.Name == UnmanagedLandLeaf.XmlNameStatic )
            {
                XmlHelper.ParseContainerNode( node, _children, new UnmanagedLandLeaf( this ) );
            }
            else if( node.Name == CarbonLandLeaf.XmlNameStatic )
            {
                XmlHelper.ParseContainerNode( node, _children, new CarbonLandLeaf( this ) );
            }
            else if( node.Name == LandLeaf.XmlNameStatic )
            {
                XmlHelper.ParseContainerNode( node, _children, new LandLeaf( this ) );
            }
            else if( DiscreteChoiceFactory.IsOfType( node.Name ) )
            {
                // A later choice-function element replaces an earlier one, so only the last one
                // parsed is kept.
                _choiceFn = DiscreteChoiceFactory.CreateFromXml( node );
            }
            else if( node.Name == LandUseHistory.XmlNameStatic )
            {
                XmlHelper.ParseSingleNode( node, ref _landUseHistory );
            }
            else if( node.Name == Xcam.CarbonModels.NodeCarbonCalc.XmlNameStatic )
            {
                XmlHelper.ParseSingleNode( node, ref _carbonCalc );
            }
            else if( node.Name == "ghost-unnormalized-share" )
            {
                XmlHelper.InsertValueIntoList( node, _ghostUnormalizedShare );
            }
            else if( node.Name == "is-ghost-share-relative" )
            {
                _isGhostShareRelativeToDominantCrop = XmlHelper.GetValue<bool>( node );
            }
            else if( node.Name == "unManagedLandValue" )
            {
                _unManagedLandValue = XmlHelper.GetValue<double>( node );
            }
            else if( !ParseDerivedClassXml( node ) )
            {
                XmlHelper.ProcessUnknownNode( this, node.Name );
            }
        }
    }

    /// <summary>
    /// Parses derived class information.
    /// </summary>
    /// <param name="node">A node to parse.</param>
    /// <returns>true if parsing was successful.</returns>
    protected virtual bool ParseDerivedClassXml( XmlNode node )
    {
        return false;
    }

    internal override void CompleteInit(
        string regionName, Info regionInfo, Marketplace marketplace )
    {
        // Share and profit-rate steps below call _choiceFn with no null check, so a missing choice
        // function fails here, before any calculation.
        if( _choiceFn == null )
        {
            Logger.Default.Log( Logger.Level.Error, $"No Discrete Choice function set in {XmlName} for {regionName}, {_name}" );
            throw new ApplicationException();
        }

        _marketplace = marketplace;

        foreach( var l in _children )
        {
            l.CompleteInit( regionName, regionInfo, marketplace );
        }

        if( _carbonCalc != null )
        {
            // The calculator is sent through this subtree before its own CompleteInit runs, so it
            // can collect the leaves below this node first.
            Accept( _carbonCalc, -1 );

            // perform initialization of the carbon calculator
            // carbonCalc might be null if there is no carbon calculator in the trial xml file
            _carbonCalc.CompleteInit();
        }
    }

    internal override void InitCalc( string regionName, int period )
    {
        // Initialize the choice function.
        _choiceFn.InitCalc( regionName, _name, true, period );

        // For land nodes, you only need to initialize shareweight on the initial year.
        // Cover the case where it is not present for some reason.
        if( period > 0 )
        {
            // If the current period isn't inited, copy from previous period.
            if( !_shareWeight[ period ].IsInited )
            {
                // Copies the previous period's share weight forward, so a weight read for the
                // first period carries on until a period sets its own.
                _shareWeight[ period ] = _shareWeight[ period - 1 ];
            }
        }

        foreach( var l in _children )
        {
            l.InitCalc( regionName, period );
        }

        if( _carbonCalc != null )
        {
            _carbonCalc.InitCalc( period );
        }
    }

    /// <summary>
    /// Passes the profit rate on to the leaf of that product name below this node.
    /// </summary>
    public override void SetProfitRate( string regionName, string productName, double profitRate, int period )
    {
        var leaf = FindChild( productName, Type.Leaf );
        if( leaf != null )
        {
            leaf.SetProfitRate( regionName, productName, profitRate, period );
        }
    }

    /// <summary>
    /// Deep copy: the children are cloned with the copy as their parent.
    /// </summary>
    internal override LandAllocatorItem Clone()
    {
        LandNode clone = base.Clone() as LandNode;
        clone._children = new List<LandAllocatorItem>();
        foreach( var child in _children )
        {
            var childClone = child.Clone();
            childClone._parent = clone;
            clone._children.Add( childClone );
        }
        clone._carbonCalc = _carbonCalc?.Clone();
        return clone;
    }

    public override void SetSoilTimeScale( int timeScale )
    {
        foreach( var l in _children )
        {
            l.SetSoilTimeScale( timeScale );
        }
    }

    /// <summary>
    /// This will be called by a visitor.
    /// </summary>
    /// <param name="visitor">A visitor.</param>
    /// <param name="period">Current model period.</param>
    public override void Accept( IVisitor visitor, int period )
    {
        visitor.StartVisitLandNode( this, period );

        foreach( var l in _children )
        {
            l.Accept( visitor, period );
        }

        visitor.EndVisitLandNode( this, period );
    }

    protected override int ChildrenCount => _children.Count;

    protected override LandAllocatorItem GetChildAt( int index )
    {
        return _children[ index ];
    }

    public override double GetLandAllocation( string productName, int period )
    {
        // if this name is the same, we will return the sum of all leaf nodes in this node.
        if( productName == _name )
        {
            // The node's own name returns the total area of its children, each asked for by its
            // own name.
            double sum = 0.0;

            for( int i = 0; i < _children.Count; ++i )
            {
                sum += _children[ i ].GetLandAllocation(
                    _children[ i ].Name, period );
            }

            return sum;
        }
        // find the leaf node by name and return its allocation.
        var leaf = FindChild( productName, Type.Leaf );
        // The child is found by a depth-first search, so a leaf deeper in the subtree can match;
        // an unknown name gives zero instead of failing.
        if( leaf != null )
        {
            return leaf.GetLandAllocation( productName, period );
        }

        return 0;
    }

    protected LandAllocatorItem FindChild( string name, Type type )
    {
        return FindItem( SearchType.DFS, this, name, type );
    }

    internal override double GetCalLandAllocation(AllocationType type, int period )
    {
        double sum = 0.0;

        foreach( var child in _children )
        {
            sum += child.GetCalLandAllocation( type, period );
        }

        return sum;
    }

    public override void CalculateShareWeights(string regionName, IDiscreteChoice choiceFnAbove, int period, bool calcFutureSW )
    {
        base.CalculateShareWeights( regionName, choiceFnAbove, period, calcFutureSW );

        // Calculate SW for children.
        foreach( var child in _children )
        {
            // Children get this node's choice function, not the one from above, because their
            // shares compete inside this node.
            child.CalculateShareWeights( regionName, _choiceFn, period, calcFutureSW );
        }
    }

    internal override void CalculateNodeProfitRates(
        string regionName, int period )
    {
        foreach( var child in _children )
        {
            child.CalculateNodeProfitRates( regionName, period );
        }
        
        // Children's profit rates must be set first, because the node takes its profit rate from
        // the child with the largest share.
        var winner = GetChildWithHighestShare( true, period );

        double profitRate = winner.GetProfitRate( period );

        // Set up wrinkle where probaility-driven leaves have no share.
        if (profitRate <= 0 && _share[period] == 0 )
        {
            // A node with no share and no positive profit rate gets 1.0, so the choice function
            // never gets a base value of zero or less.
            profitRate = 1.0;
        }

        _profitRate[ period ] = profitRate;
        // Sets the scale for this node's choice function, unless that function read its own base
        // value from the XML.
        _choiceFn.SetBaseValue( profitRate );
    }

    internal override void SetUnmanagedLandProfitRate( string regionName, double averageProfitRate, int period )
    {
        // Set this time as new average profit rate.
        double newAverageProfitRate = averageProfitRate;

        // If _unmanagedLandValue is set, use this value.
        if( _unManagedLandValue > 0 )
        {
            // The node's own unmanaged land value, when it is positive, replaces the average
            // passed in, for this node and everything below it.
            newAverageProfitRate = _unManagedLandValue;
        }
        // If not set, remember the average profit rate for future use.
        else
        {
            _unManagedLandValue = newAverageProfitRate;
        }

        foreach( var l in _children )
        {
            l.SetUnmanagedLandProfitRate( regionName, newAverageProfitRate, period );
        }
    }

    internal override void SetInitShares(
        string regionName, double landAllocationAbove, int period )
    {
        // Get the calibrated land allocation of this LandAllocator Item from the _calibratedLandAllocation.
        double landAllocation = GetCalLandAllocation(AllocationType.AnyLand, period );

        // Here landAllocationAbove is the land allocation that flowed in this node.
        if( landAllocationAbove <= 0 )
        {
            // No land above means a share of zero, which also avoids dividing by zero.
            _share[ period ] = 0.0;
        }
        else
        {
            // For example, a node with 30 under a parent with 120 gets a share of 0.25.
            _share[ period ] = landAllocation / landAllocationAbove;
        }

        foreach( var landAlloc in _children )
        {
            // Children are given this node's own calibrated area as the total they divide up.
            landAlloc.SetInitShares( regionName, landAllocation, period );
        }
    }

    internal override void SetCarbonPriceIncreaseRate(double carbonPriceIncreaseRate, int period)
    {
        // pass down the settings from the sub-regions
        foreach(var child in _children)
        {
            child.SetCarbonPriceIncreaseRate(carbonPriceIncreaseRate, period);
        }
    }

    /// <summary>
    /// Returns this node's log-space unnormalized share within the level above; shares are set on
    /// the children along the way.
    /// </summary>
    internal override double CalcLandShares(string regionName, IDiscreteChoice choiceFnAbove, int period )
    {
        // An array of unnormalized shares.
        var unnormalizedShares = new double[ _children.Count ];

        for( int i = 0; i < _children.Count; i++ )
        {
            // Each child's value is a log unnormalized share worked out with this node's choice
            // function.
            unnormalizedShares[ i ] = _children[ i ].CalcLandShares( regionName, _choiceFn, period );
        }

        // Compute share of sum of all unnormalized shares.
        var results = SectorUtil.NormalizeLogShares( unnormalizedShares );

        for( int i = 0; i < _children.Count; i++ )
        {
            // This reads back unnormalizedShares after normalizing, so it relies on
            // NormalizeLogShares changing the array in place.
            _children[ i ].SetShare(unnormalizedShares[i], period );
        }

        // set the profitRate at this level using the logsum from the level below
        _profitRate[ period ] = _choiceFn.CalcAverageValue( results.Item1, results.Item2, period );

        return choiceFnAbove.CalcUnnormalizedShare( _shareWeight[ period ], _profitRate[ period ], period );
    }

    internal override void CalcLandAllocation(
        string regionName, double landAllocationAbove, int period )
    {
        double landAllocation = 0.0;

        // A share or total area of zero or less gives this node no land, and that zero is still
        // passed on to the children.
        if( landAllocationAbove > 0.0 && _share[ period ] > 0.0 )
        {
            landAllocation = landAllocationAbove * _share[ period ];
        }
        
        for( int i = 0; i < _children.Count; i++ )
        {
            _children[ i ].CalcLandAllocation( regionName, landAllocation, period );
        }
    }

    //! Calculate LUC emissions at node level
    internal override void CalcLUCEmissions(
        string regionName, int period, int endYear, bool storeFullEmiss )
    {
        // calculate emissions for the node
        _carbonCalc?.Calc( period, endYear, storeFullEmiss ? CarbonCalcMode.eStoreResults : CarbonCalcMode.eReturnTotal );

        // now proceed to do the same for our children
        for( int i = 0; i < _children.Count; i++ )
        {
            _children[ i ].CalcLUCEmissions(regionName, period, endYear, storeFullEmiss);
        }
    }

    internal override void GetObservedAverageProfitRate(
        out double profitRate, out double share, int period )
    {
        profitRate = 0;

        foreach( var child in _children )
        {
            child.GetObservedAverageProfitRate( out double childProfitRate, out double childShare, period );

            // Weighted here.
            profitRate += childShare * childProfitRate;
        }

        // A node with no share reports the ghost share from the next period that has one, so a
        // node starting later can still be weighted.
        if( _share[ period ] > 0 )
        {
            share = _share[ period ];
            return;
        }

        // Modeltime.Instance.MaxPeriod is not included in the search; zero is used when no later
        // period has a ghost share.
        for( int i = period + 1; i < Modeltime.Instance.MaxPeriod; ++i )
        {
            if( _ghostUnormalizedShare[ i ].IsInited)
            {
                share = _ghostUnormalizedShare[ i ];
                return;
            }
        }
            
        share = 0;
    }

    /// <summary>
    /// If includeAllChildren is false, unmanaged leaves and children with no share are skipped;
    /// null comes back when no child qualifies.
    /// </summary>
    internal override LandAllocatorItem GetChildWithHighestShare( bool includeAllChildren, int period )
    {
        double highestShare = 0;
        double highestProfitRate = Double.MinValue;
        LandAllocatorItem highestChild = null;

        foreach( var child in _children )
        {
            double share = child.GetShare( period );
            double profitRate = child.GetProfitRate( period );

            if( includeAllChildren || ( share > 0 && !child.IsUnmanagedLandLeaf ) )
            {
                // When shares are equal, the higher profit rate wins; with equal shares and rates,
                // the first child in order is kept.
                if( share > highestShare
                    || ( share == highestShare && profitRate > highestProfitRate ) )
                {
                    highestChild = child;
                    highestShare = share;
                    highestProfitRate = profitRate;
                }
            }
        }

        return highestChild;
    }

    public override bool IsUnmanagedLandLeaf => false;

    /// <summary>
    /// Gets the list of children.
    /// </summary>
    public List<LandAllocatorItem> Children => _children;

    /// <summary> Gets discrete choice model.</summary>
    public IDiscreteChoice DiscreteChoiceModel => _choiceFn;

    public double UnManagedLandValue => _unManagedLandValue;

    public LandUseHistory LandUseHistory => _landUseHistory;

    public NodeCarbonCalc NodeCarbonCalc => _carbonCalc;
}  // end of LandNode
