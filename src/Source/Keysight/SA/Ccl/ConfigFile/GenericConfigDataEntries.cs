using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Keysight.SA.Ccl.Common;

namespace Keysight.SA.Ccl.ConfigFile
{
    #region base
    /// <summary>
    /// Represents a fields to put into a configuration data file.
    /// </summary>
    internal abstract class ConfigDataEntry : IComparable<ConfigDataEntry>
    {
        /// <summary>
        /// Gets the type of the key stored in the data.
        /// </summary>
        /// <value>The type of the field.</value>
        public ConfigDataType DataType { get; private set; }

        /// <summary>
        /// Gets whether the entry holds valid data.
        /// </summary>
        /// <value>True if the entry is valid, false otherwise.</value>
        public bool IsValid { get; protected set; }

        /// <summary>
        /// Initializes a field of a given data type.
        /// </summary>
        /// <param name="dataType">Type of the data.</param>
        public ConfigDataEntry(ConfigDataType dataType)
        {
            // Entries built from values start valid. Derived constructors may clear IsValid
            // afterwards, as ConfigSSEntry does for an invalid key.
            DataType = dataType;
            IsValid = true;
        }

        /// <summary>
        /// Initializes a field with a given datatype and data stored.
        /// </summary>
        /// <param name="dataType">Type of the datum.</param>
        /// <param name="data">The data. Can be null.</param>
        public ConfigDataEntry(ConfigDataType dataType, byte[] data)
        {
            DataType = dataType;
            // BytesToEntry is virtual and runs inside this base constructor, before derived
            // constructor bodies. Overrides must not rely on state set there;
            // ConfigDataUnknownEntry's RawDataType is still 0 during this call.
            IsValid = BytesToEntry(data);
        }

        #region Public methods
        /// <summary>
        /// Tries to create a file entry with an integer data type and data. If there is 
        /// the data will be decoded into an appropriate entry.
        /// </summary>
        /// <param name="dataTypeAsInt">Integer data type.</param>
        /// <param name="data">Data. Can be null.</param>
        /// <param name="entry">Output file field entry.</param>
        /// <returns>True if data type is valid, false otherwise.</returns>
        /// <remarks>
        /// This method always creates a file field entry. If the data type is not valid
        /// it defaults to <see cref="ConfigDataType.Unknown"/>. Likewise, if data cannot
        /// be decoded as a known type, the entry defaults to 'unknown'. This function
        /// returns true if both tests pass.
        /// </remarks>
        public static bool TryCreateEntry(int dataTypeAsInt, byte[] data, out ConfigDataEntry entry)
        {
            // The entry is null only in the default branch. An unrecognized int still yields a
            // ConfigDataUnknownEntry, whose raw bytes can be written back, even though the method
            // then returns false.
            ConfigDataType dataType = ToDataType(dataTypeAsInt);
            entry = null;
            bool validEntry = false;
            switch (dataType)
            {
                case ConfigDataType.Unknown:
                    entry = new ConfigDataUnknownEntry(dataTypeAsInt, data);
                    validEntry = entry.IsValid;
                    break;
                case ConfigDataType.SsKeyStringValue:
                    entry = new ConfigSSEntry(data);
                    validEntry = entry.IsValid;
                    break;
                default:
                    // Reached for a ConfigDataType value that exists but has no case here, so
                    // entry stays null.
                    DiagUtils.ReportError("Cannot create data field", $"Unknown data type {dataType}. Please update code!");
                    break;
            }

            return validEntry;
        }
        /// <summary>
        /// Converts an integer to an entry type.
        /// </summary>
        /// <param name="typeAsInt">Integer type.</param>
        /// <returns>The entry type if successful, <see cref="ConfigDataType.Unknown"/> if unknown.</returns>
        public static ConfigDataType ToDataType(int typeAsInt)
        {
            // Linear scan. Any int not defined in ConfigDataType maps to Unknown.
            foreach (ConfigDataType value in Enum.GetValues(typeof(ConfigDataType)))
            {
                if ((int)value == typeAsInt)
                {
                    return value;
                }
            }

            return ConfigDataType.Unknown;
        }
        /// <summary>
        /// Compares the current instance with another instance of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <returns>
        /// A value that indicates the relative order of the objects being compared. The return value
        /// has these meanings: 
        /// <list type="table">
        /// <listheader>
        ///     <term>Value</term>
        ///     <description>Meaning</description>
        /// </listheader>
        /// <item>
        ///     <term>Less than zero</term>
        ///     <description>This object is less than the other parameter.</description>
        /// </item>
        /// <item>
        ///     <term>Zero</term>
        ///     <description>This object is equal to other.</description>
        /// </item>
        /// <item>
        ///     <term>Greater than zero</term>
        ///     <description>This object is greater than other.</description>
        /// </item>
        /// </list>
        /// </returns>
        public int CompareTo(ConfigDataEntry other)
        {
            // Orders by DataType, then IsValid, then subclass data. other must not be null.
            // CompareDataTo runs only when both DataTypes match, and this lets overrides cast
            // other to their own type.
            int compare = 0;

            compare = this.DataType.CompareTo(other.DataType);
            if (compare != 0)
            {
                return compare;
            }

            // bool ordering puts false before true, so invalid entries sort ahead of valid ones of
            // the same type.
            compare = this.IsValid.CompareTo(other.IsValid);
            if (compare != 0)
            {
                return compare;
            }

            compare = CompareDataTo(other);
            if (compare != 0)
            {
                return compare;
            }

            return compare;
        }

