namespace Keysight.SA.Ccl.Pal
{
    using Keysight.SA.Ccl.Common;

    /// <summary>
    /// Identifiers for the different areas of SA Secure Storage
    /// </summary>
    /// <remarks>
    /// These must match the enum in AgilentPalSStorage.h
    /// </remarks>
    internal enum HppPalSStorageAreaId
    {
        // The non-secure area of SA Secure Storage
        Common = 0,

        // a secure area of SAs secure storage that contains a key to the other
        // areas available.
        Crypto,

        // a secure area of SAs secure storage that contains cal data for the
        // instrument.
        Cal,

        // the key for the instrument specific area of SA Secure Storage
        InstrSpecific,
    }

    /// <summary>
    /// Routes each Secure Storage call to the CCL or ACCL wrapper according to HppAccess.PalType.
    /// For None, or any value not listed, every method returns false without touching storage.
    /// </summary>
    internal static class PalSStorageWrapper
    {
        /// <summary>
        /// Clears the area specified by identifier.
        /// </summary>
        /// <param name="areaId">Id of the area to clear.</param>
        /// <returns></returns>
        internal static bool Clear(HppPalSStorageAreaId areaId)
        {
            switch (HppAccess.PalType)
            {
                    case PalAssemblyType.None:
                        return false;
                    case PalAssemblyType.CCL:
                        return CclPalSStorageWrapper.Clear(areaId);
                    case PalAssemblyType.ACCL:
                        return AcclPalSStorageWrapper.Clear(areaId);
                    default:
                        break;
            }

            // Reached only for PalType values not listed above, and treated the same as None.
            return false;
        }

        /// <summary>
        /// Gets a value of either empty or filled from the common area of SS at
        /// index 8
        /// </summary>
        /// <param name="areaId"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static bool GetMetaData(HppPalSStorageAreaId areaId, out uint value)
        {
            // The out value must be assigned on every path; 0 is what callers see when no PAL is
            // available.
            value = 0;
            switch (HppAccess.PalType)
            {
                    case PalAssemblyType.None:
                        return false;
                    case PalAssemblyType.CCL:
                        return CclPalSStorageWrapper.GetMetaData(areaId, out value);
                    case PalAssemblyType.ACCL:
                        return AcclPalSStorageWrapper.GetMetaData(areaId, out value);
                    default:
                        break;
            }

            return false;
        }

