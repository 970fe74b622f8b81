// Stand-in for the accounting engine's default account settings.
namespace VALNEVIK.Huxley.API.Core
{
    public enum DefaultAccountSettingType
    {
        AccountsReceivable,
        PurchasesBank,
        PrepaidExpense,
        UndepositedReceipt
    }
}