        /// <summary>
        /// Returns a string describing the key.
        /// </summary>
        /// <returns>A string representation of this instance.</returns>
        public override string ToString()
        {
            return $"{DataType}: Valid={(IsValid ? "Y" : "N")}, {EntryToString()}";
        }
        #endregion

        #region Abstract methods
        /// <summary>
        /// Returns an encoded byte array of the entry.
        /// </summary>
        /// <returns>Bytes stream to write to a file stream.</returns>
        public abstract Byte[] EntryToBytes();
        /// <summary>
        /// Creates an entry from a byte stream of data.
        /// </summary>
        /// <param name="data">Bytes read from a file stream.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public abstract bool BytesToEntry(Byte[] data);
        /// <summary>
        /// Returns a string representation of the entry.
        /// </summary>
        /// <returns>The string data.</returns>
        public abstract string EntryToString();
        /// <summary>
        /// Compare data values
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>
        /// A value that indicates the relative order of the objects being compared. The return value
        /// has these meanings: 
        /// <list type="table">
        /// <listheader>
        ///     <term>Value</term>
        ///     <description>Meaning</description>
        /// </listheader>
        /// <item>
        ///     <term>Less than zero</term>
        ///     <description>This object is less than the other parameter.</description>
        /// </item>
        /// <item>
        ///     <term>Zero</term>
        ///     <description>This object is equal to other.</description>
        /// </item>
        /// <item>
        ///     <term>Greater than zero</term>
        ///     <description>This object is greater than other.</description>
        /// </item>
        /// </list>
        /// </returns>
        protected abstract int CompareDataTo(ConfigDataEntry other);
        #endregion
    }
    #endregion
    #region unknown
    /// <summary>
    /// A file entry that could not be converted to known type. Contains raw data
    /// and raw data type.
    /// </summary>
    /// <seealso cref="Keysight.SA.Ccl.ConfigFile.ConfigDataEntry" />
    internal sealed class ConfigDataUnknownEntry : ConfigDataEntry
    {
        /// <summary>
        /// Initializes an unknown data type entry with its original data.
        /// </summary>
        /// <param name="dataTypeAsInt">The raw data type as an integer.</param>
        /// <param name="data">The raw data. Can be null.</param>
        public ConfigDataUnknownEntry(int dataTypeAsInt, byte[] data) : base(ConfigDataType.Unknown, data)
        {
            // Set after the base constructor has already run BytesToEntry. The warning is logged
            // for every unknown entry created.
            RawDataType = dataTypeAsInt;
            DiagUtils.ReportWarning("Unknown configuration file field entry format", $"{dataTypeAsInt} is not a recognized format type");
        }

        /// <summary>
        /// Gets the raw bytes of the data value.
        /// </summary>
        public byte[] RawBytes
        { get; private set; }

        /// <summary>
        /// Gets the raw data type as an integer.
        /// </summary>
        public int RawDataType
        { get; private set; }

        /// <summary>
        /// Returns an encoded byte array of the entry.
        /// </summary>
        /// <returns>Bytes stream to write to a file stream.</returns>
        public override byte[] EntryToBytes()
        {
            // Returns the array passed to BytesToEntry itself, which may be null.
            return RawBytes;
        }

