/*
 * Imports file content, given as a string, into an account chosen by id.
 */
namespace VALNEVIK.Huxley.API.Services.BankFeeds.Education
{
    public interface IBankFeedImportService
    {
        void Import(int accountId, string fileContent);
    }
}
