/*
 * Prints which PAL libraries were picked and the model and serial numbers with their validity. An
 * optional first argument is stored as the manufacturing model through the configuration file, and
 * that model is then printed. It reads the instrument-specific stream, appends the current time,
 * writes the stream back and lists every DateTime it holds. Last, a remaining reboot or shutdown
 * argument, optionally followed by force, goes to the power-management calls.
 */
namespace Keysight.SA.Ccl.Example
{
    using System;
    using Keysight.SA.Ccl.ConfigFile;
    using Keysight.SA.Ccl.Pal;
    using Keysight.SA.Ccl.SystemManagement;

    /// <summary>
    /// Uses the library as a caller does.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Arguments: [mfg-model] [reboot|shutdown [force]]
        /// </summary>
        private static void Main(string[] args)
        {
            Console.WriteLine("Secure storage PAL: {0}", SecureStorage.PalAssemblyName);
            Console.WriteLine("System management PAL: {0}", PowerManagement.PalAssemblyName);
            Console.WriteLine("Model number: {0} (valid: {1})", SecureStorage.ModelNumber, SecureStorage.IsModelNumberValid);
            Console.WriteLine("Serial number: {0} (valid: {1})", SecureStorage.SerialNumber, SecureStorage.IsSerialNumberValid);

            // next is the index of the first unused argument. With X1 reboot force, X1 is stored
            // and next becomes 1, so args[1] is the request and args[2] the flag. With shutdown
            // force, next stays 0.
            int next = 0;
            if (args.Length > next && args[next] != "reboot" && args[next] != "shutdown")
            {
                bool stored = ConfigurationFile.Instance.SetValue(new InstSSKey(SecureStorageFieldKey.MfgModel), args[next++]);
                Console.WriteLine("Manufacturing model stored: {0}", stored);
            }

            Console.WriteLine("Manufacturing model: {0}", SecureStorage.ManufacturingModelNumber);

            InstrSpecificStream instrSpecific = SecureStorage.InstrSpecific;
            instrSpecific.Read();
            instrSpecific.Add(DateTime.Now);
            int bytesLeft = instrSpecific.Write();
            Console.WriteLine("Instrument-specific data: {0}; {1} bytes left", instrSpecific, bytesLeft);
            foreach (object time in instrSpecific.Retrieve(typeof(DateTime)))
            {
                Console.WriteLine("  {0:O}", time);
            }

            string request = args.Length > next ? args[next] : null;
            // A lone force is taken as a model in the first step, so Force needs a request before
            // it.
            PowerManagement.ShutdownForceFlag force = args.Length > next + 1 && args[next + 1] == "force"
                ? PowerManagement.ShutdownForceFlag.Force
                : PowerManagement.ShutdownForceFlag.Normal;
            if (request == "reboot")
            {
                Console.WriteLine("Requesting a reboot ({0})", force);
                PowerManagement.RebootSystem(force);
            }
            else if (request == "shutdown")
            {
                Console.WriteLine("Requesting a shutdown ({0})", force);
                PowerManagement.ShutdownSystem(force);
            }
        }
    }
}
