using System;
using System.Collections.Generic;

namespace BraneRio
{
    /// <summary>
    /// Base for reader implementations, which are normally obtained from Create by URI scheme.
    /// Dispose is empty here, so disposing a reader does not close its connection; call ShutDown
    /// for that.
    /// </summary>
    public abstract class SReader : IDisposable
    {
        #region Static Constructor Dispatch

        /// <summary>
        /// Delegation：static SReader Create(string uriString) 
        /// </summary>
        /// <param name="uriString"></param>
        /// <returns></returns>
        public delegate SReader ReaderFactory(string uriString);

        /// <summary>
        /// Static and shared by every reader in the process. It starts empty and is filled on the
        /// first Create call, not when the type loads.
        /// </summary>
        private static Dictionary<string, ReaderFactory> ReaderFactoryDispatchTable =
            new Dictionary<string, ReaderFactory>();

        /// <summary>
        /// Constructor:If you use this Method,All Scheme Reader is Registered
        /// </summary>
        /// <param name="uriString"></param>
        /// <returns>SReader</returns>
        public static SReader Create(string uriString)
        {
            Uri uri;
            SReader r=null;
           
            // Converting UriFormatException lets callers catch one exception type for a bad
            // address. A null string throws ArgumentNullException instead, which is not converted
            // here.
            try
            {
                uri = new Uri(uriString);
            }
            catch (UriFormatException uriException)
            {
                // Only the message text is carried into ReaderException.
                throw new ReaderException(uriException.Message);
            }

            String uriScheme = uri.Scheme;
            if (uriScheme == null)
            {
                throw new ReaderException("Blank URI scheme");
            }

            // Both schemes are registered together, under the lock, so an empty table is the only
            // sign that registration has not happened yet.
            lock (ReaderFactoryDispatchTable)
            {
                if (ReaderFactoryDispatchTable.Count == 0)
                {
                    // Scheme "sld" goes to the native serial factory and "tcp" to the TCP factory.
                    // Any other scheme has no entry.
                    ReaderFactoryDispatchTable.Add("sld", SerialTransportNative.CreatSerialReader);
                    ReaderFactoryDispatchTable.Add("tcp",SerialTransportTCP.CreateSerialReader);
                }
            }

            // The factory gets the full original string, not the parsed Uri, so it must parse the
            // address itself.
            if (ReaderFactoryDispatchTable.ContainsKey(uriScheme))
                r=ReaderFactoryDispatchTable[uriScheme](uriString);
            // An unknown scheme returns null rather than throwing, so callers must check the
            // result before use.
            return r;
        }
        #endregion Static Constructor Dispatch

        #region Handle Event
        /// <summary>
        /// OnlyHandle Component Remove
        /// </summary>
        protected void handlerRemove()
        {
            // Only TagRead, ReadException and GpioStatus are cleared. Log, Transport and
            // SException subscribers stay attached.
            this.TagRead = null;
            this.ReadException = null;
            this.GpioStatus = null;
        }
        #endregion Event
        #region Handle Event Lanch
        /// <summary>
        /// the tag read event is raised
        /// </summary>
        /// <param name="tagData"></param>
        protected void OnTagRead(TagData tagData)
        {
            // With no subscribers the raise is skipped, so raising events before anyone attaches
            // does nothing.
            if (this.TagRead != null)
                TagRead(this,new TagReadDataEventArgs( tagData));
        }
        /// <summary>
        /// the readException event is raised
        /// </summary>
        /// <param name="exception"></param>
        protected void OnReadException(ReaderException exception)
        {
            if (this.ReadException != null)
                ReadException(this,new ReaderExceptionEventArgs( exception));
        }
        /// <summary>
        /// the GpioStatus event is raised
        /// </summary>
        /// <param name="pin"></param>
        protected void OnReadGpio(Gpio_Pin pin)
        {
            if (this.GpioStatus != null)
                GpioStatus(this, new GpioStatusEventArgs(pin));
        }
        /// <summary>
        ///  the transport event raised
        /// </summary>
        /// <param name="tx"></param>
        /// <param name="data"></param>
        /// <param name="timeout"></param>
        protected void OnTransport(bool tx, byte[] data, int timeout)
        {
            // The data array goes to the event args as the same reference, so a handler that
            // changes it also changes the caller's buffer.
            if (this.Transport != null)
                Transport(this, new TransportListenerEventArgs(tx, data, timeout));
        }
        #endregion

