using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace SigUtil
{
    /// <summary>
    /// Detects a GemView pen display among the monitors Windows lists in the registry, from the
    /// EDID each monitor reports.
    /// </summary>
    internal class PenDisplay
    {
        public bool IsRemoteEnvironment = SystemInformation.TerminalServerSession;
        public string GemViewManufacturerName = "";
        public string GemViewUniqueID = "";
        /// <summary>
        /// Position of the pen display among the monitors read, which is also its index in
        /// Screen.AllScreens.
        /// </summary>
        public int GemViewMonitorNumber = 0;
        public Rectangle GemViewDisplayBounds;
        public Rectangle GemViewDisplayWorkingArea;

        /// <summary>
        /// Reads the EDID of every monitor under Enum\DISPLAY; the first whose display name
        /// contains "GemView" is the pen display.
        /// </summary>
        /// <returns>true - if a pen display was found.</returns>
        public bool IsPenDisplayConnected()
        {
            using (RegistryKey displays = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\DISPLAY", false))
            {
                if (displays == null)
                    return false;

                int monitorNumber = 0;
                foreach (string hardwareID in displays.GetSubKeyNames())
                {
                    using (RegistryKey hardware = displays.OpenSubKey(hardwareID, false))
                    {
                        foreach (string instance in hardware.GetSubKeyNames())
                        {
                            byte[] edid;
                            using (RegistryKey parameters = hardware.OpenSubKey(instance + @"\Device Parameters", false))
                                edid = (parameters == null) ? null : parameters.GetValue("EDID") as byte[];
                            if (edid == null)
                                continue;

                            if (EdidText(edid, 0xFC).Contains("GemView"))
                            {
                                // Bytes 8-9 hold three 5-bit letters, 1 standing for 'A'.
                                int id = (edid[8] << 8) | edid[9];
                                GemViewManufacturerName = new string(new char[] { (char)('@' + ((id >> 10) & 0x1F)), (char)('@' + ((id >> 5) & 0x1F)), (char)('@' + (id & 0x1F)) });
                                GemViewUniqueID = EdidText(edid, 0xFF);
                                GemViewMonitorNumber = monitorNumber;
                                if (monitorNumber < Screen.AllScreens.Length)
                                {
                                    GemViewDisplayBounds = Screen.AllScreens[monitorNumber].Bounds;
                                    GemViewDisplayWorkingArea = Screen.AllScreens[monitorNumber].WorkingArea;
                                }
                                return true;
                            }
                            monitorNumber++;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Text of the EDID display descriptor with the given tag (0xFC name, 0xFF serial), or an
        /// empty string when there is none.
        /// </summary>
        private static string EdidText(byte[] edid, byte tag)
        {
            // The four 18-byte descriptors start at byte 54; a display descriptor begins with
            // three zero bytes and its tag, and its text runs from byte 5 up to a line feed.
            for (int offset = 54; offset <= 108; offset += 18)
            {
                if (edid[offset] == 0 && edid[offset + 1] == 0 && edid[offset + 2] == 0 && edid[offset + 3] == tag)
                    return Encoding.ASCII.GetString(edid, offset + 5, 13).Split('\n')[0].Trim();
            }
            return "";
        }
    }
}
