// Stand-in for the host's service registration attribute; the stand-in host does not filter by product or region.
using System;
using VALNEVIK.Huxley.API.Configuration;

namespace VALNEVIK.Huxley.BusinessLayer.Framework.Core
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RegisterProfiledTypeAttribute : Attribute
    {
        public RegisterProfiledTypeAttribute(Type contract) : this(contract, ProductCode.All, ComplianceRegion.All)
        {
        }

        public RegisterProfiledTypeAttribute(Type contract, ProductCode productCode, ComplianceRegion complianceRegion)
        {
            Contract = contract;
        }

        public Type Contract { get; }
    }
}
