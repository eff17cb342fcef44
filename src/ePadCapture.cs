/*
 * A Windows Forms control that finds a signature pad through one of three driver paths (the ePad1
 * and ePadInk1 ActiveX controls and the managed ePad-vision library), opens it, draws pen samples
 * as they arrive and records them in lstPoints. StartSign first tries the class ID remembered in
 * the current user's registry, then enumerates the ActiveX providers, then falls back to the
 * vision library. Each open routine sets conDevType, the device coordinate range and the sample
 * handler. The handlers scale raw coordinates onto this control, or onto the control set through
 * SigViewer, and share last-point state with RePaintObject, which replays lstPoints on Paint.
 * CloseConnection and ClearSign branch on conDevType.
 */
namespace ixsaLia.SigCapture
{
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices; 
using Microsoft.Win32;
using System.Collections.Generic;
    internal class ePadCapture : UserControl
    {
        /// <summary>
        /// Only the ePad-ink handler checks this flag and drops samples while it is true; StartSign
        /// resets it to false.
        /// </summary>
        bool bStopCapture = false;

        #region Public Variables

        /// <summary>
        /// One recorded pen sample; abs_x and abs_y stay in raw device units and are scaled to
        /// pixels only when drawn, so a resized surface can still be redrawn from them.
        /// </summary>
        public struct PenData
        {
            public int abs_x;
            public int abs_y;
            public int pressure;
            /// <summary>
            /// False marks a pen-up sample, which RePaintObject treats as the end of a stroke.
            /// </summary>
            public bool fTouch;
            public long dwTimeStamp;
        }

        /// <summary>
        /// Every sample the handlers accept, in arrival order; RePaintObject replays it, ClearSign
        /// empties it, and its Count decides _isSignature.
        /// </summary>
        public List<PenData> lstPoints = new List<PenData>();

        public string _padName = string.Empty;
        public string _extraPadInfo = string.Empty;
        public string _padSerialNumber = string.Empty;
        /// <summary>
        /// A handler sets _isSignature once lstPoints holds at least this many samples, pen-up
        /// samples included; with the default of 12, the twelfth stored sample turns it on.
        /// </summary>
        public int _minSigPoints = 12;
        public short _inkThickness = 1;
        /// <summary>
        /// Holds the vision device instance; OpenConnePadvision and CloseVisionConnection set it
        /// back to null when they release the device.
        /// </summary>
        private Interlink.ePad.ePadVision.ePadVision _epadVis;
        public System.Drawing.Color _inkColor = System.Drawing.Color.Black;
        public volatile bool Status;
        /// <summary>
        /// Zero means the handlers draw on this control; any other handle makes them draw on
        /// ctrlToDraw, which the SigViewer setter resolves from it.
        /// </summary>
        public IntPtr _sigViewer = IntPtr.Zero;
        public string _affirmationText = string.Empty;
        /// <summary>
        /// Physical height divided by physical width, set by each open routine; a pad 4 units wide
        /// and 3 high gives 0.75.
        /// </summary>
        public double _deviceXYRatio = 0.0;
        /// <summary>
        /// Raw coordinate range reported by the open device; drawing maps [min, max] onto [0,
        /// surface width] (or height).
        /// </summary>
        public long g_xMin = 0;
        public long g_xMax = 0;
        public long g_yMin = 0;
        public long g_yMax = 0;
        /// <summary>
        /// Set by InitializeComponent from whether both ActiveX controls finished initialising;
        /// when false, IsPadConnected and StartSign skip the ActiveX paths and use only the vision
        /// library.
        /// </summary>
        public bool _isePadInstalled = false;
        public bool _enableSmoothing = false;
        public bool _isSignature = false;
        /// <summary>
        /// When true, IsPadConnected opens the device to read its serial number, and returns false
        /// if that open fails.
        /// </summary>
        public bool _bReqSerialNumber = false;
        /// <summary>
        /// 0 means no background, 1 the built-in resource image, and any other value the file named
        /// by _backgroundImagePath.
        /// </summary>
        public int _signaturewindowOption = 0;
        public string _backgroundImagePath = string.Empty;
        /// <summary>
        /// Shared by the registry read and write helpers, which close it before returning.
        /// </summary>
        private Microsoft.Win32.RegistryKey rkey;

        #endregion

        #region Private Variables

        /// <summary>
        /// Key under HKEY_CURRENT_USER that holds the LastConnectedePadClassID value used by
        /// StartSign.
        /// </summary>
        private string RegPath = "Software\\ixsaLia SigCapture SDK";
        private enum deviceType { None, ePad, ePadInk, ePadVision }
        /// <summary>
        /// Which driver path holds the open connection; it stays None until an open routine
        /// succeeds, and StartSign resets it before trying again.
        /// </summary>
        private deviceType conDevType = deviceType.None;
        System.Windows.Forms.Control ctrlToDraw = null;
        /// <summary>
        /// Physical pad size read when a device opens; used only to compute _deviceXYRatio.
        /// </summary>
        private double _deviceX;
        private double _deviceY;

        //Global variables used to modify the points according to given Lcd width, length
        private bool		g_fFirstTouch	= false; //First time touch status
        private bool		g_lastFTouch	= false; //Last touch status
        /// <summary>
        /// Last point in scaled surface pixels, shared by all three sample handlers and
        /// RePaintObject; the live handlers treat (0,0) as no previous point and draw a dot rather
        /// than a line from the corner.
        /// </summary>
        private long        g_lastX			= 0; //Last x-axis position
        private long        g_lastY			= 0; //Last y-axis position
        /// <summary>
        /// Raw coordinates of the last pen-down sample, used by the vision handler to place pen-up
        /// samples.
        /// </summary>
        private int         g_lastOrgX		= 0; //Last x-axis position
        private int         g_lastOrgY		= 0; //Last y-axis position
        #endregion

