/*
 * Holds one tag report as a mutable record: antenna, signal strength, frequency, phase, PC word,
 * status, EPC bytes and optional memory data. The array getters hand out copies, and the string
 * properties render those copies as unseparated hex.
 */
namespace BraneRio
{
    public class TagData
    {
        private int ant;
        private int len;
        private int rssi;
        private int fre;
        private int phase;
        private int pc;
        private int status;
        private byte[] epc;
        private byte[] data;

        public TagData() { }
        /// <summary>
        /// Fills only antenna, length, RSSI and EPC; the remaining fields keep their defaults (0 or
        /// null).
        /// </summary>
        public TagData(int ant, int len, int rssi,byte[] epc)
        {
            this.ant = ant;
            this.len = len;
            this.rssi = rssi;
            this.epc = epc;
        }

        public int Ant
        {
            get { return ant; }
            set { ant = value; }
        }

        public int Rssi
        {
            get { return rssi; }
            set { rssi = value; }
        }

        /// <summary>
        /// Backed by its own field rather than epc.Length, so the two can disagree if only one is
        /// set.
        /// </summary>
        public int EpcLen
        {
            get { return len; }
            set { len = value; }
        }

        public int Phase
        {
            get { return phase; }
            set { phase = value; }
        }

        public int Pc
        {
            get { return pc; }
            set { pc = value; }
        }

        public int Status
        {
            get { return status; }
            set { status = value; }
        }

        public int Fre
        {
            get { return fre; }
            set { fre = value; }
        }
        /// <summary>
        /// Get returns a fresh clone, so editing the result leaves the stored EPC unchanged. Set
        /// keeps the caller's array itself, so later edits to that array do show up here.
        /// </summary>
        public byte[] EpcBytes
        {
            get { return (epc != null) ? (byte[])epc.Clone() : null; }
            set { epc = value; }
        }

        /// <summary>
        /// Each read clones the EPC again through EpcBytes before hex-formatting it.
        /// </summary>
        public string EpcString
        {
            get { return ByteFormat.ToHex(EpcBytes, "", ""); }
        }

        public byte[] Data
        {
            get { return (data != null) ? (byte[])data.Clone() : null; }
            set { data = value; }
        }

        public string DataString
        {
            get { return ByteFormat.ToHex(Data, "", ""); }
        }
    }
}
