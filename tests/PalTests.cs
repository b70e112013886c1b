/*
 * Tests for SecureStorage and PowerManagement against a PAL whose storage lives in files under the
 * folder "pal". Each test starts from an empty folder and an empty InstrSpecific stream, writes or
 * deletes those files, and checks what the library reads or writes through them: model and serial
 * numbers, the objects of the InstrSpecific stream with its mirror file, and the reboot and
 * shutdown calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Keysight.SA.Ccl.Pal;
using Keysight.SA.Ccl.SystemManagement;
using Xunit;

namespace Keysight.SA.Ccl.Tests
{
    // The PAL stand-in keeps the device's storage in the folder "pal" of the current directory.
    public class PalTests
    {
        public PalTests()
        {
            if (Directory.Exists("pal"))
            {
                Directory.Delete("pal", true);
            }

            Directory.CreateDirectory("pal");
            // InstrSpecific is shared by the process, so objects added by the previous test must
            // be dropped.
            SecureStorage.InstrSpecific.Clear();
        }

        [Fact]
        public void ModelAndSerialNumbersAreReadFromSecureStorage()
        {
            // The trailing newlines are expected to be removed from the values read.
            File.WriteAllText("pal/ModelNumber", "N9040B\n");
            File.WriteAllText("pal/SerialNumber", "MY12345678\n");

            SecureStorage.Refresh();

            Assert.Equal("PalSStorage.dll", SecureStorage.PalAssemblyName);
            Assert.Equal("N9040B", SecureStorage.ModelNumber);
            Assert.True(SecureStorage.IsModelNumberValid);
            Assert.True(SecureStorage.IsModelNumberCached);
            Assert.Equal("MY12345678", SecureStorage.SerialNumber);
            Assert.True(SecureStorage.IsSerialNumberValid);
        }

        [Fact]
        public void MissingNumbersGiveNullCommonValue()
        {
            // The constructor emptied the folder, so clearing the cache forces a read that finds
            // no numbers.
            SecureStorage.ClearCache();

            Assert.Equal(SecureStorage.NullCommonValue, SecureStorage.ModelNumber);
            Assert.False(SecureStorage.IsModelNumberValid);
            Assert.Equal(SecureStorage.NullCommonValue, SecureStorage.SerialNumber);
            Assert.False(SecureStorage.IsSerialNumberValid);
        }

        [Fact]
        public void InstrSpecificObjectsAreWrittenAndReadBack()
        {
            InstrSpecificStream stream = SecureStorage.InstrSpecific;
            var time = new DateTime(2026, 12, 10, 8, 30, 0);
            stream.Add("calibrated");
            stream.Add(42);
            stream.Add(time);

            // The test expects Write to return 31728 less the size of the written file, and the
            // mirror file to match the main file byte for byte.
            int left = stream.Write();
            Assert.Equal(31728 - new FileInfo("pal/LegacyData").Length, left);
            Assert.Equal(File.ReadAllBytes("pal/LegacyData"), File.ReadAllBytes("pal/LegacyData.mirror"));

            stream.Clear();
            stream.Read();
            Assert.Equal(3, stream.Count);
            Assert.Equal(3, stream.TypeList.Count());
            // Retrieve is expected to remove the objects of the given type, so Count drops by one
            // after each call.
            Assert.Equal(new object[] { 42 }, stream.Retrieve(typeof(int)).ToArray());
            Assert.Equal(2, stream.Count);
            Assert.Equal(new object[] { "calibrated" }, stream.Retrieve(typeof(string)).ToArray());
            Assert.Equal(new object[] { time }, stream.Retrieve(typeof(DateTime)).ToArray());
            Assert.Equal(0, stream.Count);
        }

        [Fact]
        public void WriteWhileAnotherThreadAdds()
        {
            InstrSpecificStream stream = SecureStorage.InstrSpecific;
            Task adding = Task.Run(() =>
            {
                // Count is kept at eleven or fewer, so each Write has little to write while the
                // stream keeps changing.
                for (int i = 0; i < 1000000; i++)
                {
                    stream.Add(i);
                    if (stream.Count > 10)
                    {
                        stream.Clear();
                    }
                }
            });

            // There is no assert: the test passes if Write never throws while the other thread
            // adds and clears.
            while (!adding.IsCompleted)
            {
                stream.Write();
            }

            // Wait rethrows any exception raised on the adding thread.
            adding.Wait();
        }

        [Fact]
        public void ReadFallsBackToTheMirror()
        {
            InstrSpecificStream stream = SecureStorage.InstrSpecific;
            stream.Add("mirrored");
            stream.Write();

            File.Delete("pal/LegacyData");
            stream.Read();
            Assert.Equal(new object[] { "mirrored" }, stream.Retrieve(typeof(string)).ToArray());

            File.Delete("pal/LegacyData.mirror");
            stream.Add("stale");
            // With both files gone, Read is expected to drop even the object added since the last
            // Write.
            stream.Read();
            Assert.Equal(0, stream.Count);
        }

        [Fact]
        public void RebootAndShutdownReachThePal()
        {
            PowerManagement.RebootSystem(PowerManagement.ShutdownForceFlag.Force);
            PowerManagement.ShutdownSystem(false);

            Assert.Equal("PalSysManagement.dll", PowerManagement.PalAssemblyName);
            // Each call is expected to add one line to the log, with its force flag.
            Assert.Equal(new[] { "RebootSystem force=true", "ShutdownSystem force=false" }, File.ReadAllLines("pal/SysManagement.log"));
        }
    }
}
