// Stand-in for the accounting engine's tax code service over the company file's tax codes.
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Entities
{
    [RegisterProfiledType(typeof(ITaxCodeService))]
    public class TaxCodeService : Service, ITaxCodeService
    {
        public TaxCodeService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        public ITaxCode GetItemById(int id)
        {
            return CompanyFile.Connection.Database.Find<TaxCodeEntity>(id);
        }

        public IEnumerable<ITaxCode> GetMultipleItemsById(IEnumerable<int> ids)
        {
            return GetAllItems().Where(taxCode => ids.Contains(taxCode.Id)).ToList();
        }

        public IEnumerable<ITaxCode> GetAllItems()
        {
            return CompanyFile.Connection.Database.Rows<TaxCodeEntity>();
        }
    }
}
