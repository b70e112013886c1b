/*
 * Declares the same reboot and shutdown entry points in PalSysManagement.dll, which
 * PalSysMgtWrapper calls only when the CCL type was loaded.
 */
namespace Keysight.SA.Ccl.SystemManagement
{
    using System.Runtime.InteropServices;
    internal static class CclPalSysMgtWrapper
    {
        #region methods

        [DllImport("PalSysManagement.dll", SetLastError = true)]
        internal extern static void RebootSystem(bool force);

        [DllImport("PalSysManagement.dll", SetLastError = true)]
        internal extern static void ShutdownSystem(bool force);

        #endregion
    }
}
