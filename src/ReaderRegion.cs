/*
 * Maps an SReader.Region, by its integer value 1 to 10, to three reader parameters: a code from
 * getRegion and the top-bit patterns for maxFre and minFre. Each method switches on (int)region on
 * its own, and every other value gives 0. The maxFre and minFre pairs are decoded back by
 * ReaderInfo.getCurrentRegion, so all these tables must stay aligned when a region is added or
 * renumbered.
 */
namespace BraneRio
{
    public class ReaderRegion
    {
        /// <summary>
        /// 根据region值设置参数 minPower,maxPower,antCount和region
        /// getRegion()的返回值是设置minPower,maxPower,antCount和region的参数
        /// </summary>
        /// <param name="region">SReader.Region 类型</param>
        /// <returns>0:unknow;19:0.00dbm~19.5dbm;
        ///          49:-11.5dbm~17.5dbm;31:-5.5dbm~20dbm;
        ///          14:2.5dbm~16dbm;6:10dbm~16;
        ///          11:-8.5dbm~2.5dbm;3:16.5dbm~19dbm;
        ///          52:5dbm~24dbm </returns>
        public static int getRegion(SReader.Region region)
        {
            // The enum is cast to int, so the cases depend on the numeric values of the
            // SReader.Region members, not on their names.
            int iRegion = (int)region;
            int value = 0;
            // The hex codes are the decimal numbers in the returns doc, e.g. 0x13 is 19, 0x31 is
            // 49 and 0x34 is 52. Regions 1 and 7 share 0x13, and regions 6 and 10 share 0x0B, so
            // the code alone does not identify a region.
            switch (iRegion)
            {
                case 1:
                    value = 0x13;
                    break;
                case 2:
                    value = 0x31;
                    break;
                case 3:
                    value = 0x1F;
                    break;
                case 4:
                    value = 0x0E;
                    break;
                case 5:
                    value = 0x06;
                    break;
                case 6:
                    value = 0x0B;
                    break;
                case 7:
                    value = 0x13;
                    break;
                case 8:
                    value = 0x03;
                    break;
                case 9:
                    value = 0x34;
                    break;
                case 10:
                    value = 0x0B;
                    break;
            }
            // Unlisted values, including 0, return 0, which the returns doc lists as unknown.
            return value;
        }

        public static int getRegionMaxFre(SReader.Region region)
        {
            int iRegion = (int)region;
            int maxFre = 0;
            // Regions 1 to 3 give 0x00, 4 to 6 give 0x40, 7 to 9 give 0x80 and 10 gives 0xC0. Only
            // the top two bits are ever set.
            switch (iRegion)
            {
                case 1:
                    maxFre = 0x00;
                    break;
                case 2:

                    maxFre = 0x00;
                    break;
                case 3:
                    maxFre = 0x00;
                    break;
                case 4:
                    maxFre = 0x40;
                    break;
                case 5:
                    maxFre = 0x40;
                    break;
                case 6:
                    maxFre = 0x40;
                    break;
                case 7:
                    maxFre = 0x80;
                    break;
                case 8:
                    maxFre = 0x80;
                    break;
                case 9:
                    maxFre = 0x80;
                    break;
                case 10:
                    maxFre = 0xC0;
                    break;
            }
            // An unknown region returns 0x00, the same as regions 1 to 3, so this result alone
            // does not show that the input was out of range.
            return maxFre;
        }


        public static int getRegionMinFre(SReader.Region region)
        {
            int iRegion = (int)region;
            int minFre = 0;
            // Combined with getRegionMaxFre, region 5 yields the pair 0x40 and 0x80, which
            // getCurrentRegion decodes back to 5.
            switch (iRegion)
            {
                case 1:
                    minFre = 0x40;
                    break;
                case 2:

                    minFre = 0x80;
                    break;
                case 3:
                    minFre = 0xC0;
                    break;
                case 4:
                    minFre = 0x00;
                    break;
                case 5:
                    minFre = 0x80;
                    break;
                case 6:
                    minFre = 0xC0;
                    break;
                case 7:
                    minFre = 0x00;
                    break;
                case 8:
                    minFre = 0x40;
                    break;
                case 9:
                    minFre = 0x80;
                    break;
                case 10:
                    minFre = 0x00;
                    break;
            }
            // An unknown region returns 0x00 here as well. The pair 0x00 and 0x00 then decodes to
            // 0 in ReaderInfo, the unknown result.
            return minFre;
        }
    }
}
