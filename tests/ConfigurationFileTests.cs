/*
 * Tests for ConfigurationFile.Instance, which holds secure storage values in memory, saves them to
 * a main file and a backup file (FileList's first and last entries), and reloads them through
 * Refresh, with SecureStorage reading values back through it. Every test starts with both files
 * deleted and nothing held, then writes keys of the instrument, product family and process
 * configuration scopes and checks what Refresh and TryGetValue give back. Because the instance is
 * shared by the whole process, tests must not run in parallel.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Keysight.SA.Ccl.ConfigFile;
using Keysight.SA.Ccl.Pal;
using Xunit;

namespace Keysight.SA.Ccl.Tests
{
    /// <summary>
    /// Both enums use the number 53, so the test can show that a product family lookup depends on
    /// the enum type as well as on its number.
    /// </summary>
    public enum ProductFamilyEnum
    {
        SignalAnalyzer = 53,
    }

    public enum OtherFamilyEnum
    {
        SignalAnalyzer = 53,
    }

    public class ConfigurationFileTests
    {
        private static readonly ConfigurationFile File = ConfigurationFile.Instance;
        private static readonly string MainFile = File.FileList.First();
        private static readonly string BackupFile = File.FileList.Last();

        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test.
        /// </summary>
        public ConfigurationFileTests()
        {
            // Creating the directory first lets the first write succeed on a machine that never
            // had the files.
            Directory.CreateDirectory(Path.GetDirectoryName(MainFile));
            foreach (string fileName in File.FileList)
            {
                System.IO.File.Delete(fileName);
            }

            // Deleting the files alone would leave values from the previous test held in memory.
            File.Clear();
        }

        private static void SetFamilyAndConfigValues()
        {
            Assert.True(File.SetValues(new[]
            {
                new KeyValuePair<SecureStorageKey, string>(new ProdFamSSKey(53, SecureStorageFieldKey.ModelNumber), "N9040B"),
                new KeyValuePair<SecureStorageKey, string>(new ProcConfigSSKey("SA", SecureStorageFieldKey.SerialNumber), "MY1234"),
            }));
        }

        /// <summary>
        /// Inverts every bit of the fourth byte, so the file must be at least four bytes long.
        /// </summary>
        private static void Damage(string fileName)
        {
            byte[] bytes = System.IO.File.ReadAllBytes(fileName);
            bytes[3] ^= 0xFF;
            System.IO.File.WriteAllBytes(fileName, bytes);
        }

        [Fact]
        public void StoredValuesAreReadThroughSecureStorage()
        {
            Assert.True(File.SetValue(new InstSSKey(SecureStorageFieldKey.MfgModel), "N9042B"));
            SetFamilyAndConfigValues();
            Assert.True(File.Refresh());

            string value;
            Assert.True(SecureStorage.TryGetInstrumentProperty(SecureStorageFieldKey.MfgModel, out value));
            Assert.Equal("N9042B", value);
            Assert.True(SecureStorage.TryGetProductFamilyProperty(ProductFamilyEnum.SignalAnalyzer, SecureStorageFieldKey.ModelNumber, out value));
            Assert.Equal("N9040B", value);
            // The same number under OtherFamilyEnum is expected not to find the value stored for
            // family 53.
            Assert.False(SecureStorage.TryGetProductFamilyProperty(OtherFamilyEnum.SignalAnalyzer, SecureStorageFieldKey.ModelNumber, out value));
            Assert.True(SecureStorage.TryGetProcessConfigurationProperty("SA", SecureStorageFieldKey.SerialNumber, out value));
            Assert.Equal("MY1234", value);
            Assert.False(SecureStorage.TryGetProcessConfigurationProperty("SA", SecureStorageFieldKey.ModelNumber, out value));
            // A missing field is expected to return false and set the out value to null.
            Assert.Null(value);

            // After the cache is cleared the model number must be read again, and is expected to
            // come back unchanged.
            SecureStorage.ClearCache();
            Assert.Equal("N9042B", SecureStorage.ManufacturingModelNumber);
            Assert.True(SecureStorage.IsManufacturingModelNumberValid);
        }

        [Fact]
        public void NullValueRemovesKey()
        {
            SetFamilyAndConfigValues();
            var key = new ProdFamSSKey(53, SecureStorageFieldKey.ModelNumber);

            Assert.True(File.SetValue(key, null));
            Assert.True(File.Refresh());

            string value;
            Assert.False(File.TryGetValue(key, out value));
            // Only the process configuration entry is expected to remain.
            Assert.Single(File.Data);
        }

        [Fact]
        public void InvalidKeyIsRefused()
        {
            SetFamilyAndConfigValues();

            // A process configuration key with a null name is expected to be refused and not
            // written.
            Assert.False(File.SetValue(new ProcConfigSSKey(null, SecureStorageFieldKey.ModelNumber), "x"));

            Assert.True(File.Refresh());
            Assert.Equal(2, File.Data.Count());
        }

        [Fact]
        public void ClearEmptiesWhatIsHeldButNotTheFiles()
        {
            SetFamilyAndConfigValues();

            File.Clear();
            Assert.Empty(File.Data);
            Assert.True(File.SetValue(new InstSSKey(SecureStorageFieldKey.MfgModel), "N9042B"));

            Assert.True(File.Refresh());
            // A single entry means the write after Clear does not bring the two earlier values
            // back.
            Assert.Single(File.Data);
        }

        [Fact]
        public void BackupSuppliesValuesWhenMainFileIsDamaged()
        {
            SetFamilyAndConfigValues();
            Damage(MainFile);

            Assert.True(File.Refresh());
            string value;
            Assert.True(File.TryGetValue(new ProcConfigSSKey("SA", SecureStorageFieldKey.SerialNumber), out value));
            Assert.Equal("MY1234", value);

            Damage(BackupFile);
            // With both files damaged, Refresh is expected to fail and hold nothing.
            Assert.False(File.Refresh());
            Assert.Empty(File.Data);
        }
    }
}
