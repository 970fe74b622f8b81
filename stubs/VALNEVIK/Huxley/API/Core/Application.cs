// Stand-in for the host application: settings from a file, services found by their [RegisterProfiledType].
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

namespace VALNEVIK.Huxley.API.Core
{
    public class Application : IApplication
    {
        private static readonly ConcurrentDictionary<Type, Type> ServiceTypes = new ConcurrentDictionary<Type, Type>();

        public Application(string settingsFile)
        {
            ConfigurationSettings = JsonConvert.DeserializeObject<HuxleyConfigurationSettings>(File.ReadAllText(settingsFile));
        }

        public IHuxleyConfigurationSettings ConfigurationSettings { get; }

        public Version Version { get; } = new Version(2026, 12, 0, 0);

        public T CreateService<T>(ICompanyFile companyFile)
        {
            return (T)Activator.CreateInstance(RegisteredType(typeof(T)), companyFile);
        }

        /// <summary>
        /// The class marked [RegisterProfiledType] for the contract.
        /// </summary>
        internal static Type RegisteredType(Type contract)
        {
            return ServiceTypes.GetOrAdd(contract, _ => RegisteredTypes()
                .FirstOrDefault(type => type.GetCustomAttributes<RegisterProfiledTypeAttribute>().Any(a => a.Contract == contract))
                ?? throw new InvalidOperationException("No service is registered for " + contract.FullName));
        }

        internal static IEnumerable<Type> RegisteredTypes()
        {
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadableTypes).Where(type => type.IsDefined(typeof(RegisterProfiledTypeAttribute)));
        }

        private static Type[] LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(type => type != null).ToArray();
            }
        }
    }
}
