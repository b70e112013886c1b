namespace Keysight.SA.Ccl.ConfigFile
{
    /// <summary>
    /// Sequences used when keys are mangled.
    /// </summary>
    internal static class KeyMangler
    {
        #region Constants and Fields

        /// <summary>
        /// Random sequence shared by all keys.
        /// </summary>
        internal static readonly System.Random GenericRandomSequence = new System.Random();

        #endregion
    }
}
