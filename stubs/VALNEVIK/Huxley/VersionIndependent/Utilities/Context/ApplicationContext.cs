// Stand-in for the host's application context; this host is not a cloud server.
namespace VALNEVIK.Huxley.VersionIndependent.Utilities.Context
{
    public static class ApplicationContext
    {
        public static bool IsCloudServer => false;
    }
}
