// Stand-in for the host's endpoint attribute; the stand-in host publishes no endpoints.
using System;

namespace VALNEVIK.Huxley.BusinessLayer.Framework.Core
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class EndpointContractAttribute : Attribute
    {
        public EndpointContractAttribute(Type contract)
        {
        }
    }
}
