/*
 * Holds reader settings and limits as plain integers, and decodes the region from the top two bits
 * of maxFre and minFre. getCurrentRegion and getCurrentRegionString walk the same bit table. One
 * returns a number from 1 to 10 and the other its name; any pair not in the table gives 0 or null.
 * The pairs mirror ReaderRegion's getRegionMaxFre and getRegionMinFre. So if MaxFre and MinFre are
 * set from those methods for region value n, getCurrentRegion returns n.
 */
namespace BraneRio
{
    public class ReaderInfo
    {
        /// <summary>
        /// minPower, maxPower, antCount and region are stored exactly as assigned. Nothing in this
        /// class fills them from ReaderRegion or checks them against each other.
        /// </summary>
        private int minPower;
        private int maxPower;
        private int antCount;
        private int region;
        private int versionH;
        private int versionL;
        private int type;
        private int tr_type;
        /// <summary>
        /// The region methods read only bits 6 and 7 (mask 0xC0) of maxFre and minFre, so the lower
        /// six bits of each have no effect on the decoded region.
        /// </summary>
        private int maxFre;
        private int minFre;
        private int power;
        private int scntm;
        private int ant;
        private int reserved;
        private int reserved_a;
        private int checkAnt;
        public int VersionH
        {
            get { return versionH; }
            set { versionH = value; }
        }
        public int VersionL
        {
            get { return versionL; }
            set { versionL = value; }
        }
        public int Type
        {
            get { return type; }
            set { type = value; }
        }
        public int Tr_type
        {
            get { return tr_type; }
            set { tr_type = value; }
        }
        public int MaxFre
        {
            get { return maxFre; }
            set { maxFre = value; }
        }
        public int MinFre
        {
            get { return minFre; }
            set { minFre = value; }
        }
        public int Power
        {
            get { return power; }
            set { power = value; }
        }
        public int Scntm
        {
            get { return scntm; }
            set { scntm = value; }
        }
        public int Ant
        {
            get { return ant; }
            set { ant = value; }
        }
        public int Reserved
        {
            get { return reserved; }
            set { reserved = value; }
        }
        public int Reserved_a
        {
            get { return reserved_a; }
            set { reserved_a = value; }
        }
        public int CheckAnt
        {
            get { return checkAnt; }
            set { checkAnt = value; }
        }
        public int MinPower
        {
            get { return minPower; }
            set { minPower = value; }
        }
        public int MaxPower
        {
            get { return maxPower; }
            set { maxPower = value; }
        }
        public int AntCount
        {
            get { return antCount; }
            set { antCount = value; }
        }
        public int Region
        {
            get { return region; }
            set { region = value; }
        }

        /// <summary>
        /// 根据MacReadUserRegion的返回值设置参数maxFre和minFre
        /// getCurrentRegion()的返回值是SReader.Region的值
        /// </summary>
        public int getCurrentRegion()
        {
            // re starts at 0, so any pair without a case returns 0. For example, maxFre and minFre
            // with top bits 0x00 and 0x00 match no inner case.
            byte re = 0;
            // Example: maxFre = 0x4A and minFre = 0x85 mask to 0x40 and 0x80. That fails this
            // test, passes the 0x40 branch and selects 5.
            if ((maxFre & 0xC0) == 0x00)
            {
                // Casting to byte loses nothing here, because the masked value is at most 0xC0.
                switch ((byte)(minFre & 0xC0))
                {
                    case 0x40:
                        re = 1; break;
                    case 0x80:
                        re = 2; break;
                    case 0xC0:
                        re = 3; break;
                }
            }
            else if (0x40 == (maxFre & 0xC0))
            {
                switch ((byte)(minFre & 0xC0))
                {
                    case 0x00:
                        re = 4; break;
                    case 0x80:
                        re = 5; break;
                    case 0xC0:
                        re = 6; break;
                }
            }
            else if (0x80 == (maxFre & 0xC0))
            {
                switch ((byte)(minFre & 0xC0))
                {
                    case 0x00:
                        re = 7; break;
                    case 0x40:
                        re = 8; break;
                    case 0x80:
                        re = 9; break;
                }
            }
            else if (0xC0 == (maxFre & 0xC0))
            {
                switch ((byte)(minFre & 0xC0))
                {
                    case 0x00:
                        re = 10; break;
                }
            }
            return re;
        }

        /// <summary>
        /// 根据MacReadUserRegion的返回值设置参数maxFre和minFre
        /// getCurrentRegion()的返回值是SReader.Region的值对应的String
        /// </summary>
        public string getCurrentRegionString()
        {
            // Starts as null, so an unmatched bit pair returns null rather than a name.
            string re = null;
            // Each branch matches getCurrentRegion case for case. For example, 0x80 with 0x40
            // gives 8 there and "EU3" here, so a change to one table must be copied to the other.
            if ((maxFre & 0xC0) == 0x00)
            {
                switch ((byte)(minFre & 0xC0))
                {
                    case 0x40:
                        re = "China 2"; break;
                    case 0x80:
                        re = "US"; break;
                    case 0xC0:
                        re = "Korean"; break;
                }
            }
            else if (0x40 == (maxFre & 0xC0))
            {
                switch ((byte)(minFre & 0xC0))
                {
                    case 0x00:
                        re = "EU"; break;
                    case 0x80:
                        re = "UKraine"; break;
                    case 0xC0:
                        re = "Peru"; break;
                }
            }
            else if (0x80 == (maxFre & 0xC0))
            {
                switch ((byte)(minFre & 0xC0))
                {
                    case 0x00:
                        re = "China 1"; break;
                    case 0x40:
                        re = "EU3"; break;
                    case 0x80:
                        re = "Taiwan"; break;
                }
            }
            else if (0xC0 == (maxFre & 0xC0))
            {
                switch ((byte)(minFre & 0xC0))
                {
                    case 0x00:
                        re = "US 3"; break;
                }
            }
            return re;
        }
    }
}
