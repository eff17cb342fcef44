/// <summary>
/// This class contains methods to interact with the Topaz Signature Pad.
/// </summary>

using System;
using System.IO;
using System.Security.Cryptography;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using AxSIGPLUSLib;
using log4net;
using log4net.Config;
using System.Runtime.InteropServices;
using System.Reflection;
using Microsoft.Win32;
using SigUtil;

namespace ixsaLia.SigCapture
{
    /// <summary>
    /// A WinForms user control that hosts the SigPlus ActiveX control to find a signature pad or
    /// pen display, capture a signature, and hand it back as a point list or as the control's
    /// signature string. The constructor sets up log4net and copies pen display details from
    /// PenDisplay once; InitializeComponent sets _isTopazInstalled according to whether the ActiveX
    /// control finished initialising. CheckForTopazDevice, IsPadConnected and StartSign pick
    /// between the pen display and the pad, open the tablet (TabletState 1) to read model and
    /// serial, and store a pad name plus the SHA-1 hex of "model-serial". GetPoints, ClearSign and
    /// CloseConnection act on the tablet only while it is open, which StartSign leaves it. Failures
    /// are caught and turned into false, an empty string or null.
    /// </summary>
    internal class TopazCapture : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// One logger for the class, named after the declaring type.
        /// </summary>
        private static readonly ILog log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// One pen sample copied out of the SigPlus stroke data by GetPoints; fTouch is false only
        /// on the last sample of a stroke, and abs_x and abs_y are zeroed when the sample falls
        /// outside the image area.
        /// </summary>
        public struct PenData
        {
            public int abs_x;
            public int abs_y;
            public int pressure;
            public bool fTouch;
            public long dwTimeStamp;
        }

        
        /// <summary>
        /// Used by the catch blocks that do not log through log4net, so their exception text goes
        /// to an attached debugger instead of the log file.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern void OutputDebugString(string message);        
       
        /// <summary>
        /// Filled from GemViewManufacturerName in StartSign when the pen display is chosen, then
        /// copied into _padName.
        /// </summary>
        String _tabletDisplayName = "";
        /// <summary>
        /// Filled from GemViewUniqueID in StartSign and used as _padSerialNumber in place of a hash
        /// when the pen display is chosen.
        /// </summary>
        String _tabletDisplaySerialNumber = "";
        /// <summary>
        /// Compared with the exact, case-sensitive string "GemView" in StartSign and
        /// IsTopazPadConnected; any other value takes the pad path.
        /// </summary>
        String _devicesType = "";
        /// <summary>
        /// Write-only: callers set the device type, and only this class reads it back.
        /// </summary>
        public string DevicesType
        {
            set { _devicesType = value;  }
        }

        /// <summary>
        /// Set to true only in StartSign and never set back to false here, so once a pen display is
        /// chosen GetSigString and ClearSign stop requiring an open tablet and StartSign skips its
        /// display setup on later calls.
        /// </summary>
        private bool _useTabletDisplay = false;
        /// <summary>
        /// False when the SigPlus control failed EndInit in InitializeComponent;
        /// CheckForTopazDevice returns false at once and StartSign refuses to start unless a pen
        /// display is in use.
        /// </summary>
        public bool _isTopazInstalled = false; 
        /// <summary>
        /// Rebuilt from scratch by each GetPoints call that finds the tablet open, and emptied by
        /// ClearSign.
        /// </summary>
        public List<PenData> lstPoints = new List<PenData>();
        /// <summary>
        /// Set to "Topaz " plus the model number, or to the pen display name, on a successful
        /// check; emptied when a check fails.
        /// </summary>
        public string _padName = "";
        /// <summary>
        /// The uppercase SHA-1 hex of "model-serial" for a pad, or the pen display's unique ID;
        /// emptied when a check fails.
        /// </summary>
        public string _padSerialNumber = "";
        /// <summary>
        /// The raw serial number as the control reports it, with no hashing.
        /// </summary>
        public string _padOrigSerialNumber = "";

        /// <summary>
        /// GetPoints sets _isSignature only when lstPoints holds at least this many points,
        /// counting points whose coordinates were zeroed.
        /// </summary>
        public int _minSigPoints = 12;
        /// <summary>
        /// Applied in StartSign both to m_pen and to SigPlus.DisplayPenWidth.
        /// </summary>
        public short _inkThickness = 1;
        public Color _inkColor = Color.RosyBrown;

        /// <summary>
        /// When true, StartSign turns on anti-aliasing; nothing here turns it off again.
        /// </summary>
        public bool _enableSmoothing = false;
        /// <summary>
        /// Image file used as the background when _signaturewindowOption is 2, and by ClearSign and
        /// RePaintObject for any option other than 0 or 1.
        /// </summary>
        public string _backgroundImagePath = "";

        /// <summary>
        /// Set by GetPoints from the point count and reset to false by ClearSign and at the start
        /// of StartSign.
        /// </summary>
        public Boolean _isSignature = false;

