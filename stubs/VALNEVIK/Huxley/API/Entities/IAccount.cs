// Stand-in for the accounting engine's account contract.
namespace VALNEVIK.Huxley.API.Entities
{
    public interface IAccount
    {
        int Id { get; }
        string AccountName { get; }
        SubAccountType SubType { get; }
        BankingDetails BankingDetails { get; }
    }
}
