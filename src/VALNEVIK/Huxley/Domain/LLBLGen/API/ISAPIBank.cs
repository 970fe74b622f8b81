/*
 * Defines the bank record's contract, where the identifier can be read but not set.
 */
namespace VALNEVIK.Huxley.Domain.LLBLGen.API
{
    public interface ISAPIBank
    {
        int Id { get; }
        string Code { get; set; }
        string Name { get; set; }
        bool IsActive { get; set; }
    }
}
