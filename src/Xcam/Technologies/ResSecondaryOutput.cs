using System;
using Common;

using Xcam.Utils;

namespace Xcam.Technologies
{
	/// <summary>
	/// Credits of a renewable energy standard (RES) made by a technology: output-ratio credits per
	/// unit of primary output, supplied to the standard's market. Unlike SecondaryOutput, the
	/// amount is booked as supply and the credits carry no CO2.
	/// </summary>
	class ResSecondaryOutput : SecondaryOutput
	{
		public static new string XmlNameStatic { get { return "res-secondary-output"; } }

		public override string XmlReportingName { get { return XmlNameStatic; } }

		/// <summary>
		/// Credits have no emissions coefficient to look up.
		/// </summary>
		public override void InitCalc( string regionName, string sectorName, int period )
		{
		}

		/// <summary>
		/// For example, 100 primary with ratio 0.5 supplies 50 credits.
		/// </summary>
		public override void SetPhysicalOutput( double primaryOutput, string regionName, ICaptureComponent captureComponent, int period )
		{
			_physicalOutputs[ period ] = CalcPhysicalOutputInternal( primaryOutput );
			_marketplace.AddToSupply( _name, GetMarketName( regionName ), _physicalOutputs[ period ], period, true );
		}

		public override double GetPhysicalOutput( int period )
		{
			Util.Assert( _physicalOutputs[ period ].IsInited );
			return _physicalOutputs[ period ];
		}

		public override double GetEmissionsPerOutput( string ghgName, int period )
		{
			return 0;
		}
	}
}
