/*
 * Binds two exports of the native ADSSymbol.dll at run time and exposes them as methods: one
 * parses a file named by path and reports a symbol count, the other returns the text for one
 * symbol by index. Initialize must succeed before the other methods do anything. Until then
 * hADSSymbol is zero, so ParseAddressFile returns false and GetSymbolInfo returns an empty string.
 * A failed Initialize calls Uninitialize, and so does the finalizer, so the library handle is
 * released on both paths.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace nsADSConfig
{
    public class cADSSymbol
    {
        /// <summary>
        /// These are the signatures of the two native exports; strings travel as zero-terminated
        /// byte arrays and the flag as an int, 1 or 0.
        /// </summary>
        private delegate int pParseAddressFile(byte[] pszFileName, int iCreateCitectArrays);
        private delegate int pGetSymbolInfo(int iSymbolIndex, byte[] pszSymbolInfo, ref int piSymbolInfoLength);

        [DllImport("kernel32.dll")]
        public static extern int LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string lpLibFileName);
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(int hModule, [MarshalAs(UnmanagedType.LPStr)] string lpProcName);
        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(int hModule);


        /// <summary>
        /// Module handle from LoadLibrary; zero means not loaded, and ParseAddressFile and
        /// GetSymbolInfo check it before calling into the library.
        /// </summary>
        private int hADSSymbol;
        /*
         * Allow access to the DLL
         */
        private pParseAddressFile _ParseAddressFile;
        private pGetSymbolInfo _GetSymbolInfo;

        ~cADSSymbol()
        {
            Uninitialize();
        }

        public bool Initialize(ref string sError)
        {
            bool bSuccess = false;

            try
            {
                hADSSymbol = LoadLibrary("ADSSymbol.dll");
                if (hADSSymbol != 0)
                { 
                    //Init symbols
                    string sEntryPoint = "";
                    // GetProcAddress gives the export's address, which is wrapped into a callable
                    // delegate of the matching signature.
                    _ParseAddressFile = (pParseAddressFile)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hADSSymbol, "ParseAddressFile"), typeof(pParseAddressFile));
                    _GetSymbolInfo = (pGetSymbolInfo)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hADSSymbol, "GetSymbolInfo"), typeof(pGetSymbolInfo));

                    // If both lookups fail, the message names GetSymbolInfo because that check
                    // runs last.
                    if (_ParseAddressFile == null)
                    {
                        sEntryPoint = "ParseAddressFile";
                    }
                    if (_GetSymbolInfo == null)
                    {
                        sEntryPoint = "GetSymbolInfo";
                    }
                    if (sEntryPoint == "")
                    {
                        bSuccess = true;
                    }
                    else
                    {
                        sError = "Failed to get entry point address for function '" + sEntryPoint + "' in ADSConfig.DLL";
                    }
                }
                else
                {
                    sError = "Could not find/load the ADSConfig.dll, is it missing in the environment path or in the ADSConfig directory?";
                }
            }
            catch(Exception ex)
            {
                sError = "Some error occured while loading ADSConfig.dll: " + ex.ToString();
            }

            // Any failure, including a caught exception, releases the library and resets the
            // handle to zero, so later calls treat it as not loaded.
            if (!bSuccess)
            {
                Uninitialize();
            }

            return bSuccess;
        }

        public void Uninitialize()
        { 
            try
            {
                FreeLibrary(hADSSymbol);
                // Reset so ParseAddressFile and GetSymbolInfo refuse to call into a freed module.
                hADSSymbol = 0;
            }
            catch
            {
                ;
            }
        }

        public bool ParseAddressFile(string sFileName, bool bCreateCitectArrays, ref int iSymbolCount)
        { 
            // Set to zero first, so the caller sees 0 on every false return.
            iSymbolCount = 0;

            if (hADSSymbol == 0)
            {
                return false;
            }
            // ASCII encoding replaces non-ASCII path characters with '?'; a terminating zero byte
            // is appended for the native reader.
            byte[] szfileName = System.Text.Encoding.ASCII.GetBytes(sFileName + "\0");

            // The native parser returns the symbol count, or -1 on failure, which is reported here
            // as false with a count of 0.
            iSymbolCount = _ParseAddressFile(szfileName, bCreateCitectArrays ? 1 : 0);
            if (iSymbolCount == -1)
            {
                iSymbolCount = 0;
                return false;
            }
            return true; 
        }
        public string GetSymbolInfo(int iSymbolIndex)
        { 
            if (hADSSymbol == 0)
            {
                return "";
            }

            byte[] szSymbolInfo = new byte[8192];
            // Goes in as the 8192-byte capacity and comes back as the number of bytes the library
            // wrote, which is how many bytes are decoded below.
            int cbSymbolInfo = szSymbolInfo.GetLength(0);

            // A zero return from the native call means no symbol info, passed back as an empty
            // string.
            if (_GetSymbolInfo(iSymbolIndex, szSymbolInfo, ref cbSymbolInfo) == 0)
            {
                return "";
            }

            // ISO-8859-1 maps each byte to the character with the same code, so byte values 0 to
            // 255 come through unchanged.
            Encoding oEncoding = Encoding.GetEncoding("ISO-8859-1");
            string sSymbolInfo = oEncoding.GetString(szSymbolInfo, 0, cbSymbolInfo);

            return sSymbolInfo;
        }
    }
}
