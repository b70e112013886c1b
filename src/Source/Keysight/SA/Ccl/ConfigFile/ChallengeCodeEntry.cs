namespace Keysight.SA.Ccl.ConfigFile
{
    using System.Collections.Generic;

    /// <summary>
    /// Registry of the named keys.
    /// </summary>
    internal static class ChallengeCodeEntry
    {
        #region Constants and Fields

        private static readonly Dictionary<string, (int SequenceId, string KeyHi, string KeyBf)> _keys =
            new Dictionary<string, (int SequenceId, string KeyHi, string KeyBf)>();

        #endregion

        #region Methods

        /// <summary>
        /// Tells if a key of the given name has been added.
        /// </summary>
        /// <param name="name">Name of the key.</param>
        /// <returns><c>true</c> if the key exists.</returns>
        internal static bool KeyExists(string name)
        {
            lock (_keys)
            {
                return _keys.ContainsKey(name);
            }
        }

        /// <summary>
        /// Adds a named key.
        /// </summary>
        /// <param name="name">Name of the key.</param>
        /// <param name="sequenceId">Id of the sequence the key uses.</param>
        /// <param name="keyHi">High part of the key.</param>
        /// <param name="keyBf">Block part of the key.</param>
        internal static void AddKey(string name, int sequenceId, string keyHi, string keyBf)
        {
            lock (_keys)
            {
                _keys[name] = (sequenceId, keyHi, keyBf);
            }
        }

        #endregion
    }
}
