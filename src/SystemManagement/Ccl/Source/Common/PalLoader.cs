namespace Keysight.SA.Ccl.Common
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Loads the PAL DLLs.
    /// </summary>
    internal static class PalLoader
    {
        #region Methods

        /// <summary>
        /// Loads the CCL PAL DLL or, failing that, the ACCL one, from where DllImport finds them.
        /// </summary>
        /// <param name="cclDllName">Name of the CCL PAL DLL.</param>
        /// <param name="acclDllName">Name of the ACCL PAL DLL.</param>
        /// <param name="description">What the PAL gives access to.</param>
        /// <param name="palType">Set to the PAL that was loaded; left as it is when none was.</param>
        /// <returns>Name of the DLL that was loaded, or an empty string.</returns>
        internal static string LoadPalAssembly(string cclDllName, string acclDllName, string description, ref PalAssemblyType palType)
        {
            IntPtr handle;
            if (NativeLibrary.TryLoad(cclDllName, typeof(PalLoader).Assembly, null, out handle))
            {
                palType = PalAssemblyType.CCL;
                return cclDllName;
            }

            if (NativeLibrary.TryLoad(acclDllName, typeof(PalLoader).Assembly, null, out handle))
            {
                palType = PalAssemblyType.ACCL;
                return acclDllName;
            }

            DiagUtils.ReportWarning("Could not load the " + description + " PAL", cclDllName + " and " + acclDllName + " were not found");
            return string.Empty;
        }

        #endregion
    }
}
