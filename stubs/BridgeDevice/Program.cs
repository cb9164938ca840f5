// Stand-in for the Modbus bridge devices, not a device: serves one or more of them on loopback
// until it is stopped. Arguments: one name@address a device, such as "Bridge A@127.0.0.2".
using System;
using System.Threading;

namespace BridgeDevice
{
    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: BridgeDevice.exe name@address [name@address ...]");
                Environment.Exit(2);
            }
            new Devices(args);
            Console.WriteLine("Serving " + string.Join(", ", args) + " on port 44818; Ctrl+C stops.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
