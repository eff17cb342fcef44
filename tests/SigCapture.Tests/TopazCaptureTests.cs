/*
 * Drives TopazCapture through the Harness helpers. Host keeps controls hosted while its using
 * block runs, Pads sets which pads are present and queues pen strokes, and Until polls a
 * condition. Each test builds a fresh control and checks detection, capture, clearing, closing,
 * logging and the handled failures through that control's fields. The GemView tests write a
 * monitor's EDID block into HKLM and delete it afterwards. One test removes the SigPlus class
 * registration, so these tests change machine state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using log4net;
using log4net.Appender;
using Microsoft.Win32;
using Xunit;
using static ixsaLia.SigCapture.Tests.Harness;

namespace ixsaLia.SigCapture.Tests
{
    public class TopazCaptureTests
    {
        /// <summary>
        /// Class registration key of the SigPlus control; one test deletes it so that the GemView
        /// start fails.
        /// </summary>
        private const string SigPlusKey = @"SOFTWARE\Classes\CLSID\{69A40DA3-4D42-11D0-86B0-0000C025864A}";
        /// <summary>
        /// Key that the GemView tests list their monitor under; GemViewMonitor deletes the whole
        /// tree when disposed.
        /// </summary>
        private const string MonitorKey = @"SYSTEM\CurrentControlSet\Enum\DISPLAY\GEM2201";

        /// <summary>
        /// Starts a capture of two strokes (7 and 5 samples) and waits until all 12 points are read.
        /// </summary>
        private static void Capture(TopazCapture topaz)
        {
            Pads(new[] { Topaz }, Stroke(7, 300), Stroke(5, 600));
            Assert.True(topaz.StartSign(false));
            // GetPoints only adds what has arrived, so it is called inside the poll until 7 + 5 =
            // 12 samples are in lstPoints.
            Until(() => { topaz.GetPoints(); return topaz.lstPoints.Count == 12; });
        }

        /// <summary>
        /// Lists a GemView monitor (manufacturer GEM, serial GV-0042) under the registry's DISPLAY
        /// key; disposing removes it.
        /// </summary>
        private sealed class GemViewMonitor : IDisposable
        {
            public GemViewMonitor()
            {
                // A 128-byte EDID block, left zero except for the manufacturer bytes and two text
                // descriptors.
                byte[] edid = new byte[128];
                // EDID packs the manufacturer as three 5-bit letters with A = 1, so G = 7, E = 5
                // and M = 13. Byte 8 holds G and the top two bits of E: 28 | 0 = 28.
                edid[8] = (7 << 2) | (5 >> 3);
                // Byte 9 holds the low three bits of E and all of M: (160 & 0xFF) | 13 = 173.
                edid[9] = (5 << 5) & 0xFF | 13;
                // 0xFC marks the EDID monitor-name descriptor; 0xFF marks the serial-number
                // descriptor in the next 18-byte slot, at offset 72.
                Descriptor(edid, 54, 0xFC, "GemView 22");
                Descriptor(edid, 72, 0xFF, "GV-0042");
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(MonitorKey + @"\5&1a2b&0&UID1\Device Parameters"))
                    key.SetValue("EDID", edid, RegistryValueKind.Binary);
            }

            /// <summary>
            /// Fills one 18-byte display descriptor. Bytes 0–2 stay zero, byte 3 carries the tag,
            /// and bytes 5–17 carry the text, ended by a line feed and padded with spaces to 13
            /// bytes. Text longer than 12 characters would spill past byte 17.
            /// </summary>
            private static void Descriptor(byte[] edid, int offset, byte tag, string text)
            {
                edid[offset + 3] = tag;
                Encoding.ASCII.GetBytes((text + "\n").PadRight(13)).CopyTo(edid, offset + 5);
            }

            public void Dispose()
            {
                // Deletes MonitorKey together with every instance subkey written under it.
                Registry.LocalMachine.DeleteSubKeyTree(MonitorKey);
            }
        }

        [Fact]
        public void DetectsTheListedTopazPad()
        {
            TopazCapture topaz = new TopazCapture();
            using (Host(topaz))
            {
                // The expected _padSerialNumber is the SHA-1 of "11-410032" as uppercase hex with
                // BitConverter's dashes removed. The raw "410032" is expected in
                // _padOrigSerialNumber.
                string hash = BitConverter.ToString(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes("11-410032"))).Replace("-", "");
                Pads(new[] { Topaz });
                Assert.True(topaz.CheckForTopazDevice());
                Assert.Equal(new[] { "Topaz 11", hash, "410032" }, new[] { topaz._padName, topaz._padSerialNumber, topaz._padOrigSerialNumber });
                // Clearing the name before each call shows that IsPadConnected and StartSign fill
                // it themselves rather than keeping what CheckForTopazDevice set.
                topaz._padName = "";
                Assert.True(topaz.IsPadConnected());
                Assert.Equal(new[] { "Topaz 11", hash, "410032" }, new[] { topaz._padName, topaz._padSerialNumber, topaz._padOrigSerialNumber });
                topaz._padName = "";
                Assert.True(topaz.StartSign(false));
                Assert.Equal(new[] { "Topaz 11", hash }, new[] { topaz._padName, topaz._padSerialNumber });
                topaz.CloseConnection();

                // With no pad listed, both checks return false and leave the name and serial
                // empty.
                Pads();
                Assert.False(topaz.CheckForTopazDevice());
                Assert.Equal("", topaz._padName + topaz._padSerialNumber);
                // A stale name is set so the assertion shows that IsPadConnected clears it.
                topaz._padName = "x";
                Assert.False(topaz.IsPadConnected());
                Assert.Equal("", topaz._padName + topaz._padSerialNumber);
            }
        }

        [Fact]
        public void CapturesEveryStrokePoint()
        {
            TopazCapture topaz = new TopazCapture();
            using (Host(topaz))
            {
                Capture(topaz);
                // Indexes 6 and 11 are the last samples of the two strokes, and they are the only
                // ones with fTouch false.
                Assert.Equal(new[] { 6, 11 }, Enumerable.Range(0, 12).Where(i => !topaz.lstPoints[i].fTouch));
                // The end of the first stroke keeps its y of 300.
                Assert.Equal(300, topaz.lstPoints[6].abs_y);
                Assert.True(topaz._isSignature);
            }
        }

        [Fact]
        public void SigStringDependsOnTheKeyAndIsEmptyWhenClosed()
        {
            TopazCapture topaz = new TopazCapture();
            using (Host(topaz))
            {
                Capture(topaz);
                // The no-argument form is non-empty too; with two arguments, changing only the key
                // changes the string.
                Assert.NotEqual("", topaz.GetSigString());
                string first = topaz.GetSigString(2, "first key");
                Assert.NotEqual("", first);
                Assert.NotEqual(first, topaz.GetSigString(2, "second key"));
                topaz.CloseConnection();
                // After CloseConnection the string is empty, although the points stay in
                // lstPoints.
                Assert.Equal("", topaz.GetSigString());
            }
        }

        [Fact]
        public void ClearSignEmptiesThePointsAndShowsTheEmbeddedBackground()
        {
            TopazCapture topaz = new TopazCapture();
            using (Host(topaz))
            {
                Capture(topaz);
                // Option 1 selects the embedded background, which is checked by its size against
                // resCapture.SigCaptureBackground.
                topaz._signaturewindowOption = 1;
                topaz.ClearSign();
                Assert.Empty(topaz.lstPoints);
                Assert.False(topaz._isSignature);
                Assert.Equal(resCapture.SigCaptureBackground.Size, topaz.BackgroundImage.Size);
                // A further GetPoints leaves the list empty, so the cleared samples do not come
                // back from the pad.
                topaz.GetPoints();
                Assert.Empty(topaz.lstPoints);
            }
        }

        [Fact]
        public void CloseConnectionKeepsThePointsRead()
        {
            TopazCapture topaz = new TopazCapture();
            using (Host(topaz))
            {
                Capture(topaz);
                topaz.CloseConnection();
                // GetPoints after CloseConnection leaves the 12 points already read in place.
                topaz.GetPoints();
                Assert.Equal(12, topaz.lstPoints.Count);
            }
        }

        [Fact]
        public void CapturesOnAGemViewPenDisplay()
        {
            using (new GemViewMonitor())
            {
                TopazCapture topaz = new TopazCapture();
                using (Host(topaz))
                {
                    // Only a stroke is queued and no Topaz pad is listed, so the capture has to
                    // come from the listed monitor.
                    Pads(Stroke(12, 400));
                    topaz.DevicesType = "GemView";
                    Assert.Equal(Screen.AllScreens[0].Bounds, topaz.GemViewDisplayBounds);
                    // IsPadConnected is false because no Topaz pad is listed. StartSign still
                    // succeeds on the GemView path, taking the name from the EDID manufacturer and
                    // the serial from the 0xFF descriptor.
                    Assert.False(topaz.IsPadConnected());
                    Assert.True(topaz.StartSign(false));
                    Assert.Equal("GEM", topaz._padName);
                    Assert.Equal("GV-0042", topaz._padSerialNumber);
                    Until(() => { topaz.GetPoints(); return topaz.lstPoints.Count == 12; });
                }
            }
        }

        [Fact]
        public void GetSigPlusVersionReadsTheRegisteredFile()
        {
            TopazCapture topaz = new TopazCapture();
            // The expected version is the file version of the assembly that holds AxSigPlus.
            string file = typeof(AxSIGPLUSLib.AxSigPlus).Assembly.Location;
            Assert.Equal(FileVersionInfo.GetVersionInfo(file).FileVersion, topaz.GetSigPlusVersion());
            Assert.NotNull(topaz.GetSigPlusVersion());
        }

        [Fact]
        public void WritesDebugLinesToTheConfiguredLogFile()
        {
            TopazCapture topaz = new TopazCapture();
            // The log path comes from the one FileAppender configured for log4net; the length
            // before the call marks where the new lines start.
            string log = LogManager.GetRepository().GetAppenders().OfType<FileAppender>().Single().File;
            long start = new FileInfo(log).Length;
            Pads();
            topaz.IsPadConnected();
            // FileShare.ReadWrite lets the test read the file while the appender still holds it
            // open for writing.
            using (FileStream stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Position = start;
                Assert.Contains("TopazCapture - In IsPadConnected", new StreamReader(stream).ReadToEnd());
            }
        }

        [Fact]
        public void GetPointsZeroesPointsOutsideTheImageAndCountsThemAgainstTheMinimum()
        {
            TopazCapture topaz = new TopazCapture();
            using (Host(topaz))
            {
                // The "pen" entry adds one sample ahead of the 11-sample stroke, 12 in all, and
                // its x of 2500 lies outside the image.
                Pads(new[] { Topaz, "pen 2500 300 60" }, Stroke(11, 300));
                Assert.True(topaz.StartSign(false));
                Until(() => { topaz.GetPoints(); return topaz.lstPoints.Count == 12; });
                // That sample is stored as (0, 0), while the next sample keeps its x of 100.
                Assert.Equal(new[] { 0, 0, 100 }, new[] { topaz.lstPoints[0].abs_x, topaz.lstPoints[0].abs_y, topaz.lstPoints[1].abs_x });
                Assert.True(topaz._isSignature);
                // The minimum rises above the 12 points held. The next GetPoints brings no new
                // samples but still sets _isSignature false, so the check reruns on each call.
                topaz._minSigPoints = 13;
                topaz.GetPoints();
                Assert.False(topaz._isSignature);
            }
        }

        [Fact]
        public void HandledErrorsStayInsideTheControl()
        {
            TopazCapture topaz = new TopazCapture();
            using (Host(topaz))
            {
                // Option 2 with a background file that does not exist: ClearSign must not throw
                // and still empties the list.
                topaz._signaturewindowOption = 2;
                topaz._backgroundImagePath = "missing-background.png";
                topaz.lstPoints.Add(new TopazCapture.PenData());
                topaz.ClearSign();
                Assert.Empty(topaz.lstPoints);
            }

            using (new GemViewMonitor())
            {
                topaz = new TopazCapture();
                // With the SigPlus registration removed, StartSign on the GemView path returns
                // false instead of throwing.
                Registry.LocalMachine.DeleteSubKeyTree(SigPlusKey);
                using (Host(topaz))
                {
                    Pads(Stroke(12, 400));
                    topaz.DevicesType = "GemView";
                    Assert.False(topaz.StartSign(false));
                }
                // A control constructed and disposed with the registration gone must not throw
                // either.
                new TopazCapture().Dispose();
            }
        }

        [Fact]
        public void NoPadMeansNoCapture()
        {
            // Pads with no arguments lists no pad before either control is constructed.
            Pads();
            TopazCapture topaz = new TopazCapture();
            ePadCapture ePad = new ePadCapture();
            using (Host(topaz, ePad))
            {
                Assert.False(topaz.StartSign(false));
                Assert.False(ePad.StartSign());
                Assert.Equal("", topaz._padName + topaz._padSerialNumber + ePad._padName + ePad._padSerialNumber);
            }
        }
    }
}
