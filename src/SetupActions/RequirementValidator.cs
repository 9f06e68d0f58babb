/*
 * Checks for wmvcore.dll in the system directory and returns an exit code. It returns 0 if the
 * file is present; otherwise it returns -1 on a 64-bit OS or -2 on a 32-bit OS, and it logs each
 * outcome.
 */
using System;
using System.IO;
using Axis.Core.Logging;
using static Axis.Core.Logging.Log;

namespace SetupActions
{
    internal static class RequirementValidator
    {
        internal static int ValidateHasWindowsMediaFormat()
        {
            Info("ValidateWindowsMediaFormat");

            if (!IsWinMediaFormatInstalled())
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    Error($"{nameof(ValidateHasWindowsMediaFormat)} - Is 64 bit without windows media format.");
                    return -1;
                }

                Error($"{nameof(ValidateHasWindowsMediaFormat)} - Is 32 bit without windows media format.");
                return -2;
            }

            Info($"{nameof(ValidateHasWindowsMediaFormat)} - have windows media format.");

            return 0;
        }

        private static bool IsWinMediaFormatInstalled()
        {
            // Only the file's existence is tested; its version is not checked.
            return File.Exists(Environment.SystemDirectory + @"\wmvcore.dll");
        }
    }
}
