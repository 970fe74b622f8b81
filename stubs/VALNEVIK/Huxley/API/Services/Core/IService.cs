// Stand-in for the host's service contract.
namespace VALNEVIK.Huxley.API.Services.Core
{
    public interface IService
    {
    }
}
