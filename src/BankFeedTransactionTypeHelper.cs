using VALNEVIK.Huxley.API.BankFeeds;
using System;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
	/// <summary>
	/// Maps numeric bank transaction codes to deposit, withdrawal or transfer. The code ranges
	/// differ between the AUD and the non-AUD formats.
	/// </summary>
	public class BankFeedTransactionTypeHelper
	{
		/// <summary>
		/// Get the transaction type based on the input transaction code.The transaction code used for the transaction type is defined based on the specific country format files. 
		/// Please refer spec MQBF-465 for the consolidated mapping between transaction code and transaction type.
		/// </summary>
		/// <param name="transactionCode">Transaction Code to be converted to the categorised transaction type</param>
		/// <param name="isCurrencyAud">true if currency is AUD, else false</param>
		/// <returns>The transaction type that corresponding to the input transaction code</returns>
		public BankFeedTransactionType GetTransactionType(int? transactionCode, bool isCurrencyAud)
		{
			if (transactionCode.HasValue)
			{
				// Non-AUD examples: 0 and 4 to 9 are deposits, 1 to 3 and 10 to 49 are
				// withdrawals, and 50 to 89 are transfers. A negative code is a withdrawal, and 90
				// or above gives NotSet.
				int code = transactionCode.Value;
				if (!isCurrencyAud)
				{
					if (code == 0 || (code >= 4 && code <= 9))
					{
						return BankFeedTransactionType.DepositTransaction;
					}
					if (code <= 49)
					{
						return BankFeedTransactionType.WithdrawalTransaction;
					}
					if (code <= 89)
					{
						return BankFeedTransactionType.TransferTransaction;
					}
				}
				else
				{
					// AUD examples: 1 is a deposit, 0 and 2 to 9 are withdrawals, and 10 to 14 are
					// transfers. A negative code is a withdrawal, and 15 or above gives NotSet.
					if (code == 1)
					{
						return BankFeedTransactionType.DepositTransaction;
					}
					if (code <= 9)
					{
						return BankFeedTransactionType.WithdrawalTransaction;
					}
					if (code <= 14)
					{
						return BankFeedTransactionType.TransferTransaction;
					}
				}
			}
			// Also reached for a null code.
			return BankFeedTransactionType.NotSet;
		}

		/// <summary>
		/// Get the transaction type based on transation code in csv format
		/// </summary>
		/// <param name="transactionCode"></param>
		/// <param name="bankFeedAccount"></param>
		/// <returns></returns>
		public BankFeedTransactionType GetTransactionType(int? transactionCode, IBankFeedAccount bankFeedAccount)
		{
			// The account is treated as AUD unless its currency is NZD or its country is NZ, both
			// compared case-insensitively. A missing currency or country therefore counts as AUD.
			bool isCurrencyAud = string.Compare(bankFeedAccount.BankCurrencyCode, "NZD", StringComparison.OrdinalIgnoreCase) != 0 && string.Compare(bankFeedAccount.CountryCode, "NZ", StringComparison.OrdinalIgnoreCase) != 0;
			return GetTransactionType(transactionCode, isCurrencyAud);
		}
	}
}
