// Stand-in for the host's base of application-wide services.
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.BusinessLayer.Framework.Core
{
    public abstract class ServiceBase
    {
        protected ServiceBase(IApplication application)
        {
            Application = application;
        }

        public IApplication Application { get; }
    }
}
