using System.Text;
using BraneRio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraneRio.Tests
{
    public class HelperTests
    {
        [Fact]
        public void CreateDispatchesOnTheScheme()
        {
            Assert.IsType<SerialReader>(SReader.Create("tcp://127.0.0.1"));
            Assert.IsType<SerialReader>(SReader.Create("sld:///COM3"));
            Assert.Null(SReader.Create("http://127.0.0.1"));
            Assert.Throws<ReaderException>(() => SReader.Create("not a uri"));
        }

        [Fact]
        public void ByteFormatHexRules()
        {
            Assert.Equal(new byte[] { 0x0A, 0x1B }, ByteFormat.FromHex("0x0A1B"));
            // A "0x" prefix is accepted. With an odd digit count the last nibble is dropped, so
            // "ABC" gives the single byte 0xAB.
            Assert.Equal(new byte[] { 0xAB }, ByteFormat.FromHex("ABC"));
            Assert.Equal("0x0A1B", ByteFormat.ToHex(new byte[] { 0x0A, 0x1B }));
            // The defaults are a "0x" prefix and no separator, and the extra arguments replace
            // both. A ushort array is written as four digits per value, so 0x0102 and 0x000A give
            // "0102000A".
            Assert.Equal("0A,1B", ByteFormat.ToHex(new byte[] { 0x0A, 0x1B }, "", ","));
            Assert.Equal("null", ByteFormat.ToHex((byte[])null));
            Assert.Equal("0102000A", ByteFormat.ToHex(new ushort[] { 0x0102, 0x000A }));
        }

        [Fact]
        public void Crc16MatchesTheCheckValue()
        {
            // 0x29B1 is the well-known check value of CRC-16/CCITT-FALSE (polynomial 0x1021, start
            // value 0xFFFF, no final XOR), so the helper computes that variant and puts the high
            // byte first.
            Assert.Equal(new byte[] { 0x29, 0xB1 }, CRC16Util.makeCrc16_1021(Encoding.ASCII.GetBytes("123456789")));
        }

        [Fact]
        public void ReaderCodeExceptionNamesTheCode()
        {
            // The message is the given prefix followed by the text for the code. A code with no
            // text, such as 0x42, gets the fallback text, and Code keeps the raw value.
            ReaderCodeException listed = new ReaderCodeException("写入失败:", 0x05);
            Assert.Equal("写入失败:访问密码错误", listed.Message);
            Assert.Equal(0x05, listed.Code);
            Assert.Equal("写入失败:未知错误", new ReaderCodeException("写入失败:", 0x42).Message);
        }

        [Fact]
        public void RegionDecoding()
        {
            ReaderInfo info = new ReaderInfo();
            info.MaxFre = ReaderRegion.getRegionMaxFre(SReader.Region.ETSI);
            info.MinFre = ReaderRegion.getRegionMinFre(SReader.Region.ETSI);
            Assert.Equal((int)SReader.Region.ETSI, info.getCurrentRegion());
            Assert.Equal("EU", info.getCurrentRegionString());
            Assert.Equal(0x0E, ReaderRegion.getRegion(SReader.Region.ETSI));
            // Setting a region's own maximum and minimum frequency must give that region back, for
            // each region 1 to 10.
            for (int region = 1; region <= 10; region++)
            {
                info.MaxFre = ReaderRegion.getRegionMaxFre((SReader.Region)region);
                info.MinFre = ReaderRegion.getRegionMinFre((SReader.Region)region);
                Assert.Equal(region, info.getCurrentRegion());
            }

            // Bounds that fit no region give 0 and a null string. PRC1 also maps to 0 in
            // getRegion.
            info.MaxFre = 0xC0;
            info.MinFre = 0x40;
            Assert.Equal(0, info.getCurrentRegion());
            Assert.Null(info.getCurrentRegionString());
            Assert.Equal(0, ReaderRegion.getRegion(SReader.Region.PRC1));
        }

        [Fact]
        public void SelectRefusesTheReservedBank()
        {
            // The reserved bank is refused as soon as the Select is built, before anything is
            // sent.
            Assert.Throws<ReaderCommException>(() => new Gen2.Select(Gen2.Bank.RESERVED, 0, 8, new byte[] { 0 }));
        }
    }
}
