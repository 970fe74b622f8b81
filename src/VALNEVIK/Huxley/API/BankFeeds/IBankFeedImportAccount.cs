/*
 * A bank account to import: its name, number, type, bank details, currency and country, an
 * optional balance and balance date, and its transactions.
 */
using System;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.API.BankFeeds
{
    public interface IBankFeedImportAccount
    {
        string Name { get; }
        string Number { get; }
        string Type { get; }
        string BSB { get; }
        string Currency { get; }
        string Country { get; }
        string InstitutionName { get; }
        decimal? Balance { get; }
        DateTime? BalanceDate { get; }
        List<IBankFeedImportTransaction> Transactions { get; }
    }
}
