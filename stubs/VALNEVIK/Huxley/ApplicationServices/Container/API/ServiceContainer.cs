// Stand-in for the host's dependency container: it resolves the instances registered in it, or null.
using System;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public class ServiceContainer
    {
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public void Register<T>(T instance)
        {
            _instances[typeof(T)] = instance;
        }

        public T Resolve<T>()
        {
            return _instances.TryGetValue(typeof(T), out var instance) ? (T)instance : default(T);
        }
    }
}
