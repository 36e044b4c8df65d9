using System;
using System.Runtime.InteropServices;

namespace BrineLia.Signing.Helper
{
    /// <summary>
    /// Asks Windows which digitizers the machine has. Other systems have no such query and report none.
    /// </summary>
    public static class SigningDevicesHelper
    {
        private const int SmDigitizerIndex = 94;

        /// <summary>
        /// True when the digitizer state has any of the given flags.
        /// </summary>
        public static bool DigitizerState(SmDigitizer flag)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return false;
            }

            return (GetSystemMetrics(SmDigitizerIndex) & (int)flag) != 0;
        }

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int index);
    }
}
