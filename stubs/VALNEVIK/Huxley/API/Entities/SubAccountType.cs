// Stand-in for the accounting engine's account sub-types.
namespace VALNEVIK.Huxley.API.Entities
{
    public enum SubAccountType
    {
        Other,
        Bank,
        CreditCard
    }
}
