/*
 * Checks OperateIniFile.write and read against real files. xUnit makes a new instance for each
 * test, so each test gets its own folder under the temp path, and Dispose deletes that folder with
 * its contents. The first test covers a folder that does not exist yet, overwriting a key, the
 * same key name in two sections, and a bare file name. The second test covers the default that
 * read returns when the key, the section or the file is missing.
 */
using System;
using System.IO;
using Xunit;

namespace BraneRio.Tests
{
    /// <summary>
    /// OperateIniFile calls kernel32's profile functions: the test run finds the stand-in
    /// stubs/bin/libkernel32.so on LD_LIBRARY_PATH.
    /// </summary>
    public class IniFileTests : IDisposable
    {
        /// <summary>
        /// Format "N" gives 32 hex digits without dashes, which keeps each run's folder separate.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "branerio-ini-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // A test that writes nothing leaves no folder, hence the check.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        [Fact]
        public void WriteCreatesTheFileAndReadGivesEachValueBack()
        {
            // Neither the folder nor its config subfolder exists yet, so write must create both
            // before it creates the file.
            string path = Path.Combine(folder, "config", "reader.ini");
            Assert.True(OperateIniFile.write("Reader", "Uri", "tcp://127.0.0.1", path));
            Assert.True(OperateIniFile.write("Reader", "Power", "30", path));
            Assert.True(OperateIniFile.write("Gpio", "Power", "1", path));
            // Writing Reader/Uri a second time replaces the value; the read below expects the
            // second value.
            Assert.True(OperateIniFile.write("Reader", "Uri", "sld:///COM3", path));

            Assert.Equal("sld:///COM3", OperateIniFile.read("Reader", "Uri", "", path));
            Assert.Equal("30", OperateIniFile.read("Reader", "Power", "", path));
            // Power under Gpio stays separate from Power under Reader.
            Assert.Equal("1", OperateIniFile.read("Gpio", "Power", "", path));

            // A bare file name is a file in the current folder.
            string name = "branerio-" + Guid.NewGuid().ToString("N") + ".ini";
            try
            {
                Assert.True(OperateIniFile.write("Reader", "Uri", "tcp://127.0.0.1", name));
                Assert.Equal("tcp://127.0.0.1", OperateIniFile.read("Reader", "Uri", "", name));
            }
            finally
            {
                // The file in the working folder is removed even when an Assert fails.
                File.Delete(name);
            }
        }

        [Fact]
        public void MissingKeySectionOrFileGivesTheDefault()
        {
            string path = Path.Combine(folder, "reader.ini");
            // The result is not checked here; the file is only needed for the reads below.
            OperateIniFile.write("Reader", "Uri", "tcp://127.0.0.1", path);
            Assert.Equal("none", OperateIniFile.read("Reader", "Baud", "none", path));
            Assert.Equal("none", OperateIniFile.read("Gpio", "Uri", "none", path));
            Assert.Equal("none", OperateIniFile.read("Reader", "Uri", "none", Path.Combine(folder, "missing.ini")));
        }
    }
}
