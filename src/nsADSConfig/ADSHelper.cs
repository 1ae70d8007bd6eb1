/*
 * Turns a numeric ADS state into its name for display.
 */
using System;

namespace nsADSConfig
{
    public static class ADSHelper
    {
        public static string GetPLCStateAsString(UInt16 iAdsState)
        {
            string[] aState = new string[18]{"Invalid", "Idle", "Reset", "Init", "Start", "Run", "Stop", "SaveConfig", "LoadConfig", "PowerFailure", "PowerGood", "Error", "Shutdown", "Suspend", "Resume", "Config", "Reconfig", "Maxstates"};
            // The value indexes the name table, so 5 gives "Run"; 18 or higher falls through to
            // "Unknown state: " followed by the number.
            if (iAdsState >= 0 && iAdsState < aState.GetLength(0))
            { 
                return aState[iAdsState];
            }
            return "Unknown state: " + iAdsState.ToString();
        }
    }
}
