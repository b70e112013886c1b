using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using System.Collections;
using System.Diagnostics;
using System.Text;
using System.Collections.Generic;

namespace Keysight.SA.Ccl.Pal
{
    /// <summary>
    /// This class is used to support a persistent cache of objects in which those objects are not given to the instrument firmware for any use.
    /// </summary>
    public class InstrSpecificStream
    {
        #region Construction
        public InstrSpecificStream()
        {}
        #endregion

        #region Usage
        public void Add(object data)
        {
            lock (_stateLock)
            {
                _cache.Add(data);
            }
        }

        public void Clear()
        {
            lock (_stateLock)
            {
                _cache.Clear();
            }
        }

        public int Count
        {
            get { return _cache.Count; }
        }

        /// <summary>
        /// Replaces the cache with the stored contents. The cache is cleared first, so a failed
        /// read leaves it empty or holding only what was deserialized before the failure.
        /// </summary>
        public void Read()
        {
            lock (_stateLock)
            {
                _cache.Clear();
                
                // Read data from SecureStorage.
                byte[] is_data = null;
                uint dataSize = 0;
                bool rc = false;
                System.Exception failedToRead = null;
                
                // Try for active. Don't throw exception if it's not in the SS, because the mirror might have it.
                try
                {
                    // The first argument picks the area: false reads the active area, true reads
                    // the mirror.
                    rc = PalSStorageWrapper.GetLegacyData(
                        false,  // Active         - IN
                        out is_data,
                        ref dataSize);
                }
                catch (Exception e)
                {
                    string msg = string.Format("{0} while reading from SecureStorage: {1}", e.GetType().Name, e.Message);
                    Trace.WriteLine(msg, this.GetType().Name);
                    failedToRead = new System.IO.IOException(msg, e);
                }
                
                // If not found in active, then try for the mirror.
                if (!rc)
                {
                    // Also reached when the active read threw, because rc is still false then.
                    try
                    {
                        rc = PalSStorageWrapper.GetLegacyData(
                            true,  // Mirror         - IN
                            out is_data,
                            ref dataSize);
                    }
                    catch (Exception e)
                    {
                        string msg = string.Format("{0} while reading from SecureStorage mirror: {1}", e.GetType().Name, e.Message);
                        Trace.WriteLine(msg, this.GetType().Name);
                        // The active-area error is kept in preference to the mirror's, so the
                        // first failure is the one reported.
                        if (failedToRead == null)
                            failedToRead = new System.IO.IOException(msg, e);
                    }
                }
                
                // If not read from active and not read from mirror, then if there was an exception then re-throw it now.
                if (!rc && failedToRead != null)
                    throw failedToRead;
                
                // If read from active or mirror.
                if (rc)
                {
                    // Instantiate/deserialize.
                    try
                    {
                        using (MemoryStream ms = new MemoryStream(is_data, false))
                        {
                            BinaryFormatter bf = new BinaryFormatter();
                            bf.Binder = new AcclDesktopApplicationSpecificBinder();
                            // Write stores the objects back to back in one buffer, so they are
                            // deserialized one by one until every byte is consumed. Objects read
                            // before a failure stay in the cache.
                            while (ms.Position < ms.Length)
                            {
                                object o = bf.Deserialize(ms);
                                _cache.Add(o);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        string errmsg = string.Format("{0} while deserializing InstrSpecific stream from SecureStorage: {1}",
                            e.GetType().Name, e.Message);
                        Trace.WriteLine(errmsg, this.GetType().Name);
                        throw new InvalidDataException(errmsg, e);
                    }
                }
            }
        }

        /// <summary>
        /// Removes and returns only the objects whose runtime type is exactly type; instances of
        /// derived types stay. The rest are copied into a fresh list in their original order.
        /// </summary>
        public ArrayList Retrieve(Type type)
        {
            ArrayList retList = new ArrayList();
            List<object> newcache;

            lock (_stateLock)
            {
                newcache = _cache;
                _cache = new List<object>();
                foreach (object value in newcache)
                {
                    if (value.GetType() == type)
                    {
                        retList.Add(value);
                    }
                    else
                    {
                        _cache.Add(value);
                    }
                }
            }

            return retList;
        }

        public IEnumerable<Type> TypeList
        {
            get
            {
                // Type does not implement IComparable, so a SortedSet with the default comparer
                // would throw. Ordinal comparison of the assembly-qualified name gives a stable,
                // culture-independent order.
                SortedSet<Type> typelist = new SortedSet<Type>(Comparer<Type>.Create(
                    (x, y) => string.CompareOrdinal(x.AssemblyQualifiedName, y.AssemblyQualifiedName)));

                lock (_stateLock)
                {
                    foreach (Object o in _cache)
                    {
                        Type elementType = o.GetType();
                        if (!typelist.Contains(elementType))
                        {
                            typelist.Add(elementType);
                        }
                    }
                }

                // Returns a copy, so callers can enumerate it outside the lock.
                return typelist.ToArray();
            }
        }

        // Serialize instr-specific data out to legacy secure storage, to the active area and its mirror.
        // It returns the number of bytes available for the app to use,
        // which is 31728 minus the number of bytes of instr-specific data
        // that are currently saved, or int.MinValue when neither area saved them.
        public int Write()
        {
            bool rc = false;

            int retval = int.MinValue;
            byte[] seq_arr = null;

            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // Serialize.
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Binder = new AcclDesktopApplicationSpecificBinder();
                    // Only the cache is locked. Objects added after this point are not in this
                    // write.
                    lock (_stateLock)
                    {
                        foreach (object o in _cache)
                        {
                            bf.Serialize(ms, o);
                        }
                    }

                    // Commit.
                    ms.Flush();
                    seq_arr = ms.ToArray();
                }
            }
            catch (SerializationException e)
            {
                throw new InvalidDataException("Instrument specific data was not in a recognized serialization format.", e);
            }


            // If not serialized, then there is no data.
            if (seq_arr != null)
            {
                // A failure of the active write is always fatal. The mirror is only attempted
                // after the active call returned.
                try
                {
                    rc = PalSStorageWrapper.SetLegacyDataBytes(
                        false,      // Active       - IN
                        seq_arr);   // Data         - IN
                }
                catch (Win32Exception e)
                {
                    throw new InvalidDataException("Instrument specific data write to secure storage failed.", e);
                }

                try
                {
                    // With the |= a write counts as saved if either area accepted it. A mirror
                    // exception is swallowed when the active write succeeded.
                    rc |= PalSStorageWrapper.SetLegacyDataBytes(
                        true,      // Mirror       - IN
                        seq_arr);  // Data         - IN
                }
                catch (Win32Exception e)
                {
                    if (!rc)
                        throw new InvalidDataException("Instrument specific data write to mirror failed.", e);
                }
		
                // Return available size.
                if (rc)
                    retval = StorageQuota - seq_arr.Length;
            }

            return retval;
        }
        #endregion

