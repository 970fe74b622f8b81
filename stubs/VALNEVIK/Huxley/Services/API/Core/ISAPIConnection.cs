// Stand-in for the host's database connection contract.
namespace VALNEVIK.Huxley.Services.API.Core
{
    public interface ISAPIConnection
    {
    }
}
