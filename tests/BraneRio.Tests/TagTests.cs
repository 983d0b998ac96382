/*
 * Runs tag operations end to end: inventory with and without filters, stopping an inventory,
 * embedded reads, single reads, writes, locks, kill, and error reporting. The constructor adds tag
 * A on antenna 1 and tag B on antenna 2, and sets a 100 ms scan time so that each inventory ends
 * soon. Write always targets tag A through its EPC filter on both antennas. Tests that need a
 * password first write it into A's reserved bank: kill password in words 0-1, access password in
 * words 2-3. Errors reach the test as ReaderCommException carrying the device's message.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using ReaderStandIn;
using Xunit;

namespace BraneRio.Tests
{
    public class TagTests : StandInFixture
    {
        /// <summary>
        /// The two EPCs differ only in the last digit, so a filter must compare all 96 bits to tell
        /// them apart.
        /// </summary>
        const string EpcA = "300833B2DDD9014000000001";
        const string EpcB = "300833B2DDD9014000000002";
        const string TidA = "E2801105200074CF085B0A21";
        /// <summary>
        /// A bit mask of antennas 1 and 2.
        /// </summary>
        const int Ant12 = (int)SReader.ANTLSIT.ANT1 | (int)SReader.ANTLSIT.ANT2;

        public TagTests()
        {
            device.Tags.Add(StandInTag.Parse("1:" + EpcA + ":" + TidA));
            // Tag B's TID ends in 0x22, where tag A's ends in 0x21.
            device.Tags.Add(StandInTag.Parse("2:" + EpcB + ":E2801105200074CF085B0A22"));
            reader.SetScanTime(100);
        }

        private List<TagData> Inventory(int ant, Gen2.Select filter)
        {
            List<TagData> tags = new List<TagData>();
            // Handlers pile up on the reader across calls, but each returned list is read at once,
            // so tags added to it later do not matter.
            reader.TagRead += (sender, e) => tags.Add(e.TagData);
            reader.Inventry(ant, filter);
            return tags;
        }

        private static SortedSet<string> Epcs(List<TagData> tags)
        {
            SortedSet<string> epcs = new SortedSet<string>();
            foreach (TagData tag in tags)
                epcs.Add(tag.EpcString);
            return epcs;
        }

        private static Gen2.Select EpcFilter(string epc)
        {
            // The EPC bank starts with the CRC word and the PC word, so the EPC begins at bit 0x20
            // (32). 96 bits are the 12 bytes of a 24-digit EPC.
            return new Gen2.Select(Gen2.Bank.EPC, 0x20, 96, ByteFormat.FromHex(epc));
        }

        private void Write(Gen2.Bank bank, int wordPtr, string hex, int password)
        {
            byte[] data = ByteFormat.FromHex(hex);
            // The word count is half the byte count, so "1122" is written as one word.
            reader.WriteMemory(Ant12, new Gen2.WriteData(bank, wordPtr, data.Length / 2, data, password), EpcFilter(EpcA));
        }

        [Fact]
        public void InventoryReportsTheTagsOnTheSelectedAntennasUntilTheScanTimeEnds()
        {
            Stopwatch watch = Stopwatch.StartNew();
            List<TagData> tags = Inventory(Ant12, null);
            // The call blocks for at least the 100 ms scan time.
            Assert.InRange(watch.ElapsedMilliseconds, 100, 2000);
            Assert.Equal(new[] { EpcA, EpcB }, Epcs(tags));
            TagData a = tags.Find(t => t.EpcString == EpcA);
            // StandInTag sets the PC to (12 / 2) << 11, which is 0x3000 for a 12-byte EPC.
            Assert.Equal(new[] { 1, 0x3000, 70 }, new[] { a.Ant, a.Pc, a.Rssi });

            Assert.Equal(new[] { EpcB }, Epcs(Inventory((int)SReader.ANTLSIT.ANT2, null)));
        }

        [Fact]
        public void InventoryWithAFilterReportsOnlyTheMatchingTags()
        {
            Assert.Equal(new[] { EpcB }, Epcs(Inventory(Ant12, EpcFilter(EpcB))));
            // The TID is 12 bytes long, so bit 88 starts its last byte. That byte is 0x21 only on
            // tag A.
            Assert.Equal(new[] { EpcA }, Epcs(Inventory(Ant12, new Gen2.Select(Gen2.Bank.TID, 88, 8, new byte[] { 0x21 }))));
        }

        [Fact]
        public void StopFromAnotherThreadEndsTheInventory()
        {
            // With a 5000 ms scan time, only the stop after 300 ms can end the call inside 250 to
            // 3000 ms.
            reader.SetScanTime(5000);
            Thread stopper = new Thread(() => { Thread.Sleep(300); reader.Inventry_stop(); });
            stopper.Start();
            Stopwatch watch = Stopwatch.StartNew();
            Assert.NotEmpty(Inventory(Ant12, null));
            Assert.InRange(watch.ElapsedMilliseconds, 250, 3000);
        }

        [Fact]
        public void StopFromATagReadHandlerEndsTheInventory()
        {
            reader.SetScanTime(5000);
            // Stop is called from inside the TagRead callback, and the inventory must still end
            // early.
            reader.TagRead += (sender, e) => reader.Inventry_stop();
            Stopwatch watch = Stopwatch.StartNew();
            Assert.NotEmpty(Inventory(Ant12, null));
            Assert.InRange(watch.ElapsedMilliseconds, 0, 3000);
        }

        [Fact]
        public void EmbeddedReadsRaiseTheData()
        {
            // This puts 0x1122 in user word 2 and access password 0x0000ABCD in reserved words
            // 2-3.
            Write(Gen2.Bank.USER, 2, "1122", 0);
            Write(Gen2.Bank.RESERVED, 2, "0000ABCD", 0);
            List<TagData> tags = new List<TagData>();
            reader.TagRead += (sender, e) => tags.Add(e.TagData);

            // Six TID words are the whole 12-byte TID.
            reader.Inventry_mix(Ant12, new Gen2.EmbedTagOp(Gen2.Bank.TID, 0, 6, 0), EpcFilter(EpcA));
            Assert.Equal(TidA, tags[0].DataString);
            tags.Clear();
            reader.Inventry_mix(Ant12, new Gen2.EmbedTagOp(Gen2.Bank.USER, 2, 1, 0), EpcFilter(EpcA));
            Assert.Equal("1122", tags[0].DataString);
            tags.Clear();
            reader.Inventry_mix(Ant12, new Gen2.EmbedTagOp(Gen2.Bank.RESERVED, 2, 2, 0), EpcFilter(EpcA));
            Assert.Equal("0000ABCD", tags[0].DataString);

            // A tag with a larger user bank: the report's payload length passes 255.
            device.Tags[0].User = new byte[512];
            // 150 words are 300 bytes, so byte 299 is the last byte read. Its value 0x42 shows
            // that the tail of a report longer than 255 bytes survives.
            device.Tags[0].User[299] = 0x42;
            tags.Clear();
            reader.Inventry_mix(Ant12, new Gen2.EmbedTagOp(Gen2.Bank.USER, 0, 150, 0), EpcFilter(EpcA));
            Assert.Equal(300, tags[0].Data.Length);
            Assert.Equal(0x42, tags[0].Data[299]);
        }

        [Fact]
        public void FailedEmbeddedReadsAreNotRaised()
        {
            // After setting the access password and locking its words, a read with the wrong
            // password (0x1234) fails. A read of two words from word 31 runs past the 32-word user
            // bank and fails too. Neither failure raises TagRead, while the right password does.
            Write(Gen2.Bank.RESERVED, 2, "0000ABCD", 0);
            reader.LockTag(Ant12, Gen2.LockBank.ACCESS_LOCK, Gen2.LockType.LOCK, 0xABCD, EpcFilter(EpcA));
            int raised = 0;
            reader.TagRead += (sender, e) => raised++;
            reader.Inventry_mix(Ant12, new Gen2.EmbedTagOp(Gen2.Bank.RESERVED, 2, 2, 0x1234), EpcFilter(EpcA));
            reader.Inventry_mix(Ant12, new Gen2.EmbedTagOp(Gen2.Bank.USER, 31, 2, 0), EpcFilter(EpcA));
            Assert.Equal(0, raised);
            reader.Inventry_mix(Ant12, new Gen2.EmbedTagOp(Gen2.Bank.RESERVED, 2, 2, 0xABCD), EpcFilter(EpcA));
            Assert.NotEqual(0, raised);
        }

        [Fact]
        public void ReadSingleTagReadsEachBank()
        {
            Write(Gen2.Bank.USER, 0, "CAFE", 0);
            Write(Gen2.Bank.RESERVED, 0, "00000042", 0);
            // EPC word 2 starts after the CRC and PC words, so six words are tag B's EPC.
            Assert.Equal(EpcB, ByteFormat.ToHex(reader.ReadSingleTag(Ant12, new Gen2.ReadData(Gen2.Bank.EPC, 2, 6, 0), EpcFilter(EpcB)), "", ""));
            Assert.Equal(TidA, ByteFormat.ToHex(reader.ReadSingleTag(Ant12, new Gen2.ReadData(Gen2.Bank.TID, 0, 6, 0), EpcFilter(EpcA)), "", ""));
            // Only user word 0 was written, so word 1 still reads 0000.
            Assert.Equal("CAFE0000", ByteFormat.ToHex(reader.ReadSingleTag(Ant12, new Gen2.ReadData(Gen2.Bank.USER, 0, 2, 0), EpcFilter(EpcA)), "", ""));
            Assert.Equal("00000042", ByteFormat.ToHex(reader.ReadSingleTag(Ant12, new Gen2.ReadData(Gen2.Bank.RESERVED, 0, 2, 0), EpcFilter(EpcA)), "", ""));
            // No tag sits on antenna 3, so the result is null instead of an exception.
            Assert.Null(reader.ReadSingleTag((int)SReader.ANTLSIT.ANT3, new Gen2.ReadData(Gen2.Bank.TID, 0, 6, 0), null));
        }

        [Fact]
        public void WrittenEpcIsReportedByInventory()
        {
            // Writing from EPC word 2 replaces tag A's EPC, and the next inventory reports the new
            // value.
            Write(Gen2.Bank.EPC, 2, "111122223333444455556666", 0);
            Assert.Equal(new[] { "111122223333444455556666", EpcB }, Epcs(Inventory(Ant12, null)));
        }

        [Fact]
        public void LockedBankNeedsTheAccessPassword()
        {
            // Under LOCK a write needs the access password. After PERMANENTLOCK it is refused even
            // with the password, and unlocking is refused too. Locking another bank with password
            // 0 fails once an access password is set.
            Write(Gen2.Bank.RESERVED, 2, "12345678", 0);
            reader.LockTag(Ant12, Gen2.LockBank.USER_LOCK, Gen2.LockType.LOCK, 0x12345678, EpcFilter(EpcA));
            Refused("访问密码错误", () => Write(Gen2.Bank.USER, 0, "BEEF", 0));
            Write(Gen2.Bank.USER, 0, "BEEF", 0x12345678);

            reader.LockTag(Ant12, Gen2.LockBank.USER_LOCK, Gen2.LockType.PERMANENTLOCK, 0x12345678, EpcFilter(EpcA));
            Refused("数据区被锁定", () => Write(Gen2.Bank.USER, 0, "BEEF", 0));
            Refused("数据区被锁定", () => Write(Gen2.Bank.USER, 0, "BEEF", 0x12345678));
            Refused("数据区被锁定", () => reader.LockTag(Ant12, Gen2.LockBank.USER_LOCK, Gen2.LockType.UNLOCK, 0x12345678, EpcFilter(EpcA)));
            Refused("访问密码错误", () => reader.LockTag(Ant12, Gen2.LockBank.EPC_LOCK, Gen2.LockType.LOCK, 0, EpcFilter(EpcA)));
        }

        [Fact]
        public void KillTagNeedsTheKillPassword()
        {
            // This sets kill password 0x00C0FFEE. A killed tag drops out of inventory, and a
            // second kill finds no tag.
            Write(Gen2.Bank.RESERVED, 0, "00C0FFEE", 0);
            Refused("灭活密码错误", () => reader.KillTag(Ant12, 0x1234, EpcFilter(EpcA)));
            reader.KillTag(Ant12, 0xC0FFEE, EpcFilter(EpcA));
            Assert.Equal(new[] { EpcB }, Epcs(Inventory(Ant12, null)));
            Refused("标签丢失", () => reader.KillTag(Ant12, 0xC0FFEE, EpcFilter(EpcA)));
        }

        [Fact]
        public void TagErrorsReachTheCaller()
        {
            Refused("天线端口参数错误", () => reader.Inventry(0x10, null));
            Refused("天线端口参数错误", () => reader.WriteMemory(0, new Gen2.WriteData(Gen2.Bank.USER, 0, 1, new byte[2], 0), null));
            // The 32-word user bank overflows at word 31 plus 2 words. StandInTag starts the TID's
            // lock bank (LockBankOf(2, w) = 3) as PERMANENTLOCK, so a TID write is refused.
            Refused("数据区溢出", () => Write(Gen2.Bank.USER, 31, "00000000", 0));
            Refused("传入长度与实际数据不符", () => reader.WriteMemory(Ant12, new Gen2.WriteData(Gen2.Bank.USER, 0, 2, new byte[2], 0), null));
            Refused("数据区被锁定", () => Write(Gen2.Bank.TID, 0, "0000", 0));
            Refused("标签丢失", () => reader.WriteMemory((int)SReader.ANTLSIT.ANT3, new Gen2.WriteData(Gen2.Bank.USER, 0, 1, new byte[2], 0), null));
        }

        [Fact]
        public void InventoryOnAnUnconnectedAntennaRaisesReadException()
        {
            // Index 2 is antenna 3. The failure comes through ReadException once instead of being
            // thrown.
            device.Connected[2] = false;
            List<string> errors = new List<string>();
            reader.ReadException += (sender, e) => errors.Add(e.Message);
            reader.Inventry((int)SReader.ANTLSIT.ANT3, null);
            Assert.Equal("硬件故障导致读卡中断未知错误", Assert.Single(errors));
        }
    }
}