        #region Log Event
        /// <summary>
        /// /Add logInformation output
        /// </summary>
        /// <param name="message">Information</param>
        public delegate void LogHandler(string message);
        /// <summary>
        /// /Add logInformation output
        /// </summary>
        public event LogHandler Log;
        /// <summary>
        /// /Add logInformation output
        /// </summary>
        /// <param name="message">Information</param>
        protected void OnLog(string message)
        {
            // Log uses its own delegate that takes only the message, without a sender, unlike the
            // EventHandler events.
            if (Log != null)
            {
                Log(message);
            }
        }
        #endregion

        #region Implemetation
        /// <summary>
        /// Left empty: no connection or subscriber is released when a reader is disposed.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion
        #region Connection
        /// <summary>
        /// Connect to the reader
        /// </summary>
        public abstract void Connect();

        /// <summary>
        /// Disconnect from the reader
        /// </summary>
        public abstract void ShutDown();
        #endregion
        #region SetMethod
        /// <summary>
        /// Set Antenna Reagion
        /// </summary>
        /// <param name="region">Area:PRC 840 - 845 MHz:0 PRC 920 - 925 MHz:1 PRC 840 - 845 / 920 - 925 MHz&#xD;&#xA;:2 FCC 902-928 MHz:3 ETSI 865 - 868 MHz:4 TW 923.5 - &#xD;&#xA;925.5 MHz:6 ID 923 - 925 MHz:7 RUS 866 -868 MHz:8</param>
        public abstract void SetRegion(Region region);

        /// <summary>
        /// Set For Gen2Protocol
        /// </summary>
        /// <param name="protocol">Protocol Information</param>
        public abstract void SetProfile(Gen2.Protocol protocol);

        /// <summary>
        /// Set IP Information
        /// </summary>
        /// <param name="info">the Ip_Info that you want to set</param>
        public abstract void SetIP(Ip_Info info);

        /// <summary>
        /// Set Power
        /// </summary>
        /// <param name="antPower">Power Values</param>
        public abstract void SetPortReadPower(int[] antPower);

        /// <summary>
        /// Set Inventory BaudRate
        /// </summary>
        /// <param name="rate">BaudRate 9600,19200,43000,57600,115200 </param>
        public abstract void SetRate(int rate);
        /// <summary>
        /// Set Buzzer
        /// </summary>
        /// <param name="value">true:Open Buzzer,false:Close Buzzerf</param>
        public abstract void SetBuzzer(bool value);

        /// <summary>
        /// Set ScanTime(ms)
        /// </summary>
        /// <param name="time">Inventory ScanTime bettewn (30~5000)ms</param>
        public abstract void SetScanTime(int time);

        #endregion End SetMethod

        #region Antenna Info
        /// <summary>
        /// CheckAntLossTest DBbetter
        /// </summary>
        public abstract int[] CheckAntReturnLoss();
        /// <summary>
        /// Select Your Antenna
        /// </summary>
        /// <param name="ant"></param>
        public abstract void openRFID(int ant);
        #endregion

        #region GetInformation
        /// <summary>
        /// GetReader Information
        /// </summary>
        /// <returns></returns>
        public abstract ReaderInfo GetReaderInfo();

        /// <summary>
        /// get Gen2 information
        /// </summary>
        /// <returns></returns>
        public abstract Gen2.Protocol GetProfile();
        /// <summary>
        /// Get Ip INformation
        /// </summary>
        /// <returns>Ip information</returns>
        public abstract Ip_Info GetIp();
        /// <summary>
        /// Get Power 
        /// </summary>
        /// <returns></returns>
        public abstract int[] GetPortReadPower();
        /// <summary>
        /// Get Timeout
        /// </summary>
        /// <returns></returns>
        public abstract int GetScanTime();
        #endregion

        #region Commond
        /// <summary>
        /// Query Tag
        /// </summary>
        /// <param name="ant">Select Ant</param>
        /// <param name="filter">Select a filter</param>
        public abstract void Inventry(int ant, Gen2.Select filter);
        /// <summary>
        /// Close Inventory
        /// </summary>
        public abstract void Inventry_stop();

        /// <summary>
        /// Embed Other Commond
        /// </summary>
        /// <param name="ant">Ant</param>
        /// <param name="embed">Embed Tag Commond like ReadTag</param>
        /// <param name="filter">Mask</param>
        public abstract void Inventry_mix(int ant,Gen2.EmbedTagOp embed,Gen2.Select filter);

