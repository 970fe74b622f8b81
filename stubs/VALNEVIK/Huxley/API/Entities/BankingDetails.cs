// Stand-in for the accounting engine's banking details of an account.
namespace VALNEVIK.Huxley.API.Entities
{
    public class BankingDetails
    {
        public bool CreateBankFile { get; set; }
        public BankDetails BankDetails { get; set; } = new BankDetails();
    }

    public class BankDetails
    {
        public string AccountName { get; set; }
        public string ABAAccountNumber { get; set; }
        public string AccountNumber { get; set; }
        public string BankNumber { get; set; }
    }
}
