// Stand-in for the ePad-II/USB ActiveX control (AxGIIEPADLib.AxGIIEPad). Mono cannot host
// ActiveX, so it is a plain Control; its providers and pen samples come from the pads file.
using System.ComponentModel;
using System.Windows.Forms;
using SigCapture.Stubs;

namespace AxGIIEPADLib
{
    public delegate void _DGIIEPadEvents_PadDataEventHandler(object sender, _DGIIEPadEvents_PadDataEvent e);

    /// <summary>
    /// One pen sample as PadData sends it.
    /// </summary>
    public class _DGIIEPadEvents_PadDataEvent
    {
        public int abs_x;
        public int abs_y;
        public int abs_z;
        public bool fTouch;
        public int dwTimeStamp;
    }

    /// <summary>
    /// One provider per epad line of the pads file, each with one pad attached.
    /// </summary>
    public class AxGIIEPad : Control, ISupportInitialize
    {
        private string[] provider;
        private readonly Replay replay = new Replay();

        public event _DGIIEPadEvents_PadDataEventHandler PadData;

        public AxHost.State OcxState { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public short GetNumProviders()
        {
            return (short)Pads.Lines("epad").Count;
        }

        public string GetProviderClassID(short index)
        {
            return Pads.Lines("epad")[index][1];
        }

        public string GetProviderDescription(ref string classID)
        {
            return Pads.Description(Pads.Provider(classID));
        }

        public bool OpenProvider(ref string classID)
        {
            provider = Pads.Provider(classID);
            return provider != null;
        }

        public void CloseProvider()
        {
            CloseConnection();
            provider = null;
        }

        public short GetNumDevices()
        {
            return (short)((provider != null) ? 1 : 0);
        }

        /// <summary>
        /// Connects to the open provider's pad and replays the pen samples as PadData.
        /// </summary>
        public bool OpenConnection(short device)
        {
            if (provider == null || device != 0)
                return false;
            replay.Start(delegate (PenSample s)
            {
                if (PadData != null)
                    PadData(this, new _DGIIEPadEvents_PadDataEvent { abs_x = s.X, abs_y = s.Y, abs_z = s.Pressure, fTouch = s.Pressure != 0, dwTimeStamp = s.TimeStamp });
            });
            return true;
        }

        public void CloseConnection()
        {
            replay.Stop();
        }

        public string ConnGetSerialNumber()
        {
            return provider[2];
        }

        public int ConnGetDataRangeMinX()
        {
            return Pads.XMin;
        }

        public int ConnGetDataRangeMaxX()
        {
            return Pads.XMax;
        }

        public int ConnGetDataRangeMinY()
        {
            return Pads.YMin;
        }

        public int ConnGetDataRangeMaxY()
        {
            return Pads.YMax;
        }

        public double ConnGetPhysicalX()
        {
            return Pads.WidthInInch;
        }

        public double ConnGetPhysicalY()
        {
            return Pads.HeightInInch;
        }
    }
}
