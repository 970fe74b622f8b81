namespace VALNEVIK.Huxley.Utilities.Context
{
    public static class IdExtension
    {
        /// <summary>
        /// An entity that has not been saved yet has no id.
        /// </summary>
        public static bool IsNew(this int id)
        {
            return id <= 0;
        }
    }
}
