// Stand-in for the accounting engine's card (contact) types.
namespace VALNEVIK.Huxley.API.Enums
{
    public enum CardType
    {
        Customer = 1,
        Supplier = 2
    }
}
