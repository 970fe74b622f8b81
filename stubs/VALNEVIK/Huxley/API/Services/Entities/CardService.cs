// Stand-in for the accounting engine's card (contact) service over the company file's cards.
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Entities
{
    [RegisterProfiledType(typeof(ICardService))]
    public class CardService : Service, ICardService
    {
        public CardService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        public ICard GetItemById(int id)
        {
            return CompanyFile.Connection.Database.Find<CardEntity>(id);
        }

        public IEnumerable<ICard> GetMultipleItemsById(IEnumerable<int> ids)
        {
            return CompanyFile.Connection.Database.Rows<CardEntity>().Where(card => ids.Contains(card.Id)).ToList();
        }
    }
}
