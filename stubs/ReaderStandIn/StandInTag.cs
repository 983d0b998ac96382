// Stand-in for the reader device: one tag in the field of the stand-in reader, with its memory,
// passwords and lock states (see ../shared/reader-protocol.md). Not a real tag.
using System;
using BraneRio;

namespace ReaderStandIn
{
    public class StandInTag
    {
        public int Antenna;
        /// <summary>Stored CRC word, PC word, then the EPC.</summary>
        public byte[] EpcBank;
        public byte[] Tid;
        public byte[] User = new byte[64];
        /// <summary>Kill password (words 0-1), then access password (words 2-3).</summary>
        public byte[] Reserved = new byte[8];
        /// <summary>Lock state of each Gen2.LockBank.</summary>
        public Gen2.LockType[] Locks = { Gen2.LockType.UNLOCK, Gen2.LockType.UNLOCK, Gen2.LockType.UNLOCK,
                                         Gen2.LockType.PERMANENTLOCK, Gen2.LockType.UNLOCK };
        public bool Killed;

        public StandInTag(int antenna, byte[] epc, byte[] tid)
        {
            Antenna = antenna;
            Tid = tid ?? new byte[0];
            EpcBank = new byte[4 + epc.Length];
            int pc = (epc.Length / 2) << 11;
            EpcBank[2] = (byte)(pc >> 8);
            EpcBank[3] = (byte)pc;
            Array.Copy(epc, 0, EpcBank, 4, epc.Length);
            UpdateCrc();
        }

        /// <summary>
        /// ANTENNA:EPCHEX[:TIDHEX], as the stand-in's command line gives tags.
        /// </summary>
        public static StandInTag Parse(string spec)
        {
            string[] parts = spec.Split(':');
            return new StandInTag(int.Parse(parts[0]), ByteFormat.FromHex(parts[1]),
                                  parts.Length > 2 ? ByteFormat.FromHex(parts[2]) : null);
        }

        public int Pc
        {
            get { return (EpcBank[2] << 8) | EpcBank[3]; }
        }

        public byte[] Epc
        {
            get
            {
                byte[] epc = new byte[Math.Min(2 * (Pc >> 11), EpcBank.Length - 4)];
                Array.Copy(EpcBank, 4, epc, 0, epc.Length);
                return epc;
            }
        }

        public int KillPassword
        {
            get { return Word32(0); }
        }

        public int AccessPassword
        {
            get { return Word32(4); }
        }

        /// <summary>Memory of a Gen2.Bank value: 0 reserved, 1 EPC, 2 TID, 3 user.</summary>
        public byte[] Bank(int bank)
        {
            switch (bank)
            {
                case 0: return Reserved;
                case 1: return EpcBank;
                case 2: return Tid;
                default: return User;
            }
        }

        /// <summary>The Gen2.LockBank that guards a word of a bank.</summary>
        public static int LockBankOf(int bank, int word)
        {
            if (bank == 0)
                return word < 2 ? 0 : 1;
            return bank + 1;
        }

        /// <summary>The stored CRC word covers the PC word and the EPC.</summary>
        public void UpdateCrc()
        {
            byte[] pcEpc = new byte[EpcBank.Length - 2];
            Array.Copy(EpcBank, 2, pcEpc, 0, pcEpc.Length);
            Array.Copy(CRC16Util.makeCrc16_1021(pcEpc), EpcBank, 2);
        }

        private int Word32(int offset)
        {
            return (Reserved[offset] << 24) | (Reserved[offset + 1] << 16) | (Reserved[offset + 2] << 8) | Reserved[offset + 3];
        }
    }
}