        /// <summary>
        /// The four extents are read from the SigPlus TabletXStart, TabletXStop, TabletYStart and
        /// TabletYStop values right after StartSign opens the tablet.
        /// </summary>
        public long g_xMin = 0;
        public long g_xMax = 0;
        public long g_yMin = 0;
        public long g_yMax = 0;
        /// <summary>
        /// Recreated on every successful StartSign, disposing the previous one first, and disposed
        /// again in Dispose.
        /// </summary>
        private Pen m_pen = null;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Created in InitializeComponent as a child of this control; every method below works
        /// through it.
        /// </summary>
        private AxSIGPLUSLib.AxSigPlus SigPlus;

        /// <summary>
        /// Background choice: 0 none, 1 the embedded SigCaptureBackground resource, 2 the file at
        /// _backgroundImagePath. ClearSign and RePaintObject treat any value other than 0 or 1 like
        /// 2. The SetBackground calls pass an empty name for 0 or any other unlisted value.
        /// </summary>
        public int _signaturewindowOption = 0;
        
        /// <summary>
        /// These pen display values are copied once in the constructor and not refreshed, so a
        /// display plugged in or removed afterwards is not seen until a new control is created.
        /// </summary>
        public bool IsRemoteEnvironment = false;
        public bool IsGemViewConnected = false;
        
        public string GemViewManufacturerName = "";
        public string GemViewUniqueID = "";
        public int GemViewMonitorNumber = 0;
        public Rectangle GemViewDisplayBounds;
        public Rectangle GemViewDisplayWorkingArea;
       
        /// <summary>
        /// Constructor of the class.
        /// </summary>
        public TopazCapture()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            PenDisplay pDisplay;
            // log4net is configured only if nothing else has configured it yet. The file must be
            // named Log4Net.config and sit next to this assembly; when it is missing, the
            // FileLoadException leaves the constructor and the control cannot be created.
            if (!log4net.LogManager.GetRepository().Configured)
            {
                string log4NetFilePath = System.IO.Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Log4Net.config");
                FileInfo configFile = new FileInfo(log4NetFilePath);

                if (!configFile.Exists)
                    throw new FileLoadException(
                        string.Format("The configuration file {0} does not exist", configFile));

                log4net.Config.XmlConfigurator.Configure(configFile);
            }

            if (log.IsDebugEnabled) log.Debug("In TopazCapture");

            // IsPenDisplayConnected is called before any PenDisplay property is read, so the
            // copied values reflect that check.
            pDisplay = new PenDisplay();

            if (log.IsDebugEnabled) log.Debug("TopazCapture :: Before calling IsPenDisplayConnected.");
            IsGemViewConnected = pDisplay.IsPenDisplayConnected();
            if (log.IsDebugEnabled) log.Debug("TopazCapture :: IsGemViewConnected = " + IsGemViewConnected.ToString());

            IsRemoteEnvironment = pDisplay.IsRemoteEnvironment;
            if (log.IsDebugEnabled) log.Debug("TopazCapture :: IsRemoteEnvironment = " + IsRemoteEnvironment.ToString());

            GemViewManufacturerName = pDisplay.GemViewManufacturerName;
            if (log.IsDebugEnabled) log.Debug("TopazCapture :: GemViewManufacturerName = " + GemViewManufacturerName);

            GemViewMonitorNumber = pDisplay.GemViewMonitorNumber;
            if (log.IsDebugEnabled) log.Debug("TopazCapture :: GemViewMonitorNumber = " + GemViewMonitorNumber.ToString());

            GemViewUniqueID = pDisplay.GemViewUniqueID;
            if (log.IsDebugEnabled) log.Debug("TopazCapture :: GemViewUniqueID = " + GemViewUniqueID);

            GemViewDisplayBounds = pDisplay.GemViewDisplayBounds;
            if (log.IsDebugEnabled) log.Debug("TopazCapture :: GemViewDisplayBounds.Width = " + GemViewDisplayBounds.Width.ToString());
            if (log.IsDebugEnabled) log.Debug("TopazCapture :: GemViewDisplayBounds.Height = " + GemViewDisplayBounds.Height.ToString());

