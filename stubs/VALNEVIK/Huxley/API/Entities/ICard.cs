// Stand-in for the accounting engine's card (contact) contract.
namespace VALNEVIK.Huxley.API.Entities
{
    public interface ICard
    {
        int Id { get; }
        bool IsIndividual { get; }
        string Name { get; }
        string Name2 { get; }
        string CompanyName { get; }
        string ShippingAddress { get; }
    }
}
