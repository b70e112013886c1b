/*
 * Loads the secure storage PAL assembly through PalLoader with two candidate DLL names, then
 * caches the reported type and assembly name for the read-only properties.
 */
using Keysight.SA.Ccl.Common;

namespace Keysight.SA.Ccl.Pal
{
    /// <summary>
    /// Entry point for loading PAL.
    /// </summary>
    internal static class HppAccess
    {
        private const string PalSStorageDllName = "PalSStorage.dll";
        private const string AgilentPalSStorageDllName = "AgilentPalSStorage.dll";
        public static PalAssemblyType PalType
        {
            get { return _palType; }
        }
        public static string PalAssemblyName
        {
            get { return _palAssemblyName; }
        }

        internal static void LoadPal()
        {
            // A recorded type makes later calls return at once; a failed load leaves None, so the
            // next call retries.
            if (_palType != PalAssemblyType.None)
            {
                return;
            }

            string palAssemblyName = PalLoader.LoadPalAssembly(PalSStorageDllName, AgilentPalSStorageDllName, "Secure Storage", ref _palType);
            // The name is kept only when the loader set a type, so PalAssemblyName stays empty
            // after failure.
            if (_palType != PalAssemblyType.None)
            {
                _palAssemblyName = palAssemblyName;
            }
        }

        private static PalAssemblyType _palType = PalAssemblyType.None;
        private static string _palAssemblyName = string.Empty;
    }
}
