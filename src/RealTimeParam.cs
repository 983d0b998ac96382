/*
 * Bundles the settings for a real-time tag inventory: protocol, pause and filter times, Q,
 * session, optional TID-read settings and an optional Gen2.Select filter. The four constructors
 * with arguments differ only in which optional groups they fill. A group that is not passed is
 * switched off by setting isTID or isFilter to false, while adrTID, lenTID and filter keep their
 * defaults. No constructor sets readMode, so it stays 0 until ReadMode is assigned, and no value
 * is range-checked.
 */
namespace BraneRio
{
    /// <summary>
    /// 用于保存实时参数类
    /// </summary>
    public class RealTimeParam
    {
        /// <summary>
        /// 读卡模式
        /// </summary>
        private int readMode;

        /// <summary>
        /// 读卡模式：0  Gen2标签
        ///       1  6B标签
        ///       2  SJ强标签
        ///       3  SJ弱标签
        ///       4  SJ M1 IC卡
        ///       5  SJ0-0弱标签
        ///       10 TCP 连续读卡模式
        ///       14 TCP RFID-N协议标签
        ///       15 自定义Gen2协议
        /// </summary>
        private int protocol;

        /// <summary>
        /// 扫描暂停时间
        /// </summary>
        private int readPauseTime;

        /// <summary>
        /// 过滤时间
        /// </summary>
        private int filterTime;

        /// <summary>
        /// Q值
        /// </summary>
        private int q;

        /// <summary>
        /// Session
        /// </summary>
        private int session;

        /// <summary>
        /// 设置主机在进行实时盘存命令前是否先读取电子标签的TID
        /// </summary>
        private bool isTID;

        /// <summary>
        /// 标签TID的起始字节的地址
        /// </summary>
        private int adrTID;

        /// <summary>
        /// 读取TID的长度
        /// </summary>
        private int lenTID;

        /// <summary>
        /// The filter flag and the Select object are separate fields. Constructors without a filter
        /// argument set the flag to false and leave filter null, while the properties let either be
        /// changed alone.
        /// </summary>
        private bool isFilter;

        /// <summary>
        /// The Select reference is stored as passed; its contents are not inspected or copied here.
        /// </summary>
        private Gen2.Select filter;

        /// <summary>
        /// Leaves every field at its default: ints 0, flags false and filter null.
        /// </summary>
        public RealTimeParam()
        { }

        public RealTimeParam(int protocol, int ReadPauseTime, int FilterTime, int q, int session)
        {
            this.protocol = protocol;
            // ReadPauseTime and FilterTime are assigned through their properties and the rest
            // directly to fields. Both paths store the value unchanged, because the setters
            // contain no logic.
            this.ReadPauseTime = ReadPauseTime;
            this.FilterTime = FilterTime;
            this.q = q;
            this.session = session;
            // TID reading is turned off here, so adrTID and lenTID stay 0.
            isTID = false;
            isFilter = false;
        }

        public RealTimeParam(int protocol, int ReadPauseTime, int FilterTime, int q, int session,
                                bool isTID, int adrTID, int lenTID)
        {
            this.protocol = protocol;
            this.ReadPauseTime = ReadPauseTime;
            this.FilterTime = FilterTime;
            this.q = q;
            this.session = session;
            // The TID flag, start address and length are copied as given, even when isTID is
            // false.
            this.isTID = isTID;
            this.adrTID = adrTID;
            this.lenTID = lenTID;
            isFilter = false;
        }

        public RealTimeParam(int protocol, int ReadPauseTime, int FilterTime, int q, int session, bool isFilter, Gen2.Select filter)
        {
            this.protocol = protocol;
            this.ReadPauseTime = ReadPauseTime;
            this.FilterTime = FilterTime;
            this.q = q;
            this.session = session;
            // This overload turns TID off but keeps the given filter flag and Select object.
            isTID = false;
            this.isFilter = isFilter;
            this.filter = filter;
        }

        /// <summary>
        /// Fills both optional groups at once. Each other overload sets a subset of these fields,
        /// with the missing group turned off.
        /// </summary>
        public RealTimeParam(int protocol, int ReadPauseTime, int FilterTime, int q, int session, 
                                bool isTID, int adrTID, int lenTID, bool isFilter, Gen2.Select filter)
        {
            this.protocol = protocol;
            this.ReadPauseTime = ReadPauseTime;
            this.FilterTime = FilterTime;
            this.q = q;
            this.session = session;
            this.isTID = isTID;
            this.adrTID = adrTID;
            this.lenTID = lenTID;
            this.isFilter = isFilter;
            this.filter = filter;
        }
        public bool IsFilter
        {
            get { return isFilter; }
            set { isFilter = value; }
        }

        public Gen2.Select Filter
        {
            get { return filter; }
            set { filter = value; }
        }

        public bool IsTid
        {
            get { return isTID; }
            set { isTID = value; }
        }

        /// <summary>
        /// 用于获取和设置read_mode参数的方法
        /// </summary>
        public int ReadMode
        {
            get { return readMode; }
            set { readMode = value; }
        }

        /// <summary>
        /// 用于获取和设置protocol参数的方法
        /// </summary>
        public int Protocol
        {
            get { return protocol; }
            set { protocol = value; }
        }

        /// <summary>
        /// 用于获取和设置Time参数的方法
        /// </summary>
        public int ReadPauseTime
        {
            get { return readPauseTime; }
            set { readPauseTime = value; }
        }

        /// <summary>
        /// 用于获取和设置Time参数的方法
        /// </summary>
        public int FilterTime
        {
            get { return filterTime; }
            set { filterTime = value; }
        }

        /// <summary>
        /// 用于获取和设置q参数的方法
        /// </summary>
        public int Q
        {
            get { return q; }
            set { q = value; }
        }

        /// <summary>
        /// 用于获取和设置session参数的方法(session语句没在这个类中实现，由host自动调用)
        /// </summary>
        public int Session
        {
            get { return session; }
            set { session = value; }
        }

        /// <summary>
        /// 用于获取和设置adr_TID参数的方法
        /// </summary>
        public int AdrTid
        {
            get { return adrTID; }
            set { adrTID = value; }
        }

        /// <summary>
        /// 用于获取和设置len_TID参数的方法
        /// </summary>
        public int LenTid
        {
            get { return lenTID; }
            set { lenTID = value; }
        }
    }
}
