/*
 * Pairs a statement's header information with its lines, both settable, as one import payload.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Services.Banking;

namespace VALNEVIK.Huxley.API.Services.BankFeeds.Import
{
    public interface IBankFeedFileImportObject
    {
        IBankStatementInformation BankStatementInformation { get; set; }
        IEnumerable<IBankStatementLine> BankStatementLines { get; set; }
    }
}
