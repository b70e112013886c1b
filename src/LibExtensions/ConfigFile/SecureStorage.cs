/*
 * Defines the keys that identify secure-storage fields and their binary form. The form is one
 * scope byte, then a four-byte field value from BitConverter, then key data specific to each
 * subclass. CreateSecureStorageKey decodes bytes and picks a subclass by scope. Encode writes the
 * same layout back through the EncodeKeyData override. Scope or field values that match no enum
 * member are kept raw in UnknownSSKey, so those keys still encode to their original bytes.
 * CompareTo orders keys by scope, then field, then subclass name, then key data, so keys can be
 * sorted or used in sorted collections.
 */
using Keysight.SA.Ccl.Common;
using Keysight.SA.Ccl.Pal;
using System;
using System.Collections.Generic;
using System.Text;

namespace Keysight.SA.Ccl.ConfigFile
{
    public abstract class SecureStorageKey : IComparable<SecureStorageKey>
    {        
        protected SecureStorageKey(SecureStorageFieldKey field, SecureStorageFieldScope scope)
        {
            Scope = scope;
            Field = field;
        }

        /// <summary>
        /// Example: a 9-byte array gives dataLeft 8 after the scope byte. Reading the field leaves
        /// 4, so bytes 5 to 8 become keyData.
        /// </summary>
        internal static SecureStorageKey CreateSecureStorageKey(byte[] data)
        {
            // ------------------------------------------------------------
            // | 01 byte Scope | 04 byte Field | Variable byte encoded key |
            // ------------------------------------------------------------

            int scopeRaw = data != null ? data[0] : 0;
            // A scope byte that matches no SecureStorageFieldScope member maps to Unknown.
            // scopeRaw keeps the original byte.
            SecureStorageFieldScope scope = ToScope(scopeRaw);

            int dataLeft = data.Length - 1;

            SecureStorageFieldKey field = SecureStorageFieldKey.Unknown;
            int fieldRaw = (int)field;
            // With fewer than 5 bytes the field stays Unknown, and fieldRaw holds Unknown's
            // integer value. Every byte after the scope then becomes key data.
            if (data != null && data.Length >= 5)
            {
                fieldRaw = BitConverter.ToInt32(data, 1);
                field = ToFieldKey(fieldRaw);
                dataLeft -= 4;
            }

            byte[] keyData = new byte[dataLeft];
            // Copies the tail of the array: data.Length - dataLeft is the offset where key data
            // starts, which is 5 when a field was read and 1 otherwise.
            Array.Copy(data, data.Length - dataLeft, keyData, 0, dataLeft);
            
            SecureStorageKey newKey = null;

            // A scope member that none of these cases lists leaves newKey null, and null is
            // returned.
            switch (scope)
            {
                case SecureStorageFieldScope.Unknown:
                    newKey = new UnknownSSKey(scopeRaw, field, fieldRaw, keyData);
                    break;
                case SecureStorageFieldScope.Instrument:
                    newKey = new InstSSKey(field, keyData);
                    break;
                case SecureStorageFieldScope.ProductFamily:
                    newKey = new ProdFamSSKey(field, keyData);
                    break;
                case SecureStorageFieldScope.ProcessConfiguration:
                    newKey = new ProcConfigSSKey(field, keyData);
                    break;
            }

            return newKey;
        }

        public SecureStorageFieldKey Field { get; private set; }


        /// <summary>
        /// If the Key Field or Scope is Unknown, returns False.
        /// Derived Keys should override and return false if the key as incomplete data.
        /// </summary>
        public virtual bool IsValid
        {
            get 
            {
                // Both must be known. Subclasses can tighten the check further, but UnknownSSKey
                // overrides it to return false.
                return Scope != SecureStorageFieldScope.Unknown && 
                       Field != SecureStorageFieldKey.Unknown; 
            }
        }
        public SecureStorageFieldScope Scope { get; private set; }

        /// <summary>
        /// Mirrors CreateSecureStorageKey. For UnknownSSKey the raw scope byte and raw field
        /// integer are written in place of Unknown, so an unrecognized key encodes to its original
        /// bytes.
        /// </summary>
        internal byte[] Encode()
        {
            // ------------------------------------------------------------
            // | 01 byte Scope | 04 byte Field | Variable byte encoded key |
            // ------------------------------------------------------------
            List<byte> encodedKey = new List<byte>();
            // Scope
            encodedKey.Add(this is UnknownSSKey ? (byte)((UnknownSSKey)this).RawScope : (byte)Scope);
            // Field
            encodedKey.AddRange(BitConverter.GetBytes(this is UnknownSSKey ? ((UnknownSSKey)this).RawField : (int)Field));
            EncodeKeyData(encodedKey);

            return encodedKey.ToArray();
        }

