/*
 * Loads TcAdsDll.dll at run time, binds six of its stdcall exports to delegates, and wraps them in
 * methods that return success as a bool and the ADS error code through a ref parameter. Initialize
 * must succeed first. Each request method then opens one ADS port lazily through AdsPortOpenEx and
 * keeps its number in iPortNumber for later calls. Targets go in as a dotted NetId and a port,
 * which cAmsAddress packs into the 8-byte address the library reads. Uninitialize, also run from
 * the finalizer, closes the port before freeing the library.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace nsADSConfig
{
    public class cTCADSDLL
    {
        /// <summary>
        /// Native results are compared against these codes. 0x700 is also the error reported when
        /// no call reaches the library, and 0x705 marks a read whose byte count differs from the
        /// one requested.
        /// </summary>
        public const int ADSERR_NOERR = 0;
        public const int ADSERR_DEVICE_ERROR = 0x700;
        public const int ADSERR_DEVICE_INVALIDSIZE = 0x705;

        /// <summary>
        /// Each delegate matches one export; byte arrays stand for native buffers the library reads
        /// or fills, and ref parameters receive scalar outputs.
        /// </summary>
        private delegate int pAdsSyncReadDeviceInfoReqEx(int port, byte[] pAmsAddress, byte[] pDevName, byte[] pADSVersion);
        private delegate int pAdsSyncReadReqEx2(int port, byte[] pAmsAddress, UInt32 indexGroup, UInt32 indexOffset, UInt32 length, byte[] pData, ref UInt32 pcbReturn);
        private delegate int pAdsGetLocalAddressEx(int port, byte[] pAmsAddress);
        private delegate int pAdsPortOpenEx();
        private delegate int pAdsPortCloseEx(int iPortNumber);
        private delegate int pAdsSyncReadStateReqEx(int iPortNumber, byte[] pAmsAddress, ref UInt16 pAdsState, ref UInt16 pDeviceState);

        [DllImport("kernel32.dll")]
        public static extern int LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string lpLibFileName);
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(int hModule, [MarshalAs(UnmanagedType.LPStr)] string lpProcName);
        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(int hModule);


        /// <summary>
        /// Handle from LoadLibrary, zero when not loaded; AdsPortOpenEx and AdsPortCloseEx do
        /// nothing while it is zero.
        /// </summary>
        public int hTCADSDLL;
        /// <summary>
        /// Port number returned by the library's port-open call and shared by every request method;
        /// zero means no port is open.
        /// </summary>
        public int iPortNumber;

        /*
         * Allow access to the DLL
         */
        private pAdsSyncReadReqEx2 _AdsSyncReadReqEx2;
        private pAdsSyncReadDeviceInfoReqEx _AdsSyncReadDeviceInfoReqEx;
        private pAdsGetLocalAddressEx _AdsGetLocalAddressEx;
        private pAdsPortOpenEx _AdsPortOpenEx;
        private pAdsPortCloseEx _AdsPortCloseEx;
        private pAdsSyncReadStateReqEx _AdsSyncReadStateReqEx;

        /// <summary>
        /// Releases the port and library if the caller never called Uninitialize.
        /// </summary>
        ~cTCADSDLL()
        {
            Uninitialize();
        }

        public bool Initialize(ref string sError)
        {
            bool bSuccess = false;
            sError = "";

            // Releases any earlier port and library first, so a second Initialize does not keep
            // the old handle.
            Uninitialize();

            try
            {
                hTCADSDLL = LoadLibrary("TcAdsDll.dll");
                if (hTCADSDLL != 0)
                { 
                    //Init symbols
                    string sEntryPoint = "";
                    // Export names carry the stdcall decoration, where the number after @ is the
                    // argument size in bytes; seven 4-byte arguments give @28.
                    _AdsSyncReadReqEx2 = (pAdsSyncReadReqEx2)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hTCADSDLL, "_AdsSyncReadReqEx2@28"), typeof(pAdsSyncReadReqEx2));
                    _AdsSyncReadDeviceInfoReqEx = (pAdsSyncReadDeviceInfoReqEx)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hTCADSDLL, "_AdsSyncReadDeviceInfoReqEx@16"), typeof(pAdsSyncReadDeviceInfoReqEx));
                    _AdsGetLocalAddressEx = (pAdsGetLocalAddressEx)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hTCADSDLL, "_AdsGetLocalAddressEx@8"), typeof(pAdsGetLocalAddressEx));
                    _AdsPortOpenEx = (pAdsPortOpenEx)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hTCADSDLL, "_AdsPortOpenEx@0"), typeof(pAdsPortOpenEx));
                    _AdsPortCloseEx = (pAdsPortCloseEx)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hTCADSDLL, "_AdsPortCloseEx@4"), typeof(pAdsPortCloseEx));
                    _AdsSyncReadStateReqEx = (pAdsSyncReadStateReqEx)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hTCADSDLL, "_AdsSyncReadStateReqEx@16"), typeof(pAdsSyncReadStateReqEx));

                    // When several exports are missing, the message names the last one checked, so
                    // _AdsSyncReadStateReqEx@16 is named whenever it is among them.
                    if (_AdsSyncReadReqEx2 == null)
                    { 
                        sEntryPoint = "_AdsSyncReadReqEx2@28";
                    }                            
                    if (_AdsSyncReadDeviceInfoReqEx == null)
                    { 
                        sEntryPoint = "_AdsSyncReadDeviceInfoReqEx@16";
                    }          
                    if (_AdsGetLocalAddressEx == null)
                    { 
                        sEntryPoint = "_AdsGetLocalAddressEx@8";
                    }            
                    if (_AdsPortOpenEx == null)
                    { 
                        sEntryPoint = "_AdsPortOpenEx@0";
                    } 
                    if (_AdsPortCloseEx == null)
                    { 
                        sEntryPoint = "_AdsPortCloseEx@4";
                    }                            
                    if (_AdsSyncReadStateReqEx == null)
                    { 
                        sEntryPoint = "_AdsSyncReadStateReqEx@16";
                    }                            
                    if (sEntryPoint == "")
                    {
                        bSuccess = true;
                    }
                    else
                    {
                        sError = "Failed to get entry point address for function '" + sEntryPoint + "' in TwinCAT DLL (TcAdsDll.dll)";
                    }

                }
                else
                {
                    sError = "Could not find/load the TwinCAT DLL (TcAdsDll.dll), is it missing in the environment path or is TwinCAT not installed?";
                }
 
            }
            catch(Exception ex)
            {
                sError = "Some error occured while loading TwinCAT DLL (TcAdsDll.dll): " + ex.ToString();
            }

            // On any failure the library is freed and the handle reset to zero, so the request
            // methods return false instead of calling through the delegates.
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
                // The port is closed before FreeLibrary because closing it calls into the library.
                AdsPortCloseEx();
                FreeLibrary(hTCADSDLL);
                hTCADSDLL = 0;
            }
            catch
            {
                ;
            }
        }
        /// <summary>
        /// True while a port number is held; it checks neither the library handle nor any remote
        /// target.
        /// </summary>
        public bool IsConnected()
        {
            if (iPortNumber != 0)
            {
                return true;
            }
            return false;
        }

        public bool AdsGetLocalAddressEx(ref string sLocalAmsAddress, ref UInt16 usPort, ref int iADSError)
        {
            // Preset to 0x700, so the caller gets a non-zero error when the port cannot be opened.
            iADSError = ADSERR_DEVICE_ERROR;

            // Opens the shared port on first use; later calls reuse it.
            if (!AdsPortOpenEx())
            {
                return false;
            }

            cAmsAddress oAmsAddress = new cAmsAddress();
            byte[] bBuff = new byte[cAmsAddress.SizeOf];

            // The library fills the 8-byte buffer, which Unpack turns into a dotted NetId and a
            // port; on error both outputs keep their values.
            iADSError = _AdsGetLocalAddressEx(iPortNumber, bBuff);
            if (iADSError == ADSERR_NOERR)
            { 
                oAmsAddress.Unpack(bBuff, 0);
                sLocalAmsAddress = oAmsAddress.TargetAmsNetId;
                usPort = oAmsAddress.TargetPort;
            }

            if (iADSError != ADSERR_NOERR)
            {
                return false;
            }

            return true;

        }

        public bool AdsSyncReadDeviceInfoReqEx(string sTargetAddress, UInt16 usPort, ref string Devname, ref cAdsVersion AdsVersion, ref int iADSError)
        {
            iADSError = ADSERR_DEVICE_ERROR;

            if (!AdsPortOpenEx())
            {
                return false;
            }

            // Cleared before the call, so AdsVersion is null whenever the method returns false
            // after this point.
            AdsVersion = null;

            // The target string and port are packed into the 8-byte AMS address the library reads.
            cAmsAddress oAmsAddress = new cAmsAddress(sTargetAddress, usPort);
            byte[] bAmsAddress = oAmsAddress.GetBytes();
            // Device name buffer is 16 bytes, handed on as ASCII with its NUL padding.
            byte[] bDevName = new byte[16];
            byte[] bAdsVersion = new byte[cAdsVersion.SizeOf];

            iADSError = _AdsSyncReadDeviceInfoReqEx(iPortNumber, bAmsAddress, bDevName, bAdsVersion);

            if (iADSError == ADSERR_NOERR)
            {
                // The version record is decoded from the 4 bytes the library filled.
                AdsVersion = new cAdsVersion(bAdsVersion, 0);
                Devname = Encoding.ASCII.GetString(bDevName);
            }

            if (iADSError != ADSERR_NOERR)
            {
                return false;
            }

            return true;

        }

        public bool AdsSyncReadStateReq(string sTargetAddress, UInt16 usPort, ref UInt16 usAdsState, ref UInt16 usDeviceState, ref int iADSError)
        {
            iADSError = ADSERR_DEVICE_ERROR;

            if (!AdsPortOpenEx())
            {
                return false;
            }

            cAmsAddress oAmsAddress = new cAmsAddress(sTargetAddress, usPort);
            byte[] bAmsAddress = oAmsAddress.GetBytes();

            // The library writes both state values straight into the caller's variables;
            // ADSHelper.GetPLCStateAsString can turn the ADS state into a name.
            iADSError = _AdsSyncReadStateReqEx(iPortNumber, bAmsAddress, ref usAdsState, ref usDeviceState);

            if (iADSError != ADSERR_NOERR)
            {
                return false;
            }

            return true;

        }

        public bool AdsPortOpenEx()
        {
            if (hTCADSDLL == 0)
            { 
                return false;
            }

            // A port is opened only when none is held, so repeated calls return true with the same
            // port number.
            if (iPortNumber == 0)
            {
                try
                {
                    // A throwing native call counts as a failed open, and the port stays at zero.
                    iPortNumber = _AdsPortOpenEx();
                }
                catch
                {
                    iPortNumber = 0;
                }
            }

            if (iPortNumber != 0)
            { 
                return true;
            }
            return false;
        }
        public bool AdsPortCloseEx()
        {
            if (hTCADSDLL == 0)
            { 
                return false;
            }
            try
            {
                // Returns true whenever the library is loaded, even if no port was open; it
                // returns false only when the library is not loaded or the close throws.
                if (iPortNumber != 0)
                {
                    _AdsPortCloseEx(iPortNumber);
                    iPortNumber = 0;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool AdsSyncReadReqEx2(string sTargetAddress, UInt16 usPort, UInt32 indexGroup, UInt32 indexOffset, UInt32 length, ref byte[] bData, ref int iADSError)
        {
            iADSError = ADSERR_DEVICE_ERROR;

            if (!AdsPortOpenEx())
            {
                return false;
            }

            cAmsAddress oAmsAddress = new cAmsAddress(sTargetAddress, usPort);
            byte[] bAmsAddress = oAmsAddress.GetBytes();

            UInt32 bytesRead = 0;

            // bData must hold at least length bytes, because the library writes the data into it
            // and reports the count in bytesRead.
            iADSError = _AdsSyncReadReqEx2(iPortNumber, bAmsAddress, indexGroup, indexOffset, length, bData, ref bytesRead);

            if (iADSError == ADSERR_NOERR)
            {
                // A short or long read counts as a failure: asking for 100 bytes and getting 60
                // returns false with error 0x705.
                if (bytesRead != length)
                {
                    iADSError = ADSERR_DEVICE_INVALIDSIZE;
                }
            }

            if (iADSError != ADSERR_NOERR)
            {
                return false;
            }

            return true;

        }
    }
}
