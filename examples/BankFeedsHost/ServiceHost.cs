/*
 * Turns one JSON call line into a reflective call on a service, and turns the result, any ref or
 * out arguments, or any exception back into one JSON line. Call finds the contract interface by
 * name among the public types of the loaded LiveServices and Huxley assemblies, and picks an
 * overload by argument count. It converts each argument with a serializer that can also fill
 * interface-typed parameters. It then has the application create the service for the company file
 * and invokes the method. An exception at any step is caught and answered as an error object, not
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Factory;

namespace BankFeedsHost
{
    /// <summary>
    /// The host's part: it opens a company file and calls the services it is asked for, as the product's host does.
    /// </summary>
    public class ServiceHost
    {
        /// <summary>
        /// Reference loops are ignored so that object graphs with back references still serialize,
        /// and enums are written as their names.
        /// </summary>
        private static readonly JsonSerializerSettings OutputSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Converters = { new Newtonsoft.Json.Converters.StringEnumConverter() }
        };

        /// <summary>
        /// Arguments are read through InterfaceArgumentConverter, so an interface-typed parameter
        /// is filled with its one public implementation or with a JSON proxy.
        /// </summary>
        private readonly JsonSerializer _argumentSerializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            Converters = { new InterfaceArgumentConverter() }
        });

        public ServiceHost(string settingsFile, string dataFile)
        {
            Application = new Application(settingsFile);
            CompanyFile = new CompanyFile(Application, dataFile);
        }

        public IApplication Application { get; }

        public ICompanyFile CompanyFile { get; }

        /// <summary>
        /// Calls {"service": contract name, "method": name, "args": [...]} and answers {"result": ...}, with any out
        /// arguments by name, or {"error": {"type", "code", "message", "validationResults"}}.
        /// </summary>
        public string Call(string line)
        {
            try
            {
                var call = JObject.Parse(line);
                var contract = FindContract((string)call["service"]);
                // A missing args member counts as no arguments.
                var arguments = ((JArray)call["args"] ?? new JArray()).ToList();
                // Candidates come from the contract and from every interface it inherits. A method
                // fits when it has at least as many parameters as there are arguments, and no more
                // required ones than that. The fit with the fewest parameters wins. Example: with
                // two arguments, (int, int) beats (int, int, bool = false).
                var method = contract.GetInterfaces().Prepend(contract).SelectMany(type => type.GetMethods())
                    .Where(m => m.Name == (string)call["method"])
                    .Where(m => m.GetParameters().Length >= arguments.Count && m.GetParameters().Count(p => !p.IsOptional) <= arguments.Count)
                    .OrderBy(m => m.GetParameters().Length)
                    .FirstOrDefault() ?? throw new MissingMethodException(contract.Name, (string)call["method"]);

                // The service is made by calling the application's generic CreateService with the
                // contract as its type argument and the company file as its argument.
                var service = typeof(IApplication).GetMethod(nameof(IApplication.CreateService)).MakeGenericMethod(contract)
                    .Invoke(Application, new object[] { CompanyFile });
                var parameters = method.GetParameters();
                // Arguments map by position, and a ref parameter is read as its element type. An
                // out parameter, or one past the given arguments, gets its default value or null.
                // Example: for (int id, out string name) with one argument, values becomes [id,
                // null].
                var values = parameters.Select((p, i) => i < arguments.Count && !p.IsOut
                    ? arguments[i].ToObject(p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType, _argumentSerializer)
                    : p.HasDefaultValue ? p.DefaultValue : null).ToArray();

                var answer = new JObject { ["result"] = ToJson(Invoke(method, service, values)) };
                // After the call, values holds what the method wrote to its ref and out
                // parameters, so each one is added under its parameter name.
                foreach (var p in parameters.Where(p => p.ParameterType.IsByRef))
                {
                    answer[p.Name] = ToJson(values[p.Position]);
                }

                return answer.ToString(Formatting.None);
            }
            catch (Exception ex)
            {
                return new JObject { ["error"] = Describe(ex) }.ToString(Formatting.None);
            }
        }

        private static object Invoke(MethodInfo method, object service, object[] values)
        {
            try
            {
                var result = method.Invoke(service, values);
                // Sequences other than strings are enumerated into a list here, so a deferred
                // query runs inside this try and not later during serialization.
                return result is System.Collections.IEnumerable sequence && !(result is string) ? sequence.Cast<object>().ToList() : result;
            }
            catch (TargetInvocationException ex)
            {
                // Rethrowing the inner exception lets Describe report the service's own exception
                // type, code and message instead of the reflection wrapper. The throw after it is
                // never reached, because Throw always throws.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        private static Type FindContract(string name)
        {
            var contracts = LoadedTypes().Where(type => type.IsInterface && (type.FullName == name || type.Name == name)).Distinct().ToList();
            // An exact full-name match always wins. A short name shared by several interfaces is
            // refused, with their full names listed. No match at all is refused as unknown.
            if (contracts.Count > 1 && contracts.All(type => type.FullName != name))
            {
                throw new ArgumentException("Ambiguous contract name " + name + "; use one of " + string.Join(", ", contracts.Select(t => t.FullName)));
            }

            return contracts.FirstOrDefault(type => type.FullName == name) ?? contracts.SingleOrDefault()
                ?? throw new ArgumentException("Unknown contract " + name);
        }

        private static readonly Lazy<List<Type>> PublicTypes = new Lazy<List<Type>>(() =>
        {
            // Referring to RepositoryFactoryManager loads its assembly, so that assembly is among
            // those listed below.
            typeof(RepositoryFactoryManager).Assembly.GetTypes();
            // Only public types from assemblies whose names start with LiveServices or Huxley are
            // kept. The list is built once, on first use, and is shared by FindContract and the
            // argument converter.
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name.StartsWith("LiveServices") || a.GetName().Name.StartsWith("Huxley"))
                .SelectMany(a => a.GetTypes()).Where(t => t.IsPublic).ToList();
        });

        /// <summary>
        /// The public types of the services' and stand-ins' assemblies, read once.
        /// </summary>
        internal static IEnumerable<Type> LoadedTypes()
        {
            return PublicTypes.Value;
        }

        private static JToken ToJson(object value)
        {
            // Null is turned into a JSON null token directly instead of being passed to
            // FromObject.
            return value == null ? JValue.CreateNull() : JToken.FromObject(value, JsonSerializer.Create(OutputSettings));
        }

        private static JObject Describe(Exception ex)
        {
            // Code and ValidationResults are looked up by reflection, so any exception type that
            // has such properties reports them, as HuxleyLiveServicesException does with Code.
            // Other exceptions report null for both.
            return new JObject
            {
                ["type"] = ex.GetType().FullName,
                ["code"] = ToJson(ex.GetType().GetProperty("Code")?.GetValue(ex)),
                ["message"] = ex.Message,
                ["validationResults"] = ToJson(ex.GetType().GetProperty("ValidationResults")?.GetValue(ex))
            };
        }
    }
}
