/*
 * Checks ePadCapture's detection and capture over the same Harness helpers, where Pads lists
 * entries such as ePadII, Vision or ePadInk and queues strokes. Points reach lstPoints without any
 * GetPoints call, so the tests only wait on its count. The checks cover the order in which pads
 * are detected, the name and serial each pad reports, and the class ID saved in the current user's
 * registry. They also cover the repaint of a viewer window and the release of the pad on clear and
 * close.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Interlink.ePad.ePadVision;
using Microsoft.Win32;
using Xunit;
using static ixsaLia.SigCapture.Tests.Harness;

namespace ixsaLia.SigCapture.Tests
{
    public class ePadCaptureTests
    {
        [Fact]
        public void DetectsVisionBeforeTheActiveXProviders()
        {
            // _bReqSerialNumber makes detection fill _padSerialNumber as well as the name.
            ePadCapture ePad = new ePadCapture { _bReqSerialNumber = true };
            // With Vision and ePad-II both listed, Vision is reported; the ePad-II is reported
            // only once Vision is gone.
            Pads(new[] { ePadII, Vision });
            Assert.True(ePad.IsPadConnected());
            Assert.Equal("ePad-vision", ePad._padName);
            // The Vision serial is the GUID with the character at index 23, its fourth dash,
            // removed.
            Assert.Equal("0f8fad5b-d9cb-469f-a165-70867728950e".Remove(23, 1), ePad._padSerialNumber);

            Pads(new[] { ePadII });
            Assert.True(ePad.IsPadConnected());
            Assert.Equal("ePad-II USB", ePad._padName);
            Assert.Equal("EP2U-100245", ePad._padSerialNumber);

            Pads();
            Assert.False(ePad.IsPadConnected());
            // With no pad listed, detection fails and leaves both the name and the serial empty.
            Assert.Equal("", ePad._padName + ePad._padSerialNumber);
        }

        [Fact]
        public void CapturesOnAnePadIIAndRecordsThePad()
        {
            ePadCapture ePad = new ePadCapture();
            using (Host(ePad))
            {
                // The "pen" entry is a touching first sample ahead of the 11-sample stroke, 12 in
                // all.
                Pads(new[] { ePadII, "pen 100 100 0" }, Stroke(11, 300));
                Assert.True(ePad.StartSign());
                Until(() => ePad.lstPoints.Count == 12);
                Assert.True(ePad.lstPoints[0].fTouch);
                Assert.True(ePad._isSignature);
                // A successful start stores the pad's class ID under this key as
                // LastConnectedePadClassID.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\ixsaLia SigCapture SDK"))
                    Assert.Equal("{5F6E2C3A-0B41-4B8E-9D2A-7C1E4F0A8B21}", key.GetValue("LastConnectedePadClassID"));
            }
        }

        /// <summary>
        /// A second StartSign on the open pad still records each sample once.
        /// </summary>
        [Theory]
        [InlineData(ePadInk, "ePad-ink")]
        [InlineData(Vision, "ePad-vision@400")]
        public void CapturesOnAnePadInkAndAnePadVision(string pad, string extraPadInfo)
        {
            ePadCapture ePad = new ePadCapture();
            using (Host(ePad))
            {
                Pads(new[] { pad }, Stroke(11, 300));
                Assert.True(ePad.StartSign());
                // The second StartSign also returns true on the already open pad.
                Assert.True(ePad.StartSign());
                Assert.Equal(extraPadInfo, ePad._extraPadInfo);
                Until(() => ePad.lstPoints.Count >= 12);
                // After at least 12 points arrive, more messages are pumped so that any duplicate
                // sample would land before the count is checked.
                Pump(300);
                Assert.Equal(12, ePad.lstPoints.Count);
                Assert.True(ePad._isSignature);
                ePad.CloseConnection();
            }
        }

        [Fact]
        public void SigViewerRepaintsTheStoredInk()
        {
            ePadCapture ePad = new ePadCapture();
            Panel viewer = new Panel { BackColor = Color.White };
            using (Host(ePad, viewer))
            {
                viewer.Location = new Point(0, 0);
                ePad.BackColor = Color.White;
                // With the viewer's handle set as SigViewer, the stored ink is drawn into that
                // window, so the white panel's before and after images must differ somewhere along
                // one row.
                ePad.SigViewer = viewer.Handle;
                Bitmap before = new Bitmap(300, 200);
                viewer.DrawToBitmap(before, new Rectangle(0, 0, 300, 200));
                Pads(new[] { ePadII }, Stroke(11, 300));
                Assert.True(ePad.StartSign());
                Until(() => ePad.lstPoints.Count == 12);
                Bitmap after = new Bitmap(300, 200);
                viewer.DrawToBitmap(after, new Rectangle(0, 0, 300, 200));
                Assert.Contains(Enumerable.Range(0, 300), x => before.GetPixel(x, 60) != after.GetPixel(x, 60));
            }
        }

        [Fact]
        public void ClearAndCloseReleaseThePad()
        {
            ePadCapture ePad = new ePadCapture();
            using (Host(ePad))
            {
                Pads(new[] { Vision }, Stroke(11, 300));
                Assert.True(ePad.StartSign());
                Until(() => ePad.lstPoints.Count == 12);
                ePad.ClearSign();
                Assert.Empty(ePad.lstPoints);
                // The private _epadVis is read by reflection: ClearSign leaves its screen saver
                // stopped while the pad is held, and CloseConnection starts it again.
                ePadVision vision = (ePadVision)typeof(ePadCapture).GetField("_epadVis", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ePad);
                Assert.True(vision.ScreenSaver.Stopped);
                ePad.CloseConnection();
                Assert.False(vision.ScreenSaver.Stopped);

                Pads(new[] { ePadII }, Stroke(11, 300));
                Assert.True(ePad.StartSign());
                Until(() => ePad.lstPoints.Count == 12);
                ePad.CloseConnection();
                // After CloseConnection and then ClearSign, StartSign reopens the ePad-II, and a
                // new stroke yields exactly 12 points.
                ePad.ClearSign();
                Assert.True(ePad.StartSign());
                Until(() => ePad.lstPoints.Count >= 12);
                Pump(300);
                Assert.Equal(12, ePad.lstPoints.Count);
            }
        }

        [Fact]
        public void ThePenDataHandlerCountsAgainstTheMinimum()
        {
            // The minimum of 13 is one above the 12 points that will be delivered.
            ePadCapture ePad = new ePadCapture { _minSigPoints = 13 };
            using (Host(ePad))
            {
                Pads(new[] { ePadII }, Stroke(11, 300));
                Assert.True(ePad.StartSign());
                Until(() => ePad.lstPoints.Count == 12);
                // No GetPoints is called, so the pen-data handler itself applies the minimum.
                Assert.False(ePad._isSignature);
            }
        }

        [Fact]
        public void StartSignOpensTheLastUsedPadFirst()
        {
            // A second ePad-II with another class ID and serial, listed ahead of the first in the
            // later Pads call.
            const string other = "epad {0C7A1D55-3E20-4F6B-8A90-12B4C6D8E0F2} EP2U-777 ePad-II other";
            ePadCapture ePad = new ePadCapture();
            using (Host(ePad))
            {
                Pads(new[] { ePadII });
                Assert.True(ePad.StartSign());
                ePad.CloseConnection();
                Pads(new[] { other, ePadII });
                Assert.True(ePad.StartSign());
                // The pad recorded by the first start is still opened, although it is listed
                // second.
                Assert.Equal("EP2U-100245", ePad._padSerialNumber);
                ePad.CloseConnection();
            }
        }

        [Fact]
        public void AFailedVisionOpenIsHandled()
        {
            ePadCapture ePad = new ePadCapture { _bReqSerialNumber = true };
            using (Host(ePad))
            {
                // A vision entry whose ID is not a GUID: detection and start both return false
                // without throwing and leave the name and serial empty.
                Pads(new[] { "vision not-a-guid 400" });
                Assert.False(ePad.IsPadConnected());
                Assert.Equal("", ePad._padName + ePad._padSerialNumber);
                Assert.False(ePad.StartSign());
            }
        }
    }
}
