// Stand-in for the ORM's entity base: the key the in-memory database stores a row under.
namespace VALNEVIK.Huxley.Data.InMemory
{
    public interface IRow
    {
        int RowId { get; set; }
    }
}
