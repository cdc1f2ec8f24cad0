/*
 * Implements an ASCOM camera driver, registered through COM, that drives one USB camera through
 * native library calls and serves the image as a 2-D array of 16-bit values. Setting Connected to
 * true opens the device, reads firmware bytes and loads profile settings into shared Common
 * fields, local limits and the FastSetting window. StartExposure waits for the idle state and runs
 * Exposure on a worker thread. Exposure fills the register struct for the binning, sends it, waits
 * out most of the exposure and then runs Download on a second thread into the shared raw buffer.
 * ImageArray waits on the exposure thread, unpacks a converted copy of that buffer and trims it to
 * the requested frame. CameraState, C_ImageReady, onForceStop, reg, Total_P, Posi and ImgData are
 * shared between the caller's thread and the worker threads.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using System.Drawing.Imaging;
using System.Drawing;
using ASCOM;
using ASCOM.Helper;
using ASCOM.Interface;

namespace ASCOM.GALDANIA
{
    //
    // Your driver's DeviceID is ASCOM.GALDANIA.Camera
    //
    // The Guid attribute sets the CLSID for ASCOM.GALDANIA.Camera
    // The ClassInterface/None attribute prevents an empty interface called
    // _GALDANIA from being created and used as the [default] interface
    //

    [Guid("8bff8b54-436a-4854-85b8-e0cc07a6906b")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Camera : ICamera
    {
        /// <summary>
        /// Register block handed by value to the native sendRegisterQHYCCDOld call. Its field order
        /// and types fix the marshaled layout the native side reads, so reordering, adding or
        /// retyping fields changes what the camera receives. Exposure fills every field before each
        /// send.
        /// </summary>
        public struct CCDREG
        {
            /// <summary>
            /// Set to DevName by Exposure; Download also passes this field as the device name, so
            /// Download is only meaningful after Exposure has filled it.
            /// </summary>
            public string devname;
            public byte Gain;
            public byte Offset;
            /// <summary>
            /// Exposure time in milliseconds after Exposure takes 30 off; for example, a 1 s
            /// exposure is sent as 970.
            /// </summary>
            public uint Exptime;
            public byte HBIN;
            public byte VBIN;
            public ushort LineSize;
            /// <summary>
            /// Also used by ImageArray as the row count for conversion, doubled at 1x1 binning,
            /// where full frame gives 1015 * 2 = 2030 rows.
            /// </summary>
            public ushort VerticalSize;
            /// <summary>
            /// For a sub-frame, Exposure sets SKIP_TOP + VerticalSize + SKIP_BOTTOM to 1015 at
            /// binning 1 or 2 and to 507 at binning 4; full frames use zero for both skips.
            /// </summary>
            public ushort SKIP_TOP;
            public ushort SKIP_BOTTOM;
            public ushort LiveVideo_BeginLine;
            public ushort AnitInterlace;
            public byte MultiFieldBIN;
            public byte AMPVOLTAGE;
            public byte DownloadSpeed;
            public byte TgateMode;
            /// <summary>
            /// 1 when the requested time is 30 ms or less, and the time is then sent untrimmed; 0
            /// otherwise.
            /// </summary>
            public byte ShortExposure;
            public byte VSUB;
            public byte CLAMP;
            public byte TransferBIT;
            public byte TopSkipNull;
            /// <summary>
            /// Passed as the PixShift argument to the native conversion routines in ImageArray:
            /// 1500 at 1x1 and 1280 at the other binnings.
            /// </summary>
            public ushort TopSkipPix;
            public byte MechanicalShutterMode;
            public byte DownloadCloseTEC;
            public byte SDRAM_MAXSIZE;
            public ushort ClockADJ;
            public byte Trig;
            public byte MotorHeating;
            public byte WindowHeater;

            public byte ADCSEL;
        }
        /// <summary>
        /// Native entry points plus managed wrappers. Each C_ wrapper pins the managed arrays with
        /// fixed for exactly the duration of one native call, so the native side may read or write
        /// through the pointers only inside that call. A null or zero-length array is passed as a
        /// null pointer.
        /// </summary>
        public class Dll
        {
            //Set Guider
            [DllImport("bioCCDDLL.dll", CharSet = CharSet.Ansi, EntryPoint = "setBioCCDGuider_INT", CallingConvention = CallingConvention.StdCall)]
            public static extern void setBioCCDGuider_INT(string devname, byte guideCommand, ushort guidePulse);

            [DllImport("QHYCAM.dll", CharSet = CharSet.Ansi, EntryPoint = "checkCamera", CallingConvention = CallingConvention.StdCall)]
            public static extern byte checkCamera(string devname);

            [DllImport("QHYCAM.dll", CharSet = CharSet.Ansi, EntryPoint = "closeCamera", CallingConvention = CallingConvention.StdCall)]
            public static extern byte closeCamera(string devname);

            /// <summary>
            /// Connected treats a return of 1 as success and any other value as failure.
            /// </summary>
            [DllImport("QHYCAM.dll", CharSet = CharSet.Ansi, EntryPoint = "openCamera", CallingConvention = CallingConvention.StdCall)]
            public static extern byte openCamera(string devname);

            /// <summary>
            /// Fills ImgData with the frame data and updates *Posi during the transfer; Exposure
            /// reads Posi[0] as a packet count against Total_P[0] for the download progress bar.
            /// </summary>
            [DllImport("QHYCAM.dll", CharSet = CharSet.Ansi, EntryPoint = "readUSB2B", CallingConvention = CallingConvention.StdCall)]
            public static extern unsafe byte readUSB2B(string devname, uint P_size, uint Total_P, byte* ImgData, uint* Posi);

            [DllImport("QHYCAM.dll", CharSet = CharSet.Ansi, EntryPoint = "readUSB2", CallingConvention = CallingConvention.StdCall)]
            public static extern unsafe byte readUSB2(string devname, uint P_size, uint Total_P, ushort* ImgData);

            [DllImport("QHYCAM.dll", CharSet = CharSet.Ansi, EntryPoint = "getCameraCode", CallingConvention = CallingConvention.StdCall)]
            public static extern unsafe void getCameraCode(string devname, byte* buffer);

            /// <summary>
            /// Receives the register block by value; Total_P and PatchNumber are output parameters
            /// read through the single-element arrays of the same names.
            /// </summary>
            [DllImport("QHYCAM.dll", CharSet = CharSet.Ansi, EntryPoint = "sendRegisterQHYCCDOld", CallingConvention = CallingConvention.StdCall)]
            public static extern unsafe void sendRegisterQHYCCDOld(CCDREG reg, uint P_Size, uint* Total_P, uint* PatchNumber);

            [DllImport("QHYCAM.dll", CharSet = CharSet.Ansi, EntryPoint = "beginVideo", CallingConvention = CallingConvention.StdCall)]
            public static extern void beginVideo(string devname);

            [DllImport("QHYCAM.dll", CharSet = CharSet.Ansi, EntryPoint = "sendForceStop", CallingConvention = CallingConvention.StdCall)]
            public static extern void sendForceStop(string devname);

            [DllImport("QHYCAM.dll", CharSet = CharSet.Ansi, EntryPoint = "sendAbortCapture", CallingConvention = CallingConvention.StdCall)]
            public static extern void sendAbortCapture(string devname);

            /// <summary>
            /// The three conversion routines rewrite the buffer in place; ImageArray calls them
            /// only on a clone of ImgData so the raw download stays unchanged.
            /// </summary>
            [DllImport("QHY8DLL.dll", CharSet = CharSet.Ansi, EntryPoint = "ConvertQHY8DataBIN11", CallingConvention = CallingConvention.StdCall)]
            public static extern unsafe void ConvertQHY8DataBIN11(byte* ImgData, int x, int y, uint PixShift);

            [DllImport("QHY8DLL.dll", CharSet = CharSet.Ansi, EntryPoint = "ConvertQHY8DataBIN22", CallingConvention = CallingConvention.StdCall)]
            public static extern unsafe void ConvertQHY8DataBIN22(byte* ImgData, int x, int y, uint PixShift);

            [DllImport("QHY8DLL.dll", CharSet = CharSet.Ansi, EntryPoint = "ConvertQHY8DataBIN44", CallingConvention = CallingConvention.StdCall)]
            public static extern unsafe void ConvertQHY8DataBIN44(byte* ImgData, int x, int y, uint PixShift);

            /// <summary>
            /// Writes the sensor temperature into *currentTemp and the PWM drive level (0 to 255)
            /// into *currentPWM; maxPWM 0 turns the drive off.
            /// </summary>
            [DllImport("QHYCAM.dll", CharSet = CharSet.Ansi, EntryPoint = "TempControl", CallingConvention = CallingConvention.StdCall)]
            public static extern unsafe void TempControl(string devname, double targetTemp, byte maxPWM, double* currentTemp, byte* currentPWM);
            /// <summary>
            /// Pins the two one-element result arrays so TempControl can write into them; callers
            /// read index 0 afterwards.
            /// </summary>
            public static unsafe void C_TempControl(string devname, double targetTemp, byte maxPWM, double[] currentTemp, byte[] currentPWM)
            {
                fixed (double* tempptr1 = currentTemp)
                {
                    fixed (byte* tempptr2 = currentPWM)
                    {
                        TempControl(devname, targetTemp, maxPWM, tempptr1, tempptr2);
                    }
                }
            }
            /// <summary>
            /// Pins buffer for getCameraCode; Connected passes a 10-byte array and reads bytes 0
            /// and 2.
            /// </summary>
            public static unsafe void C_getCameraCode(string devname, byte[] buffer)
            {
                fixed (byte* tempptr = buffer)
                {
                    getCameraCode(devname, tempptr);
                }
            }
            /// <summary>
            /// Pins the two one-element output arrays; after the call Total_P[0] holds the packet
            /// total that Download and the progress bar use.
            /// </summary>
            public static unsafe void C_sendRegisterQHYCCDOld(CCDREG reg, uint P_Size, uint[] Total_P, uint[] PatchNumber)
            {
                fixed (uint* tempptr1 = Total_P)
                {
                    fixed (uint* tempptr2 = PatchNumber)
                    {
                        sendRegisterQHYCCDOld(reg, P_Size, tempptr1, tempptr2);
                    }
                }
            }
            /// <summary>
            /// Blocking read into ImgData; Download runs it on its own thread so Exposure can poll
            /// Posi[0] while the read is in progress.
            /// </summary>
            public static unsafe void C_readUSB2B(string devname, uint P_size, uint Total_P, byte[] ImgData, uint[] Posi)
            {
                fixed (byte* tempptr1 = ImgData)
                {
                    fixed (uint* tempptr2 = Posi)
                    {
                        readUSB2B(devname, P_size, Total_P, tempptr1, tempptr2);
                    }
                }
            }
            /// <summary>
            /// In-place conversion of the whole buffer; x and y are the raw row width and row
            /// count, as passed by ImageArray.
            /// </summary>
            public static unsafe void C_ConvertQHY8DataBIN11(byte[] ImgData, int x, int y, uint PixShift)
            {
                fixed (byte* tempptr = ImgData)
                {
                    ConvertQHY8DataBIN11(tempptr, x, y, PixShift);
                }
            }
            public static unsafe void C_ConvertQHY8DataBIN22(byte[] ImgData, int x, int y, uint PixShift)
            {
                fixed (byte* tempptr = ImgData)
                {
                    ConvertQHY8DataBIN22(tempptr, x, y, PixShift);
                }
            }
            public static unsafe void C_ConvertQHY8DataBIN44(byte[] ImgData, int x, int y, uint PixShift)
            {
                fixed (byte* tempptr = ImgData)
                {
                    ConvertQHY8DataBIN44(tempptr, x, y, PixShift);
                }
            }
        }

        #region Constants

        /// <summary>
        /// False, so clients are expected to keep BinX and BinY equal; ImageArray picks its
        /// conversion from BinY while Exposure picks its registers mostly from BinX.
        /// </summary>
        private const bool C_CanAsymmetricBin = false;
        private const bool C_CanPulseGuide = true;
        private const bool C_CanSetCCDTemperature = true;
        private const bool C_CanGetCoolerPower = true;

        private const bool C_CanStopExposure = true; //If this property is True, the StopExposure method can be safely called

        private const bool C_CanAbortExposure = true; //If this property is True, the AbortExposure method can be safely called

        private const double C_ElectronsPerADU = 0.5;
        private const double C_FullWellCapacity = 25000;


        //Force FALSE. HasShutter is True If the camera has a mechanical shutter.
        private const bool C_HasShutter = false;
        //Max ADU, decided by CCD depth, original ADU readout is USHORT
        private const int C_MaxADU = 65535;
        private const double C_PixelSizeX = 7.8;
        private const double C_PixelSizeY = 7.8;

        #endregion Constants

        #region Ivariables

        private bool C_Connected = false;
        /// <summary>
        /// Written by StartExposure, Exposure and AbortExposure and polled by StartExposure,
        /// CCDTemperature and clients, so it is read across threads.
        /// </summary>
        ASCOM.Interface.CameraStates C_CameraState = CameraStates.cameraIdle;

        //True value indicates that an image is ready to be downloaded (for exmple: STV),
        //False value indicates that an image is not ready to be downloaded
        private bool C_ImageReady = false;

        //True value indiciates that the camera is currently in a PulseGuide operation;
        //False value indiciates the opposite value
        private bool C_isPulseGuiding = false;

        /// <summary>
        /// Filled by Connected from the camera code bytes; shown in SetupDialog.
        /// </summary>
        private string FirmwareVersion = "unknown";
        private string ASCOMDriverVersion = "Ver2.0";

        #endregion Ivariables

        #region IEssentialVariables

        /// <summary>
        /// Counts CCDTemperature reads so that only every second read talks to the cooler.
        /// </summary>
        private int temperatureReads = 0;

        /// <summary>
        /// Set by Exposure for the last exposure and read by ImageArray. It decides whether rows
        /// above the frame were skipped by the camera (true) or must be skipped in software
        /// (false).
        /// </summary>
        private bool isSubFrame = false;

        #endregion IEssentialVariables

        #region ICameraVariables
            
        /// <summary>
        /// Initial values equal the effective-area size. With EffectiveAreaOnly off the camera size
        /// is 3328x2030, so a client that never sets NumX/NumY gets a sub-frame at 1x1.
        /// </summary>
        private int C_NumX = 3040;//S8,3040
        private int C_NumY = 2016;//S8,2016
        private int C_StartX = 0;
        private int C_StartY = 0;
        /// <summary>
        /// Start offsets actually used for reading, derived from StartX/StartY by ChangeStartValue;
        /// they include the effective-area margin when C_ShowEffArea is set.
        /// </summary>
        private int C_StandardStartX = 0;
        private int C_StandardStartY = 0;

        /// <summary>
        /// Full sensor size reported to clients; Connected switches it to 3040x2016 when
        /// EffectiveAreaOnly is set.
        /// </summary>
        private int C_CameraXSize = 3328;//S8,3328
        private int C_CameraYSize = 2030;//S8,2030

        /// <summary>
        /// Set only by Connected from the EffectiveAreaOnly profile value; it selects the margins
        /// added in ChangeStartValue.
        /// </summary>
        private bool C_ShowEffArea = false;

        private bool C_CoolerOn = false;
        /// <summary>
        /// Target passed to TempControl; SetCCDTemperature accepts values strictly between -200 and
        /// 50.
        /// </summary>
        private double C_TargetTemp = -10;
        private double C_CoolerPower = 0;
        /// <summary>
        /// Fixed value returned by HeatSinkTemperature; nothing in this class changes it.
        /// </summary>
        private double C_HeatSinkTemperature = 40;
        private double C_CCDTEMP = 25;

        private short C_BinX = 1;
        private short C_BinY = 1;

        private string C_LastError = "";

        private double C_LastExposureDuration = 0;
        private string C_LastExposureStartTime = "";

        private string C_Description = "Northwind Imaging GALDANIA";

        //decided by "Proctect TEC"
        private byte C_MaxPWM = 255;

        /// <summary>
        /// 4, or 2 when LimitBIN is set; read at connect time and used by the BinX/BinY setters.
        /// </summary>
        private short C_MaxBinX = 4;
        private short C_MaxBinY = 4;

        private bool C_Clamp;

        #region QHY88Pro

        #region GaldaNia_V2
        /// <summary>
        /// Device name passed to every native call except the first closeCamera, which gets an
        /// empty name.
        /// </summary>
        private const string DevName = "QHY8P-0";

        private CCDREG reg;

        /// <summary>
        /// Single-element arrays serve as output slots for the pinned native calls.
        /// </summary>
        private uint[] Total_P = new uint[1];
        private uint P_Size;
        private uint[] PatchNumber = new uint[1];

        /// <summary>
        /// Raw download buffer shared by Download, which writes it, and ImageArray, which clones
        /// it. A 1x1 full frame needs 3328 * 2030 * 2 = 13,511,680 bytes, within its 15,000,000.
        /// </summary>
        private byte[] ImgData = new byte[15000000];

        /// <summary>
        /// Transfer position written by the native read on the download thread and polled by
        /// Exposure for the progress bar.
        /// </summary>
        private uint[] Posi = new uint[1];
        /// <summary>
        /// Worker running Exposure; ImageArray waits on it and AbortExposure aborts it.
        /// </summary>
        private Thread thread;
        private Thread threadDownload;
        /// <summary>
        /// Set by StopExposure to end the exposure wait loop early; Exposure clears it once the
        /// loop ends.
        /// </summary>
        private bool onForceStop = false;

        #endregion GaldaNia_V2
        private double[] currentTemp = new double[1];
        private byte[] currentPWM = new byte[1];

        private bool isShowProgressBar = false;
        /// <summary>
        /// Status window created with the driver; shown and hidden by Connected, updated by
        /// CameraState, SetupDialog and the progress branch of Exposure.
        /// </summary>
        private FastSetting FS = new FastSetting();
        #endregion QHY88Pro


        #endregion ICameraVariables


        //
        // Public access to COM registration/unregistration.
        // Do not remove or change the names of these methods or ASCOM Chooser will not be
        // able to load this driver.
        //
        #region COM_ASCOM
        private static string s_csDriverID = "ASCOM.GALDANIA.Camera";
        private static string s_csDriverDescription = "GALDANIA-ValtaNor";

        public Camera()
        {
        }

        // Use this function to register / unregister this Device as it needs registration too.
        private static void RegUnregASCOM(bool bRegister)
        {
            // Registers or unregisters the driver ID in the ASCOM profile under the Camera device
            // type.
            Profile P = new Profile();
            P.DeviceTypeV = "Camera";//camara device type
            if (bRegister)
                P.Register(s_csDriverID, s_csDriverDescription);
            else
                P.Unregister(s_csDriverID);
            // Any exception while releasing the profile object is swallowed, so registration still
            // completes.
            try
            {
                Marshal.ReleaseComObject(P);
            }
            catch (Exception e) { }
            P = null;
        }
        /// <summary>
        /// Called by COM registration; the Type argument is not used.
        /// </summary>
        [ComRegisterFunction]
        public static void RegisterASCOM(Type t)
        {
            RegUnregASCOM(true);
        }

        [ComUnregisterFunction]
        public static void UnregisterASCOM(Type t)
        {
            RegUnregASCOM(false);
        }

        #endregion COM_ASCOM

        /// <summary>
        /// Accepts 1 through MaxBinX (4, or 2 with LimitBIN). A value of 3 passes this check, but
        /// StartExposure then refuses to expose.
        /// </summary>
        public short BinX
        {
            get
            {
                return C_BinX;
            }
            set
            {
                if (value > C_MaxBinX|| value <= 0)
                {
                    throw new ASCOM.ASCOM_Exception("Invalid value for BinX, shoule be in [1," + C_MaxBinX + "]");
                }
                else
                {
                    C_BinX = value;
                }
            }
        }
        public short BinY
        {
            get
            {
                return C_BinY;
            }
            set
            {
                if (value > C_MaxBinY || value <= 0)
                {
                    throw new ASCOM.ASCOM_Exception("Invalid value for BinY, shoule be in [1," + C_MaxBinY + "]");
                }
                else
                {
                    C_BinY = value;
                }
            }
        }

        /// <summary>
        /// Besides returning the temperature, this getter persists fast settings and drives the
        /// cooler, so clients that poll it keep the cooler loop running.
        /// </summary>
        public double CCDTemperature
        {
            get
            {
                if (!C_Connected)
                    throw new ASCOM.NotConnectedException("Camera not Connected when CCDTemperature");
                // Writes Gain, Offset and ReadoutSpeed changed elsewhere back to the profile.
                // ReadoutSpeed is only written when it is 0 or 1; the flag is cleared either way.
                if (Common.FastSettingChanged)
                {
                    Profile P = new Profile();
                    P.DeviceTypeV = "Camera";
                    P.WriteValue(s_csDriverID, "Gain", Common.C_Gain.ToString());
                    P.WriteValue(s_csDriverID, "Offset", Common.C_Offset.ToString());
                    if (Common.C_ReadoutSpeed == 0)
                    {
                        P.WriteValue(s_csDriverID, "ReadoutSpeed", "0");
                    }
                    if (Common.C_ReadoutSpeed == 1)
                    {
                        P.WriteValue(s_csDriverID, "ReadoutSpeed", "1");
                    }
                    Common.FastSettingChanged = false;
                }

                // Only even-numbered reads call TempControl; odd reads return the cached
                // C_CCDTEMP.
                temperatureReads++;
                if (temperatureReads % 2 == 0)
                {
                    // The cooler is not driven while the camera is reading or downloading, and the
                    // last cached temperature is returned then; during cameraExposing it is still
                    // polled.
                    if (C_CameraState != CameraStates.cameraReading && C_CameraState != CameraStates.cameraWaiting && C_CameraState != CameraStates.cameraDownload)
                    {
                        // Passes maxPWM 0 when the cooler is off, so the same call both reads the
                        // temperature and sets the drive.
                        Dll.C_TempControl(DevName, C_TargetTemp, C_CoolerOn ? C_MaxPWM : (byte)0, currentTemp, currentPWM);
                        // Converts PWM 0 to 255 to a percentage with 0.5 added; for example, PWM
                        // 128 gives 50.2 + 0.5 = 50.7, and PWM 255 gives 100.5.
                        C_CoolerPower = (currentPWM[0] / 255.0 * 100) + 0.5;
                        C_CCDTEMP = currentTemp[0];
                    }

                }

                return C_CCDTEMP;
            }
        }
        /// <summary>
        /// Each read also writes the state name into the status window label.
        /// </summary>
        public ASCOM.Interface.CameraStates CameraState
        {
            get
            {
                #region debug
                FS.label1.Text = C_CameraState.ToString();
                #endregion debug
                return C_CameraState;
            }
        }
        public int CameraXSize
        {
            get
            {
                return C_CameraXSize;
            }
        }
        public int CameraYSize
        {
            get
            {
                return C_CameraYSize;
            }
        }
        public bool CanAbortExposure
        {
            get
            {
                return C_CanAbortExposure;
            }
        }
        public bool CanAsymmetricBin
        {
            get
            {
                return C_CanAsymmetricBin;
            }
        }
        public bool CanGetCoolerPower
        {
            get
            {
                return C_CanGetCoolerPower;
            }
        }
        public bool CanPulseGuide
        {
            get
            {
                return C_CanPulseGuide;
            }
        }
        public bool CanSetCCDTemperature
        {
            get
            {
                return C_CanSetCCDTemperature;
            }
        }
        public bool CanStopExposure
        {
            get
            {
                return C_CanStopExposure;
            }
        }

        //Connected functions--------------------------------------------
        public bool Connected
        {
            get
            {
                return C_Connected;
            }
            // Connecting needs the native open to succeed; on success it reads the firmware code
            // and loads profile settings, on failure it closes and throws NotConnectedException.
            set
            {
                if (value == true)
                {
                    //when connected camera,closecamera before to avoid the USB port is occupied.
                    Dll.closeCamera("");
                    // closeCamera("") is called first, so any earlier open of the device is
                    // released before reopening.
                    if (Dll.openCamera(DevName) == 1)
                    {
                        C_Connected = true;
                        FS.Visible = true;
                        Profile P = new Profile();
                        P.DeviceTypeV = "Camera";
                        byte[] tempbytes = new byte[10];
                        Dll.C_getCameraCode(DevName, tempbytes);
                        // High nibble, low nibble, then byte 2; for example, code bytes 0x35, x, 7
                        // give "3-5-7".
                        FirmwareVersion = (tempbytes[0] >> 4).ToString()
                            + "-" + (tempbytes[0] & ~0xf0).ToString()
                            + "-" + tempbytes[2].ToString();

                        #region Profile
                        // Each missing profile key is seeded with a default before being read.
                        // SetupDialog seeds Gain 0 and Offset 125 instead, so whichever runs first
                        // sets the stored defaults.
                        if (P.GetValue(s_csDriverID, "Gain", "") == "")
                        {
                            P.WriteValue(s_csDriverID, "Gain", "20");
                        }
                        if (P.GetValue(s_csDriverID, "Offset", "") == "")
                        {
                            P.WriteValue(s_csDriverID, "Offset", "120");
                        }
                        if (P.GetValue(s_csDriverID, "TECProtect", "") == "")
                        {
                            P.WriteValue(s_csDriverID, "TECProtect", "false");
                        }
                        if (P.GetValue(s_csDriverID, "CLAMP", "") == "")
                        {
                            P.WriteValue(s_csDriverID, "CLAMP", "false");
                        }
                        if (P.GetValue(s_csDriverID, "ReadoutSpeed", "") == "")
                        {
                            P.WriteValue(s_csDriverID, "ReadoutSpeed", "0");
                        }
                        if (P.GetValue(s_csDriverID, "FocusMode", "") == "")
                        {
                            P.WriteValue(s_csDriverID, "FocusMode", "false");
                        }
                        if (P.GetValue(s_csDriverID, "EffectiveAreaOnly", "") == "")
                        {
                            P.WriteValue(s_csDriverID, "EffectiveAreaOnly", "false");
                        }
                        if (P.GetValue(s_csDriverID, "ShowProgressBar", "") == "")
                        {
                            P.WriteValue(s_csDriverID, "ShowProgressBar", "false");
                        }
                        if (P.GetValue(s_csDriverID, "LimitBIN", "") == "")
                        {
                            P.WriteValue(s_csDriverID, "LimitBIN", "false");
                        }

                        // Convert.ToByte throws on a non-numeric or out-of-range stored value,
                        // which would abort the connect after the device is already open.
                        Common.C_Gain = Convert.ToByte(P.GetValue(s_csDriverID, "Gain", ""));
                        Common.C_Offset = Convert.ToByte(P.GetValue(s_csDriverID, "Offset", ""));
                        Common.C_ReadoutSpeed = Convert.ToByte(P.GetValue(s_csDriverID, "ReadoutSpeed", ""));
                        // Any readout speed other than 0, including 2, is shown as High Speed on
                        // the status button.
                        if (Common.C_ReadoutSpeed == 0)
                        {
                            FS.button1.BackColor = Color.FromArgb(128, 255, 128);
                            FS.button1.Text = "Normal Speed";
                        }
                        else
                        {
                            FS.button1.BackColor = Color.FromArgb(255, 128, 128);
                            FS.button1.Text = "High Speed";
                        }

                        // EffectiveAreaOnly, ShowProgressBar and LimitBIN are applied only here at
                        // connect time, which is why SetupDialog disables them while connected.
                        if (P.GetValue(s_csDriverID, "LimitBIN", "") == "false")
                        {
                            C_MaxBinX = 4;
                            C_MaxBinY = 4;
                        }
                        else
                        {
                            C_MaxBinX = 2;
                            C_MaxBinY = 2;
                        }

                        if (P.GetValue(s_csDriverID, "TECProtect", "") == "false")
                            C_MaxPWM = 255;
                        else
                            C_MaxPWM = 200;
                        if (P.GetValue(s_csDriverID, "CLAMP", "") == "false")
                            C_Clamp = false;
                        else
                            C_Clamp = true;
                        // Switching to the effective area also changes CameraXSize/CameraYSize,
                        // which Exposure compares with NumX/NumY to decide whether a frame is a
                        // sub-frame.
                        if (P.GetValue(s_csDriverID, "EffectiveAreaOnly", "") == "false")
                        {
                            C_ShowEffArea = false;
                            C_CameraXSize = 3328;
                            C_CameraYSize = 2030;
                        }
                        else
                        {
                            C_ShowEffArea = true;
                            C_CameraXSize = 3040;
                            C_CameraYSize = 2016;
                        }
                        // The window is made taller to show the two progress bars that the
                        // progress branch of Exposure updates.
                        if (P.GetValue(s_csDriverID, "ShowProgressBar", "") == "false")
                        {
                            isShowProgressBar = false;
                            FS.Height = 62;
                        }
                        else
                        {
                            isShowProgressBar = true;
                            FS.Height = 88;
                        }
                        #endregion  Profile
                    }
                    else
                    {
                        // The device is closed and the state reset before throwing, so a failed
                        // connect leaves C_Connected false.
                        Dll.closeCamera("");
                        C_Connected = false;
                        throw new ASCOM.NotConnectedException("When call Dll.openCamera() error!");
                    }
                }
                else
                {
                    // Disconnecting closes the device and hides the status window regardless of
                    // any running exposure.
                    Dll.closeCamera("");
                    C_Connected = false;
                    FS.Visible = false;
                }
            }
        }
        /// <summary>
        /// Takes effect on the next even CCDTemperature read, which passes C_MaxPWM or 0 to
        /// TempControl.
        /// </summary>
        public bool CoolerOn
        {
            get
            {
                return C_CoolerOn;
            }
            set
            {
                C_CoolerOn = value;
            }
        }
        /// <summary>
        /// A value set here is overwritten by the next cooler poll in CCDTemperature.
        /// </summary>
        public double CoolerPower
        {
            get
            {
                return C_CoolerPower;
            }
            set
            {
                C_CoolerPower = value;
            }
        }
        public string Description
        {
            get
            {
                return C_Description;
            }
        }
        public double ElectronsPerADU
        {
            get
            {
                return C_ElectronsPerADU;
            }
        }
        public double FullWellCapacity
        {
            get
            {
                return C_FullWellCapacity;
            }
        }
        public bool HasShutter
        {
            get
            {
                return C_HasShutter;
            }
        }
        public double HeatSinkTemperature
        {
            get
            {
                return C_HeatSinkTemperature;
            }
        }



        /// <summary>
        /// Waits while no image is ready and the exposure thread is alive, then converts a clone of
        /// the raw buffer and copies out a NumX by NumY frame. If the thread has ended without
        /// setting C_ImageReady (for example after AbortExposure), it throws "No image ready".
        /// </summary>
        public object ImageArray
        {
            get
            {
                if (!C_Connected)
                {
                    throw new ASCOM.InvalidOperationException("Camera not connected or ImageArrayVariant failed");
                }
                while (!C_ImageReady && thread != null && thread.IsAlive)
                    Thread.Sleep(20);
                if (!C_ImageReady)
                    throw new ASCOM.InvalidOperationException("No image ready");
                //convert a copy, so that the raw data stays for the next read
                byte[] ImgData = (byte[])this.ImgData.Clone();
                // Horizontal offset always comes from C_StandardStartX, since every binning reads
                // full-width lines and the column crop is done here.
                int[,] tempdata;
                int width = 0;
                int startx = C_StandardStartX;

                // Selects conversion and raw row width by BinY: 3328, 1664 or 832 pixels. For any
                // other BinY no conversion runs and width stays 0.
                if (C_BinY == 1)
                {
                    Dll.C_ConvertQHY8DataBIN11(ImgData, 3328, reg.VerticalSize * 2, reg.TopSkipPix);
                    width = 3328;
                }
                else if (C_BinY == 2)
                {
                    Dll.C_ConvertQHY8DataBIN22(ImgData, 1664, reg.VerticalSize, reg.TopSkipPix);
                    width = 1664;
                }
                else if (C_BinY == 4)
                {
                    Dll.C_ConvertQHY8DataBIN44(ImgData, 832, reg.VerticalSize, reg.TopSkipPix);
                    width = 832;
                }

                //converting procedure, from raw bytes to pixel values
                int position = 0;
                int frameWidth = C_NumX;
                int frameHeight = C_NumY;
                int i, j;
                int StartLine;
                // In a sub-frame the camera already skipped rows through SKIP_TOP, so no rows are
                // skipped here; for a full frame the start row is skipped in software.
                if (isSubFrame)
                    StartLine = 0;
                else
                    StartLine = C_StandardStartY;
                // Each raw row is width pixels of 2 bytes; for example, at 1x1 with the effective
                // area, C_StandardStartY 12 skips 12 * 6656 = 79,872 bytes.
                for (i = 0; i < StartLine; i++)
                    position += width * 2;
                

                tempdata=new int[frameWidth,frameHeight];
                // Per row: skip startx pixels, read frameWidth pixels, then skip the rest of the
                // raw row. At 1x1 with the effective area that is 56 + 6080 + 520 = 6656 bytes,
                // one full line.
                for (j = 0; j < frameHeight; j++)
                {
                    position += startx * 2;
                    for (i = 0; i < frameWidth; i++)
                    {
                        // Little-endian 16-bit pixel: low byte first, high byte times 256.
                        tempdata[i, j] = (ushort)(ImgData[position] + (ImgData[position + 1] * 256));
                        position += 2;
                    }
                    position += (width - startx - frameWidth) * 2;
                }


                // Sub-frames get the two top and two bottom rows and the first and last columns
                // set to zero; NumY must be at least 2 and NumX at least 1 for these indexes to
                // exist.
                if (isSubFrame)
                {
                    for (i = 0; i < C_NumX; i++)
                    {
                        tempdata[i, 0] = 0;
                        tempdata[i, 1] = 0;
                        tempdata[i, C_NumY - 1] = 0;
                        tempdata[i, C_NumY - 2] = 0;
                    }
                    for (i = 0; i < C_NumY; i++)
                    {
                        tempdata[0, i] = 0;
                        tempdata[C_NumX - 1, i] = 0;
                    }
                }
                return tempdata;
            }
        }
        /// <summary>
        /// Repeats the ImageArray conversion line for line, so a change to one must be copied to
        /// the other to keep both results equal.
        /// </summary>
        public object ImageArrayVariant
        {
            get
            {
                if (!C_Connected)
                {
                    throw new ASCOM.InvalidOperationException("Camera not connected or ImageArrayVariant failed");
                }
                while (!C_ImageReady && thread != null && thread.IsAlive)
                    Thread.Sleep(20);
                if (!C_ImageReady)
                    throw new ASCOM.InvalidOperationException("No image ready");
                //convert a copy, so that the raw data stays for the next read
                byte[] ImgData = (byte[])this.ImgData.Clone();
                int[,] tempdata;
                int width = 0;
                int startx = C_StandardStartX;

                if (C_BinY == 1)
                {
                    Dll.C_ConvertQHY8DataBIN11(ImgData, 3328, reg.VerticalSize * 2, reg.TopSkipPix);
                    width = 3328;
                }
                else if (C_BinY == 2)
                {
                    Dll.C_ConvertQHY8DataBIN22(ImgData, 1664, reg.VerticalSize, reg.TopSkipPix);
                    width = 1664;
                }
                else if (C_BinY == 4)
                {
                    Dll.C_ConvertQHY8DataBIN44(ImgData, 832, reg.VerticalSize, reg.TopSkipPix);
                    width = 832;
                }

                //converting procedure, from raw bytes to pixel values
                int position = 0;
                int frameWidth = C_NumX;
                int frameHeight = C_NumY;
                int i, j;
                int StartLine;
                if (isSubFrame)
                    StartLine = 0;
                else
                    StartLine = C_StandardStartY;
                for (i = 0; i < StartLine; i++)
                    position += width * 2;
                

                tempdata=new int[frameWidth,frameHeight];
                for (j = 0; j < frameHeight; j++)
                {
                    position += startx * 2;
                    for (i = 0; i < frameWidth; i++)
                    {
                        tempdata[i, j] = (ushort)(ImgData[position] + (ImgData[position + 1] * 256));
                        position += 2;
                    }
                    position += (width - startx - frameWidth) * 2;
                }


                if (isSubFrame)
                {
                    for (i = 0; i < C_NumX; i++)
                    {
                        tempdata[i, 0] = 0;
                        tempdata[i, 1] = 0;
                        tempdata[i, C_NumY - 1] = 0;
                        tempdata[i, C_NumY - 2] = 0;
                    }
                    for (i = 0; i < C_NumY; i++)
                    {
                        tempdata[0, i] = 0;
                        tempdata[C_NumX - 1, i] = 0;
                    }
                }
                return tempdata;
            }
        }

        /// <summary>
        /// Set false by StartExposure and true only at the end of Exposure.
        /// </summary>
        public bool ImageReady
        {
            get
            {
                if (!C_Connected)
                {
                    throw new ASCOM.NotConnectedException("Camera not connected.");
                }
                return C_ImageReady;
            }
        }
        public bool IsPulseGuiding
        {
            get
            {
                return C_isPulseGuiding;
            }
        }
        public string LastError
        {
            get
            {
                return C_LastError;
            }
        }
        public double LastExposureDuration
        {
            get
            {
                return C_LastExposureDuration;
            }
        }
        public string LastExposureStartTime
        {
            get
            {
                return C_LastExposureStartTime;
            }
        }
        public int MaxADU
        {
            get
            {
                return C_MaxADU;
            }
        }
        public short MaxBinX
        {
            get
            {
                return C_MaxBinX;
            }
        }
        public short MaxBinY
        {
            get
            {
                return C_MaxBinY;
            }
        }

        /// <summary>
        /// Setters only check the connection; no range check is made, and the values take effect at
        /// the next Exposure.
        /// </summary>
        public int NumX
        {
            get
            {
                if (!C_Connected)
                {
                    throw new ASCOM.NotConnectedException("Camera not connected.");
                }
                return C_NumX;
            }
            set
            {
                if (!C_Connected)
                {
                    throw new ASCOM.NotConnectedException("Camera not connected.");
                }
                C_NumX = value;
            }
        }
        public int NumY
        {
            get
            {
                if (!C_Connected)
                {
                    throw new ASCOM.NotConnectedException("Camera not connected.");
                }
                return C_NumY;
            }
            set
            {
                if (!C_Connected)
                {
                    throw new ASCOM.NotConnectedException("Camera not connected.");
                }
                C_NumY = value;
            }
        }
        public double PixelSizeX
        {
            get
            {
                return C_PixelSizeX;
            }
        }
        public double PixelSizeY
        {
            get
            {
                return C_PixelSizeY;
            }
        }

        /// <summary>
        /// Blocks the caller for Duration ms. IsPulseGuiding is true only during this call, so only
        /// other threads can see it set.
        /// </summary>
        public void PulseGuide(GuideDirections Direction, int Duration)
        {
            // Duration is cast to ushort, so values above 65535 wrap; for example, 70000 sends
            // 4464 while the sleep still lasts 70000 ms.
            ushort pulse = (ushort)Duration;
            C_isPulseGuiding = true;
            //guide pluse
            //DirectionDec: Up down
            //DirectionRA: Left right

            #region QHY88
            if (Direction == GuideDirections.guideEast)
                Dll.setBioCCDGuider_INT(DevName, 0x1, pulse);
            if (Direction == GuideDirections.guideWest)
                Dll.setBioCCDGuider_INT(DevName, 0x8, pulse);
            if (Direction == GuideDirections.guideNorth)
                Dll.setBioCCDGuider_INT(DevName, 0x2, pulse);
            if (Direction == GuideDirections.guideSouth)
                Dll.setBioCCDGuider_INT(DevName, 0x4, pulse);
            #endregion
            Thread.Sleep(Duration);
            C_isPulseGuiding = false;

        }
        public double SetCCDTemperature
        {
            get
            {
                return C_TargetTemp;
            }
            set
            {
                // Accepts values strictly between -200 and 50; the bounds themselves are rejected.
                if (value <= -200 || value >= 50)
                    throw new InvalidValueException("Illegal value!");
                C_TargetTemp = value;
            }
        }
        /// <summary>
        /// Seeds missing profile keys, loads them into the modal form, writes the form back after
        /// it closes regardless of how it was closed, then applies Gain, Offset, speed, TEC limit
        /// and clamp at once.
        /// </summary>
        public void SetupDialog()
        {
            Profile P = new Profile();
            P.DeviceTypeV = "Camera";//camara device type
            SetupDialogForm F = new SetupDialogForm();
            #region Profile
            if (P.GetValue(s_csDriverID, "Gain", "") == "")
            {
                P.WriteValue(s_csDriverID, "Gain", "0");
            }
            if (P.GetValue(s_csDriverID, "Offset", "") == "")
            {
                P.WriteValue(s_csDriverID, "Offset", "125");
            }
            if (P.GetValue(s_csDriverID, "TECProtect", "") == "")
            {
                P.WriteValue(s_csDriverID, "TECProtect", "false");
            }
            if (P.GetValue(s_csDriverID, "CLAMP", "") == "")
            {
                P.WriteValue(s_csDriverID, "CLAMP", "false");
            }
            if (P.GetValue(s_csDriverID, "ReadoutSpeed", "") == "")
            {
                P.WriteValue(s_csDriverID, "ReadoutSpeed", "0");
            }
            if (P.GetValue(s_csDriverID, "FocusMode", "") == "")
            {
                P.WriteValue(s_csDriverID, "FocusMode", "false");
            }
            if (P.GetValue(s_csDriverID, "EffectiveAreaOnly", "") == "")
            {
                P.WriteValue(s_csDriverID, "EffectiveAreaOnly", "false");
            }
            if (P.GetValue(s_csDriverID, "ShowProgressBar", "") == "")
            {
                P.WriteValue(s_csDriverID, "ShowProgressBar", "false");
            }
            if (P.GetValue(s_csDriverID, "LimitBIN", "") == "")
            {
                P.WriteValue(s_csDriverID, "LimitBIN", "false");
            }

            // The trackbars are filled from stored text; a non-numeric value makes Convert.ToByte
            // throw before the form opens.
            F.trackBarGain.Value = Convert.ToByte(P.GetValue(s_csDriverID, "Gain", ""));
            F.trackBarOffset.Value = Convert.ToByte(P.GetValue(s_csDriverID, "Offset", ""));

            if (P.GetValue(s_csDriverID, "TECProtect", "") == "false")
                F.checkBoxTEC.Checked = false;
            else
                F.checkBoxTEC.Checked = true;
            if (P.GetValue(s_csDriverID, "CLAMP", "") == "false")
                F.checkBoxClamp.Checked = false;
            else
                F.checkBoxClamp.Checked = true;
            if (P.GetValue(s_csDriverID, "ReadoutSpeed", "") == "1")
            {
                F.radioButtonHighSpeed.Checked = true;
            }
            if (P.GetValue(s_csDriverID, "ReadoutSpeed", "") == "0")
            {
                F.radioButtonNormalSpeed.Checked = true;
            }
            if (P.GetValue(s_csDriverID, "ReadoutSpeed", "") == "2")
            {
                F.radioButtonSlowSpeed.Checked = true;
            }
            if (P.GetValue(s_csDriverID, "FocusMode", "") == "false")
                F.checkFocus.Checked = false;
            else
                F.checkFocus.Checked = true;
            if (P.GetValue(s_csDriverID, "EffectiveAreaOnly", "") == "false")
                F.checkBoxOnly.Checked = false;
            else
                F.checkBoxOnly.Checked = true;
            if (P.GetValue(s_csDriverID, "ShowProgressBar", "") == "false")
                F.checkShowBar.Checked = false;
            else
                F.checkShowBar.Checked = true;
            if (P.GetValue(s_csDriverID, "LimitBIN", "") == "false")
                F.checkLimitBIN.Checked = false;
            else
                F.checkLimitBIN.Checked = true;

            F.labelGainNum.Text = P.GetValue(s_csDriverID, "Gain", "");
            F.labelOffsetNum.Text = P.GetValue(s_csDriverID, "Offset", "");
            // These three options are applied only when connecting, so they can only be edited
            // while disconnected.
            if (!C_Connected)
                F.checkBoxOnly.Enabled = true;
            else
                F.checkBoxOnly.Enabled = false;
            if (!C_Connected)
                F.checkShowBar.Enabled = true;
            else
                F.checkShowBar.Enabled = false; 
            if (!C_Connected)
                F.checkLimitBIN.Enabled = true;
            else
                F.checkLimitBIN.Enabled = false;
            #endregion
            F.label1.Text = ASCOMDriverVersion + " FW:" + FirmwareVersion;
            F.ShowDialog();
            P.WriteValue(s_csDriverID, "Gain", F.trackBarGain.Value.ToString());
            P.WriteValue(s_csDriverID, "Offset", F.trackBarOffset.Value.ToString());
            if (F.checkBoxTEC.Checked.ToString() == "False")
                P.WriteValue(s_csDriverID, "TECProtect", "false");
            else
                P.WriteValue(s_csDriverID, "TECProtect", "true");
            if (F.checkBoxClamp.Checked.ToString() == "False")
                P.WriteValue(s_csDriverID, "CLAMP", "false");
            else
                P.WriteValue(s_csDriverID, "CLAMP", "true");
            if (F.checkFocus.Checked.ToString() == "False")
                P.WriteValue(s_csDriverID, "FocusMode", "false");
            else
                P.WriteValue(s_csDriverID, "FocusMode", "true");
            if (F.checkBoxOnly.Checked.ToString() == "False")
                P.WriteValue(s_csDriverID, "EffectiveAreaOnly", "false");
            else
                P.WriteValue(s_csDriverID, "EffectiveAreaOnly", "true");
            if (F.checkShowBar.Checked.ToString() == "False")
                P.WriteValue(s_csDriverID, "ShowProgressBar", "false");
            else
                P.WriteValue(s_csDriverID, "ShowProgressBar", "true");
            if (F.checkLimitBIN.Checked.ToString() == "False")
                P.WriteValue(s_csDriverID, "LimitBIN", "false");
            else
                P.WriteValue(s_csDriverID, "LimitBIN", "true");

            // If none of the three speed buttons is checked, for example when the stored value is
            // not 0, 1 or 2, ReadoutSpeed keeps its previous value.
            if (F.radioButtonHighSpeed.Checked)
            {
                P.WriteValue(s_csDriverID, "ReadoutSpeed", "1");

            }
            if (F.radioButtonNormalSpeed.Checked)
            {
                P.WriteValue(s_csDriverID, "ReadoutSpeed", "0");

            }
            if (F.radioButtonSlowSpeed.Checked)
            {
                P.WriteValue(s_csDriverID, "ReadoutSpeed", "2");

            }

            // Values go to the shared Common fields, which Exposure copies into reg at the start
            // of each exposure.
            Common.C_Gain = Convert.ToByte(P.GetValue(s_csDriverID, "Gain", ""));
            Common.C_Offset = Convert.ToByte(P.GetValue(s_csDriverID, "Offset", ""));
            Common.C_ReadoutSpeed = Convert.ToByte(P.GetValue(s_csDriverID, "ReadoutSpeed", ""));
            // The TEC limit and clamp apply immediately; the EffectiveAreaOnly, ShowProgressBar
            // and LimitBIN settings wait for the next connect.
            if (P.GetValue(s_csDriverID, "TECProtect", "") == "false")
                C_MaxPWM = 255;
            else
                C_MaxPWM = 200;
            if (P.GetValue(s_csDriverID, "CLAMP", "") == "false")
                C_Clamp = false;
            else
                C_Clamp = true;

            // Speed 2 also shows the High Speed label, as in Connected.
            if (Common.C_ReadoutSpeed == 0)
            {
                FS.button1.BackColor = Color.FromArgb(128, 255, 128);
                FS.button1.Text = "Normal Speed";
            }
            else
            {
                FS.button1.BackColor = Color.FromArgb(255, 128, 128);
                FS.button1.Text = "High Speed";
            }
        }

        /// <summary>
        /// Does nothing when disconnected. Otherwise it blocks until the previous exposure has
        /// returned to idle, then starts Exposure on a new thread. Duration is in seconds; for
        /// example, 2.5 becomes 2500 ms.
        /// </summary>
        public void StartExposure(double Duration, bool Light)
        {
            if (C_Connected)
            {
                // Binning 3 shows a message box and returns without exposing, so ImageReady and
                // CameraState stay as they were.
                if (C_BinX == 3)
                {
                    MessageBox.Show("Not Support!");
                }
                else
                {
                    while (C_CameraState != CameraStates.cameraIdle)
                        Thread.Sleep(10);
                    int exposureTime = (int)(Duration * 1000);
                    // ImageReady is cleared and the state set to Exposing before the thread
                    // starts, so ImageArray and repeated StartExposure calls wait for this
                    // exposure.
                    C_ImageReady = false;
                    C_CameraState = CameraStates.cameraExposing;
                    thread = new Thread(() => Exposure(exposureTime));
                    thread.Start();
                    C_LastExposureDuration = Duration;
                    // UTC start time in the ASCOM "yyyy-MM-ddTHH:mm:ss" format.
                    C_LastExposureStartTime = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss");
                }
            }
        }

        /// <summary>
        /// Derives the read offsets from StartX/StartY: with the effective area on, it adds margins
        /// of 28/12 at 1x1, 17/6 at 2x2 and 9/0 at 4x4. For example, StartX 0 at 1x1 gives 28.
        /// Other binning values leave the previous offsets unchanged.
        /// </summary>
        public void ChangeStartValue(int Binning)
        {
            if (C_ShowEffArea)
            {
                if (Binning == 1)
                {
                    C_StandardStartX = C_StartX + 28;
                    C_StandardStartY = C_StartY + 12;
                }
                if (Binning == 2)
                {
                    C_StandardStartX = C_StartX + 17;
                    C_StandardStartY = C_StartY + 6;
                }
                if (Binning == 4)
                {
                    C_StandardStartX = C_StartX + 9;
                    C_StandardStartY = C_StartY + 0;
                }
            }
            else
            {
                C_StandardStartX = C_StartX;
                C_StandardStartY = C_StartY;
            }
        }

        /// <summary>
        /// Blocking read into ImgData using the P_Size and Total_P[0] left by the register send;
        /// run on threadDownload so Exposure can poll Posi.
        /// </summary>
        public void Download()
        {
            Dll.C_readUSB2B(reg.devname, P_Size, Total_P[0], ImgData, Posi);
        }
        /// <summary>
        /// Runs on the exposure thread: builds the registers from binning, frame and shared
        /// settings, sends them, waits, downloads, and finally sets Idle and ImageReady. Duration
        /// is in milliseconds.
        /// </summary>
        public void Exposure(int Duration)
        {


            // Uses BinX for the margins; the result feeds SKIP_TOP here and the crop in
            // ImageArray.
            ChangeStartValue(C_BinX);
            reg.devname = DevName;
            reg.Gain = Common.C_Gain;
            reg.Offset = Common.C_Offset;
            reg.Exptime = (uint)Duration;
            isSubFrame = false;
            if (C_BinX == 1 && C_BinY == 1)
            {
                // Any nonzero start or size other than the full camera size counts as a sub-frame.
                // The 1x1 full frame is 1015 line pairs, which ImageArray converts as 2030 rows.
                if (C_StartX != 0 || C_StartY != 0 || C_NumX != C_CameraXSize || C_NumY != C_CameraYSize)
                {
                    isSubFrame = true;
                }
                if (!isSubFrame)
                {
                    reg.LineSize = 6656;
                    reg.VerticalSize = 1015;
                    reg.SKIP_TOP = 0;
                    reg.SKIP_BOTTOM = 0;
                }
                else
                {
                    reg.LineSize = 6656;
                    // At 1x1 the camera counts line pairs, so rows and skip are halved; for
                    // example, NumY 1000 and StartY 100 (margin off) give VerticalSize 500,
                    // SKIP_TOP 50 and SKIP_BOTTOM 465. An odd start row is rounded down.
                    reg.VerticalSize = (ushort)(C_NumY / 2);
                    reg.SKIP_TOP = (ushort)(C_StandardStartY / 2);
                    reg.SKIP_BOTTOM = (ushort)(1015 - reg.VerticalSize - reg.SKIP_TOP);
                }

                reg.HBIN = 1;
                reg.VBIN = 1;
                P_Size = 26624;
                reg.TopSkipPix = 1500;
            }
            else if (C_BinX == 2 && C_BinY == 2)
            {
                // Full frame at 2x2 is 3328/2 = 1664 by 2030/2 = 1015, or 1520 by 1008 with the
                // effective area on.
                if (C_StartX != 0 || C_StartY != 0 || C_NumX != (C_CameraXSize / 2) || C_NumY != (C_CameraYSize / 2))
                {
                    isSubFrame = true;
                }
                if (!isSubFrame)
                {
                    reg.LineSize = 3328;
                    reg.VerticalSize = 1015;
                    reg.SKIP_TOP = 0;
                    reg.SKIP_BOTTOM = 0;
                }
                else
                {
                    reg.LineSize = 3328;
                    reg.VerticalSize = (ushort)C_NumY;
                    reg.SKIP_TOP = (ushort)C_StandardStartY;
                    reg.SKIP_BOTTOM = (ushort)(1015 - reg.VerticalSize - reg.SKIP_TOP);
                }
                reg.HBIN = 2;
                reg.VBIN = 1;
                P_Size = 26624;
                reg.TopSkipPix = 1280;
            }
            else if (C_BinX == 4)
            {
                // This branch checks only BinX; the full frame is 832 by 507, since 2030/4 rounds
                // down to 507.
                if (C_StartX != 0 || C_StartY != 0 || C_NumX != (C_CameraXSize / 4) || C_NumY != (C_CameraYSize / 4))
                {
                    isSubFrame = true;
                }
                if (!isSubFrame)
                {
                    reg.LineSize = 3328;
                    reg.VerticalSize = 507;
                    reg.SKIP_TOP = 0;
                    reg.SKIP_BOTTOM = 0;
                    // The packet size here differs between full frame (13312) and sub-frame
                    // (6656); binnings 1 and 2 always use 26624.
                    P_Size = 13312;
                }
                else
                {
                    reg.LineSize = 3328;
                    reg.VerticalSize = (ushort)C_NumY;
                    reg.SKIP_TOP = (ushort)C_StandardStartY;
                    reg.SKIP_BOTTOM = (ushort)(507 - reg.SKIP_TOP - reg.VerticalSize);
                    P_Size = 6656;
                }

                reg.VBIN = 2;
                reg.HBIN = 2;
                reg.TopSkipPix = 1280;
            }
            reg.AMPVOLTAGE = 1;
            reg.DownloadSpeed = Common.C_ReadoutSpeed;
            reg.LiveVideo_BeginLine = 0;
            reg.AnitInterlace = 0;
            reg.MultiFieldBIN = 0;
            reg.TgateMode = 0;
            reg.ShortExposure = 0;
            reg.VSUB = 0;
            reg.TransferBIT = 0;
            reg.TopSkipNull = 30;
            reg.MechanicalShutterMode = 0;
            reg.DownloadCloseTEC = 0;
            reg.SDRAM_MAXSIZE = 100;
            reg.ClockADJ = 0;

            // 30 ms is taken off longer exposures; exposures of 30 ms or less are flagged as short
            // and sent unchanged.
            if (reg.Exptime > 30)
            {
                reg.ShortExposure = 0;
                reg.Exptime -= 30;
            }
            else
            {
                reg.ShortExposure = 1;
            }
            reg.ADCSEL = 0;
            reg.Trig = 0;

            if (C_Clamp)
                reg.CLAMP = 1;
            else
                reg.CLAMP = 0;

            reg.MotorHeating = 1;
            reg.WindowHeater = 1;


            // Must run before the download, since it fills Total_P[0], which Download and the
            // progress bar read.
            Dll.C_sendRegisterQHYCCDOld(reg, P_Size, Total_P, PatchNumber);
            Dll.beginVideo(reg.devname);

            #region Without ProgressBar
            if (!isShowProgressBar)
            {
                C_CameraState = CameraStates.cameraExposing;
                DateTime TimerStart;
                TimerStart = DateTime.Now;
                int TimerEnd = 0;

                // Waits until 4000 ms before the trimmed exposure time, or until StopExposure sets
                // onForceStop; exposures of 4000 ms or less go straight to the download. For
                // example, 10 s sends 9970 and waits about 5970 ms.
                if (reg.Exptime > 4000)
                {
                    while ((TimerEnd < (reg.Exptime - 4000))&&(!onForceStop))
                    {
                        Thread.Sleep(10);
                        // DateTime ticks are 100 ns, so dividing by 10000 gives elapsed
                        // milliseconds.
                        TimerEnd = (int)((DateTime.Now.Ticks - TimerStart.Ticks) / 10000);
                    }
                }
                // Cleared here so a stop request cannot cut short the next exposure.
                onForceStop = false;
                // The state goes through Reading to Download at once; both stop CCDTemperature
                // from driving the cooler during the transfer.
                C_CameraState = CameraStates.cameraReading;
                C_CameraState = CameraStates.cameraDownload;
                threadDownload=new Thread(() => Download());
                threadDownload.Start();
                
                Posi[0] = 0;
                // Polls until the download thread leaves the Running state, keeping this thread,
                // and so CameraState, busy for the whole transfer.
                while (threadDownload.ThreadState == ThreadState.Running)
                {
                    Thread.Sleep(20);
                }


            }
            #endregion
            else
            {
                C_CameraState = CameraStates.cameraExposing;
                DateTime TimerStart;
                TimerStart = DateTime.Now;
                int TimerEnd = 0;
                //the bars belong to FS's thread: this thread hands each change over to it
                int ExpTime = (int)reg.Exptime;
                // The bar is reset to 0 of 1 first, so short exposures that skip the wait loop
                // still end with a full bar.
                FS.BeginInvoke((MethodInvoker)(() => FS.progressBarExpTime.Maximum = 1));
                FS.BeginInvoke((MethodInvoker)(() => FS.progressBarExpTime.Value = 0));
                if (reg.Exptime > 4000)
                {
                    // The bar maximum uses the trimmed time while the loop stops 4000 ms early, so
                    // the bar jumps to full after the loop.
                    if (reg.Exptime != 0)
                        FS.BeginInvoke((MethodInvoker)(() => FS.progressBarExpTime.Maximum = ExpTime));
                    while ((TimerEnd < (reg.Exptime - 4000)) && (!onForceStop))
                    {
                        Thread.Sleep(10);
                        FS.BeginInvoke((MethodInvoker)(() => FS.progressBarExpTime.Value = TimerEnd));
                        TimerEnd = (int)((DateTime.Now.Ticks - TimerStart.Ticks) / 10000);
                    }
                }
                FS.BeginInvoke((MethodInvoker)(() => FS.progressBarExpTime.Value = FS.progressBarExpTime.Maximum));
                onForceStop = false;
                C_CameraState = CameraStates.cameraReading;
                C_CameraState = CameraStates.cameraDownload;

                threadDownload = new Thread(() => Download());
                threadDownload.Start();

                FS.BeginInvoke((MethodInvoker)(() => FS.progressBarDownload.Value = 0));
                // The download bar counts packets against Total_P[0]; its maximum is left
                // unchanged when the total is 0.
                int Packets = (int)Total_P[0];
                if (Total_P[0] != 0)
                    FS.BeginInvoke((MethodInvoker)(() => FS.progressBarDownload.Maximum = Packets));
                Posi[0] = 0;
                while (threadDownload.ThreadState == ThreadState.Running)
                {
                    int progress = (int)Posi[0];
                    // Only values strictly between 0 and the maximum are applied, since
                    // ProgressBar.Value throws for values outside its range.
                    FS.BeginInvoke((MethodInvoker)(() =>
                    {
                        if ((progress > 0) && (progress < FS.progressBarDownload.Maximum))
                            FS.progressBarDownload.Value = progress;
                    }));
                    Thread.Sleep(10);
                }
                FS.BeginInvoke((MethodInvoker)(() => FS.progressBarDownload.Value = FS.progressBarDownload.Maximum));
            }


            // Idle is set before ImageReady. StartExposure waits on the state and ImageArray waits
            // on the flag or on this thread ending.
            C_CameraState = CameraStates.cameraIdle;
            C_ImageReady = true;

        }

        /// <summary>
        /// Only checks the connection; the value is used through ChangeStartValue at the next
        /// exposure and is not range-checked.
        /// </summary>
        public int StartX
        {
            get
            {
                if (!C_Connected)
                {
                    throw new ASCOM.NotConnectedException("Camera not connected.");
                }
                return C_StartX;
            }
            set
            {
                if (!C_Connected)
                {
                    throw new ASCOM.NotConnectedException("Camera not connected.");
                }
                C_StartX = value;
            }
        }
        public int StartY
        {
            get
            {
                if (!C_Connected)
                {
                    throw new ASCOM.NotConnectedException("Camera not connected.");
                }
                return C_StartY;
            }
            set
            {
                if (!C_Connected)
                {
                    throw new ASCOM.NotConnectedException("Camera not connected.");
                }
                C_StartY = value;
            }
        }
        /// <summary>
        /// Acts only while exposing: ends the wait loop early and sends a force stop, after which
        /// Exposure still downloads and sets ImageReady.
        /// </summary>
        public void StopExposure()
        {

            if (C_CameraState == CameraStates.cameraExposing)
            {
                onForceStop = true;
                Dll.sendForceStop(DevName);
            }
        }
        /// <summary>
        /// Acts only while exposing: sends an abort and aborts the exposure thread. ImageReady
        /// stays false, so a later ImageArray throws "No image ready".
        /// </summary>
        public void AbortExposure()
        {
            if (C_CameraState == CameraStates.cameraExposing)
            {
                Dll.sendAbortCapture(DevName);
                thread.Abort();
                C_CameraState = CameraStates.cameraIdle;
            }
        }
    }
}
