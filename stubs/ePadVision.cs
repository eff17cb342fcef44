// Stand-in for the ePad-vision .NET SDK (Interlink.ePad.ePadVision and Interlink.ePad.ePadCore):
// its devices and pen samples come from the vision and pen lines of the pads file.
using System;
using System.Collections.Generic;
using SigCapture.Stubs;

namespace Interlink.ePad.ePadCore
{
    public delegate void SignatureDataDelegate(int xAxis, int yAxis, int pressure, int timeStamp);

    /// <summary>
    /// Thrown when a device cannot be opened.
    /// </summary>
    public class ePadException : Exception
    {
        public ePadException(string message) : base(message)
        {
        }
    }
}

namespace Interlink.ePad.ePadVision
{
    using Interlink.ePad.ePadCore;

    public enum ReportRateIndicator { REPORT_RATE_100X, REPORT_RATE_200X, REPORT_RATE_400X }

    public class AxisRange
    {
        public int Min;
        public int Max;
    }

    public class DataRange
    {
        public AxisRange XRange = new AxisRange { Min = Pads.XMin, Max = Pads.XMax };
        public AxisRange YRange = new AxisRange { Min = Pads.YMin, Max = Pads.YMax };
    }

    public class PadInfo
    {
        public double SignAreaWidthInInch = Pads.WidthInInch;
        public double signAreaHeightInInch = Pads.HeightInInch;
    }

    public class LCDPixels
    {
        public int XPixels = 640;
        public int YPixels = 480;
    }

    public class PenColor
    {
        public byte Red;
        public byte Green;
        public byte Blue;
    }

    public class InkRegion
    {
        public int Top;
        public int Left;
        public int Width;
        public int Height;
        public PenColor PenColor = new PenColor();
        public int InkTrailsTimeout;
        public bool ShowInkTrails;
        public bool Enabled;
    }

    /// <summary>
    /// Tracks whether the pad's screen saver is stopped.
    /// </summary>
    public class ScreenSaver
    {
        public bool Stopped { get; private set; }

        public void Stop()
        {
            Stopped = true;
        }

        public void Resume()
        {
            Stopped = false;
        }
    }

    public class SignaturePad
    {
        public ReportRateIndicator RptRate;
        public PadInfo PadInfo = new PadInfo();
        public LCDPixels LCDPixels = new LCDPixels();
        public InkRegion InkRegion = new InkRegion();

        /// <summary>
        /// Redraws the pad's screen; the stand-in has no screen to redraw.
        /// </summary>
        public void Refresh()
        {
        }
    }

    /// <summary>
    /// The ePad-vision devices: one per vision line (serial GUID, report rate 100, 200 or 400).
    /// </summary>
    public class ePadVision
    {
        private readonly Replay replay = new Replay();

        public event SignatureDataDelegate SignatureDataEvent;

        public string ProviderDescription = "ePad-vision";
        public Guid SerialNumberGUID;
        public DataRange SignatureDataRange = new DataRange();
        public SignaturePad SignaturePad = new SignaturePad();
        public ScreenSaver ScreenSaver = new ScreenSaver();

        public int DeviceCount
        {
            get { return Pads.Lines("vision").Count; }
        }

        /// <summary>
        /// Opens the device of the index-th vision line and replays the pen samples as
        /// SignatureDataEvent; throws ePadException when there is no such line or it does not
        /// describe a device.
        /// </summary>
        public void Open(int index)
        {
            List<string[]> devices = Pads.Lines("vision");
            Guid serial;
            int rate;
            if (index >= devices.Count || devices[index].Length < 3 || !Guid.TryParse(devices[index][1], out serial) || !int.TryParse(devices[index][2], out rate))
                throw new ePadException("No ePad-vision device " + index);
            if (rate == 400)
                SignaturePad.RptRate = ReportRateIndicator.REPORT_RATE_400X;
            else if (rate == 200)
                SignaturePad.RptRate = ReportRateIndicator.REPORT_RATE_200X;
            else if (rate == 100)
                SignaturePad.RptRate = ReportRateIndicator.REPORT_RATE_100X;
            else
                throw new ePadException("Unknown report rate " + rate);
            SerialNumberGUID = serial;
            replay.Start(delegate (PenSample s)
            {
                if (SignatureDataEvent != null)
                    SignatureDataEvent(s.X, s.Y, s.Pressure, s.TimeStamp);
            });
        }

        public void Close()
        {
            replay.Stop();
        }

        public void ReleaseMe()
        {
            Close();
        }
    }
}