        /// <summary>
        /// The two ActiveX controls are hidden; they are used only through their methods and
        /// events.
        /// </summary>
        public ePadCapture()
        {
            InitializeComponent();
            ePad1.Visible = false;
            ePadInk1.Visible = false;
        }

        #region Events

        /// <summary>
        /// Redraws the background and the whole recorded signature whenever this control is
        /// painted.
        /// </summary>
        private void ePadCapture_Paint(object sender, PaintEventArgs e)
        {
            RePaintObject(e.Graphics);
        }
        /// <summary>
        /// Hooked by the SigViewer setter so the external viewer control also gets its signature
        /// replayed when it repaints.
        /// </summary>
        private void ctrlToDraw_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            this.RePaintObject( e.Graphics);            
        }

        /// <summary>
        /// Inclusive on all four edges: for a rectangle at (0,0) with width 10, x = 10 is inside.
        /// </summary>
        private bool PtInRect(long x, long y, Rectangle rect)
        {
            return x >= rect.X && x <= rect.X + rect.Width && y >= rect.Y && y <= rect.Y + rect.Height;
        }

         /// <summary>
         /// Raised by the vision library for each sample with raw coordinates, pressure and a
         /// timestamp; a pressure of 0 marks pen-up.
         /// </summary>
         private void _epadVis_SignatureDataEvent(int xAxis, int yAxis, int pressure, int timeStamp)
         {
             try
             {
                // A new Graphics is created and disposed for each sample, on whichever surface
                // _sigViewer selects.
                System.Drawing.Graphics g = null;
                if (_sigViewer == System.IntPtr.Zero)
                {
                    g = this.CreateGraphics();
                }
                else
                {
                    g = ctrlToDraw.CreateGraphics();
                }

                if (_enableSmoothing)
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                long x = 0;
                long y = 0;
                Pen p = new System.Drawing.Pen(_inkColor, _inkThickness);

                // Scales with the library's SignatureDataRange rather than g_xMin and the others;
                // the product and division run in int before widening, so a surface 400 wide with
                // range 0..4000 and raw x 1000 gives 400 * 1000 / 4000 = 100.
                x = ((int)g.VisibleClipBounds.Width * (xAxis - _epadVis.SignatureDataRange.XRange.Min) / (_epadVis.SignatureDataRange.XRange.Max - _epadVis.SignatureDataRange.XRange.Min));
                y = ((int)g.VisibleClipBounds.Height * (yAxis - _epadVis.SignatureDataRange.YRange.Min) / (_epadVis.SignatureDataRange.YRange.Max - _epadVis.SignatureDataRange.YRange.Min));

                // The first pen-down after a pen-up draws a one-point dot; later pen-down samples
                // draw a line from the previous scaled point. Because g_fFirstTouch starts false,
                // the (0,0) check is what keeps the first sample of a session from joining to the
                // corner.
                if (pressure != 0)
                {
                    if (g_fFirstTouch)
                    {
                        g.DrawLine(p, (int)x, (int)y, (int)x, (int)y);
                        g_fFirstTouch = false;
                    }
                    else if (g_lastX == 0 && g_lastY == 0)
                    {
                        g.DrawLine(p, (int)x, (int)y, (int)x, (int)y);
                    }
                    else
                    {
                        g.DrawLine(p, (int)g_lastX, (int)g_lastY, (int)x, (int)y);
                    }
                    // Remembers the raw pen-down position so a following pen-up sample can be
                    // stored at it.
                    g_lastOrgX = xAxis;
                    g_lastOrgY = yAxis;
                }
                else
                    g_fFirstTouch = true;
                p.Dispose();
                g.Dispose();

                // Updated on pen-up samples too; the next pen-down still starts with a dot because
                // g_fFirstTouch was set.
                g_lastX = x;
                g_lastY = y;

                //Add to List
                PenData newData;

                // A pen-up sample is stored at the last pen-down position with fTouch false, so a
                // replay ends the stroke at a drawn point.
                newData.pressure = pressure;
                if (pressure == 0)
                {
                    newData.abs_x = g_lastOrgX;
                    newData.abs_y = g_lastOrgY;
                    newData.fTouch = false;
                }
                else
                {
                    newData.abs_x = xAxis;
                    newData.abs_y = yAxis;
                    newData.fTouch = true;
                }
                newData.dwTimeStamp = timeStamp;

                lstPoints.Add(newData);

                // Recomputed on every stored sample from the list length against _minSigPoints.
                if (lstPoints.Count >= _minSigPoints)
                    _isSignature = true;
                else
                    _isSignature = false;
             }
             catch (Exception e)
             {
                 // Exceptions are only written to the debugger output; a sample that fails before
                 // lstPoints.Add is not recorded.
                 OutputDebugString("_epadVis_SignatureDataEvent - EXCEPTION = " + e.Message);
             }
         }

