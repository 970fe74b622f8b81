// Stand-in for the accounting engine's event property names.
namespace VALNEVIK.Huxley.API.Entities
{
    public static class EventPropertyKeys
    {
        public const string IsTaxInclusiveOnScreen = "IsTaxInclusiveOnScreen";
        public const string CreatedByScreen = "CreatedByScreen";
    }
}
