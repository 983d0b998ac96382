using System;

namespace BraneRio
{
    /// <summary>
    /// Static class used only to group the Gen2 option types. All their fields are public and
    /// mutable after construction.
    /// </summary>
    public static class Gen2
    {
        /// <summary>
        /// Access a Gen2 tag
        /// </summary>
        public class Select
        {
            ///Access Mask
            public Bank bank;
            public int maskAdr;
            public int maskLen;
            public byte[] maskData;
            public Select(Bank bank, int maskAdr, int maskLen, byte[] maskData)
            {
                // The RESERVED bank is rejected before any field is set. maskAdr, maskLen and
                // maskData are stored unchecked, so maskLen is not compared with maskData's
                // length.
                if (bank == Bank.RESERVED) throw new ReaderCommException("Gen2 Select may not operate on reserved memory bank");
                this.bank = bank;
                this.maskAdr = maskAdr;
                this.maskLen = maskLen;
                this.maskData = maskData;
            }
        }

       
        /// <summary>
        /// to describe what a command want to operate with 
        /// </summary>
        public class ReadData
        {
            /// <summary>
            /// Which bank want to read
            /// </summary>
            public Bank bank;
            /// <summary>
            /// The start address of the bank
            /// </summary>
            public int wordPtr;
            /// <summary>
            /// Length to read
            /// </summary>
            public int len;
            /// <summary>
            /// password to ensure you can read it
            /// </summary>
            public int password;
            /// <summary>
            /// Values are stored as given. wordPtr and len are not range-checked here.
            /// </summary>
            public ReadData(Bank bank, int wordPtr, int len, int password)
            {
                this.bank = bank;
                this.wordPtr = wordPtr;
                this.len = len;
                this.password = password;
            }
        }
        /// <summary>
        /// wordLen is supplied separately and is never compared with data.Length.
        /// </summary>
        public class WriteData
        {
            public Bank bank;

            public int wordPtr;

            public int wordLen;

            public byte[] data;

            public int accessPassword;
            public WriteData(Bank bank, int wordPtr, int len, byte[] data, int accessPassword)
            {
                this.bank = bank;
                this.wordPtr = wordPtr;
                this.wordLen = len;
                this.data = data;
                this.accessPassword = accessPassword;
            }
            /// <summary>
            /// bank and wordPtr are not set here, so they keep their defaults: bank is 0, which is
            /// Bank.RESERVED, and wordPtr is 0.
            /// </summary>
            public WriteData(int len, byte[] data, int accessPassword)
            {
                wordLen = len;
                this.data = data;
                this.accessPassword = accessPassword;
            }
        }

        public class BlockErase
        {
            public Bank bank;

            public int wordPtr;

            public int len;

            public int accessPassword;
            /// <summary>
            /// The value arrives as accesePassword and is stored in accessPassword.
            /// </summary>
            public BlockErase(Bank bank, int wordPtr, int len, int accesePassword)
            {
                this.bank = bank;
                this.wordPtr = wordPtr;
                this.len = len;
                this.accessPassword = accesePassword;
            }
        }

        /// <summary>
        /// Read settings carried along with an inventory round. Values are stored unchecked.
        /// </summary>
        public class EmbedTagOp
        {
            public Bank bank;

            public int readAdr;

            public int readLen;

            public int passWord;
            public EmbedTagOp(Bank bank, int ReadAdr, int ReadLen, int PassWord)
            {
                this.bank = bank;
                this.readAdr = ReadAdr;
                this.readLen = ReadLen;
                this.passWord = PassWord;
            }
        }
        public class Protocol
        {
            /// <summary>
            /// Set Q filed of Query Command
            /// </summary>
            public int q;
            /// <summary>
            /// Set Session filed of Query Command
            /// </summary>
            public int session;
            /// <summary>
            /// Set Target filed of Query Command
            /// </summary>
            public int target;
            /// <summary>
            /// q and target are set to -1 because this constructor takes neither of them.
            /// </summary>
            public Protocol(int session)
            {
                this.q = -1;
                this.session = session;
                this.target = -1;
            }
            /// <summary>
            /// target is set to -1 because this constructor does not take it.
            /// </summary>
            public Protocol(int rate, int session, int q)
            {
                this.q = q;
                this.session = session;
                this.target = -1;
            }
            /// <summary>
            /// All three query fields are taken as given, including any negative value.
            /// </summary>
            public Protocol(int rate, int session, int q, int target)
            {
                this.q = q;
                this.session = session;
                this.target = target;
            }
        }
        
        #region Gen2 Memory Bank Enumeration
        /// <summary>
        /// Gen2 tag memory banks
        /// </summary>
        public enum Bank : int
        {
            /// <summary>
            /// Reserved bank holds kill and access passwords
            /// </summary>
            RESERVED = 0,

            /// <summary>
            /// EPC bank holds Gen2 identifier, RFU, and length fields
            /// </summary>
            EPC = 1,

            /// <summary>
            /// Tag IDentifier (TID) bank
            /// </summary>
            TID = 2,

            /// <summary>
            /// User memory bank
            /// </summary>
            USER = 3
        }
        #endregion

        #region Gen2 Lock Type &bank Enumeration

        /// <summary>
        /// Gen2 lock action qualifiers for specified banks
        /// </summary>
        public enum LockBank : int
        {
            /// <summary>
            /// LockBank uses its own numbering and does not line up with Bank. For example,
            /// EPC_LOCK is 2 while Bank.EPC is 1, and TID_LOCK is 3 while Bank.TID is 2. Never cast
            /// one enum to the other.
            /// </summary>
            KILL_LOCK=0,
            ACCESS_LOCK=1,
            EPC_LOCK=2,
            TID_LOCK=3,
            USER_LOCK=4,
        }
        /// <summary>
        /// Gen2 lock action qualifiers for specified banks
        /// </summary>
        public enum LockType : int
        {
            /// <summary>
            /// Unlock specified memory bank
            /// </summary>
            UNLOCK = 0,
            /// <summary>
            /// Lock specified memory bank
            /// </summary>
            LOCK = 1,
            /// <summary>
            /// Permanently unlock specified memory bank
            /// </summary>
            PERMANENTUNLOCK = 2,
            /// <summary>
            /// Permanently lock specified memory bank
            /// </summary>
            PERMANENTLOCK =3
        }


        #endregion
    }
}
