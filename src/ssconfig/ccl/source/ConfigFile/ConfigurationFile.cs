namespace Keysight.SA.Ccl.ConfigFile
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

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

    /// <summary>
    /// The instrument's secure configuration file: values stored under <see cref="SecureStorageKey" />s,
    /// encrypted and bound to this computer, with a backup.
    /// </summary>
    public class ConfigurationFile : IFileMaintenace
    {
        #region Constants and Fields

        private static readonly Lazy<ConfigurationFile> _instance = new Lazy<ConfigurationFile>(() => new ConfigurationFile());

        private static readonly string FileFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Keysight", "X-Series Instrument");

        private readonly object _stateLock = new object();
        private readonly SortedDictionary<SecureStorageKey, string> _data = new SortedDictionary<SecureStorageKey, string>();
        private bool _isRead;

        #endregion

        #region Ctors

        private ConfigurationFile()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// The configuration file of this process.
        /// </summary>
        public static ConfigurationFile Instance
        {
            get
            {
                return _instance.Value;
            }
        }

        /// <summary>
        /// The pairs held.
        /// </summary>
        public IEnumerable<KeyValuePair<SecureStorageKey, string>> Data
        {
            get
            {
                lock (_stateLock)
                {
                    return _data.ToList();
                }
            }
        }

        /// <summary>
        /// The main file, then its backup.
        /// </summary>
        public IEnumerable<string> FileList
        {
            get
            {
                return new[] { Path.Combine(FileFolder, "XsaSysSecStData.dat"), Path.Combine(FileFolder, "XsaSysSecStData.bak") };
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Empties what is held, without touching the files.
        /// </summary>
        public void Clear()
        {
            lock (_stateLock)
            {
                _data.Clear();
                _isRead = true;
            }
        }

        /// <summary>
        /// Reads the files in <see cref="FileList" /> order; the first one read successfully supplies the data.
        /// </summary>
        /// <returns><c>true</c> when a file was read; <c>false</c>, and nothing held, when none was.</returns>
        public bool Refresh()
        {
            lock (_stateLock)
            {
                _data.Clear();
                _isRead = true;
                foreach (string fileName in FileList)
                {
                    List<ConfigDataEntry> entries;
                    if (FormatterBase.Read(fileName, out entries))
                    {
                        foreach (ConfigSSEntry entry in entries.OfType<ConfigSSEntry>())
                        {
                            _data[entry.Key] = entry.Value;
                        }

                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Sets a value, writes the files and reads them back.
        /// </summary>
        /// <param name="key">The key; one that is not valid is refused.</param>
        /// <param name="value">The value; <c>null</c> removes the key.</param>
        /// <returns><c>true</c> when the files read back give the value set.</returns>
        public bool SetValue(SecureStorageKey key, string value)
        {
            return SetValues(new[] { new KeyValuePair<SecureStorageKey, string>(key, value) });
        }

        /// <summary>
        /// Sets values, writes the files and reads them back.
        /// </summary>
        /// <param name="data">The keys and values; a key that is not valid refuses them all, a <c>null</c> value removes its key.</param>
        /// <returns><c>true</c> when the files read back give the values set.</returns>
        public bool SetValues(IEnumerable<KeyValuePair<SecureStorageKey, string>> data)
        {
            List<KeyValuePair<SecureStorageKey, string>> pairs = data.ToList();
            if (pairs.Any(pair => !pair.Key.IsValid))
            {
                return false;
            }

            lock (_stateLock)
            {
                ReadOnce();
                foreach (KeyValuePair<SecureStorageKey, string> pair in pairs)
                {
                    if (pair.Value == null)
                    {
                        _data.Remove(pair.Key);
                    }
                    else
                    {
                        _data[pair.Key] = pair.Value;
                    }
                }

                List<ConfigDataEntry> entries = _data.Select(pair => (ConfigDataEntry)new ConfigSSEntry(pair.Key, pair.Value)).ToList();
                Directory.CreateDirectory(FileFolder);
                FormatterBase.CreateFormatter(FormatterBase.CurrentFormatterVersion).Write(FileList.First(), entries);
                FormatterBase.CreateFormatter(FormatterBase.CurrentFormatterBackupVersion).Write(FileList.Last(), entries);

                Refresh();
                string readValue;
                return pairs.All(pair => _data.TryGetValue(pair.Key, out readValue) ? readValue == pair.Value : pair.Value == null);
            }
        }

        /// <summary>
        /// Gets the value held for a key, reading the files on first use.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value; <c>null</c> when the key is absent.</param>
        /// <returns><c>true</c> when the key is held.</returns>
        public bool TryGetValue(SecureStorageKey key, out string value)
        {
            lock (_stateLock)
            {
                ReadOnce();
                return _data.TryGetValue(key, out value);
            }
        }

        private void ReadOnce()
        {
            if (!_isRead)
            {
                Refresh();
            }
        }

        #endregion
    }
}
