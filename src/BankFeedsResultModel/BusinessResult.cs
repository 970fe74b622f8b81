/*
 * Result type for bank transaction operations that holds either a success value or an
 * IBankTransactionOperationError, with IsSuccess fixed at construction. The generic class guards
 * each side: reading Success on a failure, or Error on a success, throws
 * InvalidOperationException. The non-generic BusinessResult is the Unit-valued case for operations
 * with no payload. It also supplies the static Success and Failure factories that code outside the
 * assembly needs, because the generic constructors are internal.
 */
using VALNEVIK.Huxley.API.BankFeeds;
using System;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.BankFeedsResultModel
{
    public class BusinessResult : BusinessResult<Unit>
    {
        public BusinessResult()
          : base(Unit.Unit)
        {
        }

        public BusinessResult(IBankTransactionOperationError error)
          : base(error)
        {
        }

        /// <summary>
        /// TPhantom only types the failure so it can flow into a result of any success type; no
        /// value of it is held.
        /// </summary>
        public static BusinessResult<TPhantom> Failure<TPhantom>(IBankTransactionOperationError error)
        {
            return new BusinessResult<TPhantom>(error);
        }

        public static BusinessResult<TSuccess> Success<TSuccess>(TSuccess success)
        {
            return new BusinessResult<TSuccess>(success);
        }

        public static BusinessResult Success()
        {
            return new BusinessResult();
        }
    }

    public class BusinessResult<TSuccess>
    {
        private readonly IBankTransactionOperationError _error;
        private readonly TSuccess _success;

        public bool IsSuccess { get; }

        public TSuccess Success
        {
            get
            {
                if (!IsSuccess)
                {
                    throw new InvalidOperationException("Cannot access Success when IsSuccess is false.");
                }

                return _success;
            }
        }

        public IBankTransactionOperationError Error
        {
            get
            {
                if (IsSuccess)
                {
                    throw new InvalidOperationException("Cannot access ErrorCode when IsSuccess is true.");
                }
                return _error;
            }
        }

        internal BusinessResult(TSuccess success)
        {
            IsSuccess = true;
            _success = success;
        }

        internal BusinessResult(IBankTransactionOperationError error)
        {
            IsSuccess = false;
            _error = error;
        }
    }
}
