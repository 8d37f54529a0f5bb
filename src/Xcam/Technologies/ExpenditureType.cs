/*
 * Categories of income and expenditure flows, from taxes and savings to sales and costs, used as
 * enum keys; End follows every category.
 */
namespace Xcam.Technologies
{
    public enum ExpenditureType
    {
        SocialSecurityTax,
        Savings,
        TaxableIncome,
        DirectTaxes,
        Transfers,
        DisposableIncome,
        Consumption,
        Income,
        Budget,
        Subsidy,
        Investment,
        TotalImports,
        CarbonTax,
        Dividends,
        RetainedEarnings,
        IndirectTaxes,
        IntermediateInputs,
        Wages,
        LandRents,
        Rentals,
        Tariffs,
        Imports,
        Sales,
        Costs,
        End
    }
}