        /// <summary>
        /// Handler for ePad-ink samples; fTouch arrives as a number and abs_z carries the pressure.
        /// </summary>
        private void ePadInk1_FirePadData(object sender,AxEpadInkLib._DEpadInkEvents_FirePadDataEvent e)
        {
            try
            {
                // Samples are discarded while bStopCapture is set, before anything is drawn or
                // stored.
                if (bStopCapture)
                    return;
                System.Drawing.Graphics g = null;
                if (_sigViewer == System.IntPtr.Zero)
                {
                    g = this.CreateGraphics();
                }
                else
                {
                    g = ctrlToDraw.CreateGraphics();
                }

                if (_enableSmoothing)
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                long x = 0;
                long y = 0;
                ePadInk1.connMapToLcdX(e.abs_x);
                ePadInk1.connMapToLcdY(e.abs_y);


                Pen p = new System.Drawing.Pen(_inkColor, _inkThickness);

                // Scales with the range OpenConnePadInk read; for example with width 300, g_xMin
                // 0, g_xMax 2000 and raw x 1000 the point lands at 300 * 1000 / 2000 = 150.
                x = ((int)g.VisibleClipBounds.Width * (e.abs_x - g_xMin) / (g_xMax - g_xMin));
                y = ((int)g.VisibleClipBounds.Height * (e.abs_y - g_yMin) / (g_yMax - g_yMin));


                // Any nonzero fTouch counts as pen down.
                if (Convert.ToBoolean(e.fTouch))
                {
                    if (g_fFirstTouch)
                    {
                        g.DrawLine(p, (int)x, (int)y, (int)x, (int)y);
                        g_fFirstTouch = false;
                    }
                    else if (g_lastX == 0 && g_lastY == 0)
                    {
                        g.DrawLine(p, (int)x, (int)y, (int)x, (int)y);
                    }
                    else
                    {
                        g.DrawLine(p, (int)g_lastX, (int)g_lastY, (int)x, (int)y);
                    }
                }
                else
                    g_fFirstTouch = true;
                p.Dispose();
                g.Dispose();

                g_lastX = x;
                g_lastY = y;

                //Add to List
                PenData newData;

                // The raw device values are stored unchanged, with abs_z recorded as the pressure.
                newData.abs_x = e.abs_x;
                newData.abs_y = e.abs_y;
                newData.pressure = e.abs_z;
                newData.fTouch = Convert.ToBoolean(e.fTouch);
                newData.dwTimeStamp = e.dwTimestamp;


                lstPoints.Add(newData);

                if (lstPoints.Count >= _minSigPoints)
                    _isSignature = true;
                else
                    _isSignature = false;
            }
            catch (Exception ex)
            {
                OutputDebugString("ePadInk1_FirePadData - EXCEPTION = " + ex.Message);
            }
        }

        /// <summary>
        /// Undoes OpenConnePadvision: resumes the screen saver it stopped, closes and releases the
        /// device, and nulls the field so a later open builds a new instance.
        /// </summary>
        private void CloseVisionConnection()
        {
            if (_epadVis != null)
            {
                _epadVis.ScreenSaver.Resume();
                _epadVis.Close();
                _epadVis.ReleaseMe();
                _epadVis = null;
            }
        }

        /// <summary>
        /// Handler for ePad-II and ePad-USB samples, where fTouch already arrives as a bool.
        /// </summary>
        private void ePad1_PadData(object sender, AxGIIEPADLib._DGIIEPadEvents_PadDataEvent e)
        {
            try
            {
                System.Drawing.Graphics g = null;
                if (_sigViewer == System.IntPtr.Zero)
                {
                    g = this.CreateGraphics();
                }
                else
                {
                    g = ctrlToDraw.CreateGraphics();
                }
                if (_enableSmoothing)
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                long x = 0;
                long y = 0;

                Pen p = new System.Drawing.Pen(_inkColor, _inkThickness);

                // Uses g_xMin through g_yMax as set by OpenConnePadUSBII for this device.
                x = ((int)g.VisibleClipBounds.Width * (e.abs_x - g_xMin) / (g_xMax - g_xMin));
                y = ((int)g.VisibleClipBounds.Height * (e.abs_y - g_yMin) / (g_yMax - g_yMin));

                if (e.fTouch)
                {
                    if (g_fFirstTouch)
                    {
                        g.DrawLine(p, (int)x, (int)y, (int)x, (int)y);
                        g_fFirstTouch = false;
                    }
                    else if (g_lastX == 0 && g_lastY == 0)
                    {
                        g.DrawLine(p, (int)x, (int)y, (int)x, (int)y);
                    }
                    else
                    {
                        g.DrawLine(p, (int)g_lastX, (int)g_lastY, (int)x, (int)y);
                    }
                }
                else
                    g_fFirstTouch = true;
                p.Dispose();
                g.Dispose();

                g_lastX = x;
                g_lastY = y;

                // A pen-up sample that arrives before any sample is stored is drawn-state only and
                // is not recorded, so the stored list starts with a pen-down sample.
                if (lstPoints.Count == 0 && !e.fTouch)
                    return;

                //Add to List
                PenData newData;

                newData.abs_x = e.abs_x;
                newData.abs_y = e.abs_y;
                newData.pressure = e.abs_z;
                newData.fTouch = e.fTouch;
                newData.dwTimeStamp = e.dwTimeStamp;

                lstPoints.Add(newData);

                if (lstPoints.Count >= _minSigPoints)
                    _isSignature = true;
                else
                    _isSignature = false;
            }
            catch (Exception ex)
            {
                OutputDebugString("ePad1_PadData - EXCEPTION = " + ex.Message);
            }
        }
#endregion

        #region Public Methods

