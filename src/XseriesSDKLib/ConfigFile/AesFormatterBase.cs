using Keysight.SA.Ccl.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace Keysight.SA.Ccl.ConfigFile
{
	// Serializes/deserializes the configuration options (ConfigDataEntry) passed into ConfigFile.
	// Encrypts the output when writing to file and decrypts the output when reading from a file.
	internal abstract class AesFormatterBase : FormatterBase
	{
		private CryptoProvider _aesHeader; // See AesHeader
		private CryptoProvider _aesData; // See AesData

		/// <summary>
		/// The header and data records use separate providers with different keys, each created on
		/// first use and named after the file format version plus ".Header" or ".Data".
		/// </summary>
		private CryptoProvider AesHeader // header sub-file uses this Aes decoder
		{
			get
			{
				if (_aesHeader == null)
					_aesHeader = new CryptoProvider(SetupHeaderEncryptionKey, this.FileFormatVersion.ToString() + ".Header");
				return _aesHeader;
			}
		}

		private CryptoProvider AesData // data sub-file uses this Aes decoder
		{
			get
			{
				if (_aesData == null)
					_aesData = new CryptoProvider(SetupDataEncryptionKey, this.FileFormatVersion.ToString() + ".Data");
				return _aesData;
			}
		}

		protected abstract byte[] CreateHeaderInfo();
		protected abstract void SetupDataEncryptionKey(AesCryptoServiceProvider aes);
		protected abstract void SetupHeaderEncryptionKey(AesCryptoServiceProvider aes);

		public AesFormatterBase(FileFormatVersion version) : base(version) { }

		// Read the header data from the file and check to see if it matches this computer.
		// The first record in the file is expected to be the header. If it is not a header
		// or doesn't decrypt correctly or doesn't match this system, just return false (don't load the config file)
		protected override bool ValidateHeader(System.IO.FileStream file)
		{
			// The header must be the first record. At end of file this returns an empty array, so
			// decryption then fails or the decode yields no usable header.
			var encodedHeader = ReadNextEntry(file, AesHeader.DebugName);

			byte[] decryptedHeader;
			if (!GetDecryptedHeader(encodedHeader, string.Format("Validate {0} header", file.Name), out decryptedHeader))
				return false;

			// The result is null only when the type byte maps to a HeaderTypeEnum value with no
			// case in DecodeHeader. An unrecognised byte gives an UnknownHeaderInfo, whose
			// MatchesSystem is always false.
			var header = HeaderInfo.DecodeHeader(decryptedHeader);
			if (header == null)
				return false;

			// This is the first AES decode we've successfully done. Check if the header really matches this instance.
			return header.MatchesSystem();
		}

		// Writes the header record to the file. The header is encrypted with a different key that the rest of the file data.
		protected override void WriteHeader(FileStream file)
		{
			string debugContext = string.Format("Write {0} header", file.Name);

			byte[] header = CreateHeaderInfo();
			byte[] encryptedHeader = GetEncryptedHeader(header, debugContext);
			WriteEntry(file, encryptedHeader, AesHeader.DebugName);
		}

		// Read the contents of the file and de-serialize them into the ConfigDataEntry
		protected override bool Read(FileStream file, List<ConfigDataEntry> data)
		{
			bool noIssues = true;
			string debugContext = "Read entry from " + file.Name;
			// A bad record only clears noIssues, and the loop goes on, so later records still
			// load. A truncated record throws InvalidDataException from ReadNextEntry, which is
			// not caught here.
			while (file.Position < file.Length)
			{
				byte[] encodedEntry = ReadNextEntry(file, AesData.DebugName);

				byte[] decryptedData;
				if (!GetDecryptedData(encodedEntry, debugContext, out decryptedData))
					noIssues = false;
				else
				{
					ConfigDataEntry entry = null;
					if (!TryCreateConfigData(decryptedData, debugContext, out entry))
						noIssues = false;
					// The entry is added whenever one was produced, even if TryCreateConfigData
					// reported a problem.
					if (entry != null)
						data.Add(entry);
				}
			}

			return noIssues;
		}

		// Write config data entries to the file. Each entry is encrypted before saving to the file.
		protected override void Write(FileStream file, List<ConfigDataEntry> data)
		{
			string debugContext = "Write data to " + file.Name;
			// The first exception ends the loop. Records already written stay in the file, and the
			// exception is reported, not rethrown.
			try
			{
				foreach (var entry in data)
				{
					var entryBytes = EntryToBytes(entry); // serialize the entry in to raw
					EncryptAndWrite(file, debugContext, entryBytes);
				}
			}
			catch (Exception ex)
			{
				DiagUtils.ReportException(debugContext, ex);
			}
		}

		/// <summary>
		/// Each data record is a 2-byte length followed by the encrypted entry bytes.
		/// </summary>
		internal void EncryptAndWrite(FileStream file, string debugContext, byte[] entryBytes)
		{
			var encodedEntry = GetEncryptedData(entryBytes, debugContext);
			WriteEntry(file, encodedEntry, AesData.DebugName);
		}

		// The Aes Provider needs to be reset after the file has been read or written to
		protected override void ResetSecurityProvider()
		{
			ResetCryptoProviders();
		}

		private bool TryCreateConfigData(byte[] decryptedBytes, string debugContext, out ConfigDataEntry entry)
		{
			bool noIssues = false;
			entry = null;
			// The decrypted layout is an Int32 type in BitConverter byte order followed by the
			// payload. For example, 10 bytes give a type from bytes 0-3 and a 6-byte payload.
			if (decryptedBytes == null || decryptedBytes.Length < 4)
				return false;

			try
			{
				Int32 configDataType = BitConverter.ToInt32(decryptedBytes, 0);

				var rawData = new Byte[decryptedBytes.Length - 4];
				Array.Copy(decryptedBytes, 4, rawData, 0, decryptedBytes.Length - 4);

				// convert the raw bytes for this entry into the proper config data type
				noIssues = ConfigDataEntry.TryCreateEntry(configDataType, rawData, out entry);
			}
			catch (Exception ex)
			{
				DiagUtils.ReportException(debugContext, ex, "Failed to get config data entry");
				noIssues = false;
			}

			return noIssues;
		}

		// Serialize the data in a config data entry for write to the file
		private byte[] EntryToBytes(ConfigDataEntry entry)
		{
			var buffer = new List<byte>();

			Int32 dataTypeInt = (Int32)entry.DataType;
			// Unknown entries keep the raw type integer they were read with, so unrecognised types
			// are written back unchanged.
			if (entry.DataType == ConfigDataType.Unknown)
			{
				var unknownEntry = entry as ConfigDataUnknownEntry;
				if (unknownEntry != null)
					dataTypeInt = unknownEntry.RawDataType;
			}

			buffer.AddRange(BitConverter.GetBytes(dataTypeInt));
			buffer.AddRange(entry.EntryToBytes());
			return buffer.ToArray();
		}

		// Reads the next length-prefixed entry from the file and returns its raw bytes.
		// Returns an empty array if the end of the file has been reached.
		private static Byte[] ReadNextEntry(FileStream file, string debugName = "Formatter")
		{
			if (file.Position >= file.Length)
				return new Byte[0];

			// First 2 bytes of each record contain the number of bytes in the rest of the record
			byte[] recordLength = new Byte[2];
			// The prefix is read in BitConverter byte order, matching WriteEntry.
			file.Read(recordLength, 0, recordLength.Length);

			// Read that number of bytes into a buffer to pass to the ConfigDataEntry handler
			Int16 bufferLength = BitConverter.ToInt16(recordLength, 0);
			byte[] buffer = new Byte[bufferLength];
			int bytesRead = file.Read(buffer, 0, bufferLength);
			if (bytesRead < bufferLength)
				throw new InvalidDataException(string.Format("{0}: Expected entry length was {1}, but only read {2} bytes", file.Name, bufferLength, bytesRead));

			if (DiagUtils.DebugSwitch.TraceVerbose)
				DiagUtils.ReportDebugMessage(string.Format("{0} read {1} bytes: {2}", Path.GetFileName(file.Name), bytesRead, FieldUtil.ByteArrayToString(buffer, "Data")), debugName);

			return buffer;
		}

		// Write the bytes for this entry to the file we are currently writing
		internal static void WriteEntry(FileStream file, byte[] entry, string debugName = "Formatter")
		{
			// Get the length of the current buffer, don't let it get longer than Int16.Max
			int currentBufferLength = entry.Length;
			if (currentBufferLength > Int16.MaxValue)
				currentBufferLength = Int16.MaxValue;

			// First 2 bytes of each record contain the number of bytes in the rest of the record
			file.Write(BitConverter.GetBytes((Int16)currentBufferLength), 0, sizeof(Int16));

			// Write the bytes that contain the raw ConfigDataEntry
			file.Write(entry, 0, currentBufferLength);

			if (DiagUtils.DebugSwitch.TraceVerbose)
				DiagUtils.ReportDebugMessage(string.Format("{0} wrote {1} bytes: {2}", Path.GetFileName(file.Name), currentBufferLength, FieldUtil.ByteArrayToString(entry, "Data")), debugName);
		}

		// Build the key and IV by combining the file name, path and key string bytes
		protected static void SetupEncryptionKey(AesCryptoServiceProvider aes, byte[] filenameBytes, byte[] relPathBytes, byte[] keyBytes)
		{
			// Each byte is its index XORed with the byte at the same index of each input that is
			// long enough. Key and IV are filled from the same sequence. With a 256-bit key and
			// 128-bit block, keyLength is 32 and ivLength 16, so the IV equals the first 16 key
			// bytes.
			int keyLength = aes.KeySize / 8;
			int ivLength = aes.BlockSize / 8;
			int maxLength = Math.Max(keyLength, ivLength);

			byte[] key = new byte[keyLength];
			byte[] iv = new byte[ivLength];
			for (int index = 0; index < maxLength; index++)
			{
				byte value = (byte)index;
				if (index < filenameBytes.Length)
					value ^= filenameBytes[index];
				if (index < relPathBytes.Length)
					value ^= relPathBytes[index];
				if (index < keyBytes.Length)
					value ^= keyBytes[index];

				if (index < keyLength)
					key[index] = value;
				if (index < ivLength)
					iv[index] = value;
			}

			aes.Key = key;
			aes.IV = iv;
		}

		private void ResetCryptoProviders()
		{
			// Disposing drops the configured key. The next transform request rebuilds the provider
			// and runs the key setup again, so the machine information is read again.
			if (_aesData != null)
				_aesData.Reset();
			if (_aesHeader != null)
				_aesHeader.Reset();
		}

		private byte[] GetEncryptedHeader(byte[] source, string debugContext)
		{
			return GetEncryptedBytes(source, AesHeader, debugContext);
		}

		private byte[] GetEncryptedData(byte[] source, string debugContext)
		{
			return GetEncryptedBytes(source, AesData, debugContext);
		}

		// Encrypt the source bytes. Returns an empty array if the encryption fails.
		private byte[] GetEncryptedBytes(byte[] source, CryptoProvider cryptoProvider, string debugContext)
		{
			byte[] encryptedData = new byte[0];
			// The transform is created outside the try, so a failure during key setup propagates
			// to the caller instead of being reported here.
			using (ICryptoTransform encryptor = cryptoProvider.GetEncryptTransform())
			{
				try
				{
					using (var memoryStream = new MemoryStream())
					{
						// The CryptoStream must be disposed before ToArray so that the final
						// padded block is flushed into memoryStream. Reading earlier would drop
						// it.
						using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
							cryptoStream.Write(source, 0, source.Length);
						encryptedData = memoryStream.ToArray();
					}
				}
				catch (Exception ex)
				{
					DiagUtils.ReportException(debugContext, ex);
				}
			}
			return encryptedData;
		}

		private bool GetDecryptedHeader(byte[] data, string debugContext, out byte[] decryptedData)
		{
			return GetDecryptedBytes(data, AesHeader, debugContext, out decryptedData);
		}

		private bool GetDecryptedData(byte[] data, string debugContext, out byte[] decryptedData)
		{
			return GetDecryptedBytes(data, AesData, debugContext, out decryptedData);
		}

		// Decrypt the data bytes. Returns false if the decryption fails.
		private bool GetDecryptedBytes(byte[] data, CryptoProvider cryptoProvider, string debugContext, out byte[] decryptedData)
		{
			decryptedData = new byte[0];
			using (ICryptoTransform decryptor = cryptoProvider.GetDecryptTransform())
			{
				try
				{
					using (var memoryStream = new MemoryStream())
					{
						// Padding is checked when the CryptoStream is disposed. A wrong key
						// usually throws there, is caught, and leaves decryptedData empty.
						using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Write))
							cryptoStream.Write(data, 0, data.Length);
						decryptedData = memoryStream.ToArray();
					}
				}
				catch (Exception ex)
				{
					DiagUtils.ReportException(debugContext, ex);
					return false;
				}
			}
			return true;
		}

		// handler of AES keys and IVs for encryption and decryption
		private class CryptoProvider
		{
			/// <summary>
			/// The lock keeps lazy initialization and Reset from interleaving, so a transform is
			/// never created from a provider being disposed.
			/// </summary>
			private object _stateLock = new object();
			private AesCryptoServiceProvider _aes;                        // currently configured aes provider
			private Action<AesCryptoServiceProvider> SetupEncryptionKey;  // function to properly seed the encryption key
			private string _debugName;

#region "Initialization"
			public CryptoProvider(Action<AesCryptoServiceProvider> setupEncryptionKey, string debugName)
			{
				SetupEncryptionKey = setupEncryptionKey;
				_debugName = debugName;
			}

			public AesCryptoServiceProvider ServiceProvider
			{
				get
				{
					lock (_stateLock)
					{
						if (_aes == null)
							Initialize();
						return _aes;
					}
				}
			}
			
			public ICryptoTransform GetEncryptTransform()
			{
				lock (_stateLock)
				{
					if (_aes == null)
						Initialize();

					return _aes.CreateEncryptor(_aes.Key, _aes.IV);
				}
			}

			public ICryptoTransform GetDecryptTransform()
			{
				lock (_stateLock)
				{
					if (_aes == null)
						Initialize();
					
					return _aes.CreateDecryptor(_aes.Key, _aes.IV);
				}
			}

			public void Reset()
			{
				lock (_stateLock)
				{
					if (_aes != null)
					{
						_aes.Dispose();
						_aes = null;
					}
				}
			}

			private void Initialize()
			{
				// This uses the largest legal key and block sizes, with the block size capped at
				// the key size. The sizes are set before SetupEncryptionKey because changing
				// KeySize in .NET discards any key already assigned.
				AesCryptoServiceProvider aes = new AesCryptoServiceProvider();

				// set up the block and key size and the associated key and IV
				var maxKeySize = GetMax(aes.LegalKeySizes);
				var maxBlockSize = GetMax(aes.LegalBlockSizes);

				// The block size can't be larger than the key size
				if (maxBlockSize > maxKeySize)
					maxBlockSize = maxKeySize;
				if (aes.KeySize != maxKeySize)
					aes.KeySize = maxKeySize;
				if (aes.BlockSize != maxBlockSize)
					aes.BlockSize = maxBlockSize;
				SetupEncryptionKey(aes);

				this._aes = aes;
			}

			private int GetMax(KeySizes[] keySizes)
			{
				// An empty KeySizes array gives 0.
				int maxSize = 0;
				foreach (var size in keySizes)
				{
					if (size.MaxSize > maxSize)
						maxSize = size.MaxSize;
				}
				return maxSize;
			}

			private string GetDebugKeyIvText(bool includeComma = true)
			{
				return string.Empty;
			}
			#endregion

			#region "member accessors"
			internal string DebugName { get { return _debugName; } }
			#endregion

			#region "debug info"
			public override string ToString()
			{
				return string.Format("{0}: Initialized={1}", _debugName, _aes == null ? "N" : "Y");
			}
			#endregion
		}
	}

	internal abstract class V1FormatterBase : AesFormatterBase
	{
		private const string KEY_STRING_FOR_DES = "<config-data-key-placeholder>"; // encryption key string for V1 format

		public V1FormatterBase(FileFormatVersion version) : base(version) { }

		protected abstract string GetInstUniqueInfo();

		protected override byte[] CreateHeaderInfo()
		{
			CpuHddMacHeaderInfo header = new CpuHddMacHeaderInfo();
			return header.Encode();
		}

		protected override void SetupDataEncryptionKey(AesCryptoServiceProvider aes)
		{
			// The data key depends on GetInstUniqueInfo, so data records only decrypt on a machine
			// that yields the same string.
			SetupEncryptionKey(aes,
				System.Text.Encoding.ASCII.GetBytes("XsaSysSecStData.dat"),
				System.Text.Encoding.ASCII.GetBytes(GetInstUniqueInfo()),
				System.Text.Encoding.ASCII.GetBytes(KEY_STRING_FOR_DES)
			);
		}

		protected override void SetupHeaderEncryptionKey(AesCryptoServiceProvider aes)
		{
			// The header key uses only fixed strings, so the header can be decrypted on any
			// machine and then checked with MatchesSystem.
			SetupEncryptionKey(aes,
				System.Text.Encoding.ASCII.GetBytes("XsaSysSecStData.dat"),
				System.Text.Encoding.ASCII.GetBytes("Keysight\\X-Series Instrument"),
				System.Text.Encoding.ASCII.GetBytes(KEY_STRING_FOR_DES)
			);
		}
	}

	internal sealed class V1MainFormatter : V1FormatterBase
	{
		public V1MainFormatter() : base(FileFormatVersion.Version1) { }

		/// <summary>
		/// This value seeds the data key. Changing the order of preference, or the fallback, makes
		/// files written before the change unreadable on the same machine. The order is CPU unique
		/// id, lowest MAC, processor id, then CPU name.
		/// </summary>
		protected override string GetInstUniqueInfo()
		{
			WMIQuery.InstCpuInfo mainCpu = WMIQuery.Instance.MainCpuInfo;
			if (mainCpu != null)
			{
				// CPU and individual network card serial numbers are very reliable. Some operating systems will create
				// bogus HDD serial numbers if they can't find anything.
				if (!string.IsNullOrEmpty(mainCpu.UniqueId))
					return mainCpu.UniqueId;
				var macAddress = WMIQuery.Instance.LowestMacAddress;
				if (!string.IsNullOrEmpty(macAddress))
					return macAddress;

				if (!string.IsNullOrEmpty(mainCpu.ProcessorId))
					return mainCpu.ProcessorId;

				if (!string.IsNullOrEmpty(mainCpu.Name))
					return mainCpu.Name;
			}
			return "Keysight\\X-Series Instrument"; // bad encryption, but can't access computer info any other way
		}
	}

	internal sealed class V1BackupFormatter : V1FormatterBase
	{
		public V1BackupFormatter() : base(FileFormatVersion.Version1Bak) { }

		/// <summary>
		/// The order of preference is HDD serial, system name, lowest MAC, then HDD model. A null
		/// MainHddInfo goes straight to the fixed string, even when CPU data exists. Reordering
		/// changes the key for existing backup files.
		/// </summary>
		protected override string GetInstUniqueInfo()
		{
			WMIQuery.InstDiskDriveInfo mainHdd = WMIQuery.Instance.MainHddInfo;

			if (mainHdd != null)
			{
				// HDD Serial number and the operating system name are the most reliable
				if (!string.IsNullOrEmpty(mainHdd.SerialNumber))
					return mainHdd.SerialNumber;

				WMIQuery.InstCpuInfo mainCpu = WMIQuery.Instance.MainCpuInfo;
				if (mainCpu != null && !string.IsNullOrEmpty(mainCpu.SystemName))
					return mainCpu.SystemName;

				// these are secondary options, but some hardware doesn't return good HDD serial numbers and
				// some operating systems don't setup a valid CPU values
				var macAddress = WMIQuery.Instance.LowestMacAddress;
				if (!string.IsNullOrEmpty(macAddress))
					return macAddress;

				if (!string.IsNullOrEmpty(mainHdd.Model))
					return mainHdd.Model;
			}
			return "Keysight\\X-Series Instrument"; // bad encryption, but can't access computer info any other way
		}
	}
}