        /// <summary>
        /// Creates an entry from a byte stream of data. For unknown
        /// entries, it is always unsuccessful, but keeps the raw bytes.
        /// </summary>
        /// <param name="data">Bytes read from a file stream.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public override bool BytesToEntry(byte[] data)
        {
            RawBytes = data;
            // Always false, so unknown entries are never valid, but the raw bytes are kept for
            // EntryToBytes.
            return false;
        }

        /// <summary>
        /// Returns a string representation of the entry.
        /// </summary>
        /// <returns>The string data.</returns>
        public override string EntryToString()
        {
            return $"Raw Type={RawDataType}, {FieldUtil.ByteArrayToString(RawBytes, "Data", 15)}";
        }

        /// <summary>
        /// Compare data values
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>
        /// A value that indicates the relative order of the objects being compared. The return value
        /// has these meanings: 
        /// <list type="table">
        /// <listheader>
        ///     <term>Value</term>
        ///     <description>Meaning</description>
        /// </listheader>
        /// <item>
        ///     <term>Less than zero</term>
        ///     <description>This object is less than the other parameter.</description>
        /// </item>
        /// <item>
        ///     <term>Zero</term>
        ///     <description>This object is equal to other.</description>
        /// </item>
        /// <item>
        ///     <term>Greater than zero</term>
        ///     <description>This object is greater than other.</description>
        /// </item>
        /// </list>
        /// </returns>
        protected override int CompareDataTo(ConfigDataEntry other)
        {
            ConfigDataUnknownEntry otherAsEntry = other as ConfigDataUnknownEntry;

            int compare = 0;
            // Assumes other is a ConfigDataUnknownEntry. TryCreateEntry builds the Unknown type
            // only as this class.
            compare = this.RawDataType.CompareTo(otherAsEntry.RawDataType);
            if (compare != 0)
            {
                return compare;
            }

            // Raw bytes are compared element by element and then by length. A null array sorts
            // first.
            compare = FieldUtil.CompareArrays(this.RawBytes, otherAsEntry.RawBytes);
            if (compare != 0)
            {
                return compare;
            }

            return compare;
        }
    }
    #endregion
#region value data
    /// <summary>
    /// File entry that contains a single value. It cannot be null.
    /// </summary>
    /// <typeparam name="TValue">Type of the value.</typeparam>
    /// <seealso cref="Keysight.SA.Ccl.ConfigFile.ConfigDataEntry" />
    internal abstract class ConfigValueEntry<TValue> : ConfigDataEntry
    {
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public TValue Value { get; protected set; }

        /// <summary>
        /// Initializes with a value and data type.
        /// </summary>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="value">The value.</param>
        public ConfigValueEntry(ConfigDataType dataType, TValue value) : base(dataType)
        {
            Value = value;
        }

