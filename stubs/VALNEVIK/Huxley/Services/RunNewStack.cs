// Stand-in for the host's call of a service method on a fresh service stack.
using System;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.Services
{
    public static class RunNewStack
    {
        public static T Execute<T>(string serviceMethodName, ICompanyFile companyFile, object argument, bool newTransaction)
        {
            throw new NotImplementedException(serviceMethodName);
        }
    }
}
