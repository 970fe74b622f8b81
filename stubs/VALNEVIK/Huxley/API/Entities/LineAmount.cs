// Stand-in for the accounting engine's line amount value.
namespace VALNEVIK.Huxley.API.Entities
{
    public class LineAmount
    {
        public decimal Value { get; set; }

        public static implicit operator LineAmount(decimal? value)
        {
            return new LineAmount { Value = value.GetValueOrDefault() };
        }
    }
}
