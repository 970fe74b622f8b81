// Stand-in for the accounting engine's card (contact) row.
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.BusinessLayer.ValueObjects;
using VALNEVIK.Huxley.Data.InMemory;

namespace VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses
{
    public class CardEntity : ICustomer, IRow
    {
        public int RecordId { get; set; }
        public int Id => RecordId;

        /// <summary>
        /// A CardType value.
        /// </summary>
        public int CardType { get; set; }

        public bool IsIndividual { get; set; }

        /// <summary>
        /// The surname of an individual.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The first name of an individual.
        /// </summary>
        public string Name2 { get; set; }

        public string CompanyName { get; set; }
        public string ShippingAddress { get; set; }
        public PaymentDetailsVO PaymentDetails { get; set; }

        object ICustomer.PaymentDetails => PaymentDetails;
        int IRow.RowId { get => RecordId; set => RecordId = value; }
    }
}
