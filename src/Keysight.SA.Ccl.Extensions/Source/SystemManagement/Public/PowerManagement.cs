namespace Keysight.SA.Ccl.SystemManagement
{
    /// <summary>
    /// A collection of methods used for shutting down or rebooting 
    /// an instrument system.
    /// </summary>
    public static class PowerManagement
    {
        #region Types

        /// <summary>
        /// Defines whether a shutdown or reboot should be performed normally (via process signaling and user intervention) or
        /// forced (process termination without consideration for data loss).
        /// </summary>
        public enum ShutdownForceFlag
        {
            /// <summary>
            /// The shutdown or reboot is to be performed following the established shutdown sequence - 
            /// processes are signaled to shutdown, note the requirement of user intervention.
            /// </summary>
            Normal = 0,

            /// <summary>
            /// Forces the immediate shutdown or reboot of the instrument.
            /// This flag may cause data loss - all processes are terminated,
            /// OS commits all write changes, WM_QUERYENDSESSION is not sent,
            /// and application is shutdown - so unsaved application data will
            /// be lost.
            /// </summary>
            Force = 1
        };

        #endregion


        #region Public Methods

        static PowerManagement()
        {
            HppSysMgtAccess.LoadPalSysMgt();
        }

        /// <summary>
        /// Reboots the system normally with the following options available to the user
        /// (Restart, Shut Down, Close and Continue) .
        /// </summary>
        public static void RebootSystem(bool force)
        {
            PalSysMgtWrapper.RebootSystem(force);
        }

        /// <summary>
        /// Reboots the system using the types <see cref="ShutdownForceFlag"/> enumeration for the 'force' to determine the mode of reboot.
        /// </summary>
        /// <see cref="ShutdownForceFlag"/>
        public static void RebootSystem(ShutdownForceFlag force)
        {
            PalSysMgtWrapper.RebootSystem(force == ShutdownForceFlag.Force);
        }

        /// <summary>
        /// Shuts the system down normally with the following options available to the user
        /// (Cancel, Force Shutdown, Close and Continue) .
        /// </summary>
        public static void ShutdownSystem(bool force)
        {
            PalSysMgtWrapper.ShutdownSystem(force);
        }

        /// <summary>
        /// Starts the normal system shutdown process using the types <see cref="ShutdownForceFlag"/> enumeration for the 'force'
        /// to determine the mode of shutdown.
        /// </summary>
        /// <see cref="ShutdownForceFlag"/>
        public static void ShutdownSystem(ShutdownForceFlag force)
        {
            PalSysMgtWrapper.ShutdownSystem(force == ShutdownForceFlag.Force);
        }

        /// <summary>
        /// Returns the name of PAL SysMgt DLL that was loaded
        /// </summary>
        /// <remarks>
        /// This DLL is attached to the process calling this method and exists for the lifetime of the process.
        /// </remarks>
        public static string PalAssemblyName
        {
            get
            {
                return HppSysMgtAccess.PalAssemblyName;
            }
        }

        #endregion
    }
}