        /// <summary>
        /// This function is used to set the signature area where the
        /// signature will be drawn.
        /// </summary>
        public IntPtr SigViewer 
        {
            // Control.FromHandle returns null for a handle that no .NET control in this process
            // owns; in that case no Paint handler is attached.
            set
            {
                _sigViewer = value;
                ctrlToDraw = System.Windows.Forms.Control.FromHandle(_sigViewer);
                if (ctrlToDraw != null)
                {
                    ctrlToDraw.Paint += new System.Windows.Forms.PaintEventHandler(this.ctrlToDraw_Paint);
                }
            }
        }
        
        /// <summary>
        /// To check whether pad is connected to the computer.
        /// </summary>
        /// <returns>true - if connected to the computer. </returns>
        public bool IsPadConnected()
        {
            // Tries the vision library first, then each ActiveX provider, and returns true for the
            // first one reporting a device; _padName and, when requested, _padSerialNumber are
            // filled, and the device and provider are closed before returning.
            try
            {
                _padName = string.Empty;
                _padSerialNumber = string.Empty;
                try
                {
                    Interlink.ePad.ePadVision.ePadVision epadVis = new Interlink.ePad.ePadVision.ePadVision();
                    if (epadVis != null)
                    {
                        // A vision instance with no devices is released and the ActiveX providers
                        // are checked next.
                        if (epadVis.DeviceCount > 0)
                        {
                            _padName = epadVis.ProviderDescription;
                            _padSerialNumber = string.Empty;

                            if (_bReqSerialNumber)
                            {
                                try
                                {
                                    // The device must be open before SerialNumberGUID can be read.
                                    epadVis.Open(0);
                                }
                                catch (Interlink.ePad.ePadCore.ePadException)
                                {
                                    _padName = string.Empty;
                                    _padSerialNumber = string.Empty;
                                    //In some PCs ePad-V device is making problem while 1st read is trying to access through .Net. 
                                    //It works fine afterwards with applications or the signature pad driver's monitor application.
                                    epadVis.Close();
                                    epadVis.ReleaseMe();
                                    epadVis = null;

                                    return false;
                                }
                                // The GUID is formatted with hyphens and then its last hyphen is
                                // removed, so the final two groups run together, as
                                // xxxxxxxx-xxxx-xxxx-xxxxyyyyyyyyyyyy.
                                _padSerialNumber = epadVis.SerialNumberGUID.ToString("D");
                                int index = _padSerialNumber.LastIndexOf("-");
                                if (index > 1)
                                    _padSerialNumber = _padSerialNumber.Remove(index, 1);
                                epadVis.Close();
                            }
                            epadVis.ReleaseMe();
                            epadVis = null;
                            return true;
                        }
                        epadVis.ReleaseMe();
                    }
                }
                catch (Exception)
                {
                    // Any failure in the vision library, including creating it, clears the name
                    // and serial and falls through to the ActiveX check.
                    _padName = string.Empty;
                    _padSerialNumber = string.Empty;
                }

                if (_isePadInstalled == false)
                {
                    _padName = string.Empty;
                    _padSerialNumber = string.Empty;
                    return false;
                }

                short count;

                count = ePad1.GetNumProviders();
                // Each provider is opened in turn and checked for devices; one without devices is
                // closed before the next.
                for (short i = 0; i < count; i++)
                {
                    string strClassID = ePad1.GetProviderClassID(i);
                    string szDescription = ePad1.GetProviderDescription(ref strClassID);
                    ePad1.OpenProvider(ref strClassID);

                    short devCount = ePad1.GetNumDevices();
                    if (devCount > 0)
                    {
                        _padName = szDescription;
                        _padSerialNumber = string.Empty;

                        if (_bReqSerialNumber)
                        {
                            // Opens the last device the provider reports, the same index
                            // OpenConnePadUSBII uses.
                            if (ePad1.OpenConnection(Convert.ToInt16(devCount - 1)) == false)
                            {
                                _padName = string.Empty;
                                _padSerialNumber = string.Empty;
                                ePad1.CloseConnection();
                                ePad1.CloseProvider();
                                return false;
                            }
                            _padSerialNumber = ePad1.ConnGetSerialNumber();
                            ePad1.CloseConnection();
                            ePad1.CloseProvider();
                        }
                        else
                        {
                            ePad1.CloseProvider();
                        }
                            
                        return true;
                    }
                    ePad1.CloseProvider();
                }
                // Reached when no provider reports a device.
                return false;
            }
            catch (Exception e)
            {
                OutputDebugString("IsPadConnected - EXCEPTION = " + e.Message);
                return false;
            }
        }

       

