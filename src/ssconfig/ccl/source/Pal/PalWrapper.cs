/*
 * Caches values read from secure storage so each is fetched once rather than on every access.
 * Subclasses supply only GetValueFromSS, and Value, IsValid and Refresh all go through GetValue. A
 * successful read is kept until Reset or Refresh, while a failed read is cached as NullCommonValue
 * and retried after a minute. MfgModelNumber reads the configuration file instead of
 * PalSStorageWrapper.
 */
namespace Keysight.SA.Ccl.Pal
{
    using System.Diagnostics;

    internal abstract class ValueData
    {
        #region Constants and Fields

        private string _value;
        private bool _isValid;

        #endregion

        #region Ctors

        public ValueData(string valueName)
        {
            ValueName = valueName;
            // Reset leaves the value null, so the first access performs the read.
            Reset();
        }

        #endregion

        #region Properties

        public System.DateTime LastRead { get; protected set; }

        public string ValueName { get; private set; }

        public string Value
        {
            get
            {
                return GetValue();
            }
        }

        public bool IsValid
        {
            get
            {
                // Reads first when needed, so a fresh object reports the result of a real attempt
                // instead of the false set by Reset.
                if (RequiresRead)
                {
                    GetValue();
                }
                
                return _isValid;
            }
        }

        #endregion

        #region Methods

        public void Refresh()
        {
            // Clearing the value first makes RequiresRead true, forcing an immediate read even
            // inside the one-minute wait for invalid values.
            Reset();
            GetValue();
        }

        public void Reset()
        {
            _value = null;
            _isValid = false;
            LastRead = System.DateTime.MinValue;
        }

        /// <summary>
        /// Do we still have to read from SecureStorage?
        /// </summary>
        public bool IsCached
        {
            get
            {
                // Also true for a failed read still within its minute, since the cached value is
                // then "0".
                return !RequiresRead;
            }
        }

        protected abstract bool GetValueFromSS(System.Text.StringBuilder sb, ref uint cchMax);

        /// <summary>
        /// Gets the value of what we're looking for, and caches it so that we don't
        /// have to keep reading Secure Storage over and over again.
        /// </summary>
        private string GetValue()
        {
            try
            {
                if (RequiresRead)
                {
                    // Stamped before reading, so the one-minute retry is measured from this
                    // attempt whether it succeeds or not.
                    LastRead = System.DateTime.Now;
                    uint cchMax = 30;
                    System.Text.StringBuilder sb = new System.Text.StringBuilder(30);

                    if (GetValueFromSS(sb, ref cchMax))
                    {
                        _isValid = true;
                        // An empty result counts as valid but leaves the value empty, so
                        // RequiresRead stays true and every later access reads again.
                        _value = sb.ToString();
                    }
                    else
                    {
                        // Storing the non-empty "0" lets RequiresRead fall through to its
                        // one-minute check instead of rereading at once.
                        _value = Pal.SecureStorage.NullCommonValue;
                        _isValid = false;
                    }
                }
            }
            catch (System.Exception e)
            {
                string msg = "Failed to read serial number from SecureStorage." + System.Environment.NewLine +
                    string.Format("{0}: {1}", e.GetType().Name, e.Message);
                // An exception is logged under event source SA and otherwise handled like a failed
                // read.
                EventLog.WriteEntry("SA", msg, EventLogEntryType.Error);
                _value = Pal.SecureStorage.NullCommonValue;
                _isValid = false;
            }

            return _value;
        }

        /// <summary>
        /// Do we have to explicitly read from SecureStorage?
        /// </summary>
        /// <returns></returns>
        private bool RequiresRead
        {
            get
            {
                // Example: a read failed at 10:00:00; at 10:00:30 the cached "0" is returned, and
                // at 10:01:01 a new read is made.
                if (string.IsNullOrEmpty(_value))
                {
                    return true;
                }
                else
                {
                    if (!_isValid)
                    {
                        if (System.DateTime.Now > LastRead.AddMinutes(1.0))
                        {
                            // an invalid value is re-read once a minute has passed
                            return true;
                        }

                        // carry on as normal; using cached (invalid) data
                    }
                }

                // value is cached
                return false;
            }
        }

        public override string ToString()
        {
            // Uses the field directly, so calling ToString never triggers a read.
            return string.Format("{0}: '{1}'", ValueName, _value == null ? "<null>" : _value);
        }

        #endregion
    }

    internal class ModelNumber : ValueData
    {
        public ModelNumber() : base("Model Number")
        {
        }

        protected override bool GetValueFromSS(System.Text.StringBuilder sb, ref uint cchMax)
        {
            return PalSStorageWrapper.GetModelNumber(sb, ref cchMax);
        }
    }

    internal class SerialNumber : ValueData
    {
        public SerialNumber() : base("Serial Number")
        {
        }

        protected override bool GetValueFromSS(System.Text.StringBuilder sb, ref uint cchMax)
        {
            return PalSStorageWrapper.GetSerialNumber(sb, ref cchMax);
        }
    }

    internal class MfgModelNumber : ValueData
    {
        public MfgModelNumber() : base("Mfg Model Number")
        {
        }

        private static readonly ConfigFile.InstSSKey MfgModelKey = new ConfigFile.InstSSKey(ConfigFile.SecureStorageFieldKey.MfgModel);

        protected override bool GetValueFromSS(System.Text.StringBuilder sb, ref uint cchMax)
        {
            string mfgModel;
            // The configuration file is read on its first use; an absent key returns false, so
            // NullCommonValue is cached.
            bool success = ConfigFile.ConfigurationFile.Instance.TryGetValue(MfgModelKey, out mfgModel);
            if (success)
            {
                // Appended without regard to cchMax, since the builder grows beyond its initial 30
                // characters.
                sb.Append(mfgModel);
            }

            return success;
        }
    }
}
