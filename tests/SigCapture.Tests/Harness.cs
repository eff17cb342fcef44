using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests share the registry, SIGCAPTURE_PADS and the display.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ixsaLia.SigCapture.Tests
{
    /// <summary>
    /// Joins the controls as a host does: on a shown form, with the pads file that a test writes.
    /// </summary>
    internal static class Harness
    {
        public const string Topaz = "topaz 11 410032";
        public const string ePadII = "epad {5F6E2C3A-0B41-4B8E-9D2A-7C1E4F0A8B21} EP2U-100245 ePad-II USB";
        public const string ePadInk = "epad {98c174d3-6d2a-4509-96dbd5b34fa7a561} INK-2001 ePad-ink";
        public const string Vision = "vision 0f8fad5b-d9cb-469f-a165-70867728950e 400";

        /// <summary>
        /// Writes the pads file and points SIGCAPTURE_PADS at it.
        /// </summary>
        public static void Pads(params IEnumerable<string>[] parts)
        {
            string path = Path.Combine(Path.GetTempPath(), "sigcapture-test-pads.txt");
            File.WriteAllLines(path, parts.SelectMany(p => p));
            Environment.SetEnvironmentVariable("SIGCAPTURE_PADS", path);
        }

        /// <summary>
        /// A stroke of the given number of pen-down samples along y, then a pen-up sample.
        /// </summary>
        public static IEnumerable<string> Stroke(int points, int y)
        {
            return Enumerable.Range(0, points).Select(i => "pen " + (100 + i * 50) + " " + y + " 60").Concat(new[] { "pen 100 " + y + " 0" });
        }

        public static Form Host(params Control[] controls)
        {
            Form form = new Form { Width = 400, Height = 300 };
            foreach (Control c in controls)
            {
                c.Size = new System.Drawing.Size(300, 200);
                form.Controls.Add(c);
            }
            form.Show();
            return form;
        }

        /// <summary>
        /// Pumps the message loop, which runs the pads' replay, until done holds or 10 s pass.
        /// </summary>
        public static void Until(Func<bool> done)
        {
            DateTime deadline = DateTime.Now.AddSeconds(10);
            while (!done() && DateTime.Now < deadline)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            Assert.True(done(), "the replay did not arrive in time");
        }

        /// <summary>
        /// Pumps the message loop for the given time, so that any further samples arrive.
        /// </summary>
        public static void Pump(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }
    }
}
