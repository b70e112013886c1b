/*
 * Reads, writes and checks the header record of a config file, whose first byte is a header type
 * and whose remaining bytes are a payload specific to that type. DecodeHeader picks the subclass
 * from the leading byte, and Encode writes the same layout back. UnknownHeaderInfo keeps an
 * unrecognized type byte and its payload so they can be re-encoded. CpuHddMacHeaderInfo either
 * takes a snapshot of the current machine's identifiers from WMIQuery or parses them from bytes.
 * MatchesSystem then compares those stored values with the machine the code is running on.
 * CompareTo orders headers by type first, then by each subclass's own fields.
 */
using Keysight.SA.Ccl.Common;
using System;
using System.Collections.Generic;
using System.Text;

namespace Keysight.SA.Ccl.ConfigFile
{
	/// <summary>
	/// Subclasses supply the payload encoding, the system match and the debug text, while the type
	/// byte is handled here.
	/// </summary>
	internal abstract class HeaderInfo : IComparable<HeaderInfo>
	{
		internal HeaderTypeEnum HeaderType { get; private set; }

		protected HeaderInfo(HeaderTypeEnum headerType)
		{
			HeaderType = headerType;
		}

		internal abstract bool MatchesSystem();
		protected abstract void EncodeHeaderData(List<byte> encodedHeader);
		protected abstract string HeaderInfoAsString { get; }

		/// <summary>
		/// Empty input decodes to an UnknownHeaderInfo with an empty payload. An enum value other
		/// than the two handled cases leaves info null, which ValidateHeader treats as a failed
		/// header.
		/// </summary>
		public static HeaderInfo DecodeHeader(byte[] data)
		{
			HeaderTypeEnum headerType = HeaderTypeEnum.Unknown;
			int rawHeaderType = (int)headerType;
			if (data.Length > 0)
			{
				// data[0] is a byte, so rawHeaderType always lies in 0 to 255 here.
				rawHeaderType = data[0];
				headerType = ToHeaderType(rawHeaderType);
			}

			byte[] dataOnly = null;
			if (data.Length > 0)
			{
				// The payload is everything after the type byte; for a 5-byte record, 4 bytes are
				// copied starting at index 1.
				var dataLength = data.Length - 1;
				dataOnly = new byte[dataLength];
				Array.Copy(data, 1, dataOnly, 0, dataLength);
			}
			else
				dataOnly = new byte[0];

			HeaderInfo info = null;
			switch (headerType)
			{
				case HeaderTypeEnum.Unknown:
					info = new UnknownHeaderInfo(rawHeaderType, dataOnly);
					break;
				case HeaderTypeEnum.CpuHddMac:
					info = new CpuHddMacHeaderInfo(dataOnly);
					break;
			}

			return info;
		}

		// Encode the header as a byte array
		public byte[] Encode()
		{
			var buffer = new List<byte>();
			// An unknown header writes its stored raw type rather than HeaderType.Unknown, so a
			// decoded record keeps its original leading byte when encoded again.
			buffer.Add(this is UnknownHeaderInfo ? (Byte)((UnknownHeaderInfo)this).RawHeaderType : (Byte)HeaderType);
			
			EncodeHeaderData(buffer);

			return buffer.ToArray();
		}

		protected static HeaderTypeEnum ToHeaderType(int headerTypeAsInt)
		{
			// Integers that match no defined enum value fall through to Unknown.
			foreach (HeaderTypeEnum value in Enum.GetValues(typeof(HeaderTypeEnum)))
				if ((int)value == headerTypeAsInt)
					return value;

			return HeaderTypeEnum.Unknown;
		}

		#region "IComparable implementation"
		public virtual int CompareTo(HeaderInfo other)
		{
			int result = 0;

			// Only the type is compared here; subclasses go on to compare their own fields when
			// the types are equal.
			result = HeaderType.CompareTo(other.HeaderType);
			if (result != 0)
				return result;

			return result;
		}
		#endregion

		#region "Debug interface"
		public override string ToString()
		{
			// MatchesSystem queries WMIQuery for CpuHddMacHeaderInfo, so each ToString call reads
			// the current hardware values.
			return string.Format("Ver={0}, Match={1}, {2}", HeaderType, MatchesSystem() ? "Y" : "N", HeaderInfoAsString);
		}
		#endregion
	}

	internal sealed class UnknownHeaderInfo : HeaderInfo
	{
		public byte[] RawData { get; private set; }
		public int RawHeaderType { get; private set; }

		public UnknownHeaderInfo(int headerTypeAsInt, byte[] data) : base(HeaderTypeEnum.Unknown)
		{
			RawHeaderType = headerTypeAsInt;
			// A null payload becomes an empty array, so Encode and CompareTo can always read
			// RawData.Length.
			RawData = data == null ? new byte[0] : data;
		}