        /// <summary>
        /// Initializes an entry as a specific data type and decoded value.
        /// </summary>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="data">The data.</param>
        public ConfigValueEntry(ConfigDataType dataType, byte[] data) : base(dataType, data)
        {
        }
    }
#endregion

#region key+string pair
    /// <summary>
    /// File entry that contains a key-value pair. A value can be unset or null, in
    /// which case its value is "&lt;null&gt;". The key must not be null.
    /// </summary>
    /// <typeparam name="TKey">The key type.</typeparam>
    /// <typeparam name="TValue">The value type.</typeparam>
    internal abstract class ConfigKeyValueEntry<TKey, TValue> : ConfigValueEntry<TValue>
        where TKey : class, IComparable<TKey>
        where TValue : class, IComparable<TValue>
    {
        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <value>The key.</value>
        public TKey Key { get; protected set; }

        /// <summary>
        /// Creates a valid default key(never null).
        /// </summary>
        /// <returns>A new key.</returns>
        protected abstract TKey CreateDefaultKey();
        /// <summary>
        /// Creates a valid default value(may return null).
        /// </summary>
        /// <returns>A value, or null if that is a valid value.</returns>
        protected abstract TValue CreateDefaultValue();

        /// <summary>
        /// Converts the key into a byte stream.
        /// </summary>
        /// <returns>A byte array that represents the key.</returns>
        protected abstract Byte[] KeyToBytes();
        /// <summary>
        /// Converts a byte stream into a key.
        /// </summary>
        /// <param name="keyData">The byte stream that represents the key.</param>
        /// <param name="key">Outputs the key. Use <see cref="CreateDefaultKey()" /> if returns false.</param>
        /// <returns>True if successful, false if there was an error.</returns>
        protected abstract bool BytesToKey(Byte[] keyData, out TKey key);

        /// <summary>
        /// Converts the value into a byte stream.
        /// </summary>
        /// <returns>A byte array that represents the value.</returns>
        protected abstract Byte[] ValueToBytes();
        /// <summary>
        /// Converts a byte stream into a valid value.
        /// </summary>
        /// <param name="valueData">The byte stream that represents the value.</param>
        /// <param name="value">Outputs the value. Use <see cref="CreateDefaultValue" />, or null if 
        /// non exists when returning false.</param>
        /// <returns>True if successful, false if there was an error.</returns>
        protected abstract bool BytesToValue(Byte[] valueData, out TValue value);

        /// <summary>
        /// Initializes the key with the specific key and value types without a value.
        /// </summary>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public ConfigKeyValueEntry(ConfigDataType dataType, TKey key, TValue value) : base(dataType, value)
        {
            Key = key;
        }

        /// <summary>
        /// Initializes an entry from data.
        /// </summary>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="data">The data.</param>
        public ConfigKeyValueEntry(ConfigDataType dataType, byte[] data) : base(dataType, data)
        {
        }

        /// <summary>
        /// Returns an encoded byte array of the entry.
        /// </summary>
        /// <returns>Bytes stream to write to a file stream.</returns>
        public override Byte[] EntryToBytes()
        {
            // Layout is [key length int32][value length int32][key bytes][value bytes], with
            // BitConverter using the machine byte order. For example, a 6-byte key and the value
            // "ab" (flag plus 4 bytes, 5 in all) give 8 + 6 + 5 = 19 bytes.
            Byte[] keyData = KeyToBytes();
            Byte[] valueData = ValueToBytes();

            var byteData = new List<Byte>();
            byteData.AddRange(BitConverter.GetBytes(keyData.Length));
            byteData.AddRange(BitConverter.GetBytes(valueData.Length));
            byteData.AddRange(keyData);
            byteData.AddRange(valueData);

            return byteData.ToArray();
        }

        /// <summary>
        /// Creates an entry from a byte stream of data.
        /// </summary>
        /// <param name="data">Bytes read from a file stream.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public override bool BytesToEntry(byte[] data)
        {
            // Both 4-byte lengths must be present. Shorter or null input gets the default key and
            // value and is marked invalid.
            if (data == null || data.Length < (2 * sizeof(int)))
            {
                // Try for default
                Key = CreateDefaultKey();
                Value = CreateDefaultValue();

                IsValid = false;
                return false;
            }

            try
            {
                int position = 0;

                // The lengths are taken from the data as they are. Negative or oversized values
                // throw in the allocation or Array.Copy and land in the catch. Bytes after key and
                // value are ignored.
                int keyDataLen = BitConverter.ToInt32(data, position);
                position += sizeof(int);

                int valueDataLen = BitConverter.ToInt32(data, position);
                position += sizeof(int);

                byte[] keyData = new byte[keyDataLen];
                Array.Copy(data, position, keyData, 0, keyDataLen);
                position += keyDataLen;

                byte[] valueData = new byte[valueDataLen];
                Array.Copy(data, position, valueData, 0, valueDataLen);
                position += valueDataLen;

                TKey tmpKey;
                // The key result sets IsValid, and a value failure can only clear it, so the entry
                // is valid only if both decode. Key is assigned even when its decode failed.
                IsValid = BytesToKey(keyData, out tmpKey);
                Key = tmpKey;

                TValue tmpValue;
                if (!BytesToValue(valueData, out tmpValue))
                {
                    IsValid = false;
                }
                Value = tmpValue;

            }
            catch(Exception exc)
            {
                DiagUtils.ReportException("Could not decode configuration file field as Key/Value pair", exc, "Data Type: " + DataType.ToString());
                // Keeps a key already decoded if the exception came later, and otherwise uses the
                // default key. Value keeps whatever was set before the throw.
                Key = Key ?? CreateDefaultKey();
                IsValid = false;
            }

            return IsValid;
        }

        /// <summary>
        /// Compare data values
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>
        /// A value that indicates the relative order of the objects being compared. The return value
        /// has these meanings: 
        /// <list type="table">
        /// <listheader>
        ///     <term>Value</term>
        ///     <description>Meaning</description>
        /// </listheader>
        /// <item>
        ///     <term>Less than zero</term>
        ///     <description>This object is less than the other parameter.</description>
        /// </item>
        /// <item>
        ///     <term>Zero</term>
        ///     <description>This object is equal to other.</description>
        /// </item>
        /// <item>
        ///     <term>Greater than zero</term>
        ///     <description>This object is greater than other.</description>
        /// </item>
        /// </list>
        /// </returns>
        protected override int CompareDataTo(ConfigDataEntry other)
        {
            // Keys take precedence over values. For both, null sorts before non-null.
            var otherAsKeyValEntry = other as ConfigKeyValueEntry<TKey, TValue>;
            int compare = 0;

            // Compare keys
            if (Key == null && otherAsKeyValEntry.Key == null)
            {
                compare = 0;
            }
            else if (Key == null)
            {
                compare = -1;
            }
            else if (otherAsKeyValEntry.Key == null)
            {
                compare = 1;
            }
            if (compare != 0) { return compare; }
            compare = FieldUtil.CompareFields(this.Key, otherAsKeyValEntry.Key);
            if (compare != 0) { return compare; }

            // Compare values
            if (Value == null && otherAsKeyValEntry.Value == null)
            {
                compare = 0;
            }
            else if (Value == null)
            {
                compare = -1;
            }
            else if (otherAsKeyValEntry.Value == null)
            {
                compare = 1;
            }
            if (compare != 0) { return compare; }

            compare = FieldUtil.CompareFields(this.Value, otherAsKeyValEntry.Value);
            if (compare != 0)
            {
                return compare;
            }

            return compare;
        }
    }
    #endregion
    #region Key + string
    /// <summary>
    /// Key data entry with a string value. It can be null or empty.
    /// </summary>
    /// <typeparam name="TKey">The key type.</typeparam>
    /// <seealso cref="Keysight.SA.Ccl.ConfigFile.ConfigKeyValueEntry{TKey,System.String}" />
    internal abstract class ConfigKeyStringEntry<TKey> : ConfigKeyValueEntry<TKey, string>
        where TKey : class, IComparable<TKey>
    {
        /// <summary>
        /// These flag values are stored in files. Changing them makes existing files decode
        /// wrongly.
        /// </summary>
        private const Byte Flag_NullValue = 0;
        private const Byte Flag_EmptyValue = 1;
        private const Byte Flag_RealValue = 2;

        /// <summary>
        /// Initializes the key with the specific key and value types with a string value.
        /// </summary>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value. Can be null.</param>
        public ConfigKeyStringEntry(ConfigDataType dataType, TKey key, string value) : base(dataType, key, value)
        {
            Value = value;
        }

        /// <summary>
        /// Initializes an entry from data.
        /// </summary>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="data">The data.</param>
        public ConfigKeyStringEntry(ConfigDataType dataType, byte[] data) : base(dataType, data)
        {
        }

        #region ConfigDataEntry members
        /// <summary>
        /// Returns a string representation of the entry.
        /// </summary>
        /// <returns>The string data.</returns>
        public override string EntryToString()
        {
            string val = Value;
            if (val == null)
            {
                val = "<null>";
            }
            else if (val == string.Empty)
            {
                val = "<empty>";
            }
            else
            {
                val = $"'{val}'";
            }

            return string.Format("Key='{0}', Value={1}", Key.ToString(), val);
        }
        #endregion

        /// <summary>
        /// Converts the value into a byte stream.
        /// </summary>
        /// <returns>A byte array that represents the value.</returns>
        /// <remarks>
        /// Flag is added so nulls can be distinguished from empty strings.
        /// </remarks>
        protected override Byte[] ValueToBytes()
        {
            // Null gives {0}, "" gives {1}, and "ab" gives {2, 0x61, 0, 0x62, 0}, since
            // Encoding.Unicode is little-endian UTF-16.
            var byteData = new List<Byte>();
            if (Value == null)
            {
                byteData.Add(Flag_NullValue);
            }
            else if (Value == string.Empty)
            {
                byteData.Add(Flag_EmptyValue);
            }
            else
            {
                byteData.Add(Flag_RealValue);
                byteData.AddRange(Encoding.Unicode.GetBytes(Value));
            }
            return byteData.ToArray();
        }

        /// <summary>
        /// Converts a byte stream into a valid value.
        /// </summary>
        /// <param name="data">The byte stream that represents the value.</param>
        /// <param name="value">Outputs the value. Use <see cref="CreateDefaultValue" />, or null if 
        /// non exists when returning false.</param>
        /// <returns>True if successful, false if there was an error.</returns>
        /// <remarks>
        /// Flag is used to distinguish between nulls and empty strings.
        /// </remarks>
        protected override bool BytesToValue(Byte[] data, out string value)
        {
            // Starts from the default so that every early return leaves value set (null here).
            value = CreateDefaultValue();
            if (data == null)
            {
                IsValid = false;
                return false;
            }
            // An empty value array has no flag byte and is treated as invalid.
            if (data.Length < 1)
            {
                IsValid = false;
                return IsValid;
            }

            bool success = false;
            Byte encodeFlag = data[0];
            switch (encodeFlag)
            {
                case Flag_NullValue:
                    value = null;
                    success = true;
                    break;

                case Flag_EmptyValue:
                    value = string.Empty;
                    success = true;
                    break;

                case Flag_RealValue:
                    int bytePos = 1;
                    // A real-value flag with no following bytes decodes as an empty string, not as
                    // an error.
                    int byteLen = data.Length - bytePos;
                    byte[] rawBytes = new byte[byteLen];
                    if (byteLen > 0)
                    {
                        Array.Copy(data, bytePos, rawBytes, 0, byteLen);
                    }

                    try
                    {
                        value = System.Text.Encoding.Unicode.GetString(rawBytes);
                        success = true;
                    }
                    catch (Exception exc)
                    {
                        DiagUtils.ReportException("Converting byte[] to string for " + DataType.ToString(), exc, null);
                        value = null;
                        success = false;
                    }

                    break;

                // An unknown flag byte marks the entry invalid and leaves the value null.
                default:
                    value = null;
                    success = false;
                    DiagUtils.ReportError("Could not decode configuration file field value as a string",
                                          "Unknown string format " + encodeFlag.ToString());
                    break;
            }

            if (!success)
            {
                IsValid = false;
            }
            return success;
        }

        /// <summary>
        /// Creates a valid default value(may return null).
        /// </summary>
        /// <returns>A value, or null if that is a valid value.</returns>
        protected override string CreateDefaultValue()
        {
            return null;
        }
    }