        protected virtual void EncodeKeyData(List<byte> encodedKey)
        {
        }

        /// <summary>
        /// Linear search over the enum's members. A value with no match returns Unknown.
        /// </summary>
        internal static SecureStorageFieldKey ToFieldKey(int keyAsInt)
        {
            var fieldKey = SecureStorageFieldKey.Unknown;
            foreach (SecureStorageFieldKey field in Enum.GetValues(typeof(SecureStorageFieldKey)))
            {
                if ((int)field == keyAsInt)
                {
                    fieldKey = field;
                    break;
                }
            }

            return fieldKey;
        }

        internal static SecureStorageFieldScope ToScope(int scopeAsInt)
        {
            var scope = SecureStorageFieldScope.Unknown;
            foreach (SecureStorageFieldScope scopeIter in Enum.GetValues(typeof(SecureStorageFieldScope)))
            {
                if ((int)scopeIter == scopeAsInt)
                {
                    scope = scopeIter;
                    break;
                }
            }

            return scope;
        }

        public override string ToString()
        {
            return String.Format("Scope={0}: Field={1}", Scope, Field);
        }

        /// <summary>
        /// Enum CompareTo compares the underlying integer values. Keys tie only when scope, field,
        /// subclass name and key data all match.
        /// </summary>
        public int CompareTo(SecureStorageKey other)
        {   // assuming all enums are sorted, CompareTo call gives us what we want...
            int compare = 0;
            compare = Scope.CompareTo(other.Scope);
            if (compare != 0)
            {
                return compare;
            }

            compare = Field.CompareTo(other.Field);
            if (compare != 0)
            {
                return compare;
            }

            // Separates subclasses that share a scope and field. It also ensures CompareKeyData
            // normally sees another key of its own type.
            compare = GetType().Name.CompareTo(other.GetType().Name);
            if (compare != 0)
            {
                return compare;
            }

            compare = CompareKeyData(other);
            if (compare != 0)
            {
                return compare;
            }

            return compare;
        }

        /// <summary>
        /// Keys with no key data, such as InstSSKey, compare equal once scope, field and type name
        /// match.
        /// </summary>
        protected virtual int CompareKeyData(SecureStorageKey other)
        {
            return 0;
        }
    }

    public sealed class UnknownSSKey : SecureStorageKey
    {
        /// <summary>
        /// The base scope is always Unknown, whatever the raw byte was. The raw values are stored
        /// separately for Encode and CompareKeyData.
        /// </summary>
        internal UnknownSSKey(int scope, SecureStorageFieldKey field, int fieldAsInt, byte[] data) : base(field, SecureStorageFieldScope.Unknown) 
        {
            RawScope = scope;
            RawField = fieldAsInt;
            // A null array becomes an empty one, so EncodeKeyData and CompareKeyData never see
            // null.
            RawData = data == null ? new byte[0] : data;
            // A warning is reported each time such a key is built, including every decode of an
            // unrecognized key.
            DiagUtils.ReportWarning("Unknown field key format", String.Format("Scope={0}, Field={1}", scope, fieldAsInt));
        }

        internal int RawScope { get; private set; }
        internal byte[] RawData { get; private set; }
        internal int RawField { get; private set; }

        /// <summary>
        /// Returns false for Unknown keys
        /// </summary>
        public override bool IsValid
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Appends the raw bytes unchanged, so decoding followed by Encode gives back the input
        /// bytes.
        /// </summary>
        protected override void EncodeKeyData(List<byte> encodedKey)
        {
            encodedKey.AddRange(RawData);
        }

        protected override int CompareKeyData(SecureStorageKey other)
        {
            int compare = 0;
            UnknownSSKey actualOther = other as UnknownSSKey;
            // A key of another type sorts this key first. Type names have already matched, so this
            // is the ordinary path only for same-named types.
            compare = actualOther == null ? -1 : 0;
            if (compare != 0)
            {
                return compare;
            }

            compare = RawScope.CompareTo(actualOther.RawScope);
            if (compare != 0)
            {
                return compare;
            }

            compare = RawField.CompareTo(actualOther.RawField);
            if (compare != 0)
            {
                return compare;
            }

            // Bytes are compared in order up to the shorter length, and a shorter array then sorts
            // first. Example: [1,2] against [1,2,0] matches on two bytes, then 2 < 3 gives -1.
            int max = Math.Min(RawData.Length, actualOther.RawData.Length);
            for (int i = 0; i < max; ++i)
            {
                compare = RawData[i].CompareTo(actualOther.RawData[i]);
                if (compare != 0)
                {
                    return compare;
                }
            }

            compare = RawData.Length.CompareTo(actualOther.RawData.Length);
            if (compare != 0)
            {
                return compare;
            }

            return compare;
        }

