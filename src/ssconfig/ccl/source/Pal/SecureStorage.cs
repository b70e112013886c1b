namespace Keysight.SA.Ccl.Pal
{
    using System;
    using Keysight.SA.Ccl.ConfigFile;

    /// <summary>
    /// Read-only access to information in hardware secure storage (SS).
    /// </summary>
    public static class SecureStorage
    {
        #region Constants and Fields

        /// <summary>
        /// This is the value that is returned if there's a problem reading the SS field.
        /// </summary>
        public const string NullCommonValue = "0";

        private static ModelNumber _modelNumber;
        private static SerialNumber _serialNumber;
        private static MfgModelNumber _mfgModelNumber;
        private static InstrSpecificStream _instrSpecific;

        #endregion

        #region Ctors

        static SecureStorage()
        {
            _modelNumber = new ModelNumber();
            _serialNumber = new SerialNumber();
            _mfgModelNumber = new MfgModelNumber();
            _instrSpecific = new InstrSpecificStream();

            HppAccess.LoadPal();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns Manufacturing Model Number.
        /// </summary>
        public static string ManufacturingModelNumber
        {
            get
            {
                return _mfgModelNumber.Value;
            }
        }

        /// <summary>
        /// Tells if the Manufacturing Model Number is valid; e.g. was able to read it
        /// from the underlying SecureStorage.
        /// </summary>
        public static bool IsManufacturingModelNumberValid
        {
            get
            {
                return _mfgModelNumber.IsValid;
            }
        }

        /// <summary>
        /// Is Manufacturing Model Number Valid cached?
        /// </summary>
        public static bool IsManufacturingModelNumberCached
        {
            get
            {
                return _mfgModelNumber.IsCached;
            }
        }

        /// <summary>
        /// Returns model number.
        /// </summary>
        public static string ModelNumber
        {
            get
            {
                return _modelNumber.Value;
            }
        }

        /// <summary>
        /// Tells if the Model Number is valid; e.g. was able to read it from the
        /// underlying SecureStorage.
        /// </summary>
        public static bool IsModelNumberValid
        {
            get
            {
                return _modelNumber.IsValid;
            }
        }

        /// <summary>
        /// Tells if the model number is cached.
        /// </summary>
        /// <remarks>
        /// Even if it's cached, it might not be valid.
        /// </remarks>
        public static bool IsModelNumberCached
        {
            get
            {
                return _modelNumber.IsCached;
            }
        }

        /// <summary>
        /// Returns serial number.
        /// </summary>
        public static string SerialNumber
        {
            get
            {
                return _serialNumber.Value;
            }
        }

        /// <summary>
        /// Tells if the Serial Number is valid; e.g. was able to read it from the
        /// underlying SecureStorage.
        /// </summary>
        public static bool IsSerialNumberValid
        {
            get
            {
                return _serialNumber.IsValid;
            }
        }

        /// <summary>
        /// Tells if the Serial Number is cached.
        /// </summary>
        /// <remarks>
        /// Even if it's cached, it might not be valid.
        /// </remarks>
        public static bool IsSerialNumberCached
        {
            get
            {
                return _serialNumber.IsCached;
            }
        }

        /// <summary>
        /// Access to HW markup configuration file.
        /// </summary>
        public static InstrSpecificStream InstrSpecific
        {
            get
            {
                return _instrSpecific;
            }
        }

        /// <summary>
        /// Try to get an instrument property based on a <see cref="SecureStorageFieldKey" />.
        /// </summary>
        /// <param name="key"><see cref="SecureStorageFieldKey" /> of the desired property.</param>
        /// <param name="value">Reference to string which will be assigned to the value from SS, if found;
        /// otherwise will be assigned <c>null</c>.</param>
        /// <returns><c>true</c> if the instrument property was found; otherwise <c>false</c>.</returns>
        public static bool TryGetInstrumentProperty(SecureStorageFieldKey key, out string value)
        {
            InstSSKey sscKey = new InstSSKey(key);
            return ConfigurationFile.Instance.TryGetValue(sscKey, out value);
        }

        /// <summary>
        /// Try to get a product family property based on a <paramref name="productFamily"/> and
        /// <see cref="SecureStorageFieldKey" />.
        /// </summary>
        /// <param name="productFamily">
        /// A variable defined in SystemDefs.h with the values of the product families. To isolate
        /// this method from process-dependant SystemDefs.h files, we are defining the parameter
        /// to be a non-specific enumeration, such as <c>Enum value = 53</c>. 
        /// </param>
        /// <param name="key"><see cref="SecureStorageFieldKey" /> of the desired property.</param>
        /// <param name="value">Reference to string which will be assigned to the value from
        /// SecureStorage, if found; otherwise it will be assigned <c>null</c>.</param>
        /// <returns><c>true</c> if the product family property was found; otherwise <c>false</c>.</returns>
        public static bool TryGetProductFamilyProperty(Enum productFamily, SecureStorageFieldKey key, out string value)
        {
            value = null;
            if (productFamily.GetType().Name != "ProductFamilyEnum")
            {
                return false;
            }

            ProdFamSSKey sscKey = new ProdFamSSKey(Convert.ToInt32(productFamily), key);
            return ConfigurationFile.Instance.TryGetValue(sscKey, out value);
        }

        /// <summary>
        /// Try to get a process configuration property based on a <paramref name="procConfigName"/>
        /// and <see cref="SecureStorageFieldKey" />.
        /// </summary>
        /// <param name="procConfigName">Make code simpler by passing bipass safety, and pass in
        /// the value from <c>appName</c> in SystemConfigurator.
        /// <para>To avoid code here redefining process configuration names, the parameter is simply a string.
        /// This data will ultimately be found in SystemConfigurator.xml.</para></param>
        /// <param name="key"><see cref="SecureStorageFieldKey" /> of the desired property.</param>
        /// <param name="value">Reference to string which will be assigned to the value from
        /// SecureStorage, if found; otherwise it will be assigned <c>null</c>.</param>
        /// <returns><c>true</c> if the process configuration property was found; otherwise <c>false</c>.</returns>
        public static bool TryGetProcessConfigurationProperty(string procConfigName, SecureStorageFieldKey key, out string value)
        {
            ProcConfigSSKey sscKey = new ProcConfigSSKey(procConfigName, key);
            return ConfigurationFile.Instance.TryGetValue(sscKey, out value);
        }

        /// <summary>
        /// Return name of the PAL assembly that has been loaded.
        /// </summary>
        /// <remarks>
        /// If the PAL hasn't been loaded, a call to this method will attempt to load it.
        /// </remarks>
        public static string PalAssemblyName
        {
            get
            {
                return HppAccess.PalAssemblyName;
            }
        }

        /// <summary>
        /// Clears all the data that has been cached.
        /// </summary>
        /// <remarks>
        /// This does not clear the contents of the file containing the data.
        /// </remarks>
        public static void ClearCache()
        {
            _modelNumber.Reset();
            _serialNumber.Reset();
            _mfgModelNumber.Reset();
            ConfigurationFile.Instance.Refresh();
        }

        /// <summary>
        /// Rereads the data from SecureStorage.
        /// </summary>
        /// <remarks>
        /// Normally a client doesn't have to call this explicitly because the data is
        /// reread automatically (if needed) when it's accessed.
        /// </remarks>
        public static void Refresh()
        {
            _modelNumber.Refresh();
            _serialNumber.Refresh();
            _mfgModelNumber.Refresh();
            ConfigurationFile.Instance.Refresh();
        }

        #endregion
    }
}
