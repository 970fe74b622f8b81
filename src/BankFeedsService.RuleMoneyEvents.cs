/*
 * Turns a bank feed transaction matched by a rule into a receive money or spend money event. The
 * header comes from the transaction, the rule and the rule's card, and each rule allocation adds
 * one line with its tax set. Both create methods fetch tax codes once through GetTaxCodeListByIds
 * and add lines in allocation order. They save a new event through RunInNewStack and any other
 * event through InsertItem, returning the saved id and passing back the event id. GetEventId
 * chooses the event id text for a transaction.
 */
namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
	using VALNEVIK.Huxley.API;
	using VALNEVIK.Huxley.API.BankFeeds;
	using VALNEVIK.Huxley.API.Core;
	using VALNEVIK.Huxley.API.Core.Validation;
	using VALNEVIK.Huxley.API.Entities;
	using VALNEVIK.Huxley.API.Entities.Lines;
	using VALNEVIK.Huxley.API.Services.Accounting;
	using VALNEVIK.Huxley.API.Services.BankFeeds;
	using VALNEVIK.Huxley.API.Services.Core;
	using VALNEVIK.Huxley.API.Services.Entities;
	using VALNEVIK.Huxley.API.ValueObjects;
	using VALNEVIK.Huxley.BusinessLayer;
	using VALNEVIK.Huxley.BusinessLayer.ValueObjects;
	using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
	using VALNEVIK.Huxley.DataAccessLayer;
	using VALNEVIK.Huxley.Domain.LLBLGen.API;
	using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
	using VALNEVIK.Huxley.Services;
	using VALNEVIK.Huxley.Services.API.EntityServices;
	using VALNEVIK.Huxley.Services.Core;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Text.RegularExpressions;
	using CashPaymentService = VALNEVIK.Huxley.Services.Accounting.EventManagement.CashPaymentService;
	using CashReceiptService = VALNEVIK.Huxley.Services.Accounting.EventManagement.CashReceiptService;
	using Core = VALNEVIK.Huxley.Core;

	/// <summary>
	/// Service that provides tasks related to BankFeeds
	/// </summary>
	public partial class BankFeedsService : Service, ISAPIBankFeedsService
	{
		/// <summary>
		/// Returns the saved cash receipt id. On a successful save it also sets insertedEventId;
		/// when InsertItem returns null, it returns null and leaves insertedEventId untouched.
		/// </summary>
		private int? CreateReceiveMoney(int accountId, string eventId, ISAPIBankFeedTransaction bankFeedTransaction, BankFeedRuleEntity rule, IEnumerable<BankFeedRuleAllocationEntity> allocations, List<ICard> cards, ref string insertedEventId)
		{
			var cashReceiptEvent = this.CashReceiptService.GetNewItem();

			cashReceiptEvent.AccountId = accountId;
			cashReceiptEvent.EventId = eventId;
			cashReceiptEvent.DateOccurred = bankFeedTransaction.Date;
			cashReceiptEvent.CardId = rule.CardId;
			if (rule.CardId.HasValue)
			{
				// Banking details are copied only when the rule's card is found, is an ICustomer,
				// and has PaymentDetails of type PaymentDetailsVO. The event is given the result
				// of Clone rather than the customer's object itself.
				if (cards.FirstOrDefault(x => x.Id == rule.CardId.Value) is ICustomer customer)
				{
					if (customer.PaymentDetails is PaymentDetailsVO paymentDetailsVO)
					{
						cashReceiptEvent.PaymentBankingDetails = (IPaymentDetails)paymentDetailsVO.Clone();
					}
				}
			}

			// A blank or whitespace-only rule memo, such as "  ", falls back to the transaction's
			// display description.
			cashReceiptEvent.Memo = string.IsNullOrWhiteSpace(rule.Memo) ? bankFeedTransaction.DescriptionDisplay : rule.Memo;
			cashReceiptEvent.CategoryId = rule.CategoryId;
			cashReceiptEvent.BFCreationRuleId = rule.RecordId;

			var lineCount = 0;
			// Tax codes for every allocation are fetched in one call before the loop, so each line
			// only searches this list.
			var taxCodes = this.GetTaxCodeListByIds(allocations);
			foreach (var bankFeedRuleAllocationEntity in allocations)
			{
				lineCount++;
				var account = bankFeedRuleAllocationEntity.Account;
				// The allocation's own tax code wins; otherwise the account's is used. When both
				// are null, the search below looks for Id 0, and taxCode is null if no code
				// matches.
				var defaultTaxCodeId = bankFeedRuleAllocationEntity.TaxCodeId ?? account.TaxCodeRecordId;
				var taxCode = taxCodes.FirstOrDefault(x => x.Id == (defaultTaxCodeId ?? 0));
				var line = this.CashReceiptService.GetNewLine();
				line.Amount.Value = ((IBankFeedRuleAllocation)bankFeedRuleAllocationEntity).Amount;
				line.AccountId = bankFeedRuleAllocationEntity.AccountId;
				line.Description = account.AccountDescription;
				line.JobId = bankFeedRuleAllocationEntity.JobId;
				cashReceiptEvent.Lines.Add(line);
				// SetTax works on a line position, so the index of the line just added is found
				// here.
				var lineIndex = cashReceiptEvent.Lines.IndexOf(line);
				// SetTax returns the event, which replaces the local variable for later lines and
				// the save. The tax-inclusive branch also passes the allocation amount.
				cashReceiptEvent = bankFeedRuleAllocationEntity.TaxInclusive
					? this.CashReceiptService.SetTax(cashReceiptEvent, lineIndex, taxCode, ((IBankFeedRuleAllocation)bankFeedRuleAllocationEntity).Amount)
					: this.CashReceiptService.SetTax(cashReceiptEvent, lineIndex, taxCode);

				// Only the first allocation decides IsTaxInclusiveOnScreen; the TaxInclusive flag
				// of later allocations has no effect on it.
				if (lineCount == 1)
				{
					cashReceiptEvent.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, new PropertyObject(bankFeedRuleAllocationEntity.TaxInclusive));
				}
			}

			int? receiveMoneyIdWithoutUpdatingNumber = null;
			// A null container result throws InvalidOperationException. Any error-severity result
			// throws with the whole list, warnings included, while warnings alone do not stop the
			// save.
			if (cashReceiptEvent.IsNew)
			{
				var result = RunInNewStack(this.CompanyFile, cashReceiptEvent);

				if (result == null)
				{
					throw new InvalidOperationException("Receive Money container service returned no value");
				}

				var validationResults = result.ValidationResults.ToList();
				if (validationResults.Any(x => x.Severity == Severity.Error))
				{
					throw new HuxleyValidationException(validationResults);
				}

				receiveMoneyIdWithoutUpdatingNumber = result.UpdatedCashReceiptId;
				insertedEventId = result.LastCreatedEventId;
			}
			else
			{
				// Non-new events go through InsertItem, and a null return gives a null id.
				var update = this.CashReceiptService.InsertItem(cashReceiptEvent);
				if (update != null)
				{
					receiveMoneyIdWithoutUpdatingNumber = update.Id;
					insertedEventId = update.EventId;
				}
			}

			return receiveMoneyIdWithoutUpdatingNumber;
		}

		private IEnumerable<ITaxCode> GetTaxCodeListByIds(IEnumerable<BankFeedRuleAllocationEntity> allocations)
		{
			// An account tax code that is null becomes 0, which matches the 0 used by the line
			// lookup. Distinct fetches each id once. For example, allocations with code 3, null
			// with account code 3, and null with a null account code give ids {3, 0}.
			var taxCodeIds = allocations.Select(x => x.TaxCodeId ?? x.Account.TaxCodeRecordId.GetValueOrDefault()).Distinct();
			return this.TaxCodeService.GetMultipleItemsById(taxCodeIds);
		}

		/// <summary>
		/// Mirrors CreateReceiveMoney, but the event id is always "EFT" instead of a value passed
		/// in.
		/// </summary>
		private int? CreateSpendMoney(int accountId, ISAPIBankFeedTransaction bankFeedTransaction, BankFeedRuleEntity rule, IEnumerable<BankFeedRuleAllocationEntity> allocations, List<ICard> cards, ref string insertedEventId)
		{
			var cashPaymentEvent = this.CashPaymentService.GetNewItem();

			cashPaymentEvent.AccountId = accountId;
			cashPaymentEvent.EventId = "EFT";
			cashPaymentEvent.DateOccurred = bankFeedTransaction.Date;
			cashPaymentEvent.CardId = rule.CardId;

			if (rule.CardId.HasValue)
			{
				var matchingCard = cards.FirstOrDefault(x => x.Id == rule.CardId.Value);
				// An individual's name is "Name2 Name" trimmed, so an empty Name2 with Name
				// "Smith" gives "Smith"; other cards use CompanyName.
				var cardName = matchingCard.IsIndividual ? $"{matchingCard.Name2} {matchingCard.Name}".Trim() : matchingCard.CompanyName;
				// The address puts the card name on the first line and the shipping address after
				// it.
				cashPaymentEvent.Address = $"{cardName}{Environment.NewLine}{matchingCard.ShippingAddress}";
				// Set only when the rule has a card. It is true only when the preference is true
				// (a null preference counts as false) and the rule's own flag is set.
				cashPaymentEvent.TaxablePaymentsReporting = this.Preferences.TaxablePaymentsReporting.GetValueOrDefault() && rule.TaxablePaymentsReporting;
			}

			cashPaymentEvent.Memo = string.IsNullOrWhiteSpace(rule.Memo) ? bankFeedTransaction.DescriptionDisplay : rule.Memo;
			cashPaymentEvent.CategoryId = rule.CategoryId;
			cashPaymentEvent.BFCreationRuleId = rule.RecordId;

			var lineCount = 0;
			var taxCodes = this.GetTaxCodeListByIds(allocations);
			foreach (var bankFeedRuleAllocationEntity in allocations)
			{
				lineCount++;
				var account = bankFeedRuleAllocationEntity.Account;
				var defaultTaxCodeId = bankFeedRuleAllocationEntity.TaxCodeId ?? account.TaxCodeRecordId;
				var taxCode = taxCodes.FirstOrDefault(x => x.Id == (defaultTaxCodeId ?? 0));
				var line = this.CashPaymentService.GetNewLine();
				line.Amount.Value = ((IBankFeedRuleAllocation)bankFeedRuleAllocationEntity).Amount;
				line.AccountId = bankFeedRuleAllocationEntity.AccountId;
				line.Description = account.AccountDescription;
				line.JobId = bankFeedRuleAllocationEntity.JobId;
				cashPaymentEvent.Lines.Add(line);
				var lineIndex = cashPaymentEvent.Lines.IndexOf(line);
				cashPaymentEvent = bankFeedRuleAllocationEntity.TaxInclusive
					? this.CashPaymentService.SetTax(cashPaymentEvent, lineIndex, taxCode, ((IBankFeedRuleAllocation)bankFeedRuleAllocationEntity).Amount)
					: this.CashPaymentService.SetTax(cashPaymentEvent, lineIndex, taxCode);

				if (lineCount == 1)
				{
					cashPaymentEvent.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, new PropertyObject(bankFeedRuleAllocationEntity.TaxInclusive));
				}
			}

			int? spendMoneyIdWithoutUpdatingNumber = null;
			if (cashPaymentEvent.IsNew)
			{
				var result = RunInNewStack(this.CompanyFile, cashPaymentEvent);

				if (result == null)
				{
					throw new InvalidOperationException("Spend Money container service returned no value");
				}

				var validationResults = result.ValidationResults.ToList();
				if (validationResults.Any(x => x.Severity == Severity.Error))
				{
					throw new HuxleyValidationException(validationResults);
				}

				spendMoneyIdWithoutUpdatingNumber = result.UpdatedCashPaymentId;
				insertedEventId = result.LastCreatedEventId;
			}
			else
			{
				var update = this.CashPaymentService.InsertItem(cashPaymentEvent);
				if (update != null)
				{
					spendMoneyIdWithoutUpdatingNumber = update.Id;
					insertedEventId = update.EventId;
				}
			}

			return spendMoneyIdWithoutUpdatingNumber;
		}
		/// <summary>
		/// Transactions that are not deposits get the EFT abbreviation from the language resources.
		/// For a deposit, the id is the first run of three or more digits in the display
		/// description, with leading zeros removed. A blank description, no such run, or more than
		/// eight digits after trimming gives null.
		/// </summary>
		private string GetEventId(IBankFeedAccount bankFeedAccount, ISAPIBankFeedTransaction bankFeedTransaction)
		{
			string finalEventId = null;
			var bankFeedTransactionType = new BankFeedTransactionTypeHelper().GetTransactionType(bankFeedTransaction.TransactionCode, bankFeedAccount);
			if (bankFeedTransactionType != BankFeedTransactionType.DepositTransaction)
			{
				finalEventId = Core.Languages.ElectronicFundsTransferAbbreviation;
			}
			else
			{
				if (!string.IsNullOrWhiteSpace(bankFeedTransaction.DescriptionDisplay))
				{
					// For example, "DEP 000123456" matches "000123456" and becomes "123456", while
					// "REF 12" has no three-digit run.
					var numberMatch = Regex.Match(bankFeedTransaction.DescriptionDisplay, @"\d{3,}");
					if (numberMatch.Success)
					{
						finalEventId = numberMatch.Groups[0].ToString().TrimStart('0');
						// A digit run such as "1234567890" trims to ten characters and is dropped
						// to null.
						finalEventId = finalEventId.Length > 8 ? null : finalEventId;
					}
				}
			}

			return finalEventId;
		}
	}
}
