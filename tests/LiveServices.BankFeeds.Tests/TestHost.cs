/*
 * Drives the service host from tests by sending JSON requests through its string Call entry point
 * and exposing repositories and a company-bound adapter context.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using BankFeedsHost;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Factory;

namespace LiveServices.BankFeeds.Tests
{
    /// <summary>
    /// The example host over a fresh copy of its company data, with calls written as the host reads them.
    /// </summary>
    public class TestHost : ServiceHost
    {
        /// <summary>
        /// Both files resolve against the test output directory, so they must be copied there with
        /// the build.
        /// </summary>
        public TestHost() : base(Path.Combine(AppContext.BaseDirectory, "settings.json"), Path.Combine(AppContext.BaseDirectory, "company.json"))
        {
        }

        public JToken Send(string service, string method, params object[] args)
        {
            // Each argument must be JSON-serializable for JArray.FromObject.
            var answer = JObject.Parse(Call(new JObject { ["service"] = service, ["method"] = method, ["args"] = JArray.FromObject(args) }.ToString()));
            // An error member, when present, is returned instead of result.
            var value = answer["error"] ?? answer["result"];
            // JSON null becomes C# null, so callers can check for no value.
            return value.Type == JTokenType.Null ? null : value;
        }

        public T Repository<T>() => RepositoryFactoryManager.Instance.CreateRepository<T>();

        public IAdapterContext Context() => RepositoryFactoryManager.Instance.CreateAdapterContext(CompanyFile.Connection);
    }
}