    /// <summary>
    /// File entry with the <see cref="SecureStorageKey" /> key and string value.
    /// </summary>
    /// <seealso cref="Keysight.SA.Ccl.ConfigFile.ConfigKeyStringEntry{SecureStorageKey}" />
    internal class ConfigSSEntry : ConfigKeyStringEntry<SecureStorageKey>
    {
        /// <summary>
        /// Initializes the key with the specific key and value type.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public ConfigSSEntry(SecureStorageKey key, string value)
            : base(ConfigDataType.SsKeyStringValue, key, value)
        {
            // Check for a valid key
            if (!Key.IsValid)
            {
                // key must not be null, since Key.IsValid is read here. An invalid key makes the
                // whole entry invalid even though the value was stored.
                IsValid = false;
            }
        }

        /// <summary>
        /// Initializes an entry from data.
        /// </summary>
        /// <param name="data">The data.</param>
        public ConfigSSEntry(byte[] data)
            : base(ConfigDataType.SsKeyStringValue, data)
        {
        }

        /// <summary>
        /// Creates a valid default key(never null).
        /// </summary>
        /// <returns>A new key.</returns>
        protected override SecureStorageKey CreateDefaultKey()
        {
            // Used when the data is too short to hold both lengths, or when decoding throws before
            // a key was set.
            return new UnknownSSKey(0, SecureStorageFieldKey.Unknown, 0, new byte[0]);
        }

        /// <summary>
        /// Converts the key into a byte stream.
        /// </summary>
        /// <returns>A byte array that represents the key.</returns>
        protected override Byte[] KeyToBytes()
        {
            return Key.Encode();
        }

        /// <summary>
        /// Converts a byte stream into a key.
        /// </summary>
        /// <param name="keyData">The byte stream that represents the key.</param>
        /// <param name="key">Outputs the key. Use <see cref="ConfigSSEntry.CreateDefaultKey()" /> if returns false.</param>
        /// <returns>True if successful, false if there was an error.</returns>
        protected override bool BytesToKey(Byte[] keyData, out SecureStorageKey key)
        {
            // The key's own IsValid becomes the key-decode result, and so feeds the entry's
            // IsValid.
            key = SecureStorageKey.CreateSecureStorageKey(keyData);
            return key.IsValid;
        }
    }
#endregion
}
