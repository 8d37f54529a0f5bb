using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Xcam.Utils;
using Xcam.Functions;
using Xcam.Markets;
using Xcam.LandAllocators;
using Xcam.Containers;
using Xcam.Demographics;
using Xcam.Technologies;
using Common;

namespace Xcam.Technologies
{
	/// <summary>
	/// Technology class which allows for a a single technology in a subsector to be defined as many generations (each with possibly multiple vintages).
	/// This way technological change may be encoded with a single base vintaged technology which updates parameters over time.
	/// </summary>
	public partial class StubTechnologyContainer : ITechnologyContainer
	{
		public static string XmlNameStatic { get { return "stub-technology"; } }

		private string _name;
		private ITechnologyContainer _technology;
		private Marketplace _marketplace;
		public string Name { get { return _name; } }

		public override string ToString()
		{
			return $"{GetType().Name}: {_technology.Name}";
		}

		/// <summary>
		/// Only the name is read here; any body is kept and applied later over a copy of the global
		/// technology.
		/// </summary>
		public virtual void ParseXml( System.Xml.XmlNode aNode )
		{
			_name = XmlHelper.GetAttr<String>( aNode, "name" );
			if( !String.IsNullOrEmpty( aNode.InnerXml ) )
			{
				_xmlAdjustments.Add( aNode );
			}
		}

		public virtual void CompleteInit( string regionName,
										  string sectorName,
										  string subsectorName,
										  Info subsectorInfo,
										  LandAllocator landAllocator,
										  Marketplace marketplace )
		{
			_marketplace = marketplace;
			string actualSectorName = sectorName;
			// In regional runs, the peak, intermediate and base generation sectors share the
			// catalogue entries filed under electricity.
			if( ScenarioBase.IsRegional )
			{
				if( sectorName.Contains( "peak generation" ) || sectorName.Contains( "intermediate generation" ) || sectorName.Contains( "base generation" ) )
				{
					actualSectorName = "electricity";
				}
			}

			ITechnologyContainer globalTechnology = marketplace.GlobalTechDB.GetTechnology(
						actualSectorName, subsectorName, _name );

			if( globalTechnology != null )
			{
				// The catalogue entry is cloned, so stub adjustments never change the shared
				// global technology.
				_technology = globalTechnology.Clone();
			}
			else
			{
				throw new ApplicationException( "Severe Error: The global technology [" + _name + "] does not exist in sector[" + sectorName + "], subsector [" + subsectorName + "]." );
			}

			// A stub technology is after all just a shell around a technology.
			// technology specific parameter values may need to be changes.
			// here we allow any xml changes that are specific to the stub technology to change things.
			// global technology parameters are not interpolated by default;
			// this requires a specific flag in the xml for that technology type to actually allow the parse to occur.
			List<XmlNode> interpolationList = new List<XmlNode>();
			foreach( XmlNode xmlAdjustment in _xmlAdjustments )
			{
				if( !XmlHelper.IsAttrTrue( xmlAdjustment, "allow-interpolate" ) )
				{
					_technology.ParseXml( xmlAdjustment );
				}
				else
				{
					interpolationList.Add( xmlAdjustment );
				}
			}
			// Cleared so that a second CompleteInit call does not apply the adjustments again.
			_xmlAdjustments.Clear();

			// Interpolating adjustments run after all direct ones, so they see the fully adjusted
			// technology.
			foreach( XmlNode item in interpolationList )
			{
				_technology.InterpolateAndParse( item );
			}

			_technology.CompleteInit( regionName, sectorName, subsectorName, subsectorInfo, landAllocator, marketplace );
		}

		public virtual void InitCalc( string regionName, string sectorName, Info subsecInfo, Demographic demographic, int period )
		{
			_technology.InitCalc( regionName, sectorName, subsecInfo, demographic, period );
		}

		/// <summary>
		/// Passed on to the wrapped technology, which exists once CompleteInit has run.
		/// </summary>
		public virtual void InterpolateAndParse( XmlNode item )
		{
			_technology.InterpolateAndParse( item );
		}

		public virtual void PostCalc( string regionName, int period )
		{
			_technology.PostCalc( regionName, period );
		}

		public ITechnology GetNewVintageTechnology( int period )
		{
			return _technology.GetNewVintageTechnology( period );
		}

		public virtual void Accept( IVisitor visitor, int period )
		{
			_technology.Accept( visitor, period );
		}

		public virtual ITechnologyContainer Clone()
		{
			StubTechnologyContainer clone = MemberwiseClone() as StubTechnologyContainer;
			// Both the technology and any pending XML are deep-copied, so clones stay independent.
			clone._technology = _technology.Clone();
			clone._xmlAdjustments = new List<XmlNode>();
			foreach( XmlNode xmlNode in _xmlAdjustments )
			{
				clone._xmlAdjustments.Add( xmlNode.Clone() );
			}
			return clone;
		}

		/// <summary>
		/// Walks the XML tree but skips output-driver subtrees; no other work is done on the nodes.
		/// </summary>
		private void RecursiveIterate( XmlNode item )
		{
			// we do not consider parameters inside outputdrivers, which may actually have their own xml sub-trees
			if( item.Name == "output-driver" )
			{
				//special case to avoid outputdriver. xml sub-trees.
				return;
			}
			foreach( XmlNode child in item.ChildNodes )
			{
				RecursiveIterate( child );
			}
		}

		public IEnumerable<ITechnology> VintageIterator( int startPeriod, int endPeriod )
		{
			return _technology.VintageIterator( startPeriod, endPeriod );
		}

		public virtual void PresentDataTable( PeriodDataTable techTable, PeriodDataTable vintageTable )
		{
			_technology.PresentDataTable( techTable, vintageTable );
		}
		List<XmlNode> _xmlAdjustments = new List<XmlNode>();

		public ITechnologyContainer InternalTechnology { get { return _technology; } }
	}
}