		protected override void EncodeHeaderData(List<byte> encodedHeader)
		{
			encodedHeader.AddRange(RawData);
		}

		internal override bool MatchesSystem()
		{
			// An unrecognized header can never match, so ValidateHeader rejects any file whose
			// header type is not understood.
			return false;
		}

		#region "IComparable implementation"
		public override int CompareTo(HeaderInfo other)
		{
			int result = base.CompareTo(other);
			if (result != 0)
				return result;

			var otherHeader = other as UnknownHeaderInfo;
			// The base comparison already found equal header types, so a non-UnknownHeaderInfo
			// here sorts first with -1.
			result = otherHeader == null ? -1 : 0;
			if (result != 0)
				return result;

			result = this.RawHeaderType.CompareTo(otherHeader.RawHeaderType);
			if (result != 0)
				return result;

			// The payloads are compared byte by byte, and a shorter payload sorts first when it is
			// a prefix of the other; for {1,2} against {1,2,3} the loop finds no difference and
			// the length test gives -1.
			int length = Math.Min(this.RawData.Length, otherHeader.RawData.Length);
			for (int i = 0; i < length; i++)
			{
				result = this.RawData[i].CompareTo(otherHeader.RawData[i]);
				if (result != 0)
					return result;
			}

			result = this.RawData.Length.CompareTo(otherHeader.RawData.Length);
			if (result != 0)
				return result;
				
			return result;
		}
		#endregion

		#region "Debug interface"
		protected override string HeaderInfoAsString
		{
			get
			{
				return string.Format("Raw HeaderType={0}, {1}", RawHeaderType, FieldUtil.ByteArrayToString(RawData, "Data"));
			}
		}
		#endregion
	}

	// All version 1 headers have the same format
	internal sealed class CpuHddMacHeaderInfo : HeaderInfo
	{
		private const string XSeriesLabel = "X-Series System Secure Data Store";

		public CpuHddMacHeaderInfo(byte[] data) : base(HeaderTypeEnum.CpuHddMac)
		{
			string temp;
			int offset = 0;
			// The first string must equal the label, and the remaining fields are read with the
			// shared offset in the same order EncodeHeaderData writes them. A field that fails to
			// read becomes empty, as do any trailing fields that are missing.
			if (FieldUtil.TryGetString(data, "XSeries Label", ref offset, out temp) && temp == XSeriesLabel)
			{
				CpuProcessorId = FieldUtil.TryGetString(data, "CpuProcessorId", ref offset, out temp) ? temp : String.Empty;
				CpuUniqueId = FieldUtil.TryGetString(data, "CpuUniqueId", ref offset, out temp) ? temp : String.Empty;
				HddModel = FieldUtil.TryGetString(data, "HddModel", ref offset, out temp) ? temp : String.Empty;
				HddSerialNumber = FieldUtil.TryGetString(data, "HddSerialNumber", ref offset, out temp) ? temp : String.Empty;
				MacAddress = FieldUtil.TryGetString(data, "MacAddress", ref offset, out temp) ? temp : String.Empty;
				SystemName = FieldUtil.TryGetString(data, "SystemName", ref offset, out temp) ? temp : String.Empty;
			}
			else
			{
				// With every field empty, MatchesSystem returns false, because IsMatch never
				// accepts an empty value.
				DiagUtils.ReportError("Error decoding header information, bad header format");
				CpuProcessorId = String.Empty;
				CpuUniqueId = String.Empty;
				HddModel = String.Empty;
				HddSerialNumber = String.Empty;
				MacAddress = String.Empty;
				SystemName = String.Empty;
			}
		}
		
		/// <summary>
		/// Takes a snapshot of the running machine; V1FormatterBase.CreateHeaderInfo uses this when
		/// writing a file.
		/// </summary>
		public CpuHddMacHeaderInfo() : base(HeaderTypeEnum.CpuHddMac)
		{
			CpuProcessorId = WMIQuery.Instance.MainCpuInfo.ProcessorId;
			CpuUniqueId = WMIQuery.Instance.MainCpuInfo.UniqueId;
			HddModel = WMIQuery.Instance.MainHddInfo.Model;
			HddSerialNumber = WMIQuery.Instance.MainHddInfo.SerialNumber;
			MacAddress = WMIQuery.Instance.LowestMacAddress;
			SystemName = WMIQuery.Instance.MainCpuInfo.SystemName;
		}

		public string CpuProcessorId { get; private set; }
		public string CpuUniqueId { get; private set; }
		public string HddModel { get; private set; }
		public string HddSerialNumber { get; private set; }
		public string MacAddress { get; private set; }
		public string SystemName { get; private set; }

