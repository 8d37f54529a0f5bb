/*
 * Treats internal gains as a secondary output equal to a fixed ratio of the primary output, and
 * adds that amount as demand to a trial market. CompleteInit must run before SetPhysicalOutput,
 * because it stores the marketplace and the owning technology's name that the demand call uses.
 * The dependency on the trial market is registered only for an operating technology. This output
 * reports zero for value, emissions and currency output.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Xcam.Utils;
using Xcam.Containers;
using Common;
using Xcam.LandAllocators;
using Xcam.Sectors;
using Xcam.Markets;

namespace Xcam.Technologies {
	class InternalGains : IOutput {
		public static string XmlNameStatic {
			get { return "internal-gains"; }
		}
		public virtual string XmlReportingName {
			get { return "output-internal-gains"; }
		}

		#region IParsable Members

		public string Name {
			get { return _name; }
		}

		/// <summary>
		/// Only output-ratio and the market name are read, and other children go to
		/// ProcessUnknownNode; with no output-ratio the ratio stays 0, so every output is zero.
		/// </summary>
		public virtual void ParseXml(XmlNode aNode) {
			foreach(XmlNode child in aNode.ChildNodes) {
				if(child.Name == "output-ratio") {
					_outputRatio = XmlHelper.GetValue<double>(child);
				}
				else if(child.Name == "internal-gains-market-name") {
					_trialMarketName = XmlHelper.GetValue<string>(child);
				}
				else {
					XmlHelper.ProcessUnknownNode(this, child.Name);
				}
			}
		}

		#endregion
        public virtual void CompleteInit(string sectorName, string regionName, Info techInfo, bool isTechOperating, Marketplace marketplace) {
            _marketplace = marketplace;
			_techName = techInfo.OwnerName;

			// The parsed market name is converted by SectorUtil.GetTrialMarketName before the
			// dependency is added, so the dependency names the trial market, not the raw name.
			if(isTechOperating) {
				string name = SectorUtil.GetTrialMarketName(_trialMarketName);
				marketplace.DependencyFinder.AddDependency(sectorName, regionName, name, regionName, true);
			}
		}

		public virtual IOutput Clone() {
			// MemberwiseClone shares reference fields such as the marketplace, so the per-period
			// output vector is replaced to keep the clone's outputs apart from this instance's.
			InternalGains clone = MemberwiseClone() as InternalGains;
			clone._physicalOutputs = new PeriodVector<MyValue>();
			return clone;
		}

		public virtual void InitCalc(string regionName, string sectorName, int period) {
			// NOP
		}

		public virtual void PostCalc(string regionName, int period) {
			// NOP
		}

		public virtual double GetPhysicalOutput(int period) {
			// Reading a period is valid only after SetPhysicalOutput has stored a value for it.
			Util.Assert(_physicalOutputs[period].IsInited);
			return (double)_physicalOutputs[period];
		}

		public virtual PeriodVector<MyValue> PhysicalOutputs {
			get { return _physicalOutputs; }
		}

        public virtual void SetPhysicalOutput(double primaryOutput, string regionName, ICaptureComponent captureComponent, int period) {
			// Example: ratio 0.3 and primary output 100 give 30, which is stored for the period
			// and added to the trial demand under the technology's name.
			double output = _outputRatio*primaryOutput;
			_physicalOutputs[period] = output;

			SectorUtil.AddToTrialDemand(regionName, _trialMarketName, _techName, _physicalOutputs[period], period, _marketplace);
		}

		public virtual double GetValue(string regionName, ICaptureComponent captureComponent, int period) {
			return 0;
		}

        public virtual double GetEmissionsPerOutput(string ghgName, int period) {
            return 0;
		}

		/// <summary>
		/// Gives the same ratio times primary output as SetPhysicalOutput, but it stores nothing
		/// and adds no trial demand; the result is keyed by this output's own name.
		/// </summary>
		public virtual List<Tuple<string, double>> CalcPhysicalOutput(double primaryOutput, string regionName,ICaptureComponent captureComponent, int period) {
			// We just pass through the physicalOutput from the main output. Satisfying according to a ratio.
			double output = _outputRatio*primaryOutput;
			var newTuple = new Tuple<string, double>(_name, output);
			return new List<Tuple<string, double>> { newTuple };
		}

		public virtual void DoInterpolations(int year, int previousYear, int nextYear, IInterpolatable previousItem, IInterpolatable nextItem) {
			InternalGains thisPreviousYear = previousItem as InternalGains;
			InternalGains thisNextYear = nextItem as InternalGains;

			// Both neighbours are cast to InternalGains; example: ratios 0.2 in 2010 and 0.4 in
			// 2020 give 0.3 for 2015.
			_outputRatio = Util.LinearInterpolateY(year, previousYear, nextYear, thisPreviousYear._outputRatio,
				thisNextYear._outputRatio);
		}

		public virtual void SendLandAllocator(ILandAllocator landAllocator, string name) {
			// NOP
		}

		public virtual void Accept(IVisitor visitor, int period) {
			visitor.StartVisitOutput(this, period);
			visitor.EndVisitOutput(this, period);
		}

		public virtual double GetCurrencyOutput(int period) {
			return 0;
		}

		public virtual void PresentDataTable(PeriodDataTable table, PeriodDataTable vintageTable, int period) {
			string prefix = this.GetType().Name + "[" + Name + "]";
			table.SetData(period, _outputRatio, new string[] {prefix, "<OutputRatio"});
			vintageTable.AddRow(_physicalOutputs, new string[] {prefix, "PhysicalOutput"});

		}

		public virtual string GetOutputUnits(string regionName) {
			// The unit is read from the trial market's info for period 0.
			return _marketplace.GetMarketInfo(SectorUtil.GetTrialMarketName(_trialMarketName), regionName, 0, true).GetString("output-unit", false);
		}

		string _name = "internal-gains";
		double _outputRatio;
		string _trialMarketName;
		string _techName;
		Marketplace _marketplace;
		PeriodVector<MyValue> _physicalOutputs = new PeriodVector<MyValue>();
	}

}
