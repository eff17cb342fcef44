// Stand-in for the SigPlus ActiveX control of a Topaz pad (AxSIGPLUSLib.AxSigPlus). Mono cannot
// host ActiveX, so it is a plain Control; its pad and pen samples come from the pads file.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using SigCapture.Stubs;

namespace AxSIGPLUSLib
{
    /// <summary>
    /// Probes and opens the listed Topaz pad, keeps the replayed samples as strokes and draws
    /// them in its own window.
    /// </summary>
    public class AxSigPlus : Control, ISupportInitialize
    {
        private const string InprocServer32 = @"SOFTWARE\Classes\CLSID\{69A40DA3-4D42-11D0-86B0-0000C025864A}\InprocServer32";

        private readonly List<List<PenSample>> strokes = new List<List<PenSample>>();
        private List<PenSample> stroke;
        private readonly Replay replay = new Replay();
        private int tabletState;
        private readonly StringBuilder autoKeyData = new StringBuilder();
        private byte[] key = SHA256.Create().ComputeHash(new byte[0]);

        public AxHost.State OcxState { get; set; }
        public bool TabletComTest { get; set; }
        public int SigCompressionMode { get; set; }
        public int EncryptionMode { get; set; }
        public int LCDCaptureMode { get; set; }
        public int TabletType { get; set; }
        public int DisplayPenWidth { get; set; }
        public bool ImageTimeStamp { get; set; }
        public bool DisplayTimeStamp { get; set; }

        public int TabletXStart { get { return Pads.XMin; } }
        public int TabletXStop { get { return Pads.XMax; } }
        public int TabletYStart { get { return Pads.YMin; } }
        public int TabletYStop { get { return Pads.YMax; } }
        public int ImageXSize { get { return Pads.XMax; } }
        public int ImageYSize { get { return Pads.YMax; } }

        public void BeginInit()
        {
        }

        /// <summary>
        /// Registers this assembly as the SigPlus in-process server, as an installed SigPlus is.
        /// </summary>
        public void EndInit()
        {
            using (RegistryKey server = Registry.LocalMachine.CreateSubKey(InprocServer32))
                server.SetValue("", typeof(AxSigPlus).Assembly.Location);
        }

        /// <summary>
        /// 1 with TabletComTest only probes, and stays 0 unless a Topaz pad is listed; 1 without it
        /// opens the tablet and replays the pen samples; 0 closes it.
        /// </summary>
        public int TabletState
        {
            get { return tabletState; }
            set
            {
                replay.Stop();
                stroke = null;
                if (value == 1 && TabletComTest)
                {
                    tabletState = (Pads.Lines("topaz").Count > 0) ? 1 : 0;
                    return;
                }
                tabletState = value;
                if (value == 1)
                    replay.Start(Add);
            }
        }

        private void Add(PenSample sample)
        {
            if (sample.Pressure == 0)
            {
                stroke = null;
                return;
            }
            if (stroke == null)
            {
                stroke = new List<PenSample>();
                strokes.Add(stroke);
            }
            stroke.Add(sample);
            Invalidate();
        }

        /// <summary>
        /// The word at the given position of the first topaz line, or 0 with no Topaz pad listed.
        /// </summary>
        private int Topaz(int word)
        {
            List<string[]> lines = Pads.Lines("topaz");
            return (lines.Count > 0) ? int.Parse(lines[0][word]) : 0;
        }

        public int TabletModelNumber()
        {
            return Topaz(1);
        }

        public int TabletSerialNumber()
        {
            return Topaz(2);
        }

        public short GetNumberOfStrokes()
        {
            return (short)strokes.Count;
        }

        public short GetNumPointsForStroke(int stroke)
        {
            return (short)strokes[stroke].Count;
        }

        public int GetPointXValue(int stroke, int point)
        {
            return strokes[stroke][point].X;
        }

        public int GetPointYValue(int stroke, int point)
        {
            return strokes[stroke][point].Y;
        }

        public int GetPointPValue(int stroke, int point)
        {
            return strokes[stroke][point].Pressure;
        }

        public int GetPointTValue(int stroke, int point)
        {
            return strokes[stroke][point].TimeStamp;
        }

        public void ClearTablet()
        {
            strokes.Clear();
            stroke = null;
            Invalidate();
        }

        public void ClearSigWindow(int option)
        {
            ClearTablet();
        }

        /// <summary>
        /// Shows the image file when it exists, and no image for an empty name; the image it
        /// replaces is disposed.
        /// </summary>
        public void SetBackground(string file, int option)
        {
            Image oldImage = BackgroundImage;
            if (file == "")
                BackgroundImage = null;
            else if (File.Exists(file))
                BackgroundImage = Image.FromFile(file);
            if (oldImage != null && oldImage != BackgroundImage)
                oldImage.Dispose();
            BackgroundImageLayout = ImageLayout.Stretch;
        }

        public void AutoKeyStart()
        {
            autoKeyData.Length = 0;
        }

        public string AutoKeyData
        {
            set { autoKeyData.Append(value); }
        }

        public void AutoKeyFinish()
        {
            key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(autoKeyData.ToString()));
        }

        /// <summary>
        /// The strokes as text ("x,y,p" points, strokes split by ';'), AES-encrypted under the
        /// AutoKey key as hex when EncryptionMode is not 0; empty with no strokes.
        /// </summary>
        public string SigString
        {
            get
            {
                if (strokes.Count == 0)
                    return "";
                string text = String.Join(";", strokes.ConvertAll(s => String.Join(" ", s.ConvertAll(p => p.X + "," + p.Y + "," + p.Pressure))));
                if (EncryptionMode == 0)
                    return text;
                using (Aes aes = Aes.Create())
                {
                    aes.Key = key;
                    aes.IV = new byte[16];
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    return BitConverter.ToString(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length)).Replace("-", "");
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Pen pen = new Pen(ForeColor, DisplayPenWidth))
            {
                foreach (List<PenSample> s in strokes)
                {
                    if (s.Count < 2)
                        continue;
                    e.Graphics.DrawLines(pen, s.ConvertAll(p => new Point((p.X - Pads.XMin) * Width / (Pads.XMax - Pads.XMin), (p.Y - Pads.YMin) * Height / (Pads.YMax - Pads.YMin))).ToArray());
                }
            }
        }

        public void DisableMessageBoxes(int disable)
        {
        }

        public void SetLCDType(int type)
        {
        }

        public void LCDSetTabletMap(int lcdType, int xSize, int ySize, int lcdXStart, int lcdYStart, int lcdXStop, int lcdYStop)
        {
        }

        public void SetEventEnableMask(int mask)
        {
        }

        public void SetAntiAliasEnable(int enable)
        {
        }

        public void SetEnableColor(int enable)
        {
        }
    }
}
