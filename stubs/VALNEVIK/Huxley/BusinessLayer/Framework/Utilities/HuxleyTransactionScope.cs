// Stand-in for the host's transaction scope over the company file's database.
using System;
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.BusinessLayer.Framework.Utilities
{
    public class HuxleyTransactionScope : IDisposable
    {
        private readonly CompanyFileConnection _connection;
        private bool _completed;

        public HuxleyTransactionScope(ISAPIConnection connection)
        {
            _connection = connection as CompanyFileConnection;
            _connection?.Database.BeginScope();
        }

        public void Complete()
        {
            _completed = true;
        }

        public void Dispose()
        {
            _connection?.Database.EndScope(_completed);
        }
    }
}
