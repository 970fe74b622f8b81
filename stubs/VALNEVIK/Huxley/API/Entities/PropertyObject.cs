// Stand-in for the accounting engine's event property value.
namespace VALNEVIK.Huxley.API.Entities
{
    public class PropertyObject
    {
        public PropertyObject(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}
