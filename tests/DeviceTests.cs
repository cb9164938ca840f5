using System;
using System.Reflection;
using System.Text;
using BridgeDevice;
using ethernetipconfigtool;
using Sres.Net.EEIP;
using Xunit;

namespace tests
{
    public class DeviceTests
    {
        /// <summary>Runs the steps on a client registered with a stand-in device.</summary>
        static void WithDevice(Action<EEIPClient> steps)
        {
            using (new Devices("Bridge A@127.0.0.2"))
            {
                EEIPClient client = new EEIPClient();
                client.RegisterSession("127.0.0.2");
                steps(client);
                client.UnRegisterSession();
            }
        }

        static void AssertSameFields(object expected, object actual)
        {
            foreach (FieldInfo field in expected.GetType().GetFields())
            {
                Assert.Equal(field.GetValue(expected), field.GetValue(actual));
            }
        }

        static void FillMappings(clsMapping[] mappings)
        {
            for (int i = 0; i < mappings.Length; i++)
            {
                mappings[i].FunctionCode = (byte)(i + 1);
                mappings[i].StartAddress = (ushort)(0x1000 + 0x0101 * i);
                mappings[i].Quantity = (ushort)(0x0100 + i);
            }
        }

        static void AssertSameMappings(clsMapping[] expected, clsMapping[] actual)
        {
            for (int i = 0; i < expected.Length; i++)
            {
                AssertSameFields(expected[i], actual[i]);
            }
        }

        [Fact]
        public void BridgeConfigurationWrittenIsReadBack()
        {
            WithDevice(client =>
            {
                clsXPortEipMb written = new clsXPortEipMb(client);
                // A value of its own in every field that Write sends; the others stay 0 as on the device.
                int n = 1;
                foreach (FieldInfo field in typeof(clsBridgeConfiguration).GetFields())
                {
                    if (field.Name != "ModbusStatus" && field.Name != "ModbusExtendedStatus" && field.Name != "ModbusStopBits")
                    {
                        field.SetValue(written.BridgeConfiguration, field.FieldType == typeof(byte) ? (object)(byte)n : (ushort)(0x0101 * n));
                    }
                    n++;
                }
                Assert.True(written.WriteBridgeConfiguration());

                clsXPortEipMb read = new clsXPortEipMb(client);
                Assert.True(read.ReadBridgeConfiguration());
                AssertSameFields(written.BridgeConfiguration, read.BridgeConfiguration);
            });
        }

        [Fact]
        public void InputConfigurationWrittenIsReadBack()
        {
            WithDevice(client =>
            {
                clsXPortEipMb written = new clsXPortEipMb(client);
                FillMappings(written.InputConfiguration.Mapping);
                Assert.True(written.WriteInputConfiguration());

                clsXPortEipMb read = new clsXPortEipMb(client);
                Assert.True(read.ReadInputConfiguration());
                AssertSameMappings(written.InputConfiguration.Mapping, read.InputConfiguration.Mapping);
            });
        }

        [Fact]
        public void OutputConfigurationWrittenIsReadBack()
        {
            WithDevice(client =>
            {
                clsXPortEipMb written = new clsXPortEipMb(client);
                FillMappings(written.OutputConfiguration.Mapping);
                Assert.True(written.WriteOutputConfiguration());

                clsXPortEipMb read = new clsXPortEipMb(client);
                Assert.True(read.ReadOutputConfiguration());
                AssertSameMappings(written.OutputConfiguration.Mapping, read.OutputConfiguration.Mapping);
            });
        }

        [Fact]
        public void IdentityConfigurationWrittenIsReadBack()
        {
            WithDevice(client =>
            {
                clsXPortEipMb written = new clsXPortEipMb(client);
                written.IdentityConfiguration.VendorID = 0x1234;
                written.IdentityConfiguration.DeviceType = 0x0C01;
                written.IdentityConfiguration.ProductCode = 0x0203;
                written.IdentityConfiguration.SerialNumber = 0x12345678;
                written.IdentityConfiguration.ProductName = "Bridge Z";
                Assert.True(written.WriteIdentityConfiguration());

                clsXPortEipMb read = new clsXPortEipMb(client);
                Assert.True(read.ReadIdentityConfiguration());
                AssertSameFields(written.IdentityConfiguration, read.IdentityConfiguration);
            });
        }

        [Fact]
        public void WritesSendTheLowByteFirst()
        {
            WithDevice(client =>
            {
                clsXPortEipMb device = new clsXPortEipMb(client);
                Assert.True(device.WriteUShortAttribute(100, 1, 111, 0x1234));
                Assert.Equal(new byte[] { 0x34, 0x12 }, client.GetAttributeSingle(100, 1, 111));
                Assert.True(device.WriteUIntAttribute(110, 1, 106, 0x12345678));
                Assert.Equal(new byte[] { 0x78, 0x56, 0x34, 0x12 }, client.GetAttributeSingle(110, 1, 106));

                device.InputConfiguration.Mapping[0].FunctionCode = 3;
                device.InputConfiguration.Mapping[0].StartAddress = 0x1234;
                device.InputConfiguration.Mapping[0].Quantity = 10;
                Assert.True(device.WriteInputConfiguration());
                Assert.Equal(new byte[] { 3, 0x34, 0x12, 0x0A, 0x00 }, client.GetAttributeSingle(101, 1, 101));
            });
        }

        [Fact]
        public void IdentityNameIsSentAfterItsLengthAndCutAt32Characters()
        {
            WithDevice(client =>
            {
                clsXPortEipMb device = new clsXPortEipMb(client);
                device.IdentityConfiguration.ProductName = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
                Assert.True(device.WriteIdentityConfiguration());

                byte[] name = client.GetAttributeSingle(110, 1, 107);
                Assert.Equal(33, name.Length);
                Assert.Equal(32, name[0]);
                Assert.Equal("ABCDEFGHIJKLMNOPQRSTUVWXYZ012345", Encoding.ASCII.GetString(name, 1, 32));
            });
        }

        [Fact]
        public void RefusedReadsAndWritesReturnFalse()
        {
            WithDevice(client =>
            {
                // A name length byte larger than the characters after it.
                client.SetAttributeSingle(110, 1, 107, new byte[] { 5, (byte)'A', (byte)'B' });
                Assert.False(new clsXPortEipMb(client).ReadIdentityConfiguration());

                // An attribute that the device doesn't hold.
                Assert.False(new clsXPortEipMb(client).WriteByteAttribute(100, 1, 123, 1));

                // An identity write before any read: the name is still null, and nothing is sent.
                byte[] vendor = client.GetAttributeSingle(110, 1, 101);
                clsXPortEipMb unread = new clsXPortEipMb(client);
                unread.IdentityConfiguration.VendorID = 0x1234;
                Assert.False(unread.WriteIdentityConfiguration());
                Assert.Equal(vendor, client.GetAttributeSingle(110, 1, 101));
            });
        }
    }
}
