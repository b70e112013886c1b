namespace Keysight.SA.Ccl.ConfigFile
{
    internal enum ConfigDataType
    {
        Unknown,
        SsKeyStringValue
    }

    internal enum FileFormatVersion
    {
        Unknown = 0,
        Version1 = 1,
        Version1Bak = 2,
    }

    /// <summary>
    /// Definition of types of headers we know about
    /// </summary>
    internal enum HeaderTypeEnum
    {
        Unknown = 0,
        CpuHddMac = 1
    }

    /// <summary>
    /// Describes the fields within SecureStorage that we support.
    /// </summary>
    public enum SecureStorageFieldKey
    {
        /// <summary>
        /// We don't understand the SecureStorageFieldKey.
        /// </summary>
        Unknown,

        /// <summary>
        /// SecureStorage field key for Model Number.
        /// </summary>
        ModelNumber,

        /// <summary>
        /// SecureStorage field key for Serial Number.
        /// </summary>
        SerialNumber,

        /// <summary>
        /// SecureStorage field key for Mfg Model (x01 instead of xA0).
        /// </summary>
        MfgModel
    };

    /// <summary>
    /// Define the scopes of SecureStorage fields.
    /// </summary>
    public enum SecureStorageFieldScope
    {
        /// <summary>
        /// Scope of field is not known.
        /// </summary>
        Unknown,

        /// <summary>
        /// Instrument scope
        /// </summary>
        Instrument,

        /// <summary>
        /// Product family scope
        /// </summary>
        ProductFamily,

        /// <summary>
        /// Process configuration scope
        /// </summary>
        ProcessConfiguration,
    }
}
