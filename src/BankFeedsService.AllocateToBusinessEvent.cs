/*
 * Allocates the bank feed transaction line held by the service onto its business event, choosing
 * the receive money or spend money update by the event's type. The incoming result is ignored. The
 * method reads the service's businessEvent and bankFeedTransactionLine fields, which must already
 * be set, along with the company file's tax code dictionary. The business event result from either
 * update goes through Try with a lambda that ignores it and builds a new, empty allocation
 * response, so no data from the update reaches the response.
 */
using Microsoft.CSharp.RuntimeBinder;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.DataStores;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.PaymentProcessor.BankFeeds.BankPayAuthentication;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.BusinessLayer.Core;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.Facade;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Core;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.OfxFiles;
using VALNEVIK.Huxley.Domain.LLBLGen;
using VALNEVIK.Huxley.Domain.LLBLGen.DTOs;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.FactoryClasses;
using VALNEVIK.Huxley.Domain.LLBLGen.HelperClasses;
using VALNEVIK.Huxley.LiveServices.Core;
using VALNEVIK.Huxley.LiveServices.Core.BankFeedsChannelAdaptor;
using VALNEVIK.Huxley.LiveServices.Services.BankFeeds.BankFeedsResultModel;
using VALNEVIK.Huxley.Services.API.BankFeeds;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.BankFeeds;
using VALNEVIK.Huxley.Services.Core;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.EventEmitter;
using VALNEVIK.Huxley.Utilities.General;
using VALNEVIK.Huxley.VersionIndependent.BAL.Utilities;
using VALNEVIK.Huxley.VersionIndependent.Utilities;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;
using VALNEVIK.Huxley.VersionIndependent.Utilities.SmartValidation;
using VALNEVIK.MigrationServices.SDK;
using VALNEVIK.MigrationServices.SDK.BluFin.Model.CommonModels.CommandResults;
using VALNEVIK.MigrationServices.SDK.BluFin.Model.CommonModels.CommandResults.Feed;
using VALNEVIK.MigrationServices.SDK.BluFin.Model.CommonModels.Feeds;
using VALNEVIK.MigrationServices.SDK.BluFin.Model.Commonmodels.Settings;
using VALNEVIK.MigrationServices.SDK.Services.ServiceClients;
using VALNEVIK.MigrationServices.SDK.UserSessionContext;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Transactions;
using System.Web;
using ASErrors = VALNEVIK.Huxley.LiveServices.ApplicationServices.Errors;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
	public partial class BankFeedsService : Service, ISAPIBankFeedsService
	{
		private BankFeedsResultModel.BusinessResult<BankFeedAllocationResponse> AllocateBankTransactionToBusinessEvent(BankFeedsResultModel.BusinessResult<BankFeedsResultModel.Unit> _)
		{
			// Tax codes are loaded once, keyed by integer id, and handed to whichever update runs.
			Dictionary<int, ITaxCode> taxCodes = base.CompanyFile.TaxCodeService.GetTaxCodeDictionary();
			// Any event implementing ICashReceiptEvent goes to UpdateReceiveMoney; every other
			// event falls through to UpdateSpendMoney.
			if (this.businessEvent is ICashReceiptEvent)
			{
				// The line field is cast directly to BankTransactionAllocationLine, so it must
				// hold that type or the cast throws InvalidCastException.
				return this.UpdateReceiveMoney(this.businessEvent as CashReceiptEvent, (BankTransactionAllocationLine)this.bankFeedTransactionLine, taxCodes).Try<BusinessEventResult, BankFeedAllocationResponse>(inp => new BankFeedAllocationResponse());
			}
			// Non-receipt events are treated as payments and updated through the spend money path
			// with the same line and tax codes.
			return this.UpdateSpendMoney(this.businessEvent as CashPaymentEvent, (BankTransactionAllocationLine)this.bankFeedTransactionLine, taxCodes).Try<BusinessEventResult, BankFeedAllocationResponse>(inp => new BankFeedAllocationResponse());
		}
	}
}
