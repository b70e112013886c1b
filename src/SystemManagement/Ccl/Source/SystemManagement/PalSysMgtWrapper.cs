/*
 * Routes reboot and shutdown requests to the native library matching the PAL type that
 * HppSysMgtAccess recorded when it loaded one. The type is read again on every request, so
 * whatever LoadPalSysMgt last set decides the target. With None or any other value the request is
 * dropped without any error reaching the caller.
 */
namespace Keysight.SA.Ccl.SystemManagement
{
    internal static class PalSysMgtWrapper
    {
        /// <summary>
        /// Reboots the system
        /// </summary>
        /// <param name="force">Sets whether shutdown should be forced (true/false)</param>
        internal static void RebootSystem(bool force)
        {
            // The force flag is passed through unchanged, so true asks the native side for a
            // forced reboot.
            switch(HppSysMgtAccess.PalType)
            {
                // None means no library was loaded, so nothing is called.
                case Common.PalAssemblyType.None:
                    return;
                case Common.PalAssemblyType.CCL:
                    CclPalSysMgtWrapper.RebootSystem(force);
                    return;
                case Common.PalAssemblyType.ACCL:
                    AcclPalSysMgtWrapper.RebootSystem(force);
                    return;
                default:
                    return;
            }
        }
        
        /// <summary>
        /// Shuts down the system
        /// </summary>
        /// <param name="force">Sets whether shutdown should be forced (true/false)</param>
        internal static void ShutdownSystem(bool force)
        {
            switch(HppSysMgtAccess.PalType)
            {
                case Common.PalAssemblyType.None:
                    return;
                case Common.PalAssemblyType.CCL:
                    CclPalSysMgtWrapper.ShutdownSystem(force);
                    return;
                case Common.PalAssemblyType.ACCL:
                    AcclPalSysMgtWrapper.ShutdownSystem(force);
                    return;
                default:
                    return;
            }
        }
    }
}
