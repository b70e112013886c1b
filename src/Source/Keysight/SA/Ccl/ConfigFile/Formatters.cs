using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Keysight.SA.Ccl.Common;

namespace Keysight.SA.Ccl.ConfigFile
{
    #region Abstract implementation

    /// <summary>
    /// Base implementation of key formatter.
    /// </summary>
    internal abstract class FormatterBase
    {
        /// <summary>
        /// Runs once, before the first use of FormatterBase. Anything thrown here surfaces as a
        /// TypeInitializationException on every later use of the type.
        /// </summary>
        static FormatterBase()
        {
            int seqId = KeyMangler.GenericRandomSequence.Next();
            // The KeyExists check stops a second registration under this name if one is already
            // present.
            if (!ChallengeCodeEntry.KeyExists("XsaSysSecStData.dat"))
            {
                ChallengeCodeEntry.AddKey("XsaSysSecStData.dat", seqId,
                                          MangledKeyConstants.Key8_HI, MangledKeyConstants.Key8_BF);
            }

            WMIQuery.Instance.WaitForInitialization(1);
        }

        /// <summary>
        /// Gets the file format version.
        /// </summary>
        /// <value>The file format version.</value>
        public FileFormatVersion FileFormatVersion { get; private set; }

        /// <summary>
        /// Default constructor with version
        /// </summary>
        /// <param name="version">The version.</param>
        protected FormatterBase(FileFormatVersion version)
        {
            FileFormatVersion = version;
        }

        /// <summary>
        /// Writes the specified file name.
        /// </summary>
        /// <param name="filename">The file name.</param>
        /// <param name="data">The data.</param>
        public void Write(string filename, List<ConfigDataEntry> data)
        {
            // Returns before the try, so the security provider is not reset on this path.
            if (string.IsNullOrEmpty(filename))
            {
                DiagUtils.ReportError("Cannot write to file", "Invalid filename - name is empty or null");
                return;
            }

            // Validate the file name
            string pathName = Path.GetDirectoryName(filename);
            foreach (char cChk in Path.GetInvalidPathChars())
            {
                if (pathName.Contains(cChk))
                {
                    DiagUtils.ReportError("Cannot write to file", $"'{pathName}' contains an invalid character");
                    return;
                }
            }
            string baseName = Path.GetFileName(filename);
            foreach (char cChk in Path.GetInvalidFileNameChars())
            {
                if (baseName.Contains(cChk))
                {
                    DiagUtils.ReportError("Cannot write to file", $"'{baseName}' contains an invalid character");
                    return;
                }
            }

            // Write the file
            try
            {
                DiagUtils.ReportDebugMessage($"Writing {filename}", FileFormatVersion.ToString());

                // If the delete throws, the catch reports it and nothing new is written.
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }

                using (FileStream file = File.Create(filename))
                {
                    // The version byte is written first so that Read can choose a formatter before
                    // any header is parsed. The enum is cast to byte, so version values must fit
                    // in 0–255.
                    file.WriteByte((byte)FileFormatVersion);
                    WriteHeader(file);
                    Write(file, data);
                }

            }
            catch (Exception exc)
            {
                DiagUtils.ReportException("Could not write file", exc, "Filename: " + filename);
            }
            finally
            {
                // Runs whether or not the write succeeded.
                ResetSecurityProvider();
            }

            // Logged after a reported failure as well, so this message alone does not mean the
            // file was written.
            DiagUtils.ReportDebugMessage($"Write of '{Path.GetFileName(filename)}' complete", FileFormatVersion.ToString(),
                                         System.Diagnostics.TraceLevel.Verbose);
        }
        /// <summary>
        /// Reads the specified file name.
        /// </summary>
        /// <param name="filename">The file name.</param>
        /// <param name="data">The data doing the writing.</param>
        /// <returns>True if file was read successfully, false otherwise.</returns>
        /// <remarks>
        /// This method returns true if the file is read completely. It can return either
        /// with or without data. Returns false if there are errors reading the file.
        /// </remarks>
        public static bool Read(string filename, out List<ConfigDataEntry> data)
        {
            // data is never null on return, even when the result is false. A missing file returns
            // false without a report.
            data = new List<ConfigDataEntry>();
            if (!File.Exists(filename))
            {
                return false;
            }

            FormatterBase formatter = null;
            FileStream file = null;
            bool success = false;

            try
            {
                file = File.OpenRead(filename);
                // An empty file counts as a failed read, not as a file with no entries.
                if (file.Length == 0)
                {
                    DiagUtils.ReportWarning("Could not read empty file", filename);
                    success = false;     // empty file
                }
                else
                {
                    // ReadByte gives -1 at end of stream. Unmatched values map to Unknown, and
                    // CreateFormatter then falls back to the current formatter, so an unrecognized
                    // first byte is caught only by ValidateHeader.
                    formatter = CreateFormatter(ToVersion(file.ReadByte()));

                    DiagUtils.ReportDebugMessage("Reading " + filename, formatter.FileFormatVersion.ToString());

                    // ValidateHeader uses up the header bytes, so Read starts at the first entry.
                    if (formatter == null || !formatter.ValidateHeader(file))
                    {
                        DiagUtils.ReportWarning("Could not read file, format is unknown", filename);
                    }
                    else
                    {
                        success = formatter.Read(file, data);
                    }
                }

            }
            catch (Exception exc)
            {
                DiagUtils.ReportException("Failure reading file", exc, filename);
                success = false;
            }
            finally
            {
                // The file is closed and the provider reset on every path. formatter is still null
                // here if opening failed or the file was empty.
                if (file != null)
                {
                    file.Close();
                }

                if (formatter != null)
                {
                    formatter.ResetSecurityProvider();
                }
            }

            if (DiagUtils.DebugSwitch.TraceInfo)
            {
                DiagUtils.ReportDebugMessage($"Read of '{(success ? "succeeded" : "had errors")}' {Path.GetFileName(filename)}",
                                             formatter == null ? "Formatter" : formatter.FileFormatVersion.ToString());
            }

            return success;
        }