            GemViewDisplayWorkingArea = pDisplay.GemViewDisplayWorkingArea;
            if (log.IsDebugEnabled) log.Debug("TopazCapture :: GemViewDisplayWorkingArea.Width = " + GemViewDisplayWorkingArea.Width.ToString());
            if (log.IsDebugEnabled) log.Debug("TopazCapture :: GemViewDisplayWorkingArea.Height = " + GemViewDisplayWorkingArea.Height.ToString());

        }

        
        /// <summary>
        /// Check for the pad connection.
        /// </summary>
        /// <returns></returns>
        public bool CheckForTopazDevice()
        {            
            // Decides whether a pad is reachable and, if so, briefly opens it to record its name
            // and hashed serial, leaving the tablet closed again. Any exception gives false, and
            // the name fields keep whatever they held before.
            try
            {
                if (log.IsDebugEnabled) log.Debug("In CheckForTopazDevice");

                // If the ActiveX control never initialised, the SigPlus calls below are skipped
                // altogether.
                if (!_isTopazInstalled)
                {
                    if (log.IsDebugEnabled) log.Debug("CheckForTopazDevice :: _isTopazInstalled is false, hence return false.");
                    _padName = "";
                    _padSerialNumber = "";
                    return false;
                }

                bool result = false;

                // In a remote session the pad is always probed; locally a connected pen display
                // takes precedence, and the pad is reported as absent without being probed.
                if (IsRemoteEnvironment)
                {
                    if (log.IsDebugEnabled) log.Debug("CheckForTopazDevice :: REMOTE Environment. ");

                    if (log.IsDebugEnabled) log.Debug("CheckForTopazDevice :: REMOTE Before calling IsTopazConnected.");
                    result = IsTopazConnected();
                }
                else
                {
                    if (log.IsDebugEnabled) log.Debug("CheckForTopazDevice :: LOCAL Environment. ");

                    if (IsGemViewConnected)
                    {
                        if (log.IsDebugEnabled) log.Debug("CheckForTopazDevice :: LOCAL connection set to false for Topaz device.");
                        result = false;
                    }
                    else
                    {
                        if (log.IsDebugEnabled) log.Debug("CheckForTopazDevice :: LOCAL Before calling IsTopazConnected.");
                        result = IsTopazConnected();
                    }
                }

                if (result == true)
                {
                    if (log.IsDebugEnabled) log.Debug("CheckForTopazDevice :: CONNECTION IS TRUE.");

                    // The SigPlus control is made visible and stretched to cover this control
                    // before it is opened.
                    SigPlus.Visible = true;
                    SigPlus.Left = 0;
                    SigPlus.Top = 0;
                    SigPlus.Width = this.Width;
                    SigPlus.Height = this.Height;

                    // The tablet is opened only to read model and serial, then closed at the end
                    // of this block. The same string that is hashed into _padSerialNumber is
                    // "model-serial", for example model 1 with serial 2 gives "1-2".
                    SigPlus.TabletState = 1;
                    
                    _padName = "Topaz " + SigPlus.TabletModelNumber().ToString();

                    String value = SigPlus.TabletModelNumber().ToString() + "-" + SigPlus.TabletSerialNumber().ToString();
                    _padSerialNumber = CalculateSHA1Hash(value);

                    _padOrigSerialNumber = SigPlus.TabletSerialNumber().ToString();

                    SigPlus.TabletState = 0;

                    if (log.IsDebugEnabled) log.Debug("CheckForTopazDevice ::  _padOrigSerialNumber." + _padOrigSerialNumber);
                    if (log.IsDebugEnabled) log.Debug("CheckForTopazDevice ::  _padName." + _padName);

                    return true;
                }
                else
                {
                    if (log.IsDebugEnabled) log.Debug("CheckForTopazDevice :: CONNECTION IS FALSE.");
                    _padName = "";
                    _padSerialNumber = "";
                    return false;
                }

            }
            catch (Exception ex)
            {
                // Any SigPlus failure is reported only as false.
                if (log.IsDebugEnabled) log.Debug("CheckForTopazDevice :: EXCEPTION = " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// This method is for checking the pad is connected or not 
        /// for both local and remote environment.
        /// </summary>
        /// <returns></returns>
        public bool IsPadConnected()
        {
            // Works like CheckForTopazDevice, but it probes with IsTopazPadConnected, which
            // follows the "GemView" device type, and does not check _isTopazInstalled first. Any
            // exception returns false.
            try
            {
                if (log.IsDebugEnabled) log.Debug("In IsPadConnected  ");

                bool result = false;

                // Remote sessions always probe; locally a connected pen display gives false
                // without a probe.
                if (IsRemoteEnvironment)
                    result = IsTopazPadConnected();
                else
                {
                    if (log.IsDebugEnabled) log.Debug("IsPadConnected :: LOCAL Environment. ");

                    if (IsGemViewConnected)
                    {
                        if (log.IsDebugEnabled) log.Debug("IsPadConnected :: LOCAL connection set to false for Topaz device.");
                        result = false;
                    }
                    else
                    {
                        if (log.IsDebugEnabled) log.Debug("IsPadConnected :: LOCAL Before calling IsTopazConnected.");
                        result = IsTopazPadConnected();
                    }
                }

                if (result == true)
                {
                    if (log.IsDebugEnabled) log.Debug("IsPadConnected :: CONNECTION IS TRUE.");

                    // As in CheckForTopazDevice, the tablet is opened just long enough to read
                    // model and serial and is closed again, so a later StartSign begins from a
                    // closed tablet.
                    SigPlus.Visible = true;
                    SigPlus.Left = 0;
                    SigPlus.Top = 0;
                    SigPlus.Width = this.Width;
                    SigPlus.Height = this.Height;

                    SigPlus.TabletState = 1;
                    if (log.IsDebugEnabled) log.Debug("IsPadConnected :: After TabletState 1." + SigPlus.TabletState.ToString());

                    _padName = "Topaz " + SigPlus.TabletModelNumber().ToString();

                    String value = SigPlus.TabletModelNumber().ToString() + "-" + SigPlus.TabletSerialNumber().ToString();
                    _padSerialNumber = CalculateSHA1Hash(value);

                    _padOrigSerialNumber = SigPlus.TabletSerialNumber().ToString();

                    SigPlus.TabletState = 0;

                    if (log.IsDebugEnabled) log.Debug("IsPadConnected ::After TabletState 0." + SigPlus.TabletState.ToString());

                    return true;
                }
                else
                {
                    if (log.IsDebugEnabled) log.Debug("IsPadConnected :: CONNECTION IS TRUE.");
                    _padName = "";
                    _padSerialNumber = "";
                    return false;
                }
            }
            catch (Exception ex)
            {
                if (log.IsDebugEnabled) log.Debug("IsPadConnected :: Exception = " + ex.Message);
                return false;
            }
        }
  
        /// <summary>
        /// This method is for calculating the sha1 hash for the given string.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private string CalculateSHA1Hash(string input)
        {
            // The input is turned into bytes with Encoding.ASCII, which replaces each non-ASCII
            // character with '?', and then hashed to 20 bytes.
            try
            {
                SHA1 sha1 = SHA1.Create();
                byte[] inputBytes = Encoding.ASCII.GetBytes(input);
                byte[] hash = sha1.ComputeHash(inputBytes);

                StringBuilder sb = new StringBuilder();
                // Each byte becomes two uppercase hex digits, so the result is always 40
                // characters; for example, the byte 0x0A is written as "0A".
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("X2"));
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                // On failure the caller receives an empty string, so _padSerialNumber ends up
                // empty rather than absent.
                OutputDebugString("CalculateSHA1Hash - EXCEPTION = " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// This method is for closing the pad connection with PC.
        /// </summary>
        public void CloseConnection()
        {
            // Does nothing when the tablet is already closed; otherwise it clears the ink in the
            // SigPlus window before closing. Errors go only to the debugger output.
            try
            {
                if (SigPlus.TabletState == 0)
                    return;

                SigPlus.ClearSigWindow(0);
                SigPlus.TabletState = 0;
            }
            catch (Exception ex)
            {
                OutputDebugString("CloseConnection - EXCEPTION = " + ex.Message);
            }
        }

        /// <summary>
        /// This method is to get the signature as string
        /// </summary>
        public string GetSigString()
        {
            // Returns an empty string when the tablet is closed, unless a pen display is in use.
            // It sets only the compression mode, so any EncryptionMode left by an earlier
            // SigString call still applies to this output.
            try
            {
                if (SigPlus.TabletState == 0 && !_useTabletDisplay)
                    return string.Empty;
                SigPlus.SigCompressionMode = 1;
                return SigPlus.SigString;
            }
            catch (Exception ex)
            {
                OutputDebugString("GetSigString - EXCEPTION = " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// This method is to get the signature as string
        /// </summary>
        /// <param name="encryptionMode"></param>
        /// <param name="encryptionKey"></param>
        public string GetSigString(short encryptionMode, string encryptionKey)
        {
            // Always uses compression mode 1. SigString already catches its own exceptions, so
            // this catch is a second layer.
            try
            {
                return SigString(encryptionMode, encryptionKey, 1);
            }
            catch (Exception ex)
            {
                OutputDebugString("GetSigString - EXCEPTION = " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// This method is to get the signature as string
        /// </summary>
        /// <param name="encryptionMode"></param>
        /// <param name="encryptionKey"></param>
        /// <param name="sigCompressionMode"></param>
        public string GetSigString(short encryptionMode, string encryptionKey, short sigCompressionMode)
        {
            // Passes the caller's compression mode straight through, with no catch of its own;
            // SigString catches errors and returns an empty string.
            return SigString(encryptionMode, encryptionKey, sigCompressionMode);
        }

        /// <summary>
        /// This method is to get the pen points.
        /// </summary>
        public void GetPoints()
        {
            // Returns at once when the tablet is closed, leaving the previous lstPoints and
            // _isSignature unchanged. An exception part-way through leaves a partly rebuilt list
            // and the old _isSignature.
            try
            {
                if (SigPlus.TabletState == 0)
                    return;

                if (log.IsDebugEnabled) log.Debug("GetPoints() ::  TabletState :: " + SigPlus.TabletState.ToString());

                lstPoints.Clear();
                // Points are collected stroke by stroke, in the order the control stores them, so
                // lstPoints is the concatenation of every stroke.
                short numOfStrokes = SigPlus.GetNumberOfStrokes();
                for (Int16 nStroke = 0; nStroke < numOfStrokes; nStroke++)
                {
                    short numPoints = SigPlus.GetNumPointsForStroke(nStroke);
                    for (Int16 nIndex = 0; nIndex < numPoints; nIndex++)
                    {       
                        PenData ptPenData;
                        ptPenData.abs_x = SigPlus.GetPointXValue(nStroke, nIndex);
                        ptPenData.abs_y = SigPlus.GetPointYValue(nStroke, nIndex);
                        ptPenData.pressure = SigPlus.GetPointPValue(nStroke, nIndex);
                        ptPenData.dwTimeStamp = SigPlus.GetPointTValue(nStroke, nIndex);

                        // Only a stroke's last point is marked as lifted; a 3-point stroke gives
                        // fTouch true, true, false, which lets a reader find where each stroke
                        // ends.
                        if (nIndex == (numPoints - 1))
                            ptPenData.fTouch = false;
                        else
                            ptPenData.fTouch = true;

                        // Points on or beyond an edge are kept with x and y set to 0, while
                        // pressure, time and fTouch are kept, so the point count and stroke ends
                        // stay in step. For example, with ImageXSize 500, an x of 500 or of 0 is
                        // zeroed.
                        if (ptPenData.abs_x > 0 && ptPenData.abs_y > 0 &&
                            ptPenData.abs_x < SigPlus.ImageXSize && ptPenData.abs_y < SigPlus.ImageYSize)
                        {
                            lstPoints.Add(ptPenData);
                        }
                        else
                        {
                            ptPenData.abs_x = ptPenData.abs_y = 0;
                            lstPoints.Add(ptPenData);
                        }
                    }
                }

                // With the default of 12, 11 collected points mean no signature and 12 mean a
                // signature.
                if (lstPoints.Count >= _minSigPoints)
                {
                    _isSignature = true;
                }
                else
                {
                    _isSignature = false;
                }
            }
            catch (Exception ex)
            {
                OutputDebugString("GetPoints - EXCEPTION = " + ex.Message);                
            }
        }

        /// <summary>
        /// This method is to clear the signature.
        /// It will clear the SigCaptureBackground image.
        /// </summary>
        public void ClearSign()
        {
            // The stored points and the signature flag are reset before any drawing or tablet
            // call, so they are cleared even if a later step throws.
            try
            {
                lstPoints.Clear();
                _isSignature = false;

                // The clear is immediate and is not kept once the control repaints.
                using (Graphics g = this.CreateGraphics())
                    g.Clear(this.BackColor);

                // The background is reset to match _signaturewindowOption so that the next
                // repaint, done by RePaintObject, agrees with it.
                if (_signaturewindowOption == 0)
                {
                    this.BackgroundImage = null;
                    this.BackgroundImageLayout = ImageLayout.None;
                }
                else if (_signaturewindowOption == 1)
                {
                    // The embedded resource image is stretched over the whole control.
                    this.BackgroundImage = resCapture.SigCaptureBackground;
                    this.BackgroundImageLayout = ImageLayout.Stretch;
                }
                else
                {
                    // For options other than 0 and 1, a blank path leaves the current
                    // BackgroundImage in place.
                    if (!_backgroundImagePath.Trim().Equals(""))
                    {
                        // Image.FromFile keeps the file open for the image's lifetime and throws
                        // if the file is missing or not an image; that exception is caught below,
                        // so the pad is not cleared in that case. The image it replaces is
                        // disposed.
                        Image oldImage = this.BackgroundImage;
                        this.BackgroundImage = Image.FromFile(_backgroundImagePath);
                        if (oldImage != null)
                            oldImage.Dispose();
                        this.BackgroundImageLayout = ImageLayout.Stretch;
                    }
                }


                // The ink on the pad itself is cleared only while the tablet is open or a pen
                // display is in use; the on-screen reset above happens in every case.
                if (SigPlus.TabletState == 0 && !_useTabletDisplay)
                    return;

                SigPlus.ClearTablet();

            }
            catch (Exception ex)
            {
                OutputDebugString("ClearSign - EXCEPTION = " + ex.Message);                
            }
        }

        /// <summary>
        /// This method is to start the signature capture process.
        /// </summary>
        /// <returns></returns>
        public bool StartSign(bool bTopazRemote)
        {
            // Chooses the pen display or the pad, opens the tablet, and leaves it open for
            // capture, recording pad identity, ink settings and tablet extents. It returns true
            // only when capture has started; on any exception it returns false.
            try
            {
                if (log.IsDebugEnabled) log.Debug("In StartSign");
                _isSignature = false;

                // The pen display setup runs only for the exact device type "GemView", and only
                // until _useTabletDisplay becomes true.
                if (_devicesType.ToString() == "GemView")
                {
                    if (log.IsDebugEnabled) log.Debug("StartSign :: DEVICE TYPE GEMVIEW.");

                    if (!_useTabletDisplay)
                    {
                        if (log.IsDebugEnabled) log.Debug("StartSign :: _useTabletDisplay is false, hence check for GemView connection.");

                        if (IsGemViewConnected == true)
                        {
                            _useTabletDisplay = true;
                        }

                        if (_useTabletDisplay)
                        {
                            if (log.IsDebugEnabled) log.Debug("StartSign :: _useTabletDisplay is true, henc set the tablettype.");

                            
                            _tabletDisplayName = this.GemViewManufacturerName;
                            _tabletDisplaySerialNumber = this.GemViewUniqueID;

                            SigPlus.LCDCaptureMode = 1;

                            // GetSigPlusVersion returns null when its registry lookup fails. new
                            // Version(null) then throws, and the outer catch makes StartSign
                            // return false, after _useTabletDisplay has already been set.
                            Version v1 = new Version(GetSigPlusVersion());
                            Version v2 = new Version("4.5.6.0");

                            if (v1.CompareTo(v2) < 0)
                                SigPlus.TabletType = 0x4;
                            else
                                SigPlus.TabletType = 21594;

                            // The release notes for SC_8411_54N_2.txt say LCDSetTabletMap is 
                            // required for SigPlusNET in LCD mode or the EPad-pc must be used
                            SigPlus.LCDSetTabletMap(-1, 0, 0, 0, 0, 0, 0);
                            // Option 1 passes a bare file name to the control, while option 2
                            // passes the configured path; other options set no background here.
                            if (_signaturewindowOption == 1)
                                SigPlus.SetBackground("SigCaptureBackground.bmp",1);
                            else if (_signaturewindowOption == 2)
                                SigPlus.SetBackground(_backgroundImagePath,1);
                        }
                    }
                }

                // Capture can start only if the ActiveX control initialised or a pen display was
                // chosen.
                if (_isTopazInstalled || _useTabletDisplay)
                {
                    SigPlus.Left = 0;
                    SigPlus.Top = 0;

                    SigPlus.Width = this.Width;
                    SigPlus.Height = this.Height;

                    SigPlus.BackColor = this.BackColor;

                    bool result = false;
                    // The same routing as IsPadConnected: remote sessions always probe, and
                    // locally a connected pen display stops the pad probe.
                    if (IsRemoteEnvironment)
                    {
                        if (log.IsDebugEnabled) log.Debug("StartSign :: REMOTE Before calling IsTopazConnected.");
                        result = IsTopazPadConnected();
                    }
                    else
                    {
                        if (log.IsDebugEnabled) log.Debug("StartSign :: LOCAL Environment. ");

                        if (IsGemViewConnected)
                        {
                            if (log.IsDebugEnabled) log.Debug("StartSign :: LOCAL connection set to false for Topaz device.");
                            result = false;
                        }
                        else
                        {
                            if (log.IsDebugEnabled) log.Debug("StartSign :: LOCAL Before calling IsTopazConnected.");
                            result = IsTopazPadConnected();
                        }
                    }


                    // With a pen display chosen, capture goes ahead even when the probe returned
                    // false, as it does locally whenever the pen display is connected.
                    if (result == true || _useTabletDisplay == true)
                    {
                        if (log.IsDebugEnabled) log.Debug("StartSign :: CONNECTION IS TRUE :: Open and start receiving points.");

                        SigPlus.Visible = true;
                        SigPlus.Left = 0;
                        SigPlus.Top = 0;
                        SigPlus.Width = this.Width;
                        SigPlus.Height = this.Height;

                        if (log.IsDebugEnabled) log.Debug("StartSign :: TabletType = " + SigPlus.TabletType.ToString());
                        // Unlike the check methods, StartSign leaves the tablet open; GetPoints,
                        // CloseConnection and the TabletState guards all rely on this.
                        SigPlus.TabletState = 1;
                        if(log.IsDebugEnabled) log.Debug("StartSign :: TabletState = " + SigPlus.TabletState.ToString());

                        SigPlus.SetEventEnableMask(1);
                        if (_enableSmoothing)
                            SigPlus.SetAntiAliasEnable(1);

                        // A pen display gives its own name and serial; a Topaz pad gives its model
                        // and the SHA-1 hex of "model-serial", as CheckForTopazDevice does.
                        if (_useTabletDisplay)
                            _padName = _tabletDisplayName;
                        else
                            _padName = "Topaz " + SigPlus.TabletModelNumber().ToString();

                        if (log.IsDebugEnabled) log.Debug("StartSign :: PADNAME = " + _padName);

                        // The model and serial are read for both device kinds, but they are hashed
                        // only for a pad.
                        String value = SigPlus.TabletModelNumber().ToString() + "-" + SigPlus.TabletSerialNumber().ToString();
                       
                        if (_useTabletDisplay)
                            _padSerialNumber = _tabletDisplaySerialNumber;
                        else
                            _padSerialNumber = CalculateSHA1Hash(value);

                        if (log.IsDebugEnabled) log.Debug("StartSign :: _padSerialNumber = " + _padSerialNumber);

                        // Disposing before replacing stops repeated StartSign calls from leaking a
                        // Pen each time.
                        if (m_pen != null)
                            m_pen.Dispose();
                        m_pen = new Pen(_inkColor, _inkThickness);
                        SigPlus.ForeColor = _inkColor;
                        // Set the width of the pen strokes
                        SigPlus.DisplayPenWidth = _inkThickness;

                        // 1 = SPDO code, user SetInkThicknessEx() to use a value >= 2.
                        SigPlus.SetEnableColor(1);


                        // The extents are read only after the tablet is opened and configured.
                        g_xMin = SigPlus.TabletXStart;
                        g_xMax = SigPlus.TabletXStop;
                        g_yMin = SigPlus.TabletYStart;
                        g_yMax = SigPlus.TabletYStop;

                        return true;

                    }
                    else
                    {
                        if (log.IsDebugEnabled) log.Debug("StartSign :: CONNECTION IS FALSE");
                        // On failure the SigPlus control is hidden and collapsed to zero size so
                        // that only this control's own background shows.
                        SigPlus.Visible = false;
                        SigPlus.Width = 0;
                        SigPlus.Height = 0;
                        _padName = "";
                        _padSerialNumber = "";
                        return false;
                    }

                }
                else
                {
                    // Neither the ActiveX control nor a pen display is available, so SigPlus is
                    // not touched.
                    if (log.IsDebugEnabled) log.Debug("StartSign :: CONNECTION IS FALSE");
                    _padName = "";
                    _padSerialNumber = "";
                    return false;
                }
            }
            catch (Exception ex)
            {
                if (log.IsDebugEnabled) log.Debug("StartSign ::EXCEPTION = " + ex.Message);
                return false;
            }
        }  
    
        /// <summary>
        /// This method is used to check the pad is connected or not.
        /// Used for local TOPAZ device.
        /// </summary>
        /// <returns></returns>
        private bool IsTopazConnected()
        {
            // Probes for a pad by opening the tablet with a communication test enabled and with
            // message boxes turned off. An open that does not read back as 1 means no pad
            // answered. On success the tablet is closed again so callers start from a closed
            // state.
            try
            {
                if (log.IsDebugEnabled) log.Debug("In IsTopazConnected");

                SigPlus.DisableMessageBoxes(1);
                SigPlus.TabletComTest = true;

                SigPlus.TabletState = 1;

                // The background is set while the tablet is open; any option other than 1 or 2
                // clears it with an empty name.
                if(_signaturewindowOption == 1)
                    SigPlus.SetBackground("SigCaptureBackground.bmp",1);
                else if (_signaturewindowOption == 2)
                    SigPlus.SetBackground(_backgroundImagePath, 1);
                else
                    SigPlus.SetBackground("", 1);

                if (log.IsDebugEnabled) log.Debug("IsTopazConnected :: SigPlus.TabletState = " + SigPlus.TabletState.ToString());

                if (SigPlus.TabletState != 1)
                {
                    if (log.IsDebugEnabled) log.Debug("IsTopazConnected :: SigPlus.TabletState not equal to 1, hence return FALSE. ");
                    return false;
                }

                // The tablet is closed and the communication test is switched off only on the
                // success path.
                SigPlus.TabletState = 0;
                SigPlus.TabletComTest = false;

                if (log.IsDebugEnabled) log.Debug("IsTopazConnected :: SigPlus.TabletState after reset to zero = " + SigPlus.TabletState.ToString());
             
                if (log.IsDebugEnabled) log.Debug("Out IsTopazConnected");
                return true;
            }
            catch (Exception ex)
            {
                OutputDebugString("IsTopazPadConnected - EXCEPTION = " + ex.Message);                
                return false;
            }
        }

              
        /// <summary>
        /// This method is used to check the Topaz pad is connected or not.
        /// </summary>
        /// <returns></returns>
        private bool IsTopazPadConnected()
        {
            // In "GemView" mode with a connected display, it configures the control for the
            // display and leaves the tablet closed. In "GemView" mode with no display, it only
            // turns off message boxes. Otherwise it probes the pad as IsTopazConnected does. In
            // every case the final TabletState check decides the result.
            try
            {
                if (log.IsDebugEnabled) log.Debug("Is IsTopazPadConnected");

                if (_devicesType.ToString() == "GemView")
                {
                    if (log.IsDebugEnabled) log.Debug("IsTopazPadConnected :: Device type is GEMVIEW");

                    if (IsGemViewConnected == true)
                    {
                        // The LCD type and tablet type are set before the state check, so
                        // StartSign later opens the tablet with this configuration.
                        SigPlus.SetLCDType(-1);

                        Version v1 = new Version(GetSigPlusVersion());
                        Version v2 = new Version("4.5.6.0");

                        if (v1.CompareTo(v2) < 0)
                        {
                            if (log.IsDebugEnabled) log.Debug("IsTopazPadConnected :: TabletType = 4 ");
                            SigPlus.TabletType = 0x4;
                        }
                        else
                        {
                            if (log.IsDebugEnabled) log.Debug("IsTopazPadConnected :: TabletType = secret code.");
                            // For SigPlusNET initialization "T" the supported code is 21594 decimal, 0x545A hexadecimal
                            SigPlus.TabletType = 21594;
                        }

                        // Time stamps are turned on for both the image and the on-screen display.
                        SigPlus.ImageTimeStamp = true;
                        SigPlus.DisplayTimeStamp = true;
                        SigPlus.TabletState = 0;

                    }
                    else
                    {
                        SigPlus.DisableMessageBoxes(1);
                    }
                }
                else
                {
                    if (log.IsDebugEnabled) log.Debug("IsTopazPadConnected :: Device type is TOPAZ" );

                    // This removes the message boxes shown when device is not found
                    SigPlus.DisableMessageBoxes(1);

                    // The pad branch opens the tablet with the communication test on, so the state
                    // check below shows whether a pad answered.
                    SigPlus.TabletComTest = true;

                    SigPlus.TabletState = 1;
                    

                }

                // Same background choice as in IsTopazConnected.
                if (_signaturewindowOption == 1)
                    SigPlus.SetBackground("SigCaptureBackground.bmp",1);
                else if (_signaturewindowOption == 2)
                    SigPlus.SetBackground(_backgroundImagePath, 1);
                else
                    SigPlus.SetBackground("", 1);

               

                if (log.IsDebugEnabled) log.Debug("IsTopazPadConnected :: TabletState = " + SigPlus.TabletState.ToString());

                if (SigPlus.TabletState != 1)
                {
                    return false;
                }

                // Reached only when the state read back as 1; the tablet is then closed and the
                // test flag is cleared.
                SigPlus.TabletState = 0;
                SigPlus.TabletComTest = false;

                if (log.IsDebugEnabled) log.Debug("IsTopazPadConnected :: TabletState after reset to 0 = " + SigPlus.TabletState.ToString());     
  
                
                return true;

                
            }
            catch (Exception ex)
            {
                OutputDebugString("IsTopazPadConnected - EXCEPTION = " + ex.Message);                
                return false;
            }
        }

        /// <summary>
        /// The key is loaded through AutoKeyStart, AutoKeyData and AutoKeyFinish before the
        /// compression and encryption modes are set and SigString is read. These settings stay on
        /// the control, so a later parameterless GetSigString still uses this EncryptionMode. On
        /// failure it returns an empty string.
        /// </summary>
        private string SigString(short encryptionMode, string encryptionKey, short sigCompressionMode)
        {
            try
            {
                SigPlus.AutoKeyStart();
                SigPlus.AutoKeyData = encryptionKey;
                SigPlus.AutoKeyFinish();

                // SigCompressionMode 1 = encrypted ASCII text output
                SigPlus.SigCompressionMode = sigCompressionMode;
                // EncryptionMode 1 = RC4 using AutoKeyData value
                //EncryptionMode 2 = AES using AutoKeyStart, AutoKeyData & AutoKeyFinish
                SigPlus.EncryptionMode = encryptionMode;
                return SigPlus.SigString;                
            }
            catch (Exception ex)
            {
                OutputDebugString("SigString - EXCEPTION = " + ex.Message);
                return string.Empty;
            }
        }                      
      
      
        /// <summary>
        /// Wired to this control's Paint event in InitializeComponent.
        /// </summary>
        private void topazCapture_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {          
            RePaintObject(e.Graphics);
        } 
         
       
        /// <summary>
        /// Repaints the control background.
        /// </summary>
        /// <param name="g"></param>
        private void RePaintObject(Graphics g)
        {            
            // Redraws only the background: option 0 clears to BackColor, option 1 stretches the
            // embedded image to the control's size, and other options draw the configured file.
            // Errors such as a missing file are sent to the debugger output, leaving just the
            // cleared colour.
            try
            {                
                g.Clear(this.BackColor);

                if (_signaturewindowOption == 1)
                {
                    g.DrawImage(resCapture.SigCaptureBackground, 0, 0, this.Width, this.Height);
                }
                else if (_signaturewindowOption != 0)
                {
                    // A new Image is loaded from disk on every paint and disposed once drawn; an
                    // empty path leaves just the cleared back colour.
                    if (!_backgroundImagePath.Trim().Equals(""))
                        using (Image image = Image.FromFile(_backgroundImagePath))
                            g.DrawImage(image, 0, 0, this.Width, this.Height);
                }

            }
            catch (Exception ex)
            {
                OutputDebugString("RePaintObject - EXCEPTION = " + ex.Message);                
            }
        }
               
        
        /// <summary>
        /// Finds the file behind the SigPlus COM class and returns that file's FileVersion string;
        /// StartSign and IsTopazPadConnected compare it with 4.5.6.0. It returns null when the
        /// class key, the InprocServer32 default value or the path is missing, or when any step
        /// throws.
        /// </summary>
        public string GetSigPlusVersion()
        {
            try
            {
                // Registry settings
                String strSubKey = @"SOFTWARE\\Classes\\CLSID\\{69A40DA3-4D42-11D0-86B0-0000C025864A}";

                // The class key is opened read-only, only to confirm the class is registered, and
                // is closed again straight away.
                RegistryKey rKey = Registry.LocalMachine.OpenSubKey(strSubKey, false);
                if (rKey == null)
                {
                    return null;
                }
                else
                {
                    rKey.Close();
                    String strSubKey2 = @"SOFTWARE\\Classes\\CLSID\\{69A40DA3-4D42-11D0-86B0-0000C025864A}\InprocServer32";
                    RegistryKey regKey = Registry.LocalMachine.OpenSubKey(strSubKey2, false);

                    if (regKey != null)
                    {
                        // A null name reads the key's default value, which for InprocServer32 is
                        // the path of the registered server file.
                        object val = regKey.GetValue(null);
                        regKey.Close();

                        if (val != null)
                        {
                            String inprocServer32 = val.ToString();

                            if (String.IsNullOrEmpty(inprocServer32) == false)
                            {
                                // The version is read from the file's version resource; a file
                                // that has none gives a null FileVersion.
                                return FileVersionInfo.GetVersionInfo(inprocServer32).FileVersion;
                            }
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                OutputDebugString("GetSigplusVersion - EXCEPTION = " + ex.Message);
            }
            return null;
        }


        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The designer container and m_pen are disposed here; SigPlus is a child control and
            // is disposed with the control's Controls collection by base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing && m_pen != null)
                m_pen.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TopazCapture));
            this.SigPlus = new AxSIGPLUSLib.AxSigPlus();
            ((System.ComponentModel.ISupportInitialize)(this.SigPlus)).BeginInit();
            this.SuspendLayout();
            // 
            // topazCapture
            // 
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.topazCapture_Paint);
            // 
            // SigPlus
            // 
            this.SigPlus.Enabled = true;
            this.SigPlus.Location = new System.Drawing.Point(30, 64);
            this.SigPlus.Name = "SigPlus";
            this.SigPlus.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("SigPlus.OcxState")));
            this.SigPlus.Size = new System.Drawing.Size(100, 50);
            this.SigPlus.TabIndex = 0;

            this.Controls.Add(this.SigPlus);             

            this.Name = "TopazCapture";

            try
            {
                ((System.ComponentModel.ISupportInitialize)(this.SigPlus)).EndInit();
                _isTopazInstalled = true;
            }
            catch
            {
                _isTopazInstalled = false;
            }

            this.ResumeLayout(false);
        }        
       

        #endregion
    }
}
