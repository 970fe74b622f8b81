// Stand-in for the host's compliance regions that services are registered for.
namespace VALNEVIK.Huxley.API.Configuration
{
    public enum ComplianceRegion
    {
        Default,
        All,
        Global,
        Service,
        International,
        Australia,
        NZ
    }
}
