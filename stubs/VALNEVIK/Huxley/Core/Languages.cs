// Stand-in for the host's English resource strings.
namespace VALNEVIK.Huxley.Core
{
    public static class Languages
    {
        public static string ElectronicFundsTransferAbbreviation => "EFT";

        /// <summary>
        /// The memo of a reversal: {0} is the reversed event's id, {1} its date.
        /// </summary>
        public static string ReversalMemoText => "Reversal of {0} dated {1}";
    }
}
