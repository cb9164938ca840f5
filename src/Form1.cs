/*
 * Finds EtherNet/IP devices, then reads and writes the IP address, net mask and gateway of the one
 * the user picks. Search fills DeviceList and the list box, each entry written as "Name (ip)".
 * Picking an entry parses the IP back out of that text into ConnectionIpAddress, which both the
 * read and the write then use. The read and write each open a session, go through the XPortEipMb
 * wrapper's TcpIpConfiguration.InterfaceConfig byte array, and close the session again. The
 * settings group is shown only after a read that did not throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Sres.Net.EEIP;

namespace ethernetipconfigtool
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// One client shared by the wrapper and this form; sessions on it are opened and closed
        /// around each read or write.
        /// </summary>
        private EEIPClient eeipClient;
        private clsXPortEipMb XPortEipMb;
        private List<EipItem> DeviceList;
        /// <summary>
        /// Set only by a list selection; Apply writes to whatever device was last selected.
        /// </summary>
        private string ConnectionIpAddress;

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            eeipClient = new EEIPClient();
            // The wrapper gets the same client, so the session registered on eeipClient is the one
            // it uses.
            XPortEipMb = new clsXPortEipMb(eeipClient);
            DeviceList = new List<EipItem>();

            listBoxResults.Items.Clear();
            groupBox1.Visible = false;

            // Replaces the design-time placeholder title with the assembly's product version.
            this.Text = "Obribex EtherNet/IP Configuration Tool (V" + this.ProductVersion + ")";
        }

        private void buttonExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void buttonApply_Click(object sender, System.EventArgs e)
        {
            WriteTcpIpConfiguration();
        }



        /// <summary>
        /// Rebuilds the device list from scratch each time and hides the settings group until a
        /// device is picked again.
        /// </summary>
        private void buttonSearch_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            DeviceList.Clear();
            listBoxResults.Items.Clear();
            // Repaints the emptied list now, because ListIdentity blocks the UI thread and the old
            // entries would stay on screen until it returns.
            listBoxResults.Refresh();
            groupBox1.Visible = false;

            List<Encapsulation.CIPIdentityItem> list = eeipClient.ListIdentity();

            if (list.Count > 0)
            {
                for (int index = 0; index < list.Count; index++)
                {
                    string devName = list[index].ProductName1;
                    string devIpAddr = Encapsulation.CIPIdentityItem.getIPAddress(list[index].SocketAddress.SIN_Address);
                    EipItem NewItem = new EipItem(devName, devIpAddr);
                    // A device reported more than once keeps only its first entry, matched by IP;
                    // the name of a later duplicate is dropped.
                    if (!DeviceList.Any(n => n.ipAddress == NewItem.ipAddress))
                    {
                        DeviceList.Add(NewItem);
                    }
                }
                foreach (EipItem item in DeviceList)
                {
                    // The selection handler parses this exact format, so change both together.
                    listBoxResults.Items.Add(item.Name + " (" + item.ipAddress + ")");
                }
            }

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Definition for a device
        /// </summary>
        private class EipItem
        {
            public string ipAddress;    // Internal ip used for connection
            public string Name;

            public EipItem(string defaultName, string defaultIpAddress)
            {
                Name = defaultName;
                ipAddress = defaultIpAddress;
            }
        }

        /// <summary>
        /// Selecting a device reads its current settings into the three address controls.
        /// </summary>
        private void listBoxResults_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listBoxResults.SelectedItem == null)
            {
                return;
            }

            Cursor.Current = Cursors.WaitCursor;

            groupBox1.Visible = false;

            // Get IP of remote device
            string temp = listBoxResults.SelectedItem.ToString();
            int startIndex = temp.LastIndexOf('(') + 1;
            int endIndex = temp.LastIndexOf(')');
            ConnectionIpAddress = temp.Substring(startIndex, endIndex - startIndex);
            
            // The result is true on failure, so the group is shown only when the read did not
            // throw.
            bool failed = ReadTcpIpConfiguration();

            if (!failed)
            {
                groupBox1.Visible = true;
            }

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Returns false when no exception occurred, even if the wrapper's read returns false. In
        /// that case the controls keep their previous text.
        /// </summary>
        private bool ReadTcpIpConfiguration()
        {
            try
            {
                eeipClient.RegisterSession(ConnectionIpAddress);
            if (XPortEipMb.ReadTcpIpConfiguration())
            {
                UpdateDisplay();
            }
            eeipClient.UnRegisterSession();
                return false;
            }
            catch
            {
                 MessageBox.Show("Warning!  The tool can only connect to devices that are on the same subnet as this computer.  Temporarily change this computer's subnet to match the desired device and try again.");
            }
            return true;
        }

        /// <summary>
        /// Copies the three controls into the first twelve configuration bytes and sends them to
        /// ConnectionIpAddress.
        /// </summary>
        private void WriteTcpIpConfiguration()
        {
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // Get IP settings from text box
                var ip = ipAddress1.GetAddressBytes();
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[0] = ip[3]; // IP Address LSB
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[1] = ip[2];
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[2] = ip[1];
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[3] = ip[0];

                ip = NetworkMask1.GetAddressBytes();
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[4] = ip[3]; // Net Mask LSB
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[5] = ip[2];
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[6] = ip[1];
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[7] = ip[0];

                ip = Gateway1.GetAddressBytes();
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[8] = ip[3]; // Gateway LSB
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[9] = ip[2];
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[10] = ip[1];
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[11] = ip[0];

            }
            catch
            {
                MessageBox.Show("Invalid values");
                return;
            }

            try
            {
                // A fresh session is opened for each write, matching the read path.
                eeipClient.RegisterSession(ConnectionIpAddress);
                XPortEipMb.WriteTcpIpConfiguration();
                eeipClient.UnRegisterSession();
            }
            catch
            {
                MessageBox.Show("Error. Failed to write values");
            }

            Cursor.Current = Cursors.Default;
        }

        private void UpdateDisplay()
        {
            // IP Address
            string temp = XPortEipMb.TcpIpConfiguration.InterfaceConfig[3].ToString() + "." +
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[2].ToString() + "." +
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[1].ToString() + "." +
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[0].ToString();
            ipAddress1.Text = temp;

            // Net Mask
            temp = XPortEipMb.TcpIpConfiguration.InterfaceConfig[7].ToString() + "." +
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[6].ToString() + "." +
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[5].ToString() + "." +
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[4].ToString();
            NetworkMask1.Text = temp;

            // Gateway
            temp = XPortEipMb.TcpIpConfiguration.InterfaceConfig[11].ToString() + "." +
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[10].ToString() + "." +
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[9].ToString() + "." +
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[8].ToString();
            Gateway1.Text = temp;

            // Name server 1 & 2
            temp = XPortEipMb.TcpIpConfiguration.InterfaceConfig[15].ToString() + "." +
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[14].ToString() + "." +
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[13].ToString() + "." +
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[12].ToString();
            temp = XPortEipMb.TcpIpConfiguration.InterfaceConfig[19].ToString() + "." +
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[18].ToString() + "." +
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[17].ToString() + "." +
                XPortEipMb.TcpIpConfiguration.InterfaceConfig[16].ToString();
        }

    }
}
