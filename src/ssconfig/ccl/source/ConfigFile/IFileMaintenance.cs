namespace Keysight.SA.Ccl.ConfigFile
{
    using System.Collections.Generic;

    /// <summary>
    /// A simple interface for getting and setting values given a <see cref="SecureStorageKey" />.
    /// </summary>
    public interface IFileMaintenace
    {
        /// <summary>
        /// Clear all the data that has been read and written.
        /// </summary>
        void Clear();

        /// <summary>
        /// The portion of the data that was read from the underlying persistent file.
        /// </summary>
        IEnumerable<KeyValuePair<SecureStorageKey, string>> Data { get; }

        /// <summary>
        /// The files that we will read from, in priority order.
        /// </summary>
        IEnumerable<string> FileList { get; }
        
        /// <summary>
        /// Reread all the underlying data from persistent storage.
        /// </summary>
        /// <returns><c>true</c> for successful refresh; false for failure.</returns>
        bool Refresh();

        /// <summary>
        /// Sets a value for a defined <paramref name="key"/>, updates the underlying persistent storage, and updates our cached values.
        /// </summary>
        /// <param name="key">The <see cref="SecureStorageKey" /> for the given <paramref name="value"/>.</param>
        /// <param name="value">The value to be associated with the given <paramref name="key"/>.</param>
        /// <returns><c>true</c> for success; <c>false</c> for failure.</returns>
        /// <remarks>If the <paramref name="value"/> is <c>null</c>, the property will be deleted from the persistent store.</remarks>
        bool SetValue(SecureStorageKey key, string value);

        /// <summary>
        /// Sets a value for a defined <see cref="IEnumerable" /> of <paramref name="data"/>, updates the underlying persistent storage, and updates our cached values.
        /// </summary>
        /// <param name="data">The <see cref="SecureStorageKey" /> paired with values.</param>
        /// <returns><c>true</c> for success; <c>false</c> for failure.</returns>
        /// <remarks>If a given <paramref name="data"/> value is <c>null</c>, the property will be deleted from the persistent store.</remarks>
        bool SetValues(IEnumerable<KeyValuePair<SecureStorageKey, string>> data);

        /// <summary>
        /// Retrieve the value associated with a defined key.
        /// </summary>
        /// <param name="key">The <see cref="SecureStorageKey" /> for the given <paramref name="value"/>.</param>
        /// <param name="value">The value to be associated with the given <paramref name="key"/>.</param>
        /// <returns><c>true</c> for success; <c>false</c> for failure.</returns>
        bool TryGetValue(SecureStorageKey key, out string value);
    }
}
