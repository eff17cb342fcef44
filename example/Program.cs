/*
 * Builds a window with a TopazCapture and an ePadCapture side by side and three buttons that act
 * on both controls. Start prints each pad's connection state and identity, then starts signing.
 * Clear clears both controls. Done calls GetPoints on the Topaz control, prints both point counts
 * and the Topaz signature string, then closes both connections and the form, which ends
 * Application.Run.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ixsaLia.SigCapture.Example
{
    /// <summary>
    /// Example host: a TopazCapture and an ePadCapture side by side, with Start, Clear and Done.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Form form = new Form { Text = "SigCapture example", ClientSize = new Size(660, 280) };
            // The two controls span x 10–320 and 340–650 inside the 660-wide client area, leaving
            // a 20-pixel gap between them.
            TopazCapture topaz = new TopazCapture { Location = new Point(10, 10), Size = new Size(310, 220), BorderStyle = BorderStyle.FixedSingle };
            ePadCapture ePad = new ePadCapture { Location = new Point(340, 10), Size = new Size(310, 220), BorderStyle = BorderStyle.FixedSingle };
            form.Controls.Add(topaz);
            form.Controls.Add(ePad);

            AddButton(form, "Start", 10, delegate
            {
                Console.WriteLine("Topaz: " + topaz.IsPadConnected() + " " + topaz._padName + " " + topaz._padOrigSerialNumber);
                Console.WriteLine("ePad: " + ePad.IsPadConnected() + " " + ePad._padName + " " + ePad._padSerialNumber);
                Console.WriteLine("StartSign: Topaz " + topaz.StartSign(false) + ", ePad " + ePad.StartSign());
            });
            AddButton(form, "Clear", 100, delegate
            {
                topaz.ClearSign();
                ePad.ClearSign();
            });
            AddButton(form, "Done", 190, delegate
            {
                topaz.GetPoints();
                Console.WriteLine("Topaz: " + topaz.lstPoints.Count + " points, _isSignature " + topaz._isSignature);
                Console.WriteLine("ePad: " + ePad.lstPoints.Count + " points, _isSignature " + ePad._isSignature);
                Console.WriteLine("Topaz signature: " + topaz.GetSigString());
                // Both connections are closed before form.Close, so they are released before
                // Application.Run returns.
                topaz.CloseConnection();
                ePad.CloseConnection();
                form.Close();
            });
            Application.Run(form);
        }

        private static void AddButton(Form form, string text, int left, EventHandler click)
        {
            // Every button sits at y 240, below the controls' bottom edge at 230, and its 28-pixel
            // height ends at 268, within the 280 client height.
            Button button = new Button { Text = text, Location = new Point(left, 240), Size = new Size(80, 28) };
            button.Click += click;
            form.Controls.Add(button);
        }
    }
}