        #region Debug
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            lock (_stateLock)
            {
                sb.AppendFormat("Count={0}: ", _cache.Count);
                bool first = true;
                foreach (object data in _cache)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        sb.Append(", ");
                    }
                    sb.Append(data.GetType().Name);
                }
            }
            return sb.ToString();
        }
        #endregion
        
        #region Helpers

        /// <summary>
        /// An Instrument Specified Settings manager for data types that are not supported by the PA firmware.
        /// </summary>
        private class AcclDesktopApplicationSpecificBinder : SerializationBinder
        {
            /// <summary>
            /// Since this class should only be used to serialize and deserialize Keysight.SA.Ccl.XXX.XXX named types,
            /// the standard .NET type serialization may be sufficient.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                // assemblyName is ignored. An unqualified typeName is resolved only against this
                // assembly and mscorlib, as Type.GetType does.
                Type tyObject = System.Type.GetType(typeName);
                if (tyObject != null)
                {
                    return tyObject;
                }

                System.Diagnostics.Trace.WriteLine(string.Format("{0}.BindToType needs to be customized to deserialize {1}.",
                                                                    typeof(InstrSpecificStream.AcclDesktopApplicationSpecificBinder).Name, typeName));
                // Unresolved names are traced and mapped to object rather than throwing here.
                return typeof(object);
            }
        }
        #endregion

        #region Details
        // Implementation
        private const int StorageQuota = 31728;
        private object _stateLock = new object();
        private List<object> _cache = new List<object>();

        #endregion
    }
}
