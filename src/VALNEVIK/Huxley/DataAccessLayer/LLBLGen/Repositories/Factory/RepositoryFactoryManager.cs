/*
 * Serves repositories from a fixed table that maps each repository interface to a factory
 * delegate, and passes adapter-context creation on to AdapterContextFactory. Callers can use the
 * shared Instance or construct their own, because the table is static and no per-instance state
 * exists.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Factory
{
    public class RepositoryFactoryManager : IRepositoryFactoryManager
    {
        /// <summary>
        /// Each delegate builds a new repository on every call, so callers never share repository
        /// objects. To add a repository type, add an entry here.
        /// </summary>
        private static readonly Dictionary<Type, Func<object>> Repositories = new Dictionary<Type, Func<object>>
        {
            { typeof(IBankRepository), () => new BankRepository() },
            { typeof(IBankFeedAccountRepository), () => new BankFeedAccountRepository() },
            { typeof(IBankFeedsRepository), () => new BankFeedsRepository() },
            { typeof(IBankFeedRuleRepository), () => new BankFeedRuleRepository() },
            { typeof(IJournalRepository), () => new JournalRepository() },
            { typeof(IMatchTransactionRepository), () => new MatchTransactionRepository() }
        };

        public static IRepositoryFactoryManager Instance { get; } = new RepositoryFactoryManager();

        public T CreateRepository<T>()
        {
            // A type without an entry makes the dictionary indexer throw KeyNotFoundException. The
            // cast succeeds only when T is the interface used as the key.
            return (T)Repositories[typeof(T)]();
        }

        public IAdapterContext CreateAdapterContext(CompanyFileConnection connection)
        {
            return AdapterContextFactory.CreateAdapterContext(connection);
        }
    }
}
