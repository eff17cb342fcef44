// Stand-in for the signature pads themselves: which pads are attached, and the pen samples they
// send, come from the plain text file named by the environment variable SIGCAPTURE_PADS (README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace SigCapture.Stubs
{
    /// <summary>
    /// One pen sample in pad units; pressure 0 lifts the pen.
    /// </summary>
    internal struct PenSample
    {
        public int X;
        public int Y;
        public int Pressure;
        public int TimeStamp;
    }

    /// <summary>
    /// Reads the pads file, and holds the coordinate range and physical size every stand-in pad
    /// reports.
    /// </summary>
    internal static class Pads
    {
        public const int XMin = 0;
        public const int XMax = 2000;
        public const int YMin = 0;
        public const int YMax = 1000;
        public const double WidthInInch = 4.0;
        public const double HeightInInch = 3.0;

        /// <summary>
        /// The words of every line of the given kind, read anew on each call; none when
        /// SIGCAPTURE_PADS is unset or names no file.
        /// </summary>
        public static List<string[]> Lines(string kind)
        {
            List<string[]> lines = new List<string[]>();
            string path = Environment.GetEnvironmentVariable("SIGCAPTURE_PADS");
            if (String.IsNullOrEmpty(path) || !File.Exists(path))
                return lines;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] words = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 0 && words[0] == kind)
                    lines.Add(words);
            }
            return lines;
        }

        /// <summary>
        /// The epad line (epad, class id, serial, description) with the given class id, or null.
        /// </summary>
        public static string[] Provider(string classID)
        {
            return Lines("epad").Find(words => words[1] == classID);
        }

        /// <summary>
        /// The description of an epad line: every word after its serial.
        /// </summary>
        public static string Description(string[] provider)
        {
            return String.Join(" ", provider, 3, provider.Length - 3);
        }

        /// <summary>
        /// The pen lines as samples, in file order.
        /// </summary>
        public static List<PenSample> Samples()
        {
            return Lines("pen").ConvertAll(words => new PenSample { X = int.Parse(words[1]), Y = int.Parse(words[2]), Pressure = int.Parse(words[3]) });
        }
    }

    /// <summary>
    /// Sends the pen samples of the pads file one per timer tick, stamped with the tick count,
    /// from Start until Stop or the last sample.
    /// </summary>
    internal class Replay
    {
        private Timer timer;

        public void Start(Action<PenSample> send)
        {
            Stop();
            List<PenSample> samples = Pads.Samples();
            int next = 0;
            timer = new Timer();
            timer.Interval = 10;
            timer.Tick += delegate
            {
                if (next == samples.Count)
                {
                    Stop();
                    return;
                }
                PenSample sample = samples[next++];
                sample.TimeStamp = Environment.TickCount;
                send(sample);
            };
            timer.Start();
        }

        public void Stop()
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
                timer = null;
            }
        }
    }
}
