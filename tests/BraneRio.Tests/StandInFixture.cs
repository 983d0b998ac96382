using System;
using System.Threading.Tasks;
using ReaderStandIn;

namespace BraneRio.Tests
{
    /// <summary>
    /// Starts the reader stand-in on 127.0.0.1 for each test and gives a reader made by
    /// SReader.Create, connected, as a caller uses it.
    /// </summary>
    public abstract class StandInFixture : IDisposable
    {
        protected readonly ReaderDevice device = new ReaderDevice();
        protected SReader reader;

        protected StandInFixture()
        {
            device.Start();
            reader = SReader.Create("tcp://127.0.0.1");
            reader.Connect();
        }

        public void Dispose()
        {
            // A ShutDown that hangs holds the reader's lock; the test has failed already.
            Task.Run(() => reader.ShutDown()).Wait(5000);
            device.Stop();
        }

        internal static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                System.Threading.Thread.Sleep(20);
        }

        internal static void Refused(string message, Action call)
        {
            Xunit.Assert.Equal(message, Xunit.Assert.Throws<ReaderCommException>(call).Message);
        }
    }
}
