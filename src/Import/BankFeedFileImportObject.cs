/*
 * Carries one bank statement import as plain settable properties: the statement information and
 * its lines.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Services.BankFeeds.Import;
using VALNEVIK.Huxley.API.Services.Banking;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.Import;

public class BankFeedFileImportObject : IBankFeedFileImportObject
{
    public IBankStatementInformation BankStatementInformation { get; set; }

    public IEnumerable<IBankStatementLine> BankStatementLines { get; set; }
}
