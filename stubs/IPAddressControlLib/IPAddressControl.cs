// Stand-in for IPAddressControlLib.IPAddressControl, the IP address entry control that the form
// uses. It is a plain text box holding a dotted address, with the members the form calls.
using System;
using System.Globalization;
using System.Windows.Forms;

namespace IPAddressControlLib
{
    public class IPAddressControl : TextBox
    {
        public bool AllowInternalTab { get; set; }

        public bool AutoHeight { get; set; }

        /// <summary>
        /// Returns the four bytes of the dotted address in the text, most significant first.
        /// Throws when the text is not four numbers from 0 to 255.
        /// </summary>
        public byte[] GetAddressBytes()
        {
            string[] parts = Text.Split('.');
            if (parts.Length != 4)
            {
                throw new FormatException("Not an IPv4 address: " + Text);
            }

            byte[] bytes = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                bytes[i] = byte.Parse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture);
            }
            return bytes;
        }
    }
}
