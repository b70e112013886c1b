/*
 * Declares the same secure-storage calls as AcclPalSStorageWrapper, bound instead to
 * PalSStorage.dll, plus two legacy-data calls that only this wrapper has. Results and SetLastError
 * work the same way.
 */
namespace Keysight.SA.Ccl.Pal
{
    using System.Runtime.InteropServices;
    internal static class CclPalSStorageWrapper
    {
        #region methods

        [DllImport("PalSStorage.dll", SetLastError = true)]
        internal extern static bool Clear(HppPalSStorageAreaId areaId);

        [DllImport("PalSStorage.dll", SetLastError = true)]
        internal extern static bool GetMetaData(HppPalSStorageAreaId areaId, out uint value);

        [DllImport("PalSStorage.dll", SetLastError = true)]
        internal extern static bool SetMetaData(HppPalSStorageAreaId areaId, uint value);

        [DllImport("PalSStorage.dll", SetLastError = true)]
        internal extern static bool ReadArea(HppPalSStorageAreaId areaId, byte[] data, ref uint size);

        [DllImport("PalSStorage.dll", SetLastError = true)]
        internal extern static bool WriteArea(HppPalSStorageAreaId areaId, byte[] data, ref uint size);

        /// <summary>
        /// CharSet.Unicode marshals the StringBuilder as a UTF-16 buffer that the native side
        /// fills.
        /// </summary>
        [DllImport("PalSStorage.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal extern static bool GetModelNumber(System.Text.StringBuilder pswzBuffer, ref uint cchMax);

        [DllImport("PalSStorage.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal extern static bool GetSerialNumber(System.Text.StringBuilder pswzBuffer, ref uint cchMax);

        /// <summary>
        /// Here size goes by reference so the native call can change it, while SetLegacyData takes
        /// it by value as input only. Each bool argument crosses as a 4-byte BOOL.
        /// </summary>
        [DllImport("PalSStorage.dll", SetLastError = true)]
        internal extern static bool GetLegacyData(bool fromMirror, byte[] data, ref uint size);

        [DllImport("PalSStorage.dll", SetLastError = true)]
        internal extern static bool SetLegacyData(bool useMirror, byte[] data, uint size);

        #endregion
    }
}
