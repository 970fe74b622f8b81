// Stand-in for the host's product codes that services are registered for.
namespace VALNEVIK.Huxley.API.Configuration
{
    public enum ProductCode
    {
        All,
        Huxley,
        Standard,
        Service,
        Bundles,
        Core
    }
}
