/*
 * Keeps one dollar amount for each expenditure type in an array indexed by the type's integer
 * value. Two parallel name tables map that same index to an XML name and a display name. Accept
 * only signals the start and end of a visit, and Reset zeroes every amount.
 */
namespace Xcam.Technologies
{
	using Util				= Xcam.Utils.Util;
	using IVisitable		= Xcam.Utils.IVisitable;
	using IVisitor			= Xcam.Utils.IVisitor;
	using Modeltime			= Xcam.Utils.Modeltime;
	using System;
	using Common;

	/// <summary>
	/// Class to record and store household expenditure in dollars. It allows recording
	/// of tax, spending, subsidies. 
	/// </summary>
	public class Expenditure : IVisitable
	{
        /// <summary>
        /// Holds one amount per entry of xmlEnumNames and is indexed by (int)ExpenditureType.
        /// </summary>
        private double[] _expenditures;

        #region Constructor
        /// <summary>
        /// Constructor. 
        /// </summary>
        public Expenditure()
		{
            // The length comes from the name table, so an ExpenditureType value beyond the table's
            // 24 entries would index past both arrays.
            _expenditures = new double[xmlEnumNames.Length];
		}
		#endregion

        /// <summary>
        /// handle visitor
        /// </summary>
        public virtual void Accept( IVisitor visitor, int period )
		{
			// Start and end are called back to back, with nothing nested visited between them.
			visitor.StartVisitExpenditure( this, period );
			visitor.EndVisitExpenditure( this, period );
		}
        #region Private Data
        internal void Reset()
        {            
            // Zeroes every amount but keeps the array length.
            Array.Clear(_expenditures, 0, _expenditures.Length);
        }

        string EnumToXmlName(ExpenditureType type) 
        { 
            // For example, an enum value of 2 gives "taxable-income".
            return xmlEnumNames[(int) type];
        }

        string EnumToName(ExpenditureType type)
        {
            return _enumNames[(int)type];
        }

        static string[] xmlEnumNames = new string[] { 
            "social-security-tax", "savings", "taxable-income", "direct-taxes", "transfers", "disposable-income", 
            "consumption", "income", "budget", "subsidy", "investment", "total-imports", "carbon-tax", "dividends", 
            "retained-earnings", "indirect-taxes", "intermediate-input", "wages", "land-rents", "rentals", 
            "tariffs", "imports", "sales", "costs" };

        /// <summary>
        /// Both name tables hold 24 entries in matching order, so one index gives the same type in
        /// each.
        /// </summary>
        static string[] _enumNames = new string[] { 
            "Social Security Tax", "Savings", "Taxable Income", "Direct Taxes", "Transfers", "Disposable Income", 
            "Consumption", "Income", "Budget", "Subsidy", "Investment", "Total Imports", "Carbon Tax", "Dividends",
            "Retained Earnings", "Indirect Taxes", "Intermediate Inputs", "Wages", "Land Rents", "Rentals", 
            "Tariffs", "Imports", "Sales", "Costs" };

        #endregion
    }
}
