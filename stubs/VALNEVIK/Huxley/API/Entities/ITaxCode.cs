// Stand-in for the accounting engine's tax code contract.
using System.Collections.Generic;

namespace VALNEVIK.Huxley.API.Entities
{
    public interface ITaxCode
    {
        int Id { get; }
        string Code { get; }
        TaxCodeType CodeType { get; }
        decimal Rate { get; }
        IEnumerable<ITaxCode> ChildrenCalculationCollection { get; }
    }
}
