namespace GalvaNor.Common
{
    public static class DeployData
    {
        /// <summary>
        /// Key of the lock flag (bool) in the deploy data.
        /// </summary>
        public const string INTERFERE = "interfere";
    }
}
