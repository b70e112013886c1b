/*
 * Tests that secure storage keys and entries turn into bytes and back without change, that bytes
 * of an unknown kind are kept and written back as they came, and that FieldUtil's display and
 * comparison helpers order null before empty and show empty, null and set values differently.
 */
using System.Collections.Generic;
using Keysight.SA.Ccl.ConfigFile;
using Xunit;

// SecureStorage, ConfigurationFile.Instance and the PAL stand-in's files are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Keysight.SA.Ccl.Tests
{
    public class KeyEncodingTests
    {
        [Fact]
        public void KeysSurviveEncoding()
        {
            var keys = new SecureStorageKey[]
            {
                new InstSSKey(SecureStorageFieldKey.MfgModel),
                new ProdFamSSKey(53, SecureStorageFieldKey.ModelNumber),
                new ProcConfigSSKey("SA", SecureStorageFieldKey.SerialNumber),
            };

            foreach (SecureStorageKey key in keys)
            {
                // A round trip must keep the key's type, compare equal to the original and stay
                // valid.
                SecureStorageKey decoded = SecureStorageKey.CreateSecureStorageKey(key.Encode());
                Assert.IsType(key.GetType(), decoded);
                Assert.Equal(0, key.CompareTo(decoded));
                Assert.True(decoded.IsValid);
            }
        }

        [Fact]
        public void UnknownScopeIsKeptButNotValid()
        {
            byte[] data = { 9, 2, 0, 0, 0, 0xAB, 0xCD };

            SecureStorageKey key = SecureStorageKey.CreateSecureStorageKey(data);

            Assert.IsType<UnknownSSKey>(key);
            Assert.False(key.IsValid);
            // The unrecognized bytes are expected to be written back exactly as they were read.
            Assert.Equal(data, key.Encode());

            byte[] unknownField = { 9, 77, 0, 0, 0 };
            // These bytes are likewise expected to come back unchanged.
            Assert.Equal(unknownField, SecureStorageKey.CreateSecureStorageKey(unknownField).Encode());
        }

        [Fact]
        public void ProcessConfigurationKeyNeedsAName()
        {
            Assert.False(new ProcConfigSSKey(null, SecureStorageFieldKey.ModelNumber).IsValid);
            // A key is expected to need both a name and a known field.
            Assert.False(new ProcConfigSSKey("SA", SecureStorageFieldKey.Unknown).IsValid);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("N9040B")]
        public void EntrySurvivesEncoding(string value)
        {
            // The null and empty cases check that null and empty values stay distinct after a
            // round trip.
            var entry = new ConfigSSEntry(new ProdFamSSKey(7, SecureStorageFieldKey.MfgModel), value);

            var decoded = new ConfigSSEntry(entry.EntryToBytes());

            Assert.True(decoded.IsValid);
            Assert.Equal(value, decoded.Value);
            Assert.Equal(0, entry.CompareTo(decoded));
        }

        [Fact]
        public void DamagedEntryGetsTheDefaultKey()
        {
            byte[] data = new ConfigSSEntry(new InstSSKey(SecureStorageFieldKey.MfgModel), "N9040B").EntryToBytes();
            // Overwriting the first byte is expected to make the key unreadable.
            data[0] = 200;

            var decoded = new ConfigSSEntry(data);

            Assert.False(decoded.IsValid);
            Assert.IsType<UnknownSSKey>(decoded.Key);
            // The value of an unreadable entry is expected to be null.
            Assert.Contains("Value=<null>", decoded.ToString());
        }

        [Fact]
        public void FieldUtilFormatsAndCompares()
        {
            Assert.Equal("<null>", FieldUtil.FieldToDisplayString(null));
            Assert.Equal("<empty>", FieldUtil.FieldToDisplayString(string.Empty));
            Assert.Equal("'a'", FieldUtil.FieldToDisplayString("a"));

            Assert.Equal("Data=<null>", FieldUtil.ByteArrayToString(null));
            // With a label and a limit of 2, the length 3 is shown, then the first two bytes in
            // hex, then "...".
            Assert.Equal("Key[3]=0A0B...", FieldUtil.ByteArrayToString(new byte[] { 10, 11, 12 }, "Key", 2));

            Assert.Equal(0, FieldUtil.CompareStrings(null, null));
            Assert.True(FieldUtil.CompareStrings(null, "a") < 0);
            Assert.True(FieldUtil.CompareStrings("b", "a") > 0);

            Assert.True(FieldUtil.CompareArrays(new[] { 1, 2 }, new[] { 1, 3 }) < 0);
            // When all common elements match, the longer array is expected to sort after the
            // shorter.
            Assert.True(FieldUtil.CompareArrays(new[] { 1, 2, 0 }, new[] { 1, 2 }) > 0);
            // A null array is expected to sort before an empty one.
            Assert.True(FieldUtil.CompareArrays(null, new int[0]) < 0);
        }
    }
}
