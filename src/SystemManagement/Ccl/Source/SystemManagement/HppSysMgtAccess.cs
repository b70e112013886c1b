namespace Keysight.SA.Ccl.SystemManagement
{
    using Common;

    internal static class HppSysMgtAccess
    {
        #region Constants and Fields

        private const string PalSysMgtDllName = "PalSysManagement.dll";
        private const string AgilentPalSysMgtDllName = "AgilentPalSysManagement.dll";

        private static PalAssemblyType _palType = PalAssemblyType.None;
        private static string _palAssemblyName = string.Empty;

        #endregion

        #region Properties

        /// <summary>
        /// Indicates the loaded PAL.
        /// </summary>
        public static PalAssemblyType PalType
        {
            get { return _palType; }
        }

        /// <summary>
        /// Name of the PAL that was loaded.
        /// </summary>
        public static string PalAssemblyName
        {
            get
            {
                return _palAssemblyName;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Decide which PAL system management DLL to use and load it.
        /// </summary>
        internal static void LoadPalSysMgt()
        {
            if (_palType != PalAssemblyType.None)
            {
                return;
            }

            string palAssemblyName = PalLoader.LoadPalAssembly(PalSysMgtDllName, AgilentPalSysMgtDllName, "System Management", ref _palType);
            if (_palType != PalAssemblyType.None)
            {
                _palAssemblyName = palAssemblyName;
            }
        }

        #endregion
    }
}