        /// <summary>
        /// Sets a value of either empty or filled from the common area of SS at
        /// index 8
        /// </summary>
        /// <param name="areaId"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static bool SetMetaData(HppPalSStorageAreaId areaId, uint value)
        {
            switch (HppAccess.PalType)
            {
                // Breaking here gives the same false result as the other methods' explicit return
                // for None.
                case PalAssemblyType.None:
                    break;
                case PalAssemblyType.CCL:
                    return CclPalSStorageWrapper.SetMetaData(areaId, value);
                case PalAssemblyType.ACCL:
                    return AcclPalSStorageWrapper.SetMetaData(areaId, value);
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Retrieves the data from the specified area ID in SA's SecureStorage.
        /// </summary>
        /// <param name="areaId"></param>
        /// <param name="data"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        internal static bool ReadArea(HppPalSStorageAreaId areaId, out byte[] data, ref uint size)
        {
            // The buffer is sized from the incoming size before dispatch, so data is non-null even
            // when false is returned; size is passed by ref and may be changed by the callee.
            data = new byte[size];
            switch (HppAccess.PalType)
            {
                    case PalAssemblyType.None:
                        return false;
                    case PalAssemblyType.CCL:
                        return CclPalSStorageWrapper.ReadArea(areaId, data, ref size);
                    case PalAssemblyType.ACCL:
                        return AcclPalSStorageWrapper.ReadArea(areaId, data, ref size);
                    default:
                        break;
            }

            return false;
        }

        /// <summary>
        /// Writes the data supplied to the specified area ID in SecureStorage.
        /// </summary>
        /// <param name="areaId"></param>
        /// <param name="data"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        internal static bool WriteArea(HppPalSStorageAreaId areaId, byte[] data, ref uint size)
        {
            switch (HppAccess.PalType)
            {
                    case PalAssemblyType.None:
                        return false;
                    case PalAssemblyType.CCL:
                        return CclPalSStorageWrapper.WriteArea(areaId, data, ref size);
                    case PalAssemblyType.ACCL:
                        return AcclPalSStorageWrapper.WriteArea(areaId, data, ref size);
                    default:
                        break;
            }

            return false;
        }

        /// <summary>
        /// Gets the model number from Secure Storage.
        /// </summary>
        /// <param name="pswzBuffer"></param>
        /// <param name="cchMax"></param>
        /// <returns></returns>
        internal static bool GetModelNumber(System.Text.StringBuilder pswzBuffer, ref uint cchMax)
        {
            switch (HppAccess.PalType)
            {
                    case PalAssemblyType.None:
                        return false;
                    case PalAssemblyType.CCL:
                        return CclPalSStorageWrapper.GetModelNumber(pswzBuffer, ref cchMax);
                    case PalAssemblyType.ACCL:
                        return AcclPalSStorageWrapper.GetModelNumber(pswzBuffer, ref cchMax);
                    default:
                        break;
            }

            return false;
        }

        /// <summary>
        /// Gets the serial number from Secure Storage.
        /// </summary>
        /// <param name="pswzBuffer"></param>
        /// <param name="cchMax"></param>
        /// <returns></returns>
        internal static bool GetSerialNumber(System.Text.StringBuilder pswzBuffer, ref uint cchMax)
        {
            switch (HppAccess.PalType)
            {
                    case PalAssemblyType.None:
                        return false;
                    case PalAssemblyType.CCL:
                        return CclPalSStorageWrapper.GetSerialNumber(pswzBuffer, ref cchMax);
                    case PalAssemblyType.ACCL:
                        return AcclPalSStorageWrapper.GetSerialNumber(pswzBuffer, ref cchMax);
                    default:
                        break;
            }

            return false;
        }

        /// <summary>
        /// Retrieves the serialized legacy data.
        /// </summary>
        /// <param name="fromMirror"></param>
        /// <param name="data"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        internal static bool GetLegacyData(bool fromMirror, out byte[] data, ref uint size)
        {
            // data stays null on every failure path, including the ACCL and None cases, so callers
            // can test it for null as well as checking the return value.
            data = null;
            switch (HppAccess.PalType)
            {
                    case PalAssemblyType.None:
                        return false;
                    case PalAssemblyType.CCL:
                        bool ret = false;
                        // Two-call pattern: the first call passes a null buffer so the required
                        // length comes back in size, and the second call fills a buffer of exactly
                        // that length.
                        if (CclPalSStorageWrapper.GetLegacyData(fromMirror, null, ref size))
                        {
                            byte[] tempData = new byte[size];
                            if (CclPalSStorageWrapper.GetLegacyData(fromMirror, tempData, ref size))
                            {
                                // Trims the buffer to the byte count reported by the second call,
                                // so data.Length always matches the final size.
                                System.Array.Resize(ref tempData, (int) size);

                                data = tempData;

                                ret = true;
                            }
                        }
                        return ret;
                    case PalAssemblyType.ACCL:
                        // Legacy data is read only through the CCL wrapper; on ACCL this always
                        // fails and data stays null.
                        return false;
                    default:
                        break;
            }

            return false;
        }

        /// <summary>
        /// Set the legacy data from a byte array.
        /// </summary>
        /// <param name="useMirror"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        internal static bool SetLegacyDataBytes(bool useMirror, byte[] data)
        {
            switch (HppAccess.PalType)
            {
                    case PalAssemblyType.None:
                        return false;
                    case PalAssemblyType.CCL:
                        // On the CCL path failure is reported by throwing, never by returning
                        // false, so callers must handle exceptions here, not only check the
                        // result.
                        try
                        {
                            if (!CclPalSStorageWrapper.SetLegacyData(useMirror, data, (uint) data.Length))
                            {
                                // The parameterless Win32Exception picks up the last Win32 error
                                // code, so no other native call may run between the failed call
                                // and this throw.
                                throw new System.ComponentModel.Win32Exception();
                            }
                        }
                        catch (System.EntryPointNotFoundException)
                        {
                            // convert to something more human-friendly
                            throw new System.NotSupportedException("SetLegacyData requires " + 
                                                    "PalSStorage.dll version 1.2 or later.");
                        }

                        return true;
                    case PalAssemblyType.ACCL:
                        // Writing legacy data is likewise supported only through CCL; ACCL always
                        // reports failure.
                        return false;
                    default:
                        break;
            }

            return false;
        }
    }
}
