/*
 * Tests that firmware upgrade packages, which are zip files with an upgrade.xml description and
 * firmware files, are opened by Pkg and listed by Library. Each test builds its package with
 * DotNetZip in a fresh temporary directory. Pkg.WorkDir, which is static, points at a "work"
 * subfolder so that extraction can be checked. In Inspect mode only the description is read. In
 * Download mode firmware is extracted, and entries that would land outside WorkDir are refused.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using SeldeVo.FwUpgrade;
using Xunit;

namespace SelvaVio.Tests
{
    public class FwUpgradeTests : IDisposable
    {
        /// <summary>
        /// Info's Date is written year first and the Fw Date day first; the test expects both to be
        /// read. The Fw version carries a leading "v" that the parsed version drops.
        /// </summary>
        private const string UpgradeXml = @"<?xml version=""1.0"" encoding=""utf-8""?>
<UpgradePkg>
  <Info><Ver>2.2</Ver><Date>2024/05/17 10:20:30</Date><PC>PC1</PC><User>tester</User></Info>
  <Upgrade>
    <Device name=""MCR54""><Id>MCR54</Id><HwClass>01</HwClass></Device>
    <Fw Ver=""v1.2.3-rc4"" Date=""17/05/2024 10:20:30"">
      <File type="".hex"" md5=""00"">main.hex</File>
      <Processor main=""True"">Main</Processor>
      <ReleaseNote><Note IsBugFix=""True"">Squelch fixed</Note></ReleaseNote>
    </Fw>
    <Serials><Range Start=""12300001"" Stop=""12300100"" Allowed=""True"" /></Serials>
  </Upgrade>
</UpgradePkg>";

        private readonly string _dir;

        public FwUpgradeTests()
        {
            // xUnit creates a new instance for each test, so every test gets its own directory and
            // WorkDir. Because WorkDir is static, this only holds while the tests in this class
            // run one at a time.
            _dir = Path.Combine(Path.GetTempPath(), "FwUpgradeTests_" + Guid.NewGuid().ToString("N"));
            Pkg.WorkDir = Path.Combine(_dir, "work");
            Directory.CreateDirectory(Pkg.WorkDir);
        }

        public void Dispose()
        {
            // Recursive delete, so the work folder and any packages go too.
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Arguments come in pairs (entry name, entry text). The package file name is always the
        /// same, so a second call in one test overwrites the first.
        /// </summary>
        private string MakePackage(params string[] nameAndText)
        {
            string file = Path.Combine(_dir, "test" + Pkg.PKG_FILE_EXT);
            using (var zip = new ZipFile())
            {
                for (int i = 0; i < nameAndText.Length; i += 2)
                    zip.AddEntry(nameAndText[i], Encoding.UTF8.GetBytes(nameAndText[i + 1]));
                zip.Save(file);
            }
            return file;
        }

        [Fact]
        public void InspectReadsDescriptionWithoutExtracting()
        {
            var pkg = new Pkg();
            // Inspect mode reads the description only. That is why WorkDir is still empty at the
            // end of the test.
            pkg.Open(MakePackage("upgrade.xml", UpgradeXml, "main.hex", ":00000001FF"), Pkg.OpenMode.Inspect);

            Assert.Equal(new DateTime(2024, 5, 17, 10, 20, 30), pkg.Info.Date);
            Assert.Equal("MCR54", pkg.Upgrade.Device.Name);
            var fw = Assert.Single(pkg.Upgrade.FW);
            Assert.Equal(Pkg.FileType.Hex, fw.FileType);
            Assert.Equal("1.2.3-rc4", fw.Version.ToString());
            // The release-candidate version compares greater than 1.2.3.3.
            Assert.True(fw.Version > SeldeVo.Version.CreateFromString("1.2.3.3"));
            Assert.True(fw.RelNotes[0].IsBugFix);
            // 12300050 lies inside the Range element's Start and Stop.
            Assert.True(pkg.Upgrade.Serials[0].IsInRange("12300050"));
            Assert.Empty(Directory.GetFiles(Pkg.WorkDir));
        }

        [Fact]
        public void DownloadExtractsFirmwareAndDropsDescription()
        {
            var pkg = new Pkg();
            // Download extracts main.hex into WorkDir, but upgrade.xml is not left there.
            pkg.Open(MakePackage("upgrade.xml", UpgradeXml, "main.hex", ":00000001FF"), Pkg.OpenMode.Download);

            Assert.Equal(new[] { "main.hex" }, Directory.GetFiles(Pkg.WorkDir).Select(Path.GetFileName));
            Assert.Equal("Main", pkg.Upgrade.FW[0].ProcessorName);
        }

        [Fact]
        public void EntryOutsideWorkDirIsRejected()
        {
            var pkg = new Pkg();
            // "../evil.hex" would resolve to _dir, the parent of WorkDir.
            string file = MakePackage("upgrade.xml", UpgradeXml, "../evil.hex", "x");

            // The refusal is reported as a plain Exception wrapping an InvalidDataException. The
            // next check shows that nothing was written outside WorkDir.
            var ex = Assert.Throws<Exception>(() => pkg.Open(file, Pkg.OpenMode.Download));
            Assert.IsType<InvalidDataException>(ex.InnerException);
            Assert.False(File.Exists(Path.Combine(_dir, "evil.hex")));
        }

        [Fact]
        public void DownloadWithoutDescriptionFails()
        {
            var pkg = new Pkg();
            // A package with firmware but no upgrade.xml.
            string file = MakePackage("main.hex", ":00000001FF");

            var ex = Assert.Throws<Exception>(() => pkg.Open(file, Pkg.OpenMode.Download));
            Assert.Contains("description file", ex.Message);
        }

        [Fact]
        public void LibraryListsPackagesAndReportsBrokenFiles()
        {
            // Library scans _dir, where MakePackage and the broken file are both placed.
            var library = new Library(_dir);
            MakePackage("upgrade.xml", UpgradeXml, "main.hex", ":00000001FF");
            File.WriteAllText(Path.Combine(_dir, "broken" + Pkg.PKG_FILE_EXT), "no zip");

            library.Load();

            Assert.Equal("test" + Pkg.PKG_FILE_EXT, Path.GetFileName(Assert.Single(library.Packages).File));
            // The non-zip file is not listed as a package. It produces exactly one loading error,
            // which names it.
            Assert.Contains("broken", Assert.Single(library.LoadingErrors.Cast<string>()));
            Assert.Equal(Pkg.WorkDir, Library.WorkingDir);
        }
    }
}
