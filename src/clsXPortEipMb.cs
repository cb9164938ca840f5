/*
 * Reads and writes device settings as EtherNet/IP attributes through an EEIPClient. Class 100
 * holds the bridge settings, 101 and 102 the input and output mappings, 110 the identity values
 * and 0xF5 one interface block. Every request made here goes to instance 1. Each Read method fills
 * one of five public configuration objects, and the matching Write method sends that same object
 * back, so callers read, edit the fields and then write. Read steps report any error as false, and
 * Write steps stop at the first failure. Work done before a failure is not undone: fields already
 * filled keep their new values, and attributes already sent stay changed on the device.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;
using Sres.Net.EEIP;

namespace ethernetipconfigtool
{
    class clsXPortEipMb
    {
        /// <summary>
        /// Supplied by the caller and used as given. No method here registers or ends a session on
        /// it.
        /// </summary>
        EEIPClient _eeipClient;

        /// <summary>
        /// The five objects are created once and reused. Each Read overwrites their fields in
        /// place, and each Write sends whatever they hold at that moment, which is zeros and
        /// defaults if no read came first.
        /// </summary>
        public clsBridgeConfiguration BridgeConfiguration = new clsBridgeConfiguration();
        public clsInputConfiguration InputConfiguration = new clsInputConfiguration();
        public clsOutputConfiguration OutputConfiguration = new clsOutputConfiguration();
        public clsIdentityConfiguration IdentityConfiguration = new clsIdentityConfiguration();
        public clsTcpIpConfiguration TcpIpConfiguration = new clsTcpIpConfiguration();

        //Constructor
        public clsXPortEipMb(EEIPClient eeipClient)
        {
            _eeipClient = eeipClient;
        }

        public Boolean ReadInputConfiguration()
        {
            // Slot i of Mapping is attribute i + 101, so slots 0 to 9 are attributes 101 to 110.
            // Attribute 100 holds the data size.
            int AssemblyClassID = 101;

            try
            {
                InputConfiguration.AssemblyDataSize = ReadByteAttribute(AssemblyClassID, 1, 100);

                for (int i = 0; i < 10; i++)
                {
                    // Each reply needs at least five bytes. A shorter reply throws inside the try,
                    // and the method returns false with the earlier slots already updated and the
                    // later ones unchanged.
                    byte[] data = _eeipClient.GetAttributeSingle(AssemblyClassID, 1, i + 101);
                    InputConfiguration.Mapping[i].FunctionCode = data[0];
                    // Bytes 1–2 and 3–4 are passed to ToUshort in the same order
                    // WriteInputConfiguration writes them, low byte first.
                    InputConfiguration.Mapping[i].StartAddress = EEIPClient.ToUshort(new byte[] { data[1], data[2] });
                    InputConfiguration.Mapping[i].Quantity = EEIPClient.ToUshort(new byte[] { data[3], data[4] });
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        public Boolean WriteInputConfiguration()
        {
            int AssemblyClassID = 101;

            // Each slot is sent as its own request. AssemblyDataSize is only read, never sent. On
            // the first failure the loop returns, so slots before it are already changed on the
            // device and later ones are not.
            for (int i = 0; i < 10; i++)
            {
                byte[] data = new byte[5];
                data[0] = InputConfiguration.Mapping[i].FunctionCode;
                // A StartAddress of 0x1234 becomes data[1] = 0x34 and data[2] = 0x12. Quantity is
                // split the same way into data[3] and data[4].
                data[1] = (byte)(InputConfiguration.Mapping[i].StartAddress & 0xFF);
                data[2] = (byte)(InputConfiguration.Mapping[i].StartAddress >> 8);
                data[3] = (byte)(InputConfiguration.Mapping[i].Quantity & 0xFF);
                data[4] = (byte)(InputConfiguration.Mapping[i].Quantity >> 8);
                try
                {
                    _eeipClient.SetAttributeSingle(AssemblyClassID, 1, i + 101, data);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        public Boolean ReadOutputConfiguration()
        {
            // Class 102 has the same layout as the input side: attribute 100 is the size and
            // attributes 101 to 110 hold the ten five-byte mappings.
            int AssemblyClassID = 102;

            try
            {
                OutputConfiguration.AssemblyDataSize = ReadByteAttribute(AssemblyClassID, 1, 100);

                for (int i = 0; i < 10; i++)
                {
                    byte[] data = _eeipClient.GetAttributeSingle(AssemblyClassID, 1, i + 101);
                    OutputConfiguration.Mapping[i].FunctionCode = data[0];
                    OutputConfiguration.Mapping[i].StartAddress = EEIPClient.ToUshort(new byte[] { data[1], data[2] });
                    OutputConfiguration.Mapping[i].Quantity = EEIPClient.ToUshort(new byte[] { data[3], data[4] });
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        public Boolean WriteOutputConfiguration()
        {
            // Output mappings go to class 102 with the same five-byte layout and the same
            // stop-at-first-failure rule as WriteInputConfiguration.
            int AssemblyClassID = 102;

            for (int i = 0; i < 10; i++)
            {
                byte[] data = new byte[5];
                data[0] = OutputConfiguration.Mapping[i].FunctionCode;
                data[1] = (byte)(OutputConfiguration.Mapping[i].StartAddress & 0xFF);
                data[2] = (byte)(OutputConfiguration.Mapping[i].StartAddress >> 8);
                data[3] = (byte)(OutputConfiguration.Mapping[i].Quantity & 0xFF);
                data[4] = (byte)(OutputConfiguration.Mapping[i].Quantity >> 8);
                try
                {
                    _eeipClient.SetAttributeSingle(AssemblyClassID, 1, i + 101, data);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        public Boolean ReadBridgeConfiguration()
        {
            int BridgeClassID = 100;

            
            // The counter walks attributes 100 to 122, one per field, so the order of the lines
            // below is the attribute map. Inserting or moving a line shifts the attribute number
            // of every later field.
            int counter = 100;

            try
            {
                BridgeConfiguration.ModbusStatus = ReadUShortAttribute(BridgeClassID, 1, counter++);
                // Attribute 101 is read as four bytes through ToUint. Every other field here is
                // one or two bytes.
                BridgeConfiguration.ModbusExtendedStatus = ReadUIntAttribute(BridgeClassID, 1, counter++);
                BridgeConfiguration.ModbusType = ReadByteAttribute(BridgeClassID, 1, counter++);
                BridgeConfiguration.ModbusSlaveAddress = ReadByteAttribute(BridgeClassID, 1, counter++);
                BridgeConfiguration.ModbusBaudRate = ReadByteAttribute(BridgeClassID, 1, counter++);
                BridgeConfiguration.ModbusDataBits = ReadByteAttribute( BridgeClassID, 1, counter++);
                BridgeConfiguration.ModbusStopBits = ReadByteAttribute(BridgeClassID, 1, counter++);
                BridgeConfiguration.ModbusParity = ReadByteAttribute(BridgeClassID, 1, counter++);
                BridgeConfiguration.ActivelyScanSlave = ReadByteAttribute(BridgeClassID, 1, counter++);
                BridgeConfiguration.ModbusClientRunIdleMode = ReadByteAttribute(BridgeClassID, 1, counter++);
                BridgeConfiguration.BootPEnabled = ReadByteAttribute(BridgeClassID, 1, counter++);
                
                BridgeConfiguration.EipNetworkStatusRegister = ReadUShortAttribute(BridgeClassID, 1, counter++);
                BridgeConfiguration.EipModuleStatusRegister = ReadUShortAttribute(BridgeClassID, 1, counter++);
                BridgeConfiguration.ConfigurationLockDefaultOnPowerUp = ReadByteAttribute(BridgeClassID, 1, counter++);
                BridgeConfiguration.RestoreFactoryDefaults = ReadByteAttribute(BridgeClassID, 1, counter++);
                
                BridgeConfiguration.IPAddressRegisters = ReadUShortAttribute(BridgeClassID, 1, counter++);
                BridgeConfiguration.SubnetMaskRegisters = ReadUShortAttribute(BridgeClassID, 1, counter++);
                BridgeConfiguration.GatewayRegisters = ReadUShortAttribute(BridgeClassID, 1, counter++);
                BridgeConfiguration.MacAddressRegisters = ReadUShortAttribute(BridgeClassID, 1, counter++);

                BridgeConfiguration.ModbusMasterInterscanDelay = ReadUShortAttribute(BridgeClassID, 1, counter++);
                BridgeConfiguration.ModbusMasterIntermessageIdleTime = ReadUShortAttribute(BridgeClassID, 1, counter++);
                BridgeConfiguration.ModbusMasterOutputHeartbeat = ReadUShortAttribute(BridgeClassID, 1, counter++);
                BridgeConfiguration.ModbusMasterNsMsLedHeartbeat = ReadUShortAttribute(BridgeClassID, 1, counter++);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public Boolean WriteBridgeConfiguration()
        {
            int BridgeClassID = 100;

            // These attribute numbers are literals and must agree with the counter order in
            // ReadBridgeConfiguration. The status values at 100 and 101 are only read. Each helper
            // catches its own error, so the chain stops at the first failed write and the writes
            // before it stay applied.
            Boolean success = WriteByteAttribute(BridgeClassID, 1, 102, BridgeConfiguration.ModbusType);
            if (success) success = WriteByteAttribute(BridgeClassID, 1, 103, BridgeConfiguration.ModbusSlaveAddress);
            if (success) success = WriteByteAttribute(BridgeClassID, 1, 104, BridgeConfiguration.ModbusBaudRate);
            if (success) success = WriteByteAttribute(BridgeClassID, 1, 105, BridgeConfiguration.ModbusDataBits);
            if (success) success = WriteByteAttribute(BridgeClassID, 1, 107, BridgeConfiguration.ModbusParity);
            if (success) success = WriteByteAttribute(BridgeClassID, 1, 108, BridgeConfiguration.ActivelyScanSlave);
            if (success) success = WriteByteAttribute(BridgeClassID, 1, 109, BridgeConfiguration.ModbusClientRunIdleMode);
            if (success) success = WriteByteAttribute(BridgeClassID, 1, 110, BridgeConfiguration.BootPEnabled);
            if (success) success = WriteUShortAttribute(BridgeClassID, 1, 111, BridgeConfiguration.EipNetworkStatusRegister);
            if (success) success = WriteUShortAttribute(BridgeClassID, 1, 112, BridgeConfiguration.EipModuleStatusRegister);
            if (success) success = WriteByteAttribute(BridgeClassID, 1, 113, BridgeConfiguration.ConfigurationLockDefaultOnPowerUp);
            if (success) success = WriteByteAttribute(BridgeClassID, 1, 114, BridgeConfiguration.RestoreFactoryDefaults);
            if (success) success = WriteUShortAttribute(BridgeClassID, 1, 115, BridgeConfiguration.IPAddressRegisters);
            if (success) success = WriteUShortAttribute(BridgeClassID, 1, 116, BridgeConfiguration.SubnetMaskRegisters);
            if (success) success = WriteUShortAttribute(BridgeClassID, 1, 117, BridgeConfiguration.GatewayRegisters);
            if (success) success = WriteUShortAttribute(BridgeClassID, 1, 118, BridgeConfiguration.MacAddressRegisters);
            if (success) success = WriteUShortAttribute(BridgeClassID, 1, 119, BridgeConfiguration.ModbusMasterInterscanDelay);
            if (success) success = WriteUShortAttribute(BridgeClassID, 1, 120, BridgeConfiguration.ModbusMasterIntermessageIdleTime);
            if (success) success = WriteUShortAttribute(BridgeClassID, 1, 121, BridgeConfiguration.ModbusMasterOutputHeartbeat);
            if (success) success = WriteUShortAttribute(BridgeClassID, 1, 122, BridgeConfiguration.ModbusMasterNsMsLedHeartbeat);
            
            return success;
        }

        public Boolean ReadIdentityConfiguration()
        {
            int IdentityClassID = 110;

            try
            {
                // Attributes 100 to 104 are read in order. The counter then jumps to 106, so
                // attribute 105 is neither read nor written here.
                int counter = 100;
                // The first six reply bytes become the MAC. A reply shorter than six bytes throws,
                // and the method returns false.
                byte[] data = _eeipClient.GetAttributeSingle(IdentityClassID, 1, counter++);
                IdentityConfiguration.CustomMac[0] = data[0];
                IdentityConfiguration.CustomMac[1] = data[1];
                IdentityConfiguration.CustomMac[2] = data[2];
                IdentityConfiguration.CustomMac[3] = data[3];
                IdentityConfiguration.CustomMac[4] = data[4];
                IdentityConfiguration.CustomMac[5] = data[5];

                IdentityConfiguration.VendorID = ReadUShortAttribute(IdentityClassID, 1, counter++);
                IdentityConfiguration.DeviceType = ReadUShortAttribute(IdentityClassID, 1, counter++);
                IdentityConfiguration.ProductCode = ReadUShortAttribute(IdentityClassID, 1, counter++);
                data = _eeipClient.GetAttributeSingle(IdentityClassID, 1, counter++);
                IdentityConfiguration.ProductRevision[0] = data[0];
                IdentityConfiguration.ProductRevision[1] = data[1];
                counter = 106;
                IdentityConfiguration.SerialNumber = ReadUIntAttribute(IdentityClassID, 1, counter++);

                data = _eeipClient.GetAttributeSingle(IdentityClassID, 1, counter++);
                IdentityConfiguration.ProductName = "";
                // data[0] is the name length and the characters start at data[1]. Convert.ToChar
                // maps each byte to the char with that code. If the reply is shorter than its
                // length byte says, the loop throws and the name is left partly built.
                for (int i = 1; i <= data[0]; i++)
                {
                    IdentityConfiguration.ProductName += Convert.ToChar(data[i]);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        public Boolean WriteIdentityConfiguration()
        {
            int IdentityClassID = 110;

            // Only vendor, device type, product code, serial number and name are written. The
            // custom MAC and the product revision are read but never sent back. Before a name is
            // read or set, nothing is sent and the method returns false.
            Boolean success = IdentityConfiguration.ProductName != null;
            if (success) success = WriteUShortAttribute(IdentityClassID, 1, 101, IdentityConfiguration.VendorID);
            if (success) success = WriteUShortAttribute(IdentityClassID, 1, 102, IdentityConfiguration.DeviceType);
            if (success) success = WriteUShortAttribute(IdentityClassID, 1, 103, IdentityConfiguration.ProductCode);
            if (success) success = WriteUIntAttribute(IdentityClassID, 1, 106, IdentityConfiguration.SerialNumber);

            if (success)
            {
                byte[] data;
                // The name is cut to 32 characters and a length byte is put in front. "ABC"
                // becomes 3, 0x41, 0x42, 0x43, and 33 bytes is the largest that is sent.
                int length = IdentityConfiguration.ProductName.Length;
                if (length > 32) length = 32;
                data = new byte[length + 1];
                data[0] = (byte)length;
                for(int i=1;i<=length;i++)
                {
                    // The cast keeps only the low byte of each char, so a character above code 255
                    // is sent as its low byte. An empty name sends the single byte 0.
                    data[i] = (byte)IdentityConfiguration.ProductName[i - 1];
                }
                // Unlike the helper calls above, this send is made directly, so its own try is
                // needed to turn a failure into false.
                try
                {
                    _eeipClient.SetAttributeSingle(IdentityClassID, 1, 107, data);
                }
                catch
                {
                    return false;
                }
            }

            return success;
        }

        public Boolean ReadTcpIpConfiguration()
        {
            int TcpIpClassID = 0xF5;


            int counter = 5;

            try
            {
                byte[] data = _eeipClient.GetAttributeSingle(TcpIpClassID, 1, counter++);
                // The reply array replaces InterfaceConfig whole, so its length follows the device
                // rather than the default of 22.
                TcpIpConfiguration.InterfaceConfig = data;
            }
            catch
            {
                return false;
            }

            return true;
        }

        public Boolean WriteTcpIpConfiguration()
        {
            int TcpIpClassID = 0xF5;

            int counter = 5;

            try
            {
                // The array is sent unchanged at whatever length it has, so a value from
                // ReadTcpIpConfiguration goes back byte for byte.
                _eeipClient.SetAttributeSingle(TcpIpClassID, 1, counter, TcpIpConfiguration.InterfaceConfig);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each Write*Attribute helper catches any error and returns false, which lets callers
        /// chain them with if (success) without a try of their own.
        /// </summary>
        public Boolean WriteByteAttribute(int ClassID, int InstanceID, int AttributeID, byte AttributeValue)
        {
            byte[] data;

            try
            {
                data = new byte[1];
                data[0] = AttributeValue;
                _eeipClient.SetAttributeSingle(ClassID, InstanceID, AttributeID, data);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public Boolean WriteUShortAttribute(int ClassID, int InstanceID, int AttributeID, ushort AttributeValue)
        {
            byte[] data;

            try
            {
                data = new byte[2];
                // Low byte first: 0x1234 is sent as 0x34, 0x12.
                data[0] = (byte)(AttributeValue & 0xFF);
                data[1] = (byte)(AttributeValue >> 8);
                _eeipClient.SetAttributeSingle(ClassID, InstanceID, AttributeID, data);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public Boolean WriteUIntAttribute(int ClassID, int InstanceID, int AttributeID, uint AttributeValue)
        {
            byte[] data;

            try
            {
                // Low byte first across all four bytes: 0x12345678 is sent as 0x78, 0x56, 0x34,
                // 0x12.
                data = new byte[4];
                data[0] = (byte)(AttributeValue & 0xFF);
                data[1] = (byte)((AttributeValue >> 8) & 0xFF);
                data[2] = (byte)((AttributeValue >> 16) & 0xFF);
                data[3] = (byte)((AttributeValue >> 24) & 0xFF);
                _eeipClient.SetAttributeSingle(ClassID, InstanceID, AttributeID, data);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The Read*Attribute helpers do not catch. A failed request or an empty reply throws to
        /// the caller, which is why each Read*Configuration method wraps them in a try. Here any
        /// reply bytes after the first are ignored.
        /// </summary>
        public byte ReadByteAttribute(int ClassID, int InstanceID, int AttributeID)
        {
            byte[] data = _eeipClient.GetAttributeSingle(ClassID, InstanceID, AttributeID);
            return data[0];
        }

        public ushort ReadUShortAttribute(int ClassID, int InstanceID, int AttributeID)
        {
            byte[] data = _eeipClient.GetAttributeSingle(ClassID, InstanceID, AttributeID);
            return EEIPClient.ToUshort(data);
        }

        public uint ReadUIntAttribute(int ClassID, int InstanceID, int AttributeID)
        {
            byte[] data = _eeipClient.GetAttributeSingle(ClassID, InstanceID, AttributeID);
            return EEIPClient.ToUint(data);
        }
    }

    /// <summary>
    /// Plain field holder filled by ReadBridgeConfiguration. Each field's size matches how its
    /// attribute is read and written there: one, two or four bytes.
    /// </summary>
    class clsBridgeConfiguration
    {
        public ushort ModbusStatus;
        public UInt32 ModbusExtendedStatus;
        public byte ModbusType;
        public byte ModbusSlaveAddress;
        public byte ModbusBaudRate;
        public byte ModbusDataBits;
        public byte ModbusStopBits;
        public byte ModbusParity;
        public byte ActivelyScanSlave;
        public byte ModbusClientRunIdleMode;
        public byte BootPEnabled;
        public ushort EipNetworkStatusRegister;
        public ushort EipModuleStatusRegister;
        public byte ConfigurationLockDefaultOnPowerUp;
        public byte RestoreFactoryDefaults;
        public ushort IPAddressRegisters;
        public ushort SubnetMaskRegisters;
        public ushort GatewayRegisters;
        public ushort MacAddressRegisters;
        public ushort ModbusMasterInterscanDelay;
        public ushort ModbusMasterIntermessageIdleTime;
        public ushort ModbusMasterOutputHeartbeat;
        public ushort ModbusMasterNsMsLedHeartbeat;

    }

    class clsInputConfiguration
    {
        public UInt16 AssemblyDataSize;
        /// <summary>
        /// Exactly ten slots, matching the loops in the read and write methods that index 0 to 9.
        /// </summary>
        public clsMapping[] Mapping = new clsMapping[10];

        //Constructor
        public clsInputConfiguration()
        {
            //Create mappings
            for (int i = 0; i < 10;i++ )
            {
                // Every slot gets an object up front, so those methods can assign fields without
                // null checks.
                Mapping[i] = new clsMapping();
            }
        }
    }

    class clsOutputConfiguration
    {
        public UInt16 AssemblyDataSize;
        public clsMapping[] Mapping = new clsMapping[10];

        //Constructor
        public clsOutputConfiguration()
        {
            //Create mappings
            for (int i = 0; i < 10; i++)
            {
                Mapping[i] = new clsMapping();
            }
        }
    }

    class clsIdentityConfiguration
    {
        //Class attributes
        public UInt16 VendorID;
        public UInt16 DeviceType;
        public UInt16 ProductCode;
        /// <summary>
        /// The two bytes read from attribute 104.
        /// </summary>
        public byte[] ProductRevision = new byte[2];
        public UInt32 SerialNumber;
        /// <summary>
        /// Built character by character from the length-prefixed reply of attribute 107.
        /// </summary>
        public string ProductName;
        /// <summary>
        /// The first six bytes of the reply from attribute 100.
        /// </summary>
        public byte[] CustomMac = new byte[6];
    }

    class clsTcpIpConfiguration
    {
        //Class attributes
        public byte[] InterfaceConfig = new byte[22];
    }

    /// <summary>
    /// One mapping slot, carried as five bytes: the function code, then the start address and the
    /// quantity, each low byte first.
    /// </summary>
    class clsMapping
    {
        public byte FunctionCode;
        public UInt16 StartAddress;
        public UInt16 Quantity;
    }
}
