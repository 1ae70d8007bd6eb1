using System;
using System.Collections.Generic;
using System.IO;

namespace Helper
{
    /// <summary>
    /// The program's settings file, ADSConfig.ini beside the assembly that holds this class: plain
    /// INI text, a [section] line followed by key=value lines. Names match without regard to case.
    /// </summary>
    public static class IniFile
    {
        private static string FileName
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(IniFile).Assembly.Location), "ADSConfig.ini"); }
        }

        /// <summary>
        /// A missing file, section or key gives the default.
        /// </summary>
        public static string GetIniFileString(string sSection, string sKey, string sDefault)
        {
            List<string> lLines = ReadLines();
            int iSectionEnd;
            int iLine = FindKey(lLines, sSection, sKey, out iSectionEnd);
            if (iLine < 0)
            {
                return sDefault;
            }
            return lLines[iLine].Substring(lLines[iLine].IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// A missing value, or one that is not a whole number, gives the default.
        /// </summary>
        public static int GetIniFileInt(string sSection, string sKey, int iDefault)
        {
            int iValue;
            if (int.TryParse(GetIniFileString(sSection, sKey, ""), out iValue))
            {
                return iValue;
            }
            return iDefault;
        }

        /// <summary>
        /// Replaces the one value and keeps every other line; a missing key is added at the end of
        /// its section, a missing section at the end of the file.
        /// </summary>
        public static void WriteIniFileString(string sSection, string sKey, string sValue)
        {
            List<string> lLines = ReadLines();
            int iSectionEnd;
            int iLine = FindKey(lLines, sSection, sKey, out iSectionEnd);
            string sEntry = sKey + "=" + sValue;

            if (iLine >= 0)
            {
                lLines[iLine] = sEntry;
            }
            else if (iSectionEnd >= 0)
            {
                lLines.Insert(iSectionEnd, sEntry);
            }
            else
            {
                lLines.Add("[" + sSection + "]");
                lLines.Add(sEntry);
            }
            File.WriteAllLines(FileName, lLines.ToArray());
        }

        public static void WriteIniFileInt(string sSection, string sKey, int iValue)
        {
            WriteIniFileString(sSection, sKey, iValue.ToString());
        }

        private static List<string> ReadLines()
        {
            if (!File.Exists(FileName))
            {
                return new List<string>();
            }
            return new List<string>(File.ReadAllLines(FileName));
        }

        /// <summary>
        /// Returns the line of the key in the section, or -1. iSectionEnd is the line after the
        /// section's last entry, or -1 when there is no such section.
        /// </summary>
        private static int FindKey(List<string> lLines, string sSection, string sKey, out int iSectionEnd)
        {
            bool bInSection = false;
            iSectionEnd = -1;

            for (int i = 0; i < lLines.Count; i++)
            {
                string sLine = lLines[i].Trim();
                if (sLine.StartsWith("[") && sLine.EndsWith("]"))
                {
                    bInSection = string.Equals(sLine.Substring(1, sLine.Length - 2).Trim(), sSection, StringComparison.OrdinalIgnoreCase);
                    if (bInSection)
                    {
                        iSectionEnd = i + 1;
                    }
                }
                else if (bInSection && sLine.Length > 0)
                {
                    iSectionEnd = i + 1;
                    int iEquals = sLine.IndexOf('=');
                    if (iEquals > 0 && string.Equals(sLine.Substring(0, iEquals).Trim(), sKey, StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
    }
}