        /// <summary>
        /// Converts the specified version as int to a file format version.
        /// </summary>
        /// <param name="versionAsInt">The version as int.</param>
        /// <returns>The matching version, or <see cref="FileFormatVersion.Unknown"/> if none matches.</returns>
        private static FileFormatVersion ToVersion(int versionAsInt)
        {
            // Linear scan, so any int not defined in FileFormatVersion maps to Unknown.
            foreach (FileFormatVersion value in Enum.GetValues(typeof(FileFormatVersion)))
            {
                if ((int)value == versionAsInt)
                {
                    return value;
                }
            }

            return FileFormatVersion.Unknown;
        }

        /// <summary>
        /// Creates the formatter.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <returns>
        /// The file formatter with the specified format, or current version if not found.
        /// </returns>
        internal static FormatterBase CreateFormatter(FileFormatVersion version)
        {
            // Never returns null. Unknown and unhandled versions fall back to the current
            // formatter with a warning.
            FormatterBase formatter = null;
            switch (version)
            {
                case FileFormatVersion.Unknown:
                    DiagUtils.ReportWarning("Cannot create a file formatter when the version is Unknown", "Attempting to use current formatter");
                    formatter = CreateCurrentFormatter();
                    break;

                case FileFormatVersion.Version1:
                    formatter = new V1MainFormatter();
                    break;

                case FileFormatVersion.Version1Bak:
                    formatter = new V1BackupFormatter();
                    break;

                default:
                    DiagUtils.ReportWarning("Don't know how to create file formatter for version " + version.ToString(), "Attempting to use current formatter");
                    formatter = CreateCurrentFormatter();
                    break;
            }

            return formatter;
        }

        /// <summary>
        /// Creates the current formatter.
        /// </summary>
        /// <returns>A formatter for the current file format.</returns>
        private static FormatterBase CreateCurrentFormatter()
        {
            // Must stay in step with CurrentFormatterVersion, which names the version that
            // CreateFormatter maps to this same type.
            return new V1MainFormatter();
        }

        /// <summary>
        /// Gets the current formatter format version.
        /// </summary>
        /// <value>The current formatter format.</value>
        internal static FileFormatVersion CurrentFormatterVersion
        {
            get
            {
                return FileFormatVersion.Version1;
            }
        }

        /// <summary>
        /// Gets the version to use for current backup formatter.
        /// </summary>
        internal static FileFormatVersion CurrentFormatterBackupVersion
        {
            get
            {
                // CreateFormatter maps this value to V1BackupFormatter.
                return FileFormatVersion.Version1Bak;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return $"{GetType().Name}: format={FileFormatVersion}";
        }

        /// <summary>
        /// Validates the header.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>True if file passes, false otherwise.</returns>
        /// <remarks>
        /// This method is expected to read the header bytes. If header matches then return true.
        /// </remarks>
        protected abstract bool ValidateHeader(FileStream file);

        /// <summary>
        /// Writes the header.
        /// </summary>
        protected abstract void WriteHeader(FileStream file);

        /// <summary>
        /// Reads the file into the given data.
        /// </summary>
        /// <param name="file">The already opened file.</param>
        /// <param name="data">The data to populate.</param>
        /// <returns>True if read sucessfully, false otherwise. File is still closed outside of reader.</returns>
        protected abstract bool Read(FileStream file, List<ConfigDataEntry> data);

        /// <summary>
        /// Writes the specified file.
        /// </summary>
        /// <param name="file">The opened file.</param>
        /// <param name="data">The data to write.</param>
        /// <remarks>
        /// The formatter is responsible for writing the header. Data cannot be null, but can be empty.
        /// </remarks>
        protected abstract void Write(FileStream file, List<ConfigDataEntry> data);

        /// <summary>
        /// Resets the security provider.
        /// </summary>
        protected abstract void ResetSecurityProvider();
    }
    #endregion
}
