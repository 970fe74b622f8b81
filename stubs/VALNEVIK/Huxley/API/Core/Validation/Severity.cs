// Stand-in for the host's validation severities.
namespace VALNEVIK.Huxley.API.Core.Validation
{
    public enum Severity
    {
        Error,
        Warning,
        Validation,
        Success
    }
}