        /// <summary>
        /// To connect the device so that it can be used for capturing signature. Initialize variables if any required here.
        /// </summary>
        /// <returns>The return value specifies the success of the function.</returns>
        public bool StartSign()
        {
            // Tries, in order, the device remembered in the registry, every ActiveX provider, and
            // the vision library, stopping at the first successful open; returns false if none
            // opens or anything throws.
            try
            {
                _isSignature = false;
                conDevType = deviceType.None;
                _padName = string.Empty;
                _padSerialNumber = string.Empty;

                bStopCapture = false;
                if (_isePadInstalled)
                {
                    WriteDebugLog("Reading Last Used device information");
                    string lastUsedePadClassID = ReadLastConnectedDeviceInfo();

                    WriteDebugLog("Last Used device :" + lastUsedePadClassID);

                    if (lastUsedePadClassID != string.Empty)
                    {
                        WriteDebugLog("Last Used Device Not empty");
                        // Compared with the class ID that OpenConnePadInk writes to the registry.
                        if (lastUsedePadClassID == "{98c174d3-6d2a-4509-96dbd5b34fa7a561}")
                        {
                            //ePad-ink device which in the provider class id saved earlier.
                            if (OpenConnePadInk("ePad-ink") == true)
                                return true;
                        }
                        else if (lastUsedePadClassID == "{A43CEAF5-27A2-4025-8CD0A2A5C7C6BB12}")
                        {
                            //ePad-vision device which in the provider class id saved earlier.
                            if (OpenConnePadvision() == true)
                                return true;
                        }
                        else
                        {
                            //ePad-II or ePad-Usb device in the provider class id saved earlier.
                            if (OpenConnePadUSBII(lastUsedePadClassID) == true)
                                return true;
                        }
                    }
                    // Fallback enumeration; the ePad-ink provider is picked by its description,
                    // and every other provider is opened by class ID, so the remembered device can
                    // be tried a second time here.
                    string classID;
                    string description;
                    short count;
                    WriteDebugLog("Before calling GetNumProviders");
                    count = ePad1.GetNumProviders();
                    for (short i = 0; i < count; i++)
                    {
                        classID = ePad1.GetProviderClassID(i);
                        description = ePad1.GetProviderDescription(ref classID);
                        WriteDebugLog("Provider Class Description :" + description);
                        WriteDebugLog("Provider Class ID :" + classID);
                        if (description == "ePad-ink")
                        {
                            //If device is ePad-Ink
                            if (OpenConnePadInk(description) == true)
                                return true;
                        }
                        else
                        {
                            //ePad-II or ePad-Usb device
                            if (OpenConnePadUSBII(classID) == true)
                                return true;
                        }
                    }
                }

                WriteDebugLog("Pad Name before checking ePad-vision :" + _padName);
                // _padName was cleared at the top and the ActiveX open routines set it only on
                // success, so the vision library is tried only when no ActiveX device opened.
                if (_padName == string.Empty)
                {
                    WriteDebugLog("Before calling OpenConnePadvision");
                    if (OpenConnePadvision() == true)
                    {
                        WriteDebugLog("Returning true from StartSign of ePadCapture");
                        return true;
                    }
                }
                
                return false;
            }
            catch (Exception e)
            {
                OutputDebugString("StartSign - EXCEPTION = " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// To close the connection to the device so that other program can connect. 
        /// </summary>
        public void CloseConnection() 
        { 
            try
            {
                //Close the connection explicitly only if the connected device is ePad-II or ePad Usb
                //Do not close the connection otherwise, it hangs the pad when closing from ActiveX
                //created for .NET applications.
                if (conDevType == deviceType.ePad)
                {
                    // The provider is closed after the connection, the reverse of the open order.
                    ePad1.CloseConnection();
                    ePad1.CloseProvider();
                }
                else if (conDevType == deviceType.ePadInk)
                    ePadInk1.CloseConnection();
                else if (conDevType == deviceType.ePadVision)
                    CloseVisionConnection();
            }
            catch (Exception ex)
            {
                OutputDebugString("CloseConnection - EXCEPTION = " + ex.Message);
            }
        }

        /// <summary>
        /// To clear the signature.
        /// </summary>
        public void ClearSign() 
        {
            // Empties the recorded samples, clears both drawing surfaces, resets the background
            // for _signaturewindowOption and asks the connected device to clear its own ink.
            try
            {
                lstPoints.Clear();
                _isSignature = false;
                // Clears what is on screen now; the background image set below is drawn on the
                // next paint.
                using (Graphics g = this.CreateGraphics())
                    g.Clear(this.BackColor);
                if (_signaturewindowOption == 0)
                {
                    // No background image
                    this.BackgroundImage = null;
                    this.BackgroundImageLayout = ImageLayout.None;
                }
                else if (_signaturewindowOption == 1)
                {
                    // Build in background image
                    this.BackgroundImage = resCapture.SigCaptureBackground;
                    this.BackgroundImageLayout = ImageLayout.Stretch;
                }

                else
                {
                    // User supplied background image
                    if (!_backgroundImagePath.Trim().Equals("")) {
                        // Image.FromFile reads the file on each clear, and a missing or bad file
                        // throws into the catch below. The image it replaces is disposed.
                        Image oldImage = this.BackgroundImage;
                        this.BackgroundImage = Image.FromFile(_backgroundImagePath);
                        if (oldImage != null)
                            oldImage.Dispose();
                        this.BackgroundImageLayout = ImageLayout.Stretch;
                    }
                }

                // The external viewer is cleared with this control's BackColor, not its own.
                if (ctrlToDraw != null)
                {
                    using (Graphics g = ctrlToDraw.CreateGraphics())
                        g.Clear(this.BackColor);
                }

                // Device-side clearing: the ePad-ink clears its ink and the vision pad refreshes
                // its display; the ePad-II and ePad-USB path has no step here.
                if (conDevType == deviceType.ePadInk)
                    ePadInk1.connClearInk();
                else if (conDevType == deviceType.ePadVision)
                {
                    if (_epadVis != null)
                    {
                        _epadVis.SignaturePad.Refresh();
                    }
                }
            }
            catch (Exception ex)
            {
                OutputDebugString("ClearSign - EXCEPTION = " + ex.Message);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Clears the surface, draws the background per _signaturewindowOption stretched to this
        /// control's size, then replays lstPoints. It shares g_fFirstTouch, g_lastX and g_lastY
        /// with the live handlers, so after a replay the next live sample continues from the last
        /// stored point.
        /// </summary>
        private void RePaintObject(System.Drawing.Graphics g)
        {
            try
            {
                g.Clear(this.BackColor);
                // Option 1 draws the built-in resource image; any other nonzero option draws the
                // user image if a path is set.
                if (_signaturewindowOption == 1)
                {
                    g.DrawImage(resCapture.SigCaptureBackground, 0, 0, this.Width, this.Height);
                } 
                else if (_signaturewindowOption != 0)
                {
                    if (_backgroundImagePath != null)
                    {
                        if (!_backgroundImagePath.Trim().Equals(""))
                        {
                            // The image is loaded from disk on every repaint, and disposed once
                            // drawn.
                            using (Image image = Image.FromFile(_backgroundImagePath))
                                g.DrawImage(image, 0, 0, this.Width, this.Height);
                        }
                    }
                }

                // Each stored point is scaled with g_xMin through g_yMax and the surface's visible
                // bounds, so the replay fits whatever size the surface now has.
                for (int i = 0; i < lstPoints.Count; i++)
                {
                    PenData  ptTmp = lstPoints[i];

                    if (_enableSmoothing)
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                    long x = 0;
                    long y = 0;
                    System.Drawing.Pen p = new System.Drawing.Pen(_inkColor, _inkThickness);

                    x = ((int)g.VisibleClipBounds.Width * (ptTmp.abs_x - g_xMin) / (g_xMax - g_xMin));
                    y = ((int)g.VisibleClipBounds.Height * (ptTmp.abs_y - g_yMin) / (g_yMax - g_yMin));

                    // Pen-up entries only set g_fFirstTouch, so the next pen-down starts a new
                    // stroke with a dot instead of joining the previous one.
                    if (ptTmp.fTouch)
                    {
                        if (g_fFirstTouch)
                        {
                            g.DrawLine(p, (int)x, (int)y, (int)x, (int)y);
                            g_fFirstTouch = false;
                        }
                        else
                        {
                            g.DrawLine(p, (int)g_lastX, (int)g_lastY, (int)x, (int)y);
                        }
                    }
                    else
                        g_fFirstTouch = true;
                    p.Dispose();

                    // Updated for every entry, including pen-up ones.
                    g_lastX = x;
                    g_lastY = y;
                }
            }
            catch (Exception ex)
            {
                OutputDebugString("RePaintObject - EXCEPTION = " + ex.Message);
            }
        }
        /// <summary>
        /// Stores the class ID of the device just opened so the next StartSign tries it first; the
        /// key is created when absent, and failures are only logged.
        /// </summary>
        private void WriteConnectedDeviceInfo(string strClassID)
        {
            try
            {
                rkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegPath, true);

                if (rkey == null)
                    rkey = Registry.CurrentUser.CreateSubKey(RegPath);

                if (rkey != null)
                {
                    rkey.SetValue("LastConnectedePadClassID", strClassID);
                }

                rkey.Close();
            }
            catch (Exception ep)
            {
                OutputDebugString("WriteConnectedDeviceInfo - EXCEPTION = " + ep.Message);
            }
        }

        /// <summary>
        /// Returns the stored class ID, or an empty string when the key or value is missing or
        /// reading fails, which makes StartSign go straight to enumeration.
        /// </summary>
        private string ReadLastConnectedDeviceInfo()
        {
            try
            {
                rkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegPath,false);

                if (rkey != null)
                {
                    string lastClassID = rkey.GetValue("LastConnectedePadClassID", string.Empty).ToString();
                    rkey.Close();
                    return lastClassID;
                }

                return string.Empty;
            }
            catch (Exception ep)
            {
                OutputDebugString("ReadLastConnectedDeviceInfo - EXCEPTION = " + ep.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Opens the first ePad-ink device; a status of 1 is treated as success, and any other
        /// value closes the connection and returns false.
        /// </summary>
        private bool OpenConnePadInk(string strClassDescription)
        {
            try
            {
                WriteDebugLog("Before opening connection with the ePad-ink device");
                short status = ePadInk1.OpenConnection(0);
                WriteDebugLog("After opening connection with the ePad-ink device");
                if (status == 1)
                {
                    conDevType = deviceType.ePadInk;
                    // The handler is removed before it is added, so repeated StartSign calls keep
                    // one handler and each sample arrives once.
                    ePadInk1.FirePadData -= new AxEpadInkLib._DEpadInkEvents_FirePadDataEventHandler(ePadInk1_FirePadData);
                    // Removing the handler before adding it keeps a single handler across repeated
                    // opens.
                    ePadInk1.FirePadData +=new AxEpadInkLib._DEpadInkEvents_FirePadDataEventHandler(ePadInk1_FirePadData);
                    _padName = strClassDescription;
                    WriteConnectedDeviceInfo("{98c174d3-6d2a-4509-96dbd5b34fa7a561}");
                    _extraPadInfo = _padName;
                    _padSerialNumber = ePadInk1.connGetSerialNumber();
                    ePadInk1.connSetInkRegion(0, 0, 320, 240);
                    ePadInk1.connSetInkOptions(1, 0);
                    ePadInk1.connSetBacklight(1, 0, 1);
                    ePadInk1.connSetMapInkingRegionOnly(0);
                    // The data range read here is what ePadInk1_FirePadData and RePaintObject
                    // scale with.
                    g_xMin = ePadInk1.connGetDataRangeMinX();
                    g_xMax = ePadInk1.connGetDataRangeMaxX();
                    g_yMin = ePadInk1.connGetDataRangeMinY();
                    g_yMax = ePadInk1.connGetDataRangeMaxY();
                    _deviceX = ePadInk1.connGetPhysicalX();
                    _deviceY = ePadInk1.connGetPhysicalY();
                    _deviceXYRatio = _deviceY / _deviceX;
                    return true;
                }
                else
                {
                    ePadInk1.CloseConnection();
                    return false;
                }
            }
            catch (Exception e)
            {
                OutputDebugString("OpenConnePadInk - EXCEPTION = " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Opens the ActiveX provider for the given class ID and connects to its last device; when
        /// no device opens, the provider is closed again and false is returned.
        /// </summary>
        private bool OpenConnePadUSBII(string strClassID)
        {
            string strDescription;
            try
            {
                WriteDebugLog("In openConnePadUSBII function");
                if (ePad1.OpenProvider(ref strClassID))
                {
                    WriteDebugLog("ePadII/USB device connected");
                    
                    strDescription = ePad1.GetProviderDescription(ref strClassID);
                    
                    WriteDebugLog("Provider Class Description: " + strDescription );

                    short count = ePad1.GetNumDevices();
                    WriteDebugLog("Number of Devices connected: " + count.ToString());
                    if (count > 0)
                    {
                        WriteDebugLog("Before opening the connection with the device");
                        bool status = ePad1.OpenConnection(Convert.ToInt16(count - 1));
                        WriteDebugLog("Connection Opened status :" + status.ToString());
                        if (status)
                        {
                            conDevType = deviceType.ePad;
                            WriteDebugLog("Before setting the PadData event handler");
                            // Removing the handler before adding it keeps a single handler across
                            // repeated opens.
                            ePad1.PadData -= new AxGIIEPADLib._DGIIEPadEvents_PadDataEventHandler(this.ePad1_PadData);
                            ePad1.PadData += new AxGIIEPADLib._DGIIEPadEvents_PadDataEventHandler(this.ePad1_PadData);
                            WriteDebugLog("After setting the PadData event handler");
                            _padName = strDescription;
                            // Remembers the class ID that opened, which StartSign later passes
                            // back unchanged to this method.
                            WriteConnectedDeviceInfo(strClassID);
                            WriteDebugLog("After writing the connected device information");
                            
                            _extraPadInfo = _padName;
                            _padSerialNumber = ePad1.ConnGetSerialNumber();
                            WriteDebugLog("ePad Serial Number: " + _padSerialNumber);

                            // The data range read here is what ePad1_PadData and RePaintObject
                            // scale with.
                            g_xMin = ePad1.ConnGetDataRangeMinX();
                            g_xMax = ePad1.ConnGetDataRangeMaxX();
                            g_yMin = ePad1.ConnGetDataRangeMinY();
                            g_yMax = ePad1.ConnGetDataRangeMaxY();
                            _deviceX = ePad1.ConnGetPhysicalX();
                            _deviceY = ePad1.ConnGetPhysicalY();
                            _deviceXYRatio = _deviceY / _deviceX;

                            WriteDebugLog("Returning from StartSign of ePadCapture");

                            return true;
                        }
                    }
                }
                WriteDebugLog("Before calling CloseProvider");
                ePad1.CloseProvider();
                WriteDebugLog("After calling CloseProvider");
                return false;
            }
            catch (Exception e)
            {
                OutputDebugString("OpenConnePadUSBII - EXCEPTION = " + e.Message);
                return false;
            }
        }

        private bool OpenConnePadvision()
        {
            try
            {
                WriteDebugLog("In OpenConnePadVision");
                // Releases a vision device that is already open before creating a new instance, so
                // the device is not held twice. StartSign has already reset conDevType, so the open
                // instance is found through _epadVis, which is null whenever no device is open.
                if (_epadVis != null)
                {
                    ClearSign();
                    _epadVis.Close();
                    _epadVis.ReleaseMe();
                    _epadVis = null;
                }

                WriteDebugLog("Before creating instance of ePad-vision class");

                // A new vision instance is created on every call; it is released again below when
                // it reports no device.
                _epadVis = new Interlink.ePad.ePadVision.ePadVision();
                if (_epadVis != null)
                {
                    WriteDebugLog("checking device count");
                    if (_epadVis.DeviceCount > 0)
                    {
                        WriteDebugLog("ePad-vision device count > 0");
                        _padName = _epadVis.ProviderDescription;
                        WriteDebugLog("Before writing setting the registry");

                        // The vision class ID is stored before Open, so a device that then fails
                        // to open is still the one StartSign tries first next time.
                        WriteConnectedDeviceInfo("{A43CEAF5-27A2-4025-8CD0A2A5C7C6BB12}");

                        //---------------------------
                        // The device has to be opened before SerialNumberGUID is read.
                        // It took about 2 seconds for one read
                        try
                        {
                            _epadVis.Open(0);
                        }
                        catch (Interlink.ePad.ePadCore.ePadException)
                        {
                            _epadVis.Close();
                            _epadVis.ReleaseMe();
                            _epadVis = null;
                            return false;
                        }
                        //---------------------------

                        conDevType = deviceType.ePadVision;
                        // Attached to the new instance, so each open hooks its handler on a fresh
                        // object.
                        _epadVis.SignatureDataEvent += new Interlink.ePad.ePadCore.SignatureDataDelegate(this._epadVis_SignatureDataEvent);
                        // Copied into the shared range fields for RePaintObject; the live vision
                        // handler reads SignatureDataRange directly.
                        g_xMin = _epadVis.SignatureDataRange.XRange.Min;
                        g_xMax = _epadVis.SignatureDataRange.XRange.Max;
                        g_yMin = _epadVis.SignatureDataRange.YRange.Min;
                        g_yMax = _epadVis.SignatureDataRange.YRange.Max;
                        _deviceX = _epadVis.SignaturePad.PadInfo.SignAreaWidthInInch;
                        _deviceY = _epadVis.SignaturePad.PadInfo.signAreaHeightInInch;
                        _deviceXYRatio = _deviceY / _deviceX;
                        // Stopped for as long as the device is open; CloseVisionConnection resumes
                        // it.
                        _epadVis.ScreenSaver.Stop();
                        // Same serial formatting as IsPadConnected: the last hyphen of the GUID is
                        // removed.
                        _padSerialNumber = _epadVis.SerialNumberGUID.ToString("D");
                        int index = _padSerialNumber.LastIndexOf("-");
                        if (index > 1)
                            _padSerialNumber = _padSerialNumber.Remove(index, 1);

                        // Only the three listed report rates set _extraPadInfo; any other rate
                        // leaves its earlier value.
                        Interlink.ePad.ePadVision.ReportRateIndicator rptRate = _epadVis.SignaturePad.RptRate;
                        if (rptRate == Interlink.ePad.ePadVision.ReportRateIndicator.REPORT_RATE_400X)
                            _extraPadInfo = "ePad-vision@400";
                        else if (rptRate == Interlink.ePad.ePadVision.ReportRateIndicator.REPORT_RATE_200X)
                            _extraPadInfo = "ePad-vision@200";
                        else if (rptRate == Interlink.ePad.ePadVision.ReportRateIndicator.REPORT_RATE_100X)
                            _extraPadInfo = "ePad-vision@100";

                        // The current ink region is read, widened to the full LCD pixel size,
                        // given _inkColor as pen colour, and assigned back so the pad shows ink
                        // where the pen touches.
                        Interlink.ePad.ePadVision.InkRegion newInkRgn = _epadVis.SignaturePad.InkRegion;
                        newInkRgn.Top = 0;
                        newInkRgn.Left = 0;
                        newInkRgn.Width = _epadVis.SignaturePad.LCDPixels.XPixels;
                        newInkRgn.Height = _epadVis.SignaturePad.LCDPixels.YPixels;
                        newInkRgn.PenColor.Blue = _inkColor.B;
                        newInkRgn.PenColor.Green = _inkColor.G;
                        newInkRgn.PenColor.Red = _inkColor.R;
                        newInkRgn.InkTrailsTimeout = 0;
                        newInkRgn.ShowInkTrails = true;
                        newInkRgn.Enabled = true;
                        _epadVis.SignaturePad.InkRegion = newInkRgn;


                        return true;
                    }
                    // No device: the instance is released and nulled so _epadVis stays null while
                    // nothing is open.
                    _epadVis.ReleaseMe();
                    _epadVis = null;
                }
                return false;
            }
            catch (Exception e)
            {
                OutputDebugString("OpenConnePadvision - EXCEPTION = " + e.Message);
                return false;
            }
        }

        private void WriteDebugLog(string msg)
        {
        }

        #endregion


        #region Component Designer generated code

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// ActiveX host used for the ePad-II and ePad-USB path and for provider enumeration.
        /// </summary>
        private AxGIIEPADLib.AxGIIEPad ePad1;
        /// <summary>
        /// ActiveX host used for the ePad-ink path.
        /// </summary>
        private AxEpadInkLib.AxEpadInk ePadInk1;

        /// <summary>
        /// To Output Debug String
        /// </summary>
        /// <param name="message"></param>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern void OutputDebugString(string message);

        /// <summary>
        /// Disposes the designer-created components, then lets the base control dispose itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates both ActiveX controls and hooks Paint; _isePadInstalled becomes false if either
        /// control throws during EndInit, which later keeps IsPadConnected and StartSign off the
        /// ActiveX paths.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ePadCapture));
            this.ePad1 = new AxGIIEPADLib.AxGIIEPad();
            this.ePadInk1 = new AxEpadInkLib.AxEpadInk();
            ((System.ComponentModel.ISupportInitialize)(this.ePad1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ePadInk1)).BeginInit();
            this.SuspendLayout();
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.ePadCapture_Paint);
            // 
            // ePad1
            // 
            this.ePad1.Enabled = true;
            this.ePad1.Location = new System.Drawing.Point(31, 21);
            this.ePad1.Name = "ePad1";
            this.ePad1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("ePad1.OcxState")));
            this.ePad1.Size = new System.Drawing.Size(16, 15);
            this.ePad1.TabIndex = 0;
            // 
            // ePadInk1
            // 
            this.ePadInk1.Enabled = true;
            this.ePadInk1.Location = new System.Drawing.Point(72, 42);
            this.ePadInk1.Name = "ePadInk1";
            this.ePadInk1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("ePadInk1.OcxState")));
            this.ePadInk1.Size = new System.Drawing.Size(30, 25);
            this.ePadInk1.TabIndex = 1;
            // 
            // ePadCapture
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ePadInk1);
            this.Controls.Add(this.ePad1);
            this.Name = "ePadCapture";
            this.Size = new System.Drawing.Size(173, 107);
            try
            {
                ((System.ComponentModel.ISupportInitialize)(this.ePad1)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.ePadInk1)).EndInit();
                _isePadInstalled = true;
            }
            catch
            {
                _isePadInstalled = false;
            }
            this.ResumeLayout(false);
        }
        #endregion
    }
}
