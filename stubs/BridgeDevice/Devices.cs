// Stand-in for the Modbus bridge devices, not a device: answers ListIdentity by UDP for every
// device, and serves RegisterSession, Get/Set_Attribute_Single by SendRRData and
// UnRegisterSession by TCP on each device's own address and attribute store, on the wire format
// of shared enip.md. It prints a line for each request it serves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BridgeDevice
{
    public class Devices : IDisposable
    {
        const int Port = 44818;

        // One ListIdentity reply per argument, so a name given twice for an address answers twice.
        readonly List<KeyValuePair<string, IPAddress>> identities = new List<KeyValuePair<string, IPAddress>>();
        readonly Dictionary<IPAddress, Dictionary<(int, int, int), byte[]>> stores = new Dictionary<IPAddress, Dictionary<(int, int, int), byte[]>>();
        readonly List<TcpListener> listeners = new List<TcpListener>();
        readonly List<TcpClient> connections = new List<TcpClient>();
        readonly UdpClient udp;
        int lastSession;

        /// <summary>Starts serving the devices, each given as name@address.</summary>
        public Devices(params string[] devices)
        {
            foreach (string device in devices)
            {
                int at = device.LastIndexOf('@');
                string name = device.Substring(0, at);
                IPAddress address = IPAddress.Parse(device.Substring(at + 1));
                identities.Add(new KeyValuePair<string, IPAddress>(name, address));
                if (stores.ContainsKey(address))
                {
                    continue;
                }
                stores[address] = NewStore(name, address);

                TcpListener listener = new TcpListener(address, Port);
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start();
                listeners.Add(listener);
                Background(() => Accept(listener, stores[address]));
            }
            udp = new UdpClient(new IPEndPoint(IPAddress.Any, Port));
            Background(AnswerListIdentity);
        }

        public void Dispose()
        {
            udp.Close();
            listeners.ForEach(listener => listener.Stop());
            lock (connections)
            {
                connections.ForEach(connection => connection.Close());
            }
        }

        /// <summary>
        /// The attributes a device holds, on instance 1, zeros unless said: the TCP/IP Interface
        /// Configuration with the device's own address and mask 255.0.0.0; the bridge (class
        /// 100), input and output mapping (101, 102) and identity (110) attributes, at the sizes
        /// that the tool reads, with the device's name in the identity's product name.
        /// </summary>
        static Dictionary<(int, int, int), byte[]> NewStore(string name, IPAddress address)
        {
            byte[] interfaceConfig = new byte[22];
            byte[] ip = address.GetAddressBytes();
            Array.Reverse(ip);
            ip.CopyTo(interfaceConfig, 0);
            interfaceConfig[7] = 255;
            Dictionary<(int, int, int), byte[]> store = new Dictionary<(int, int, int), byte[]> { [(0xF5, 1, 5)] = interfaceConfig };

            for (int attribute = 100; attribute <= 122; attribute++)
            {
                bool oneByte = (attribute >= 102 && attribute <= 110) || attribute == 113 || attribute == 114;
                store[(100, 1, attribute)] = new byte[attribute == 101 ? 4 : oneByte ? 1 : 2];
            }
            for (int attribute = 100; attribute <= 110; attribute++)
            {
                store[(101, 1, attribute)] = new byte[attribute == 100 ? 1 : 5];
                store[(102, 1, attribute)] = new byte[attribute == 100 ? 1 : 5];
            }

            store[(110, 1, 100)] = new byte[6];
            for (int attribute = 101; attribute <= 104; attribute++)
            {
                store[(110, 1, attribute)] = new byte[2];
            }
            store[(110, 1, 106)] = new byte[4];
            byte[] productName = new byte[1 + name.Length];
            productName[0] = (byte)name.Length;
            Encoding.ASCII.GetBytes(name).CopyTo(productName, 1);
            store[(110, 1, 107)] = productName;
            return store;
        }

        static void Background(ThreadStart work)
        {
            new Thread(work) { IsBackground = true }.Start();
        }

        void AnswerListIdentity()
        {
            try
            {
                while (true)
                {
                    IPEndPoint sender = null;
                    byte[] request = udp.Receive(ref sender);
                    if (request.Length < 24 || BitConverter.ToUInt16(request, 0) != 0x0063)
                    {
                        continue;
                    }
                    Console.WriteLine("ListIdentity from " + sender);
                    foreach (KeyValuePair<string, IPAddress> identity in identities)
                    {
                        byte[] reply = IdentityReply(request, identity.Key, identity.Value);
                        udp.Send(reply, reply.Length, sender);
                    }
                }
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
        }

        /// <summary>A ListIdentity reply holding one identity item, with zero vendor, type,
        /// product code, revision, status and serial number.</summary>
        static byte[] IdentityReply(byte[] request, string name, IPAddress address)
        {
            byte[] nameBytes = Encoding.ASCII.GetBytes(name);
            byte[] item = new byte[34 + nameBytes.Length];
            item[0] = 1;                                  // encapsulation protocol version
            item[3] = 2;                                  // sin_family, big-endian
            item[4] = Port >> 8;                          // sin_port, big-endian
            item[5] = Port & 0xFF;
            address.GetAddressBytes().CopyTo(item, 6);    // sin_addr, network order
            item[32] = (byte)nameBytes.Length;
            nameBytes.CopyTo(item, 33);

            byte[] data = new byte[6 + item.Length];
            data[0] = 1;                                  // item count
            data[2] = 0x0C;                               // identity item type
            BitConverter.GetBytes((ushort)item.Length).CopyTo(data, 4);
            item.CopyTo(data, 6);
            return Reply(request, 0, data);
        }

        /// <summary>A reply header like the request's (command, session, sender context) with
        /// the given status, followed by the data.</summary>
        static byte[] Reply(byte[] header, uint status, byte[] data)
        {
            byte[] reply = new byte[24 + data.Length];
            Array.Copy(header, reply, 24);
            BitConverter.GetBytes((ushort)data.Length).CopyTo(reply, 2);
            BitConverter.GetBytes(status).CopyTo(reply, 8);
            data.CopyTo(reply, 24);
            return reply;
        }

        void Accept(TcpListener listener, Dictionary<(int, int, int), byte[]> store)
        {
            try
            {
                while (true)
                {
                    TcpClient connection = listener.AcceptTcpClient();
                    lock (connections)
                    {
                        connections.Add(connection);
                    }
                    Background(() => Serve(connection, store));
                }
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
        }

        void Serve(TcpClient connection, Dictionary<(int, int, int), byte[]> store)
        {
            string device = ((IPEndPoint)connection.Client.LocalEndPoint).Address.ToString();
            try
            {
                NetworkStream stream = connection.GetStream();
                byte[] header = new byte[24];
                while (ReadFully(stream, header))
                {
                    byte[] data = new byte[BitConverter.ToUInt16(header, 2)];
                    ReadFully(stream, data);
                    byte[] reply;
                    switch (BitConverter.ToUInt16(header, 0))
                    {
                        case 0x0065:
                            BitConverter.GetBytes((uint)Interlocked.Increment(ref lastSession)).CopyTo(header, 4);
                            Console.WriteLine(device + ": RegisterSession " + BitConverter.ToUInt32(header, 4));
                            reply = Reply(header, 0, data);
                            break;
                        case 0x0066:
                            Console.WriteLine(device + ": UnRegisterSession " + BitConverter.ToUInt32(header, 4));
                            return;
                        case 0x006F:
                            reply = Reply(header, 0, SendRRData(device, store, data));
                            break;
                        default:
                            Console.WriteLine(device + ": unsupported command 0x" + BitConverter.ToUInt16(header, 0).ToString("X4"));
                            reply = Reply(header, 0x0001, new byte[0]);
                            break;
                    }
                    stream.Write(reply, 0, reply.Length);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                connection.Close();
                lock (connections)
                {
                    connections.Remove(connection);
                }
            }
        }

        /// <summary>
        /// Serves the explicit message in the unconnected data item and returns the reply's
        /// SendRRData data.
        /// </summary>
        static byte[] SendRRData(string device, Dictionary<(int, int, int), byte[]> store, byte[] data)
        {
            int position = 8;
            while (BitConverter.ToUInt16(data, position) != 0x00B2)
            {
                position += 4 + BitConverter.ToUInt16(data, position + 2);
            }
            int start = position + 4;
            byte[] message = new byte[BitConverter.ToUInt16(data, position + 2)];
            Array.Copy(data, start, message, 0, message.Length);

            byte service = message[0];
            int classId = 0, instanceId = 0, attributeId = 0;
            int pathEnd = 2 + 2 * message[1];
            for (int i = 2; i + 1 < pathEnd; i += 2)
            {
                switch (message[i])
                {
                    case 0x20: classId = message[i + 1]; break;
                    case 0x24: instanceId = message[i + 1]; break;
                    case 0x30: attributeId = message[i + 1]; break;
                }
            }
            var key = (classId, instanceId, attributeId);

            byte status = 0;
            byte[] value = new byte[0];
            if (service != 0x0E && service != 0x10)
            {
                status = 0x08;
            }
            else if (!store.ContainsKey(key))
            {
                status = 0x14;
            }
            else if (service == 0x0E)
            {
                value = store[key];
            }
            else
            {
                store[key] = new byte[message.Length - pathEnd];
                Array.Copy(message, pathEnd, store[key], 0, message.Length - pathEnd);
            }
            Console.WriteLine(device + ": " + (service == 0x0E ? "Get" : service == 0x10 ? "Set" : "service 0x" + service.ToString("X2"))
                + " class 0x" + classId.ToString("X2") + " instance " + instanceId + " attribute " + attributeId
                + " -> status 0x" + status.ToString("X2"));

            // Interface handle, timeout, item count 2, null address item, unconnected data item
            // with the reply: service | 0x80, reserved, general status, no additional status.
            byte[] reply = new byte[20 + value.Length];
            reply[6] = 2;
            reply[12] = 0xB2;
            BitConverter.GetBytes((ushort)(4 + value.Length)).CopyTo(reply, 14);
            reply[16] = (byte)(service | 0x80);
            reply[18] = status;
            value.CopyTo(reply, 20);
            return reply;
        }

        static bool ReadFully(NetworkStream stream, byte[] buffer)
        {
            int offset = 0;
            while (offset < buffer.Length)
            {
                int read = stream.Read(buffer, offset, buffer.Length - offset);
                if (read == 0)
                {
                    return false;
                }
                offset += read;
            }
            return true;
        }
    }
}
