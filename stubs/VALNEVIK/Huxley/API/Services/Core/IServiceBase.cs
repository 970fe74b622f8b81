// Stand-in for the host's base service contract.
namespace VALNEVIK.Huxley.API.Services.Core
{
    public interface IServiceBase
    {
    }
}
