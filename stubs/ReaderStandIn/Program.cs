// Stand-in for the reader device: runs ReaderDevice on --address (default 127.0.0.1) with the tags
// given as ANTENNA:EPCHEX[:TIDHEX] until the process is stopped.
using System;
using System.Threading;

namespace ReaderStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ReaderDevice device = new ReaderDevice();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--address")
                    device.Address = args[++i];
                else
                    device.Tags.Add(StandInTag.Parse(args[i]));
            }
            device.Start();
            Console.WriteLine("Reader stand-in on " + device.Address + ":" + ReaderDevice.CommandPort
                              + " (GPIO " + ReaderDevice.GpioPort + ") with " + device.Tags.Count + " tags");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
