/*
 * Writes a Graphviz digraph of the energy flows in one region while a visitor walks the model.
 * Callbacks act only between the start and end of the region whose name matches the one given.
 * Sectors, final demands and consumers become coloured boxes. Each energy input of every vintage
 * the period iterates becomes an edge into its sector, merged per input and sector pair, with flow
 * labels unless the graph is condensed. Building service inputs add edges to the first word of
 * their names, and Finish closes the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using System.IO;
using Xcam.Containers;
using Xcam.Consumers;
using Xcam.Functions;
using Xcam.Markets;
using Xcam.Resources;
using Xcam.Sectors;
using Xcam.Technologies;
using Xcam.Utils;

namespace Xcam.Reporting {
    class GraphPrinter : DefaultVisitor {
        private StreamWriter _file;
        private string _regionToPrint;
        private string _currSectorName;
        private bool _correctRegion;
        private string[] _excludedModules = { "carbon-storage", "offshore carbon-storage", "onshore carbon-storage", "traded unconventional oil" };
        private List<string> _sources = new List<string>();
        private List<string> _sinks = new List<string>();
        private List<string> _nodes = new List<string>();


        private bool _condensed = true;

        /// <summary>
        /// A null or empty file name leaves _file null, so the visitor still tracks regions and
        /// sector names but writes nothing. Otherwise the file's directory is created if missing
        /// and the file is opened for writing.
        /// </summary>
        public GraphPrinter(string regionToGraph, string fileName, bool condensed) {

            if (!String.IsNullOrEmpty(fileName)) {
                string directory = System.IO.Path.GetDirectoryName(fileName);
                if (!Directory.Exists(directory)) {
                    Directory.CreateDirectory(directory);
                }

                _file = new System.IO.StreamWriter(fileName);
            }
            _condensed = condensed;
            _regionToPrint = regionToGraph;
        }

        public bool IsCondensed {
            get {
                return _condensed;
            }
        }

        /// <summary>
        /// Each region visit resets _correctRegion, so later callbacks act only inside the named
        /// region. The header opens the digraph, lays ranks left to right, and writes a chain of
        /// six stage nodes.
        /// </summary>
        public override void StartVisitRegionMiniCAM(RegionXcam region, int period) {
            if (region.Name == _regionToPrint) {
                _correctRegion = true;
       
                if (_file != null) {
                    string regLabel = Util.MakeStringGraphvizCompatible(region.Name);
                    // The doubled brace prints a literal "{" through String.Format; the closing
                    // brace is written at the end of the region.
                    string line = String.Format("digraph {0} {{", regLabel);
                    _file.WriteLine(line);
                    _file.WriteLine("rankdir = \"LR\"");
                    _file.WriteLine("ranksep = 1.5");

                    line = String.Format("\t{0} -> {1} -> {2} -> {3} -> {4} -> {5}",
                                "resource", "primary_energy", "secondary_energy", "final_energy", "energy_service", "final_sector");
                    _file.WriteLine(line);
                }
            } else {
                _correctRegion = false;
            }
        }

        /// <summary>
        /// Closes the digraph only for the region that opened it.
        /// </summary>
        public override void EndVisitRegionMiniCAM(RegionXcam region, int period) {
            if (_correctRegion && _file != null) {
                _file.WriteLine("}");
            }
        }

        /// <summary>
        /// Closes the writer once the walk is over; nothing can be written after this.
        /// </summary>
        public override void Finish() {
            _file?.Close();
        }

        private bool SectorExists(string name) {
            foreach (var sector in _nodes) {
                if (sector == name) {
                    return true;
                }
            }
            return false;
        }

        public override void StartVisitResource(Resource resource, int period) {
        }

        private bool IsExcludedModule(string name) {
            foreach (string module in _excludedModules) {
                if (module == name) {
                    return true;
                }
            }
            return false;
        }


        public override void StartVisitSector(Sector sector, int period) {
            if (!_correctRegion) {
                return;
            }
            _currSectorName = Util.MakeStringGraphvizCompatible(sector.Name);
            // The sector named biomass is written under the id biomass_ag, so its box id differs
            // from the plain name.
            if (_currSectorName == "biomass") {
                _currSectorName = "biomass_ag";
            }
            _nodes.Add(_currSectorName);
       
            if (_file != null) {
                string color = "lightblue1";
                // Agricultural supply sectors are drawn yellow and every other sector light blue.
                if (sector is AgSupplySector) {
                    color = "yellow1";
                }
                string line = String.Format("\t{0}[label=\"{1}\", shape=box, style=filled, color={2}];", 
                                            _currSectorName, _currSectorName, color);
                _file.WriteLine(line);

            }
       
            // Keeps one edge per input-to-sector pair even when several subsectors or technologies
            // use that input; the edge carries their summed demand.
            Dictionary<string, double> energyInputs = new Dictionary<string, double>();
            foreach (Subsector subsec in sector.Subsectors) {
                // Every vintage operating in this period adds its flow.
                foreach (Technology tech in subsec.TechContainers.SelectMany(tc => tc.VintageIterator(period)).OfType<Technology>()) {
                    foreach (IInput input in tech.Inputs) {
                        if (input is EnergyInput) {
                            string inName = Util.MakeStringGraphvizCompatible(input.Name);
                            string line = String.Format("\t{0} -> {1}", inName, _currSectorName);
                            // TryGetValue leaves flow at 0 for a new edge. Two vintages using the
                            // same input with demands 3 and 4 give one edge with flow 7, printed
                            // as label "7" when the graph is not condensed.
                            energyInputs.TryGetValue(line, out double flow);
                            energyInputs[line] = flow + input.GetPhysicalDemand(period);
                        }
                    }
                }
            }
            // A graph that is not condensed labels each edge with its flow in this period.
            foreach (var edge in energyInputs) {
                if (_file != null) {
                    _file.WriteLine(_condensed ? edge.Key : String.Format("{0} [label=\"{1:G4}\"]", edge.Key, edge.Value));
                }
            }
        }

        /// <summary>
        /// Final demand sectors become cyan2 boxes and are recorded as sinks.
        /// </summary>
        public override void StartVisitFinalDemand(FinalDemand demandSector, int period) {
            if (_correctRegion) {
                if (_file != null) {
                    string currSectorName = Util.MakeStringGraphvizCompatible(demandSector.Name);
                    _sinks.Add(currSectorName);

                    string line = String.Format("\t{0}[label=\"{1}\", shape=box, style=filled, color=cyan2];",                         
                                                currSectorName, currSectorName);
                    _file.WriteLine(line);
                }
            }
        }

        /// <summary>
        /// Consumers get cyan1 boxes but, unlike final demands, are not added to _sinks.
        /// </summary>
        public override void StartVisitGCAMConsumer(XcamConsumer consumer, int period) {
            if (_correctRegion) {
                if (_file != null) {
                    string name = Util.MakeStringGraphvizCompatible(consumer.Name);
                    string line = String.Format("\t{0}[label=\"{1}\", shape=box, style=filled, color=cyan1];", name, name);
                    _file.WriteLine(line);
                }
            }
        }


        /// <summary>
        /// Draws an edge from the service input to the text before the first space in its name, so
        /// an input named "resid heating" points to "resid", which is also recorded as a sink. The
        /// edge target is not passed through MakeStringGraphvizCompatible.
        /// </summary>
        public override void StartVisitBuildingServiceInput(BuildingServiceInput input, int period) {
            if (_correctRegion) {

                if (_file != null) {
                    string label = Util.MakeStringGraphvizCompatible(input.Name);
                    int space = input.Name.IndexOf(' ');
                    string name = space >= 0 ? input.Name.Substring(0, space) : input.Name;
                    string line = String.Format("\t{0} -> {1}", label, name);
                    _file.WriteLine(line);
                    _sinks.Add(name);
                }
            }
        }

        /// <summary>
        /// Left empty, so nothing is written per technology visit; technologies are reached only
        /// through the vintage loop in StartVisitSector.
        /// </summary>
        public override void StartVisitTechnology(Technology tech, int period) {
        }
    }
}
