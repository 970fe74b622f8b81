// Stand-in for the accounting engine's account service.
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.API.Services.Entities
{
    public interface IAccountService
    {
        IAccount GetItemById(int id);
    }
}