		// Encode the fields of this header into a binary array
		protected override void EncodeHeaderData(List<byte> encodedHeader)
		{
			// The label comes first so the decoding constructor can recognize the format; any
			// change to this field order must also be made in that constructor.
			FieldUtil.AddStringToBytes(XSeriesLabel, encodedHeader);
			FieldUtil.AddStringToBytes(CpuProcessorId, encodedHeader);
			FieldUtil.AddStringToBytes(CpuUniqueId, encodedHeader);
			FieldUtil.AddStringToBytes(HddModel, encodedHeader);
			FieldUtil.AddStringToBytes(HddSerialNumber, encodedHeader);
			FieldUtil.AddStringToBytes(MacAddress, encodedHeader);
			FieldUtil.AddStringToBytes(SystemName, encodedHeader);
		}

		// When reading a header from a file, see if this instance is one of the acceptable instances for this file
		internal override bool MatchesSystem()
		{
			// Some computers will report fake serial numbers if they don't find good hardware serial numbers.
			// These could lead to false positives.

			// We can verify the system is correct by looking at a combination of CPU, MAC Address, HDD and OS info

			// CPU Processor Id and UniqueId are the most reliable values. Some computers don't provide accurate
			// HDD or operating system info
			if (IsMatch(CpuProcessorId, WMIQuery.Instance.MainCpuInfo.ProcessorId) && 
				IsMatch(CpuUniqueId, WMIQuery.Instance.MainCpuInfo.UniqueId))
				return true;
			// The HDD model and serial number together are the second complete way to match.
			if (IsMatch(HddModel, WMIQuery.Instance.MainHddInfo.Model) &&
				IsMatch(HddSerialNumber, WMIQuery.Instance.MainHddInfo.SerialNumber))
				return true;
			// A matching MAC address is not enough on its own; at least one of processor id, HDD
			// model or system name must also match. For example, equal MAC and SystemName values
			// give true through the third check, even if the CPU and HDD values differ.
			if (IsMatch(MacAddress, WMIQuery.Instance.LowestMacAddress))
			{
				if (IsMatch(CpuProcessorId, WMIQuery.Instance.MainCpuInfo.ProcessorId))
					return true;
				if (IsMatch(HddModel, WMIQuery.Instance.MainHddInfo.Model))
					return true;
				if (IsMatch(SystemName, WMIQuery.Instance.MainCpuInfo.SystemName))
					return true;
			}
			return false;
		}

		#region "Debug interface"
		protected override string HeaderInfoAsString
		{
			get
			{
				var message = new StringBuilder();
				message.AppendFormat("CPU={0}", FieldUtil.FieldToDisplayString(CpuProcessorId));
				message.AppendFormat(", CPU Unique Id={0}", FieldUtil.FieldToDisplayString(CpuUniqueId));
				message.AppendFormat(", HDD={0}", FieldUtil.FieldToDisplayString(HddModel));
				message.AppendFormat(", HDD SerNum={0}", FieldUtil.FieldToDisplayString(HddSerialNumber));
				message.AppendFormat(", MAC={0}", FieldUtil.FieldToDisplayString(MacAddress));
				message.AppendFormat(", System Name={0}", FieldUtil.FieldToDisplayString(SystemName));
				return message.ToString();
			}
		}
		#endregion
		#region "Helper functions"
		private bool IsMatch(string value, string wmiValue)
		{
			if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(wmiValue))
				return false; // We need both values to match. comparing nulls or empty strings isn't useful
			return value == wmiValue;
		}
		#endregion

		#region "IComparable implementation"
		public override int CompareTo(HeaderInfo other)
		{
			int result = base.CompareTo(other);
			if (result != 0)
				return result;

			// Base class sorted to different types
			var cpuHeader = other as CpuHddMacHeaderInfo;
			// As in UnknownHeaderInfo, an object of another class with the same header type sorts
			// first.
			result = cpuHeader == null ? -1 : 0;
			if (result != 0)
				return result;

			// Fields are compared in the order they are encoded, and the first difference decides
			// the result.
			result = FieldUtil.CompareStrings(this.CpuProcessorId, cpuHeader.CpuProcessorId);
			if (result != 0)
				return result;

			result = FieldUtil.CompareStrings(this.CpuUniqueId, cpuHeader.CpuUniqueId);
			if (result != 0)
				return result;

			result = FieldUtil.CompareStrings(this.HddModel, cpuHeader.HddModel);
			if (result != 0)
				return result;

			result = FieldUtil.CompareStrings(this.HddSerialNumber, cpuHeader.HddSerialNumber);
			if (result != 0)
				return result;

			result = FieldUtil.CompareStrings(this.MacAddress, cpuHeader.MacAddress);
			if (result != 0)
				return result;

			result = FieldUtil.CompareStrings(this.SystemName, cpuHeader.SystemName);
			if (result != 0)
				return result;
			return result;
		}
		#endregion
	}
}
