namespace Keysight.SA.Ccl.ConfigFile
{
    /// <summary>
    /// Parts of the mangled keys.
    /// </summary>
    internal static class MangledKeyConstants
    {
        #region Constants and Fields

        /// <summary>
        /// High part of key 8.
        /// </summary>
        internal const string Key8_HI = "<key8-hi-placeholder>";

        /// <summary>
        /// Block part of key 8.
        /// </summary>
        internal const string Key8_BF = "<key8-bf-placeholder>";

        #endregion
    }
}
