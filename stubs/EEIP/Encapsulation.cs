// Stand-in for the Sres.Net.EEIP encapsulation types that the tool reads: the identity items of a
// ListIdentity reply, laid out as in shared enip.md.
using System.Collections.Generic;
using System.Text;

namespace Sres.Net.EEIP
{
    public class Encapsulation
    {
        public class SocketAddress
        {
            /// <summary>sin_addr as sent, in network order: 127.0.0.2 is 0x7F000002.</summary>
            public uint SIN_Address;
        }

        public class CIPIdentityItem
        {
            public string ProductName1;
            public SocketAddress SocketAddress = new SocketAddress();

            public static string getIPAddress(uint address)
            {
                return (address >> 24) + "." + ((address >> 16) & 0xFF) + "." + ((address >> 8) & 0xFF) + "." + (address & 0xFF);
            }

            /// <summary>
            /// Reads the identity items (type 0x000C) of one ListIdentity reply, header included.
            /// </summary>
            internal static List<CIPIdentityItem> Parse(byte[] reply)
            {
                List<CIPIdentityItem> items = new List<CIPIdentityItem>();
                if (reply.Length < 26 || EEIPClient.ToUshort(reply, 0) != EEIPClient.ListIdentityCommand)
                {
                    return items;
                }

                int count = EEIPClient.ToUshort(reply, 24);
                int position = 26;
                for (int i = 0; i < count; i++)
                {
                    int type = EEIPClient.ToUshort(reply, position);
                    int length = EEIPClient.ToUshort(reply, position + 2);
                    int start = position + 4;
                    if (type == 0x000C)
                    {
                        // After the protocol version: sin_family, sin_port, then sin_addr.
                        CIPIdentityItem item = new CIPIdentityItem();
                        item.SocketAddress.SIN_Address = (uint)(reply[start + 6] << 24 | reply[start + 7] << 16 | reply[start + 8] << 8 | reply[start + 9]);
                        // Version 2, socket address 16, vendor, type, product code, revision and
                        // status 2 each, serial number 4: the name's length byte is at 32.
                        item.ProductName1 = Encoding.ASCII.GetString(reply, start + 33, reply[start + 32]);
                        items.Add(item);
                    }
                    position = start + length;
                }
                return items;
            }
        }
    }
}