        /// <summary>
        /// Read SingleTag
        /// </summary>
        /// <param name="ant">Antenna</param>
        /// <param name="readData">Read Options</param>
        /// <param name="filter">Mask</param>
        /// <returns></returns>
        public abstract byte[] ReadSingleTag(int ant, Gen2.ReadData readData, Gen2.Select filter); 
        /// <summary>
        /// Write Memory
        /// </summary>
        /// <param name="ant">Antenna</param>
        /// <param name="writeData">Write Options</param>
        /// <param name="filter">Mask</param>
        public abstract void WriteMemory(int ant, Gen2.WriteData writeData, Gen2.Select filter);
        /// <summary>
        /// Destory Tag
        /// </summary>
        /// <param name="ant">Antenna</param>
        /// <param name="killPassword">Destory Pass</param>
        /// <param name="filter">Mask</param>
        public abstract void KillTag(int ant, int killPassword, Gen2.Select filter);
        /// <summary>
        /// Lock Tag
        /// </summary>
        /// <param name="ant">Antenna</param>
        /// <param name="bank">Gen2.LockBank is an enumeration contains the memory bank</param>
        /// <param name="action">Gen2.lockType is an enumeration contains the Command function.</param>
        /// <param name="accessPassword"></param>
        /// <param name="filter">Mask</param>
        public abstract void LockTag(int ant, Gen2.LockBank bank, Gen2.LockType action, int accessPassword,
                            Gen2.Select filter);
        /// <summary>
        /// Set Gpio By Your Hand
        /// </summary>
        /// <param name="id">GPIO Port ID</param>
        /// <param name="high">0 or 1, means low or high</param>
        /// <param name="time">Time in delay before output</param>
        public abstract void SetGPO(int id, int high, int time);
        #endregion
        #region GPIO Signal Listener
        /// <summary>
        /// Open Your Gpio
        /// </summary>
        public abstract void Gpi_Listeners_start();

        /// <summary>
        /// Close Your Gpio
        /// </summary>
        public abstract void Gpi_Listeners_stop();
       
        #endregion
        #region firmware upgrade
        /// <summary>
        /// Update Reader 
        /// </summary>
        /// <param name="firmwarePath">bin file path</param>
        public abstract void FirmWare_Update(String firmwarePath);
        #endregion
        #region Event
        /// <summary>
        /// Add the new tag read Event
        /// </summary>
        public event EventHandler<TagReadDataEventArgs> TagRead;
        /// <summary>
        /// Add the ReadException Event
        /// </summary>
        public event EventHandler<ReaderExceptionEventArgs> ReadException;

        /// <summary>
        /// Add the Transport Event
        /// </summary>
        public event EventHandler<TransportListenerEventArgs> Transport;
        /// <summary>
        /// Add the SException Event
        /// </summary>
        public event EventHandler<TagReadDataEventArgs> SException;
        /// <summary>
        /// Add the GpioStatus Event
        /// </summary>
        public event EventHandler<GpioStatusEventArgs> GpioStatus;
        #endregion
        #region Public Enum
        /// <summary>
        /// Region
        /// </summary>
        public enum Region : int
        {
            /// <summary>
            /// PRC 840 - 845 MHz
            /// </summary>
            PRC1 = 0,
            /// <summary>
            /// PRC 920 - 925 MHz
            /// </summary>
            PRC2 = 1,
            /// <summary>
            /// PRC 840-845 MHz and  920-925 MHz
            /// </summary>
            PRC3 = 2,
            /// <summary>
            /// FCC 902 - 928 MHz
            /// </summary>
            FCC = 3,
            /// <summary>
            /// ETSI 865 - 868 MHz
            /// </summary>
            ETSI = 4,
            /// <summary>
            /// JP
            /// </summary>
            JP = 5,
            /// <summary>
            /// TW 923.5 - 925.5 MHz
            /// </summary>
            TW = 6,
            /// <summary>
            /// ID 923 - 925 MHz
            /// </summary>
            ID = 7,
            /// <summary>
            /// RUS 866 -868 MHz
            /// </summary>
            RUS = 8,
        }
        /// <summary>
        /// Select ANT
        /// </summary>
        public enum ANTLSIT : int
        {
            /// <summary>
            /// AntOne
            /// </summary>
            ANT1 = 0x01,
            /// <summary>
            /// AntTwo
            /// </summary>
            ANT2 = 0x02,
            /// <summary>
            /// AntFour
            /// </summary>
            ANT3 = 0x04,
            /// <summary>
            /// AntEight
            /// </summary>
            ANT4 = 0x08,
        }
        #endregion
       
    }
}
