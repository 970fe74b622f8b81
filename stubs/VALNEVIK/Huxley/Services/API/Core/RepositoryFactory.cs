// Stand-in for the host's repository factory: the repository for an entity type is the class registered for it.
using System;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.Services.API.Core
{
    public class RepositoryFactory
    {
        public object GetRepository<T>()
        {
            return Activator.CreateInstance(Application.RegisteredType(typeof(T)));
        }
    }
}
