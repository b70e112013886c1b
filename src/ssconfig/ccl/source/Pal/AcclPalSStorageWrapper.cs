/*
 * Declares the native secure-storage calls of AgilentPalSStorage.dll. They clear an area, get and
 * set an unsigned metadata value per area, read and write an area's bytes, and copy out the model
 * and serial strings. Each bool result is marshalled as a 4-byte Win32 BOOL. SetLastError lets a
 * caller read the failure code with Marshal.GetLastWin32Error right after a false result.
 */
namespace Keysight.SA.Ccl.Pal
{
    using System.Runtime.InteropServices;
    internal static class AcclPalSStorageWrapper
    {
        #region methods

        [DllImport("AgilentPalSStorage.dll", SetLastError = true)]
        internal extern static bool Clear(HppPalSStorageAreaId areaId);

        [DllImport("AgilentPalSStorage.dll", SetLastError = true)]
        internal extern static bool GetMetaData(HppPalSStorageAreaId areaId, out uint value);

        [DllImport("AgilentPalSStorage.dll", SetLastError = true)]
        internal extern static bool SetMetaData(HppPalSStorageAreaId areaId, uint value);

        /// <summary>
        /// size is passed by reference, so the native call can both read it and change it.
        /// </summary>
        [DllImport("AgilentPalSStorage.dll", SetLastError = true)]
        internal extern static bool ReadArea(HppPalSStorageAreaId areaId, byte[] data, ref uint size);

        [DllImport("AgilentPalSStorage.dll", SetLastError = true)]
        internal extern static bool WriteArea(HppPalSStorageAreaId areaId, byte[] data, ref uint size);

        [DllImport("AgilentPalSStorage.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal extern static bool GetModelNumber(System.Text.StringBuilder pswzBuffer, ref uint cchMax);

        [DllImport("AgilentPalSStorage.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal extern static bool GetSerialNumber(System.Text.StringBuilder pswzBuffer, ref uint cchMax);

        #endregion
    }
}
