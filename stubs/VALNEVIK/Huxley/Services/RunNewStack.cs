// Stand-in for the host's call of a service method on a fresh service stack.
using System;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.Services.Accounting;
using VALNEVIK.Huxley.Services.Accounting.EventManagement.CashPaymentService;
using VALNEVIK.Huxley.Services.Accounting.EventManagement.CashReceiptService;

namespace VALNEVIK.Huxley.Services
{
    /// <summary>
    /// Saves a receive or spend money through its service and hands back what the save reported.
    /// </summary>
    public static class RunNewStack
    {
        public static T Execute<T>(string serviceMethodName, ICompanyFile companyFile, object argument, bool newTransaction)
        {
            switch (serviceMethodName)
            {
                case "InvokeReceiveMoneyService":
                    var cashReceiptEvent = (CashReceiptEvent)argument;
                    var receiveResults = ((Accounting.CashReceiptService)companyFile.Application.CreateService<ICashReceiptService>(companyFile)).Process(cashReceiptEvent);
                    return (T)(object)new ReceiveMoneyProcessReturn
                    {
                        ValidationResults = receiveResults,
                        UpdatedCashReceiptId = cashReceiptEvent.IsNew ? (int?)null : cashReceiptEvent.Id,
                        LastCreatedEventId = cashReceiptEvent.EventId
                    };
                case "InvokeSpendMoneyService":
                    var cashPaymentEvent = (CashPaymentEvent)argument;
                    var spendResults = ((Accounting.CashPaymentService)companyFile.Application.CreateService<ICashPaymentService>(companyFile)).Process(cashPaymentEvent);
                    return (T)(object)new SpendMoneyProcessReturn
                    {
                        ValidationResults = spendResults,
                        UpdatedCashPaymentId = cashPaymentEvent.IsNew ? (int?)null : cashPaymentEvent.Id,
                        LastCreatedEventId = cashPaymentEvent.EventId
                    };
                default:
                    throw new NotImplementedException(serviceMethodName);
            }
        }
    }
}
