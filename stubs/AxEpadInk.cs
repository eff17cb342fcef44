// Stand-in for the ePad-ink ActiveX control (AxEpadInkLib.AxEpadInk). Mono cannot host ActiveX,
// so it is a plain Control; its pad (the epad line described ePad-ink) and pen samples come from
// the pads file.
using System.ComponentModel;
using System.Windows.Forms;
using SigCapture.Stubs;

namespace AxEpadInkLib
{
    public delegate void _DEpadInkEvents_FirePadDataEventHandler(object sender, _DEpadInkEvents_FirePadDataEvent e);

    /// <summary>
    /// One pen sample as FirePadData sends it; fTouch is 1 while the pen is down.
    /// </summary>
    public class _DEpadInkEvents_FirePadDataEvent
    {
        public int abs_x;
        public int abs_y;
        public int abs_z;
        public short fTouch;
        public int dwTimestamp;
    }

    /// <summary>
    /// The ePad-ink pad: replays the pen samples as FirePadData. It has no screen, so the ink and
    /// screen settings have nothing to act on.
    /// </summary>
    public class AxEpadInk : Control, ISupportInitialize
    {
        private const int LcdWidth = 320;
        private const int LcdHeight = 240;

        private string[] pad;
        private readonly Replay replay = new Replay();

        public event _DEpadInkEvents_FirePadDataEventHandler FirePadData;

        public AxHost.State OcxState { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        /// <summary>
        /// 1 when an ePad-ink pad is listed, which then replays the pen samples; else 0.
        /// </summary>
        public short OpenConnection(short device)
        {
            pad = Pads.Lines("epad").Find(words => Pads.Description(words) == "ePad-ink");
            if (pad == null)
                return 0;
            replay.Start(delegate (PenSample s)
            {
                if (FirePadData != null)
                    FirePadData(this, new _DEpadInkEvents_FirePadDataEvent { abs_x = s.X, abs_y = s.Y, abs_z = s.Pressure, fTouch = (short)((s.Pressure != 0) ? 1 : 0), dwTimestamp = s.TimeStamp });
            });
            return 1;
        }

        public void CloseConnection()
        {
            replay.Stop();
        }

        public string connGetSerialNumber()
        {
            return pad[2];
        }

        public void connClearInk()
        {
        }

        public int connMapToLcdX(int x)
        {
            return (x - Pads.XMin) * LcdWidth / (Pads.XMax - Pads.XMin);
        }

        public int connMapToLcdY(int y)
        {
            return (y - Pads.YMin) * LcdHeight / (Pads.YMax - Pads.YMin);
        }

        public void connSetInkRegion(int left, int top, int right, int bottom)
        {
        }

        public void connSetInkOptions(int options, int timeout)
        {
        }

        public void connSetBacklight(short on, int level, int timeout)
        {
        }

        public void connSetMapInkingRegionOnly(short only)
        {
        }

        public int connGetDataRangeMinX()
        {
            return Pads.XMin;
        }

        public int connGetDataRangeMaxX()
        {
            return Pads.XMax;
        }

        public int connGetDataRangeMinY()
        {
            return Pads.YMin;
        }

        public int connGetDataRangeMaxY()
        {
            return Pads.YMax;
        }

        public double connGetPhysicalX()
        {
            return Pads.WidthInInch;
        }

        public double connGetPhysicalY()
        {
            return Pads.HeightInInch;
        }
    }
}
