// Stand-in for the host's validation result contract.
namespace VALNEVIK.Huxley.API.Core.Validation
{
    public interface IValidationResult
    {
        Severity Severity { get; set; }
    }
}
