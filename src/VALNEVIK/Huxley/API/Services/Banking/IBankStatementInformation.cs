namespace VALNEVIK.Huxley.API.Services.Banking
{
    /// <summary>
    /// The header information of a statement file.
    /// </summary>
    public interface IBankStatementInformation
    {
    }
}
