// Stand-in for the accounting engine's tax calculation of a line.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.Services.Accounting
{
    public static class TaxCalculator
    {
        /// <summary>
        /// The tax in a tax-inclusive amount at the code's rate; no code, no tax.
        /// </summary>
        public static decimal TaxOfInclusive(ITaxCode taxCode, decimal amount)
        {
            return taxCode == null ? 0m : Math.Round(amount * taxCode.Rate / (100m + taxCode.Rate), 2);
        }

        /// <summary>
        /// The tax added on top of a tax-exclusive amount at the code's rate.
        /// </summary>
        public static decimal TaxOfExclusive(ITaxCode taxCode, decimal amount)
        {
            return taxCode == null ? 0m : Math.Round(amount * taxCode.Rate / 100m, 2);
        }

        /// <summary>
        /// What a line moves: its amount when the event's amounts include tax, else its amount and its tax.
        /// </summary>
        public static decimal Gross(IDictionary<string, PropertyObject> properties, decimal amount, decimal taxAmount)
        {
            return properties.TryGetValue(EventPropertyKeys.IsTaxInclusiveOnScreen, out var inclusive) && Convert.ToBoolean(inclusive.Value) ? amount : amount + taxAmount;
        }
    }
}
