/*
 * Declares the native reboot and shutdown entry points in AgilentPalSysManagement.dll, which
 * PalSysMgtWrapper calls only when HppSysMgtAccess reports the ACCL type.
 */
namespace Keysight.SA.Ccl.SystemManagement
{
    using System.Runtime.InteropServices;
    internal static class AcclPalSysMgtWrapper
    {
        #region methods

        [DllImport("AgilentPalSysManagement.dll", SetLastError = true)]
        internal extern static void RebootSystem(bool force);

        [DllImport("AgilentPalSysManagement.dll", SetLastError = true)]
        internal extern static void ShutdownSystem(bool force);

        #endregion
    }
}
