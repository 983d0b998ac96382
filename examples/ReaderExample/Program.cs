/*
 * Runs one reader session from the command line. It creates a reader from the URI in the first
 * argument, connects, and prints the power range, antenna count and region. It then sets antenna 1
 * to 25 dBm and runs an inventory on every antenna. If any tag answered, it reads that tag's TID,
 * writes user memory and reads it back, then shuts the reader down. Tags reported through the
 * TagRead event are gathered in a dictionary keyed by EPC string. The access steps pick one of
 * those tags and address it by its EPC.
 */
using System;
using System.Collections.Generic;
using BraneRio;

namespace ReaderExample
{
    /// <summary>
    /// Uses the library as a caller would: mono ReaderExample.exe tcp://HOST (or sld:///DEVICE).
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            SReader reader = SReader.Create(args[0]);
            reader.Connect();

            ReaderInfo info = reader.GetReaderInfo();
            Console.WriteLine("Power " + info.MinPower + ".." + info.MaxPower + " dBm, " + info.AntCount
                              + " antennas, region " + (SReader.Region)info.Region);
            int[] powers = reader.GetPortReadPower();
            Console.WriteLine("Antenna powers: " + string.Join(", ", powers));
            // Only the first entry changes, and the whole array goes back, so the other antennas
            // keep the powers just read.
            powers[0] = 25;
            reader.SetPortReadPower(powers);
            Console.WriteLine("Antenna 1 power set to 25 dBm");

            // One bit per antenna: with AntCount 4, (1 << 4) - 1 = 15 = binary 1111, which selects
            // antennas 1 to 4.
            int antennas = (1 << info.AntCount) - 1;
            Dictionary<string, TagData> tags = new Dictionary<string, TagData>();
            // Keyed by EPC string, so a tag reported several times keeps only its latest report.
            reader.TagRead += (sender, e) => tags[e.TagData.EpcString] = e.TagData;
            reader.Inventry(antennas, null);
            foreach (TagData tag in tags.Values)
                Console.WriteLine("Tag " + tag.EpcString + " antenna " + tag.Ant + " RSSI " + tag.Rssi);

            if (tags.Count > 0)
            {
                // Takes whichever tag the dictionary enumerates first; Dictionary gives no
                // ordering guarantee.
                byte[] epc = new List<TagData>(tags.Values)[0].EpcBytes;
                // In the Gen2 EPC bank the first 32 bits hold the CRC and PC, so the EPC starts at
                // bit 0x20. A 12-byte EPC gives a 96-bit mask that must match the whole EPC.
                Gen2.Select first = new Gen2.Select(Gen2.Bank.EPC, 0x20, 8 * epc.Length, epc);
                byte[] tid = reader.ReadSingleTag(antennas, new Gen2.ReadData(Gen2.Bank.TID, 0, 6, 0), first);
                Console.WriteLine("TID of " + ByteFormat.ToHex(epc, "", "") + ": " + ByteFormat.ToHex(tid, "", ""));

                byte[] words = { 0x12, 0x34, 0xAB, 0xCD };
                reader.WriteMemory(antennas, new Gen2.WriteData(Gen2.Bank.USER, 0, 2, words, 0), first);
                // The read-back uses the same bank, start and select as the write, so back should
                // match words when the write took effect.
                byte[] back = reader.ReadSingleTag(antennas, new Gen2.ReadData(Gen2.Bank.USER, 0, 2, 0), first);
                Console.WriteLine("User words written " + ByteFormat.ToHex(words, "", "") + ", read back " + ByteFormat.ToHex(back, "", ""));
            }
            reader.ShutDown();
        }
    }
}
