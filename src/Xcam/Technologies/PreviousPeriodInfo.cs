/*
 * Holds the previous period's inputs, its tech-change value and whether it was the first
 * technology, for use in InitCalc.
 */
using System.Collections.Generic;
using Xcam.Functions;

namespace Xcam.Technologies {
	public class PreviousPeriodInfo {
		public List<IInput> Inputs;
		public PreviousPeriodInfo(List<IInput> inputs, int techChange, bool isFirstTech) {
			Inputs = inputs;
			_cumulativeHicksNeutralTechChange = techChange;
			IsFirstTech = isFirstTech;
		}

		double _cumulativeHicksNeutralTechChange;
		public bool IsFirstTech;
	}
}
