/*
 * Walks demand down the graph depth-first. Each node records its incoming amount through
 * DemandGraph.AddResult, then passes each out-edge's transformed demand to that edge's target.
 * Every edge walked also appends a flow row to DemandGraph.FlowRows and, when logging is on,
 * writes a CSV line. The walk reads static state on DemandGraph, so StartEdge must be set by the
 * top call before the first edge is checked.
 */
using System;
using System.Collections.Generic;
using static Xcam.Utils.Logger;

using Common;


namespace Xcam.Reporting {
    public class DemandNode {
        public List<DemandEdge> InEdges = new List<DemandEdge>();
        public List<DemandEdge> OutEdges = new List<DemandEdge>();
        public string Sector;
        public double Demand;
        public double FixedOutput = 0;

        /// <summary>
        /// Only the top call passes start, so StartEdge switches per edge at that level and stays
        /// fixed through all the recursion below it.
        /// </summary>
        public void TraverseDown(double demand, bool start = false) {
            DemandGraph.AddResult(Sector, demand);
            foreach (DemandEdge edge in OutEdges) {
                if (start) {
                    DemandGraph.StartEdge = edge;
                }

                var dmd = edge.TransformDemand(demand);

                if (DemandGraph.LogTraverse) {
                    string text = String.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}",
                                      Sector, edge.Subsec, edge.Tech, edge.ToNode.Sector, demand,
                                      edge.SubsecShare, edge.TechShare, edge.Coefficient, dmd);
                    DemandGraphLog.Log(Level.None, text);
                }


                // A row is recorded even for edges skipped below. "S" marks an edge that leaves
                // the start node and "E" an edge that enters a primary energy sector, so a row can
                // carry "SE".
                var row = new GenericDataRow();
                DemandGraph.FlowRows.Add(row);
                if (edge.FromNode == DemandGraph.StartEdge.FromNode) {
                    row.Column0 = "S";
                }

                if (DemandGraph.IsPrimaryEnergySector(edge.ToNode.Sector)) {
                    row.Column0 = row.Column0?.ToString() + "E";
                }
                row.Column1 = Sector;
                row.Column2 = edge.Subsec;
                row.Column3 = edge.Tech;
                row.Column4 = edge.ToNode.Sector;
                row.Column5 = demand.ToString("G6");
                row.Column6 = edge.SubsecShare.ToString("G6");
                row.Column7 = edge.TechShare.ToString("G6");
                row.Column8 = edge.Coefficient.ToString("G6");
                row.Column9 = dmd.ToString("G6");

                // Special KLUDGE to avoid circular reference in transportation sectors
                // This is a circular dependence.
                if (edge.ToNode == DemandGraph.StartEdge.FromNode) {
                    continue;
                }

                // Another KLUDGE to avoid circular reference in refining sector
                if (DemandGraph.StartEdge.FromNode.Sector != "refining" && edge.FromNode.Sector == "refining") {
                    continue;
                }

                // Recursion ends at nodes without out-edges or at the two skips above. Demand
                // shrinks by each edge's factors along the way; for example, 100 becomes 80 after
                // an edge with factors 0.5, 0.8 and 2.
                edge.ToNode.TraverseDown(dmd, false);
            }
        }

        /// <summary>
        /// Demand minus FixedOutput; a walk starts from this value at its top node.
        /// </summary>
        public double NetDemand {
            get {
                return Demand - FixedOutput;
            }
        }

        bool IsRoot {
            get {
                return InEdges.Count == 0;
            }
        }

        bool IsLeaf {
            get {
                return OutEdges.Count == 0;
            }
        }

        public override string ToString() {
            return String.Format("DemandNode:{0}", Sector);

        }
    }
}
