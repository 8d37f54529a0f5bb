/*
 * Builds a per-region, per-period graph of demand passed from sector to sector through subsector
 * and technology edges, and walks it to total the demand reaching each sector. Graphs are cached
 * in a static dictionary until Clear is called. Update adds nodes and edges, and TraverseDown
 * starts DemandNode's recursive walk, which reports back through AddResult. Results, the start
 * edge, the logging flag and the flow rows are static, so all graphs share them and each traversal
 * overwrites the last one's state.
 */
using System;
using System.Collections.Generic;
using Common;
using Xcam;
using Xcam.Reporting;
using Xcam.Sectors;
using static Xcam.Utils.Logger;


namespace Xcam.Reporting
{
    public class DemandGraph {
        private string _regionName;
        private int _period;
        private Dictionary<string, DemandNode> _nodes = new Dictionary<string, DemandNode>();
        /// <summary>
        /// Must be assigned before a traversal, because IsPrimaryEnergySector loops over it for
        /// every edge walked.
        /// </summary>
        public static List<Sector> PrimaryEnergySectors;

        /// <summary>
        /// reporting/logging
        /// </summary>
        public static bool LogTraverse; ///< If this is true traversing will fill the log file
        /// <summary>
        /// Holds the first-level edge the current walk went through; AddResult files demand under
        /// that edge's subsector and technology.
        /// </summary>
        public static DemandEdge StartEdge = null;

        /// <summary>
        /// Creates the per-region vector and the per-period graph lazily, so repeated calls for the
        /// same region and period return the same instance; a null slot means that graph is not
        /// built yet.
        /// </summary>
        public static DemandGraph GetGraph(string region, int period) {
            PeriodVector<DemandGraph> graphs;
            if (_graphs.ContainsKey(region)) {
                graphs = _graphs[region];
            } else {
                graphs = new PeriodVector<DemandGraph>();
                _graphs.Add(region, graphs);
            }

            DemandGraph graph = graphs[period];
            if (graph == null) {
                graph = new DemandGraph();
                graph._regionName = region;
                graph._period = period;
                graphs[period] = graph;
            }

            return graph;
        }

        public static void Clear() {
            _graphs.Clear();
        }

        /// <summary>
        /// When toSector equals fromSector, the call sets that node's own demand, replacing any
        /// earlier value, and adds no edge. Otherwise the demand is added to the target, but an
        /// edge is made only when the source node already exists, so the source must be registered
        /// first.
        /// </summary>
        public void Update(string fromSector, string subsecName,string techName, string toSector, 
                           double demand, double subsecShare, double techShare, double coef) {
            DemandNode tonode;
            if (!_nodes.ContainsKey(toSector)) {
                tonode = new DemandNode();
                tonode.Sector = toSector;
                _nodes.Add(toSector, tonode);
            } else {
                tonode = _nodes[toSector];
            }

            if (toSector == fromSector) {
                tonode.Demand = demand;
                return;
            }

            tonode.Demand += demand;
            DemandNode fromnode;
            // Left at zero, so edges built here skip the load-factor conversion in
            // TransformDemand.
            double loadFactor = 0; 
            if (_nodes.ContainsKey(fromSector)) {
                fromnode = _nodes[fromSector];

                XcamSectorUtil.IsTransportationSector(fromSector);


                DemandEdge edge = new DemandEdge();
                edge.FromNode = fromnode;
                edge.ToNode = tonode;
                edge.Subsec = subsecName;
                edge.Tech = techName;
                edge.SubsecShare = subsecShare;
                edge.TechShare = techShare;
                edge.Coefficient = coef;
                edge.LoadFactor = loadFactor;

                fromnode.OutEdges.Add(edge);
                tonode.InEdges.Add(edge);

            }
        }

        private static List<DemandGraphResult> _results = new List<DemandGraphResult>();
        /// <summary>
        /// Clears the shared result list on entry, so a list returned earlier changes on the next
        /// call. An unknown sector returns the list empty. The walk starts from the node's net
        /// demand, and the top call passes start so that each first-level edge becomes StartEdge in
        /// turn.
        /// </summary>
        public List<DemandGraphResult> TraverseDown(string sector, bool log) {

            _results.Clear();
            StartEdge = null;

            LogTraverse = log;
            if (_nodes.ContainsKey(sector)) {
                DemandNode node = _nodes[sector];
                if (log) {
                    DemandGraphLog.Log(Level.None, "");
                    string text = String.Format("*{0},{1},{2}", _period, sector, node.NetDemand);
                    DemandGraphLog.Log(Level.None, text);
                    text = String.Format("From Sector,Subsector,Tech,To Sector,Demand,Subsec share,Tech share,Coeff,Input dmd");
                    DemandGraphLog.Log(Level.None, text);
                }
                node.TraverseDown(node.NetDemand,true);
                if (log)
                    DemandGraphLog.Flush();
            }

            return _results;
        }

        /// <summary>
        /// Each edge walked appends a row here; Clear does not empty this list.
        /// </summary>
        public static List<GenericDataRow> FlowRows = new List<GenericDataRow>();
        /// <summary>
        /// Sums demand per sector with a linear search, folding every name that begins with
        /// "electricityDemand" into "electricity". When StartEdge is set, the same amount is also
        /// added under that edge's subsector and technology. The root's own demand arrives before
        /// any StartEdge is set, so it gets no technology split.
        /// </summary>
        public static void AddResult(string sector, double demand) {
            if (sector.StartsWith("electricityDemand")) {
                sector = "electricity";
            }

            DemandGraphResult result = null;
            foreach (DemandGraphResult rslt in _results) {
                if (rslt.Sector == sector) {
                    result = rslt;
                    rslt.Demand += demand;
                    break;
                }
            }
            if (result == null) {
                result = new DemandGraphResult();
                result.Sector = sector;
                result.Demand = demand;
                _results.Add(result);
            }

            if (StartEdge != null) {
                foreach (TechDemand tdem in result.TechDemands) {
                    if (tdem.Subsec == StartEdge.Subsec && tdem.Tech == StartEdge.Tech) {
                        tdem.Demand += demand;
                        return;
                    }
                }
                TechDemand newtd = new TechDemand();
                newtd.Subsec = StartEdge.Subsec;
                newtd.Tech = StartEdge.Tech;
                newtd.Demand = demand;
                result.TechDemands.Add(newtd);
            }

        }

        public DemandNode GetNode(string sector) {
            if (_nodes.ContainsKey(sector)) {
                return _nodes[sector];
            }
            return null;
        }

        public static bool IsPrimaryEnergySector(string sector) {

            foreach (Sector sec in PrimaryEnergySectors) {
                if (sec.Name == sector) {
                    return true;
                }
            }
            return false;
        }


        private static Dictionary<string, PeriodVector<DemandGraph>> _graphs = new Dictionary<string, PeriodVector<DemandGraph>>();

    }
}