        public override string ToString()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append( base.ToString());
            buf.AppendFormat(", Raw Scope={0}, Field={1}, {2}", 
                RawScope, RawField, FieldUtil.ByteArrayToString(RawData, "Data", 15));
            return buf.ToString();
        }
    }

    public sealed class InstSSKey : SecureStorageKey
    {
        public InstSSKey(SecureStorageFieldKey field) : base( field, SecureStorageFieldScope.Instrument )
		{
		}

        /// <summary>
        /// Any key data bytes are not read. An instrument key encodes none, using the base
        /// EncodeKeyData.
        /// </summary>
        internal InstSSKey(SecureStorageFieldKey field, byte[] data) : base(field, SecureStorageFieldScope.Instrument)
        {
        }
    }

    public sealed class ProdFamSSKey : SecureStorageKey
    {
        public ProdFamSSKey(int prodFamily, SecureStorageFieldKey field) : base( field, SecureStorageFieldScope.ProductFamily)
        {
            ProductFamily = prodFamily;
        }

        internal ProdFamSSKey(SecureStorageFieldKey field, byte[] data)
            : base(field, SecureStorageFieldScope.ProductFamily)
        {
            // Shorter data leaves ProductFamily at 0. The value is read from offset 0, where
            // EncodeKeyData writes it.
            if (data != null && data.Length >= 4)
            {
                ProductFamily = BitConverter.ToInt32(data, 0);
            }
        }

        public int ProductFamily { get; private set; }

        protected override void EncodeKeyData(List<byte> encodedKey)
        {
            // Four BitConverter bytes, matching the decode in the constructor.
            encodedKey.AddRange(BitConverter.GetBytes(ProductFamily));
        }

        protected override int CompareKeyData(SecureStorageKey other)
        {
            int compare = 0;
            ProdFamSSKey actualOther = other as ProdFamSSKey;
            compare = actualOther == null ? -1 : 0;
            if (compare != 0)
            {
                return compare;
            }

            compare = ProductFamily.CompareTo(actualOther.ProductFamily);
            if (compare != 0)
            {
                return compare;
            }

            return compare;
        }

        public override string ToString()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append(base.ToString());
            buf.AppendFormat(", ProdFam={0}", ProductFamily);
            return buf.ToString();
        }
    }

    public sealed class ProcConfigSSKey : SecureStorageKey
    {
        public ProcConfigSSKey(string procConfigName, SecureStorageFieldKey field) : base(field, SecureStorageFieldScope.ProcessConfiguration)
        {            
            ProcessConfigName = procConfigName;
        }

        internal ProcConfigSSKey(SecureStorageFieldKey field, byte[] data)
            : base(field, SecureStorageFieldScope.ProcessConfiguration)
        {
            int oldPos = 0;
            string configName;
            // Reads a string starting at offset 0. The success result is not checked, so
            // ProcessConfigName is whatever value TryGetString writes out.
            FieldUtil.TryGetString(data, "ProcessConfigName", ref oldPos, out configName);
            ProcessConfigName = configName;
        }

        public string ProcessConfigName { get; private set; } 

        public override bool IsValid
        {
            get
            {
                // A null or empty configuration name makes the key invalid, even with a known
                // scope and field.
                return base.IsValid &&
                       !String.IsNullOrEmpty(ProcessConfigName);
            }
        }

        protected override void EncodeKeyData(List<byte> encodedKey)
        {
            // Written with FieldUtil, so the decoding constructor can read it back with
            // FieldUtil.TryGetString.
            FieldUtil.AddStringToBytes(ProcessConfigName, encodedKey);
        }

        protected override int CompareKeyData(SecureStorageKey other)
        {
            int compare = 0;
            ProcConfigSSKey actualOther = other as ProcConfigSSKey;
            compare = actualOther == null ? -1 : 0;
            if (compare != 0)
            {
                return compare;
            }

            compare = FieldUtil.CompareStrings(ProcessConfigName, actualOther.ProcessConfigName);
            if (compare != 0)
            {
                return compare;
            }

            return compare;
        }

        public override string ToString()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append(base.ToString());
            buf.AppendFormat(", Config={0}", FieldUtil.FieldToDisplayString(ProcessConfigName));
            return buf.ToString();
        }
    }
}
