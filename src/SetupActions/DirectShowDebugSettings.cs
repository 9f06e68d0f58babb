/*
 * Reads and writes the debug log file path and trace level of a DirectShow source filter, stored
 * as values under a key in HKEY_LOCAL_MACHINE. Every access opens the key again with write access
 * and disposes it afterwards. If the key is missing or cannot be opened, the getters return null
 * or 0 and the setters write nothing.
 */
using Axis.Core.Logging;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace SetupActions
{
    /// <summary>
    /// Keep up to date with ca_core's DirectShowDebugSettings class.
    /// </summary>
    public static class DirectShowDebugSettings
    {
        private static readonly string SrcFilterKey = "SOFTWARE\\Microsoft\\DirectShow\\Debug\\AxisAcsSrcFilter.ax";

        /// <summary>
        ///  Reference from ca_core ProductPaths.cs
        /// </summary>
        private static readonly FileVersionInfo FileInfo = FileVersionInfo.GetVersionInfo(Environment.ProcessPath);

        public static string LogPath
        {
            get
            {
                using (var key = SrcFilterRegistryKey)
                {
                    if (key != null)
                    {
                        // When the value is missing, the default shared path is returned. A value
                        // that is not a string yields null.
                        return key.GetValue("LogToFile", AllUsersRegPath) as string;
                    }
                }

                return null;
            }

            set
            {
                Log.Info("Set DirectShow log path to: {0}", value);

                using (var key = SrcFilterRegistryKey)
                {
                    key?.SetValue("LogToFile", value, RegistryValueKind.String);
                }
            }
        }

        public static int TraceLevel
        {
            get
            {
                using (var key = SrcFilterRegistryKey)
                {
                    if (key != null)
                    {
                        // When TRACE is absent the result is 0, and a stored DWORD is converted to
                        // int.
                        return Convert.ToInt32(key.GetValue("TRACE", 0), CultureInfo.InvariantCulture);
                    }
                }

                return 0;
            }

            set
            {
                Log.Info("Set DirectShow log trace level to: {0}", value);

                using (var key = SrcFilterRegistryKey)
                {
                    key?.SetValue("TRACE", value, RegistryValueKind.DWord);
                }
            }
        }

        /// <summary>
        /// Builds CommonApplicationData\CompanyName\ProductName\ClientSourceFilter.log. For company
        /// C and product P on a typical system this is C:\ProgramData\C\P\ClientSourceFilter.log.
        /// </summary>
        public static string AllUsersRegPath
        {
            get
            {
                var path = Path.Combine(FileInfo.CompanyName, FileInfo.ProductName);
                path = Path.Combine(path, "ClientSourceFilter.log");
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), path);
            }
        }

        private static RegistryKey SrcFilterRegistryKey
        {
            get
            {
                try
                {
                    // OpenSubKey returns null when the key does not exist. Access errors are
                    // logged below and also produce null.
                    return Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SrcFilterKey, true);
                }
                catch (System.Security.SecurityException e)
                {
                    Log.Error("Security exception error when accessing registry {0}", e);
                }
                catch (System.IO.IOException e)
                {
                    Log.Error("IO exception error when accessing registry {0}", e);
                }
                catch (UnauthorizedAccessException e)
                {
                    Log.Error("Unauthorized access exception error when accessing registry {0}", e);
                }

                return null;
            }
        }
    }
}
