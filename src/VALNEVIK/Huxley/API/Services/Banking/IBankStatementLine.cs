using System;

namespace VALNEVIK.Huxley.API.Services.Banking
{
    /// <summary>
    /// One line of a statement file, read by the caller.
    /// </summary>
    public interface IBankStatementLine
    {
        DateTime Date { get; }
        decimal Amount { get; }
        bool IsCredit { get; }
        string Reference { get; }
        string Description { get; }
        string Payee { get; }
    }
}
