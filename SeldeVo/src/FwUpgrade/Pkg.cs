/*
 * Builds, reads and checks firmware upgrade packages, which are password-protected zip archives
 * holding one XML description and the firmware image files it lists. A Pkg is filled through
 * AddDevice, AddFw and AddSerials and written by Save. Save serializes Info and Upgrade into
 * upgrade.xml inside the static WorkDir and zips that file together with every firmware file. Open
 * reverses this: it either parses only the XML straight from memory or extracts everything into
 * WorkDir. The nested PkgData, UpgradeInfo, DeviceData, FwData and Serial types each read and
 * write their own XML element, with the format version from Info passed down when loading. Verify
 * then matches a connected device's model, hardware class and serial against the loaded
 * description.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Xml;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using System.Collections.Generic;

using Ionic.Zip;

using Norberio.Common;

namespace SeldeVo.FwUpgrade
{
    using Log = Norberio.Common.Log;

    public class Pkg
    {
        /// <summary>
        /// One hasher instance shared by every Pkg; CalculateMd5 and VerifyHash both feed whole
        /// file streams through it.
        /// </summary>
        static MD5 _md5 = new MD5CryptoServiceProvider();

        /// <summary>
        /// Inspect parses only the XML description into memory and leaves no files behind; Download
        /// and ExtractAll are handled identically by Open, both extracting every entry into
        /// WorkDir.
        /// </summary>
        public enum OpenMode
        {
            Inspect,
            Download,
            ExtractAll
        }

        /// <summary>
        /// Derived from the file extension when adding firmware and stored in the XML as an
        /// extension string; Unknown cannot be saved.
        /// </summary>
        public enum FileType
        {
            Unknown,
            Hex,
            SRec
        }

        internal const string XML_VER_2_0 = "2.0";
        internal const string XML_VER_2_1 = "2.1";
        internal const string XML_VER_2_2 = "2.2";
        /// <summary>
        /// The only version PkgData.Save writes, so every package saved here is read back as this
        /// version.
        /// </summary>
        internal const string XML_VER = XML_VER_2_2;
        private const string TAG_ROOT = "UpgradePkg";
        /// <summary>
        /// Applied both when Open reads an archive and when Save writes one, so the two sides must
        /// use the same value.
        /// </summary>
        private const string ZIP_PSW = "ZIP_PASSWORD_PLACEHOLDER";

        internal const string FILE_EXT_HEX = ".hex";
        internal const string FILE_EXT_S19 = ".s19";
        internal const string FILE_EXT_BTL = ".btl";

        public const string PKG_FILE_EXT = ".xupf";

        public PkgData Info { get; private set; }
        public UpgradeInfo Upgrade { get; private set; }

        /// <summary>
        /// Static and shared by all instances. Open extracts into it, Save builds its temporary
        /// files there, and RemoveAllFiles deletes every file in it, so it must be a folder used
        /// for nothing else. It must be set before Open, Save or RemoveAllFiles is called, because
        /// Directory.GetFiles throws on a null path.
        /// </summary>
        public static string WorkDir { get; set; }

        /// <summary>
        /// Starts with empty device data and no firmware or serial ranges; Info gets real values
        /// only when a package is opened.
        /// </summary>
        public Pkg()
        {
            Info = new PkgData();
            Upgrade = new UpgradeInfo();
        }

        /// <summary>
        /// The collections are stored by reference, so later changes to the passed
        /// StringCollections show up in the package and in the next Save.
        /// </summary>
        public void AddDevice(string name, StringCollection id, StringCollection hwRev,
            StringCollection hwClass, StringCollection options, StringCollection regions)
        {
            Upgrade.Device.Name = name;
            Upgrade.Device.ID = id;
            Upgrade.Device.HW_Rev = hwRev;
            Upgrade.Device.HW_Class = hwClass;
            Upgrade.Device.Options = options;
            Upgrade.Device.Regions = regions;
        }

        /// <summary>
        /// Adds firmware file to package.
        /// </summary>
        /// <param name="fname">File name.</param>
        /// <param name="version">Fw version defined in string format X.Y.Z.J</param>
        /// <param name="processor">Processor name.</param>
        /// <param name="isMainProc">Flag indicating if processor is main processor.</param>
        /// <param name="relNotes">Release notes.</param>
        /// <param name="band">Band.</param>
        /// <param name="target">Device target.</param>
        /// <param name="message">Process message.</param>
        public void AddFw(string fname, string version, string processor, bool isMainProc,
            List<Pkg.UpgradeInfo.RelNote> relNotes, string band, string target, StringCollection message,
            bool isBlUpdateFw = false)
        {
            // The file must exist here, because its last write time is read and its MD5 is
            // computed before anything is added.
            FileInfo fi = new FileInfo(fname);
            UpgradeInfo.FwData fwData = new UpgradeInfo.FwData();
            Version v = null;

            try
            {
                v = Version.CreateFromString(version, false);
                // Formatted with the current culture's short date and long time, so the text
                // varies between machines and is stored as an opaque string.
                fwData.Date = fi.LastWriteTime.ToShortDateString() + " " + fi.LastWriteTime.ToLongTimeString();
                fwData.FileName = fi.Name;
                fwData.FullFileName = fname;
                fwData.Version = v;
                fwData.ProcessorName = processor;
                fwData.IsMainProcessor = isMainProc;
                fwData.RelNotes = relNotes;
                fwData.Message = message;
                fwData.Band = band;
                fwData.Target = target;
                fwData.MD5 = CalculateMd5(fname);
                // An extension outside .hex, .s19 and .btl gives FileType.Unknown, which is
                // accepted here but makes FwData.Save throw later.
                fwData.FileType = GetTypeFromFileName(fname);
                // For a bootloader update the bootloader version is the firmware version itself,
                // so IsEqual and the XML both carry it.
                fwData.BootloaderVersion = isBlUpdateFw ? v : null;

                // Added only after every field is filled, so a failure above leaves Upgrade.FW
                // unchanged.
                Upgrade.FW.Add(fwData);
            }
            catch (Exception e)
            {
                // Printed for any failure in the block, including file access or hashing errors,
                // not only for version parsing.
                System.Console.WriteLine("Error parsing version " + version + ".");
                System.Console.WriteLine(e.Message);
                // A bare throw rethrows the original exception with its stack trace intact.
                throw;
            }
        }

        /// <summary>
        /// Replaces the whole serial list. An empty list makes Verify skip the serial check
        /// entirely.
        /// </summary>
        public void AddSerials(List<UpgradeInfo.Serial> serials)
        {
            Upgrade.Serials = serials;
        }

        private static FileType GetTypeFromFileName(string fname)
        {
            FileInfo fi = new FileInfo(fname);
            // The comparison is case-sensitive and FileInfo.Extension includes the dot, so
            // "fw.HEX" maps to Unknown while "fw.hex" maps to Hex.
            switch (fi.Extension)
            {
                case FILE_EXT_HEX: return FileType.Hex;

                case FILE_EXT_S19:
                // Both S-record extensions collapse into one type, and FwData.Save writes that
                // type back as .s19.
                case FILE_EXT_BTL: return FileType.SRec;

                default: return FileType.Unknown;
            }
        }

        public void Open(string fileName, OpenMode mode)
        {
            // Clears WorkDir in every mode, so files left by an earlier Open are gone and the
            // single-XML check below sees only this archive's contents.
            RemoveAllFiles();

            using (ZipFile zip = ZipFile.Read(fileName))
            {
                zip.Password = ZIP_PSW;
                // Collects the description in Inspect mode so that mode writes nothing to disk.
                MemoryStream ms = new MemoryStream();

                foreach (ZipEntry e in zip)
                {
                    try
                    {
                        switch (mode)
                        {
                            case OpenMode.Inspect:
                                if (e.FileName.EndsWith(".xml"))
                                {
                                    e.Extract(ms);
                                }
                                break;

                            case OpenMode.Download:
                            case OpenMode.ExtractAll:
                                // Each entry name is resolved against WorkDir before extraction; a
                                // name such as "../fw.hex" resolves outside the folder and aborts
                                // the whole Open.
                                if (!IsInsideDir(WorkDir, e.FileName))
                                    throw new InvalidDataException(string.Format("Invalid entry name {0} in upgrade packet file.", e.FileName));
                                // Files already present are replaced without prompting, and
                                // extraction stops at the first entry that fails.
                                e.Extract(WorkDir, ExtractExistingFileAction.OverwriteSilently);
                                break;
                        }
                    }
                    catch (ZipException ze)
                    {
                        // Both handlers log the exception and rethrow a generic Exception that
                        // keeps the original as inner exception, including the
                        // InvalidDataException from the path check above.
                        Log.TraceException(ze);
                        throw new Exception("Error occurred extracting data from upgrade packet file.", ze);
                    }
                    // Catch all other kind of exceptions
                    catch (Exception ex)
                    {
                        Log.TraceException(ex);
                        throw new Exception("Error occurred extracting data from upgrade packet file.", ex);
                    }
                }

                switch (mode)
                {
                    case OpenMode.Inspect:
                        // Extraction leaves the stream positioned at its end, so it must be
                        // rewound or XmlDocument.Load would see no data.
                        ms.Seek(0, SeekOrigin.Begin);
                        XmlDocument doc = new XmlDocument();
                        doc.Load(ms);
                        ReadXml(doc);
                        break;

                    case OpenMode.Download:
                    case OpenMode.ExtractAll:
                        // Exactly one XML file is required; a package with none also fails this
                        // check and throws the same exception.
                        if (Directory.GetFiles(WorkDir, "*.xml").Length != 1)
                            throw new Exception("Selected upgrade packet file contains more than one description file!");

                        string xmlFileName = Directory.GetFiles(WorkDir, "*.xml")[0];
                        ReadXml(xmlFileName);
                        // The description is deleted once parsed, so WorkDir afterwards holds only
                        // the firmware files, named as FwData.FileName records them.
                        DeleteFile(xmlFileName);
                        break;

                    default:
                        // Reached only for values outside the three named modes; for such values
                        // the extraction loop above does nothing.
                        throw new InvalidDataException(string.Format("Invalid update package open mode: {0}.", mode));
                }
            }
        }

        /// <summary>
        /// Writes the package to fileName with the .xupf extension, building it in WorkDir and
        /// moving it into place only after the zip has been saved.
        /// </summary>
        public void Save(string fileName, bool removeWorkFiles = true)
        {
            FileInfo fi = new FileInfo(fileName);
            string dir = fi.DirectoryName;
            // The comparison is case-sensitive and only appends: "pkg" becomes "pkg.xupf",
            // "pkg.zip" becomes "pkg.zip.xupf", and "pkg.XUPF" becomes "pkg.XUPF.xupf".
            if (fi.Extension != PKG_FILE_EXT)
            {
                fileName += PKG_FILE_EXT;
                fi = new FileInfo(fileName);
            }

            // An existing package at the target path is removed before any work starts, so it is
            // gone even if building the new one fails.
            if (File.Exists(fileName))
                DeleteFile(fileName);

            try
            {
                // Clearing WorkDir first means firmware files added through AddFw must live
                // outside WorkDir, or they are deleted before they can be zipped.
                if (removeWorkFiles)
                    RemoveAllFiles();

                // The fixed name is irrelevant to readers, because Open picks up whichever single
                // .xml file the archive holds.
                string xmlFile = Path.Combine(WorkDir, "upgrade.xml");

                WriteXml(xmlFile);

                // The temporary archive is named after the target; for "out.xupf" it is "out.zip"
                // inside WorkDir.
                string tmpFile = Path.Combine(WorkDir, Path.GetFileNameWithoutExtension(fileName) + ".zip");
                if (File.Exists(tmpFile))
                    DeleteFile(tmpFile);

                ZipFile zip = new ZipFile(tmpFile);
                zip.Password = ZIP_PSW;

                // The empty directory places every entry at the archive root, so Open extracts
                // them directly into WorkDir and the names match FwData.FileName.
                zip.AddFile(xmlFile, "");

                foreach (UpgradeInfo.FwData fw in Upgrade.FW)
                    zip.AddFile(fw.FullFileName, "");

                zip.Save();

                // File.Move fails when the destination exists, so the target is removed once more
                // right before the move.
                if (File.Exists(fileName))
                    DeleteFile(fileName);

                File.Move(tmpFile, fileName);
            }

            catch (Exception e)
            {
                Log.TraceException(e);
                throw e;
            }

            finally
            {
                // Runs on success and on failure, removing upgrade.xml and any temporary zip left
                // in WorkDir.
                RemoveAllFiles(); // In every case
            }
        }

        /// <summary>
        /// Two packages match when the device name is the same, the firmware counts agree, and at
        /// each position both the firmware version and the bootloader version are equal, the
        /// bootloader version counting as equal when it is null on both sides. Position matters, so
        /// the same images listed in another order do not match. File names and MD5 values are not
        /// compared.
        /// </summary>
        public bool IsEqual(Pkg pkg)
        {
            if (pkg.Upgrade.Device.Name != Upgrade.Device.Name)
                return false;

            if (pkg.Upgrade.FW.Count == Upgrade.FW.Count)
            {
                int count = 0;
                for (int i = 0; i < pkg.Upgrade.FW.Count; i++)
                {
                    if (pkg.Upgrade.FW[i].Version.Equals(Upgrade.FW[i].Version))
                    {
                        // Only pairs whose main versions are equal get this far; a mismatch leaves
                        // count short of the total, so the method returns false.
                        if (pkg.Upgrade.FW[i].BootloaderVersion == null && Upgrade.FW[i].BootloaderVersion == null)
                            count++;
                        else if (pkg.Upgrade.FW[i].BootloaderVersion != null && Upgrade.FW[i].BootloaderVersion != null)
                        {
                            if (pkg.Upgrade.FW[i].BootloaderVersion.Equals(Upgrade.FW[i].BootloaderVersion))
                                count++;
                        }
                    }
                }

                return (count == Upgrade.FW.Count);
            }

            return false;
        }

        /// <summary>
        /// Resolves entryName under baseDir and checks that the full path still begins with the
        /// root. An empty or null baseDir means the current directory, and the comparison ignores
        /// case.
        /// </summary>
        private static bool IsInsideDir(string baseDir, string entryName)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            // The trailing separator keeps a sibling folder sharing a prefix, such as "work2" next
            // to "work", from passing the StartsWith test.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string target = Path.GetFullPath(Path.Combine(root, entryName));
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private static void DeleteFile(string file)
        {
            // Resetting attributes first lets File.Delete remove read-only files, which it would
            // otherwise refuse.
            File.SetAttributes(file, FileAttributes.Normal);
            File.Delete(file);
        }

        /// <summary>
        /// Returns the hash as 32 uppercase hex digits; BitConverter gives "AB-CD-..." and the
        /// dashes are stripped.
        /// </summary>
        private string CalculateMd5(string file)
        {
            FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read);
            byte[] hash = _md5.ComputeHash(fs);
            fs.Close();

            return BitConverter.ToString(hash).Replace("-", "").ToUpper();
        }

        private void SaveMd5File(string file, string md5)
        {
            FileInfo fi = new FileInfo(file);
            StreamWriter sw = new StreamWriter(Path.Combine(fi.Directory.FullName, Path.GetFileNameWithoutExtension(file)) + ".md5");

            sw.WriteLine(md5 + " *" + fi.Name);
            sw.Close();
        }

        /// <summary>
        /// Reads the first line of an md5sum-style file, splits it at the first '*', and hashes the
        /// named file found in the same folder. Both sides are compared in lowercase, so the stored
        /// hash may use either case. A missing file throws instead of returning false.
        /// </summary>
        private bool VerifyHash(string md5File)
        {
            string md5Str;
            string[] tokens = null;
            char[] del = new char[] { '*' };
            StreamReader sr = new StreamReader(md5File);

            tokens = sr.ReadLine().Split(del, 2);
            md5Str = tokens[0].Trim().ToLower();
            string file = Path.Combine(Path.GetDirectoryName(md5File), tokens[1]);
            sr.Close();

            if (!File.Exists(file))
                throw new Exception(string.Format("Selected upgrade packet file doesn't contain {0} file!", tokens[1]));

            FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read);
            byte[] hash = _md5.ComputeHash(fs);
            fs.Close();

            return (BitConverter.ToString(hash).Replace("-", "").ToLower() == md5Str);
        }

        /// <summary>
        /// Deletes files only at the top level of WorkDir; subfolders and their contents are left
        /// in place.
        /// </summary>
        public static void RemoveAllFiles()
        {
            foreach (string fileName in Directory.GetFiles(WorkDir, "*.*"))
                DeleteFile(fileName);
        }

        #region Xml related

        private void ReadXml(string fname)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(fname);
            ReadXml(doc);
        }

        /// <summary>
        /// If the document lacks the UpgradePkg root element, Info and Upgrade keep their previous
        /// values.
        /// </summary>
        private void ReadXml(XmlDocument doc)
        {
            XmlNode root = doc.SelectSingleNode(TAG_ROOT);
            if (root != null)
            {
                XmlNode node = root.SelectSingleNode(PkgData.TAG_ROOT);
                Info = PkgData.Load(node);

                node = root.SelectSingleNode(UpgradeInfo.TAG_ROOT);
                // The format version read from Info decides how the Upgrade element is parsed, so
                // Info must be loaded first.
                Upgrade = UpgradeInfo.Load(node, Info.Version);
            }
        }

        /// <summary>
        /// Produces the UpgradePkg root with the Info element followed by the Upgrade element;
        /// ReadXml selects children by name, so it does not depend on this order.
        /// </summary>
        private void WriteXml(string fileName)
        {
            XmlDocument doc = new XmlDocument();

            // Create xml declaration and root element
            XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", Encoding.UTF8.WebName, null);
            doc.AppendChild(dec);
            XmlElement root = doc.CreateElement(TAG_ROOT);
            doc.AppendChild(root);

            Info.Save(doc, root);
            Upgrade.Write(doc, root);

            doc.Save(fileName);
        }
        #endregion

        /// <summary>
        /// Either returns true or throws with a message naming the first check that failed; it
        /// never returns false. Checks run in order: device model, hardware class, then serial
        /// number.
        /// </summary>
        public bool Verify(ID id, string serial)
        {
            WDevice.Device dev;
            bool ok = false;

            // Both sides are turned into device models before comparing, so any ID listed in the
            // package that maps to the connected device's model is accepted.
            dev = WDevice.GetDeviceModelFromName(id.Model);

            // Verify device name
            foreach (string sID in Upgrade.Device.ID)
            {
                if (WDevice.GetDeviceModelFromName(sID) == dev)
                {
                    ok = true;
                    break;
                }
            }

            if (!ok)
                throw new Exception("Package selected doesn't match connected device.");

            // Verify device HWClass
            if (Upgrade.Device.HW_Class.Count > 0)
            {
                ok = false;
                foreach (string sHWClass in Upgrade.Device.HW_Class)
                {
                    if (Convert.ToByte(sHWClass, 16) == id.HWClass)
                    {
                        ok = true;
                        break;
                    }
                }

                if (!ok)
                    throw new Exception(string.Format("Device HW Class {0:D2} not supported by selected package.", id.HWClass));
            }

            // Verify serial
            if (!string.IsNullOrEmpty(serial) && serial != "SERIAL-NUM" && serial != "UNCAL")
            {
                // Verify allowed first
                if (Upgrade.Serials.Count > 0)
                {
                    ok = false;
                    // The serial must fall inside at least one allowed range. A list holding only
                    // disallowed ranges therefore rejects every serial.
                    foreach (UpgradeInfo.Serial srl in Upgrade.Serials)
                    {
                        if (srl.IsAllowed)
                        {
                            if (srl.IsInRange(serial))
                            {
                                ok = true;
                                break;
                            }
                        }
                    }

                    if (!ok)
                        throw new Exception("Device serial number not supported by selected package.");

                    // To verify not allowed, must loop a second time all serials ranges
                    ok = false;
                    // A second pass rejects the serial if any disallowed range contains it, so
                    // exclusions override allowed ranges.
                    foreach (UpgradeInfo.Serial srl in Upgrade.Serials)
                    {
                        if (!srl.IsAllowed)
                        {
                            if (srl.IsInRange(serial))
                            {
                                ok = true;
                                break;
                            }
                        }
                    }

                    if (ok)
                        throw new Exception("Device serial number not supported by selected package.");
                }
            }

            return true;
        }

        #region Subclasses

        /// <summary>
        /// Records the format version, creation time, machine and user of a package. These values
        /// are set only by Load, and Save always writes fresh ones rather than the loaded values.
        /// </summary>
        public class PkgData
        {
            internal const string TAG_ROOT = "Info";
            private const string TAG_VER = "Ver";
            private const string TAG_DATE = "Date";
            private const string TAG_PC = "PC";
            private const string TAG_USER = "User";

            public string Version { get; private set; }
            public DateTime Date { get; private set; }
            public string PC { get; private set; }
            public string User { get; private set; }

            internal PkgData()
            {
            }

            /// <summary>
            /// Returns null when the node is missing or misnamed. The Ver, Date, PC and User
            /// children are all required.
            /// </summary>
            internal static PkgData Load(XmlNode node)
            {
                PkgData pd = null;

                if (node != null && node.Name == TAG_ROOT)
                {
                    pd = new PkgData();
                    pd.Version = node.SelectSingleNode(TAG_VER).InnerText;
                    string dateStr = node.SelectSingleNode(TAG_DATE).InnerText;
                    DateTime dtDat;

                    // Year-first and day-first layouts, each with either colons or dots between
                    // the time parts, covering the separators that different cultures produce.
                    string[] formats = {
                        "yyyy/MM/dd HH:mm:ss",
                        "yyyy/MM/dd HH.mm.ss",
                        "dd/MM/yyyy HH:mm:ss",
                        "dd/MM/yyyy HH.mm.ss" };

                    CultureInfo provider = new CultureInfo("it-IT");
                    // Exact formats are tried under the invariant culture and then the Italian
                    // culture, before falling back to free-form parsing under the invariant,
                    // Italian and current cultures. If every attempt fails, Date stays at the
                    // default DateTime value.
                    if (DateTime.TryParseExact(dateStr, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtDat))
                        pd.Date = dtDat;
                    else if (DateTime.TryParseExact(dateStr, formats, provider, DateTimeStyles.None, out dtDat))
                        pd.Date = dtDat;
                    else if (DateTime.TryParse(dateStr, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtDat))
                        pd.Date = dtDat;
                    else if (DateTime.TryParse(dateStr, provider, DateTimeStyles.None, out dtDat))
                        pd.Date = dtDat;
                    else if (DateTime.TryParse(dateStr, out dtDat))
                        pd.Date = dtDat;

                    pd.PC = node.SelectSingleNode(TAG_PC).InnerText;
                    pd.User = node.SelectSingleNode(TAG_USER).InnerText;
                }

                return pd;
            }

            /// <summary>
            /// Stamps the package with the current time, machine name and user name at save time.
            /// The date uses the current culture, which is why Load tries several layouts.
            /// </summary>
            internal void Save(XmlDocument doc, XmlNode root)
            {
                XmlElement node = doc.CreateElement(TAG_ROOT);

                // Version
                XmlElement info = doc.CreateElement(TAG_VER);
                info.InnerText = XML_VER;
                node.AppendChild(info);

                // Date
                info = doc.CreateElement(TAG_DATE);
                DateTime dt = DateTime.Now;
                info.InnerText = dt.ToShortDateString() + " " + dt.ToLongTimeString();
                node.AppendChild(info);

                // PC
                info = doc.CreateElement(TAG_PC);
                info.InnerText = Environment.MachineName;
                node.AppendChild(info);

                // User
                info = doc.CreateElement(TAG_USER);
                info.InnerText = Environment.UserName;
                node.AppendChild(info);

                root.AppendChild(node);
            }
        }

        /// <summary>
        /// Holds device upgrade info that can be contained within a package file.
        /// </summary>
        public class UpgradeInfo
        {
            /// <summary>
            /// Element name of the firmware description block, nested under UpgradePkg beside Info.
            /// </summary>
            internal const string TAG_ROOT = "Upgrade";

            public DeviceData Device { get; private set; }
            public List<FwData> FW { get; private set; }
            /// <summary>
            /// The internal setter lets AddSerials replace the list wholesale.
            /// </summary>
            public List<Serial> Serials { get; internal set; }

            internal UpgradeInfo()
            {
                Device = new DeviceData();
                FW = new List<FwData>();
                Serials = new List<Serial>();
            }

            /// <summary>
            /// Returns null for a missing or misnamed node. An unrecognised version returns an
            /// object with empty device data, no firmware and no serial ranges. All three known
            /// versions are parsed the same way.
            /// </summary>
            internal static UpgradeInfo Load(XmlNode root, string ver)
            {
                UpgradeInfo upg = null;

                if (root != null && root.Name == TAG_ROOT)
                {
                    upg = new UpgradeInfo();

                    switch (ver)
                    {
                        case XML_VER_2_0:
                        case XML_VER_2_1:
                        case XML_VER_2_2:
                            upg.Device = DeviceData.Load(root.SelectSingleNode(DeviceData.TAG_ROOT), ver);

                            foreach (XmlElement node in root.SelectNodes(FwData.TAG_ROOT))
                                upg.FW.Add(FwData.Load(node, ver));

                            upg.Serials = Serial.Load(root.SelectSingleNode(Serial.TAG_ROOT), ver);
                            break;
                    }
                }

                return upg;
            }

            /// <summary>
            /// Writes the Device element, then one Fw element per firmware in list order, then the
            /// Serials element, which is omitted when the list is empty.
            /// </summary>
            internal void Write(XmlDocument doc, XmlNode root)
            {
                XmlElement upgradeNode = doc.CreateElement(TAG_ROOT);

                // Create device upgrade info
                Device.Save(doc, upgradeNode);

                // Create swap packages
                foreach (FwData fw in FW)
                    fw.Save(doc, upgradeNode);

                // Save serial ranges
                Serial.Save(doc, upgradeNode, Serials); // Serial ranges

                // Save all to upgrade node
                root.AppendChild(upgradeNode);
            }

            /// <summary>
            /// Describes which hardware a package targets: model IDs, hardware revisions, classes,
            /// options and regions. Each list is stored as repeated child elements of one Device
            /// element.
            /// </summary>
            public class DeviceData
            {
                internal const string TAG_ROOT = "Device";
                private const string TAG_ROOT_ATTR_NAME = "name";
                private const string TAG_ID = "Id";
                private const string TAG_HW_REV = "HwRev";
                private const string TAG_HW_CLASS = "HwClass";
                private const string TAG_OPTION = "Option";
                private const string TAG_REGION = "Region";

                public string Name { get; set; }
                public StringCollection ID { get; set; }
                public StringCollection Options { get; set; }
                public StringCollection HW_Rev { get; set; }
                public StringCollection HW_Class { get; set; }
                public StringCollection Regions { get; set; }

                internal DeviceData()
                {
                    ID = new StringCollection();
                    Options = new StringCollection();
                    HW_Rev = new StringCollection();
                    HW_Class = new StringCollection();
                    Regions = new StringCollection();
                }

                #region Load and save xml

                /// <summary>
                /// The name attribute is required. Each list is filled by selecting child elements
                /// by tag, so their order in the XML does not matter.
                /// </summary>
                internal static DeviceData Load(XmlNode root, string ver)
                {
                    DeviceData dv = null;

                    if (root != null && root.Name == TAG_ROOT)
                    {
                        dv = new DeviceData();
                        dv.Name = root.Attributes[TAG_ROOT_ATTR_NAME].Value;

                        foreach (XmlNode node in root.SelectNodes(TAG_ID))
                            dv.ID.Add(node.InnerText);

                        foreach (XmlNode node in root.SelectNodes(TAG_HW_REV))
                            dv.HW_Rev.Add(node.InnerText);

                        foreach (XmlNode node in root.SelectNodes(TAG_HW_CLASS))
                            dv.HW_Class.Add(node.InnerText);

                        foreach (XmlNode node in root.SelectNodes(TAG_OPTION))
                            dv.Options.Add(node.InnerText);
                        foreach (XmlNode node in root.SelectNodes(TAG_REGION))
                            dv.Regions.Add(node.InnerText);
                    }

                    return dv;
                }

                /// <summary>
                /// Throws when no ID is present, after the name attribute has already been created,
                /// so a package is never saved without a target model.
                /// </summary>
                internal void Save(XmlDocument doc, XmlNode root)
                {
                    XmlElement upgradeNode = doc.CreateElement(TAG_ROOT);
                    XmlElement node;
                    XmlAttribute attr;

                    attr = doc.CreateAttribute(TAG_ROOT_ATTR_NAME);
                    attr.Value = this.Name;
                    upgradeNode.Attributes.Append(attr);

                    if (ID.Count == 0)
                        throw new Exception("None ID defined for selected device!");

                    foreach (string id in ID)
                    {
                        node = doc.CreateElement(TAG_ID);
                        node.InnerText = id;
                        upgradeNode.AppendChild(node);
                    }

                    foreach (string opt in Options)
                    {
                        node = doc.CreateElement(TAG_OPTION);
                        node.InnerText = opt;
                        upgradeNode.AppendChild(node);
                    }

                    foreach (string rev in HW_Rev)
                    {
                        node = doc.CreateElement(TAG_HW_REV);
                        node.InnerText = rev;
                        upgradeNode.AppendChild(node);
                    }

                    foreach (string clss in HW_Class)
                    {
                        node = doc.CreateElement(TAG_HW_CLASS);
                        node.InnerText = clss;
                        upgradeNode.AppendChild(node);
                    }

                    foreach (string rgn in Regions)
                    {
                        node = doc.CreateElement(TAG_REGION);
                        node.InnerText = rgn;
                        upgradeNode.AppendChild(node);
                    }

                    root.AppendChild(upgradeNode);
                }
                #endregion
            }

            /// <summary>
            /// One release note line, where IsBugFix separates fixes from other changes when stored
            /// as an attribute.
            /// </summary>
            public class RelNote
            {
                public string Text { get; set; }
                public bool IsBugFix { get; set; }

                public RelNote()
                {
                }
            }

            /// <summary>
            /// Describes one firmware image: its version, file, processor, release notes, message
            /// lines and an optional bootloader version. The object is created by AddFw when
            /// building a package and by Load when reading one.
            /// </summary>
            public class FwData
            {
                internal const string TAG_ROOT = "Fw";
                private const string TAG_ROOT_VER_ATTR = "Ver";
                private const string TAG_ROOT_DATE_ATTR = "Date";
                const string TAG_FILE = "File";
                const string TAG_FILE_ATTR_TYPE = "type";
                const string TAG_FILE_ATTR_MD5 = "md5";
                const string TAG_PROCESSOR = "Processor";
                const string TAG_PROCESSOR_ATTR_MAIN = "main";
                const string TAG_PROCESSOR_ATTR_TARGET = "target";
                const string TAG_PROCESSOR_ATTR_BAND = "band";
                const string TAG_REL_NOTE = "ReleaseNote";
                const string TAG_NOTE = "Note";
                const string TAG_NOTE_IS_BUG_FIX = "IsBugFix";
                const string TAG_MESSAGE = "Message";
                const string TAG_MSG_LINE = "Line";

                /// <summary>
                /// The tag is spelled "UpdateBootlodar", and reading and writing both use this
                /// exact spelling.
                /// </summary>
                const string TAG_UPDATE_BOOTLOADER = "UpdateBootlodar";

                public Version Version { get; set; }
                public string Date { get; set; }
                public string FileName { get; set; }
                /// <summary>
                /// The local source path, used only by Pkg.Save to zip the file. It is not written
                /// to XML and stays null after Load.
                /// </summary>
                internal string FullFileName { get; set; }
                public FileType FileType { get; set; }
                public string MD5 { get; set; }
                public string ProcessorName { get; set; }
                public bool IsMainProcessor { get; set; }
                public List<RelNote> RelNotes { get; set; }
                public string Band { get; set; }
                public string Target { get; set; }
                public StringCollection Message { get; set; }
                public Version BootloaderVersion { get; set; }

                internal FwData()
                {
                    RelNotes = new List<RelNote>();
                    Message = new StringCollection();
                }

                #region Save and load xml

                /// <summary>
                /// The Ver and Date attributes, the File element with its type and md5 attributes,
                /// and the Processor element with its main attribute are required. Target, band,
                /// release notes, message lines and the bootloader element are optional.
                /// </summary>
                internal static FwData Load(XmlNode root, string ver)
                {
                    FwData fwData = null;

                    if (root != null && root.Name == TAG_ROOT)
                    {
                        fwData = new FwData();

                        fwData.Version = SeldeVo.Version.CreateFromString(root.Attributes[TAG_ROOT_VER_ATTR].Value, false);
                        fwData.Date = root.Attributes[TAG_ROOT_DATE_ATTR].Value;

                        XmlNode file = root.SelectSingleNode(TAG_FILE);
                        fwData.FileName = file.InnerText;
                        // Only ".hex" and ".s19" are accepted; a ".btl" type or any other value
                        // throws, which is consistent with Save writing every SRec file as ".s19".
                        switch (file.Attributes[TAG_FILE_ATTR_TYPE].Value)
                        {
                            case FILE_EXT_HEX:
                                fwData.FileType = FileType.Hex;
                                break;

                            case FILE_EXT_S19:
                                fwData.FileType = FileType.SRec;
                                break;

                            default:
                                throw new Exception(string.Format("Invalid file type attribute {0}", file.Attributes[TAG_FILE_ATTR_TYPE].Value));
                        }
                        fwData.MD5 = file.Attributes[TAG_FILE_ATTR_MD5].Value;

                        XmlNode proc = root.SelectSingleNode(TAG_PROCESSOR);
                        fwData.ProcessorName = proc.InnerText;
                        // Convert.ToBoolean parses "True" and "False" without regard to case,
                        // matching what Save writes with bool.ToString.
                        fwData.IsMainProcessor = Convert.ToBoolean(proc.Attributes[TAG_PROCESSOR_ATTR_MAIN].Value);
                        if (proc.Attributes[TAG_PROCESSOR_ATTR_TARGET] != null)
                            fwData.Target = proc.Attributes[TAG_PROCESSOR_ATTR_TARGET].Value;
                        if (proc.Attributes[TAG_PROCESSOR_ATTR_BAND] != null)
                            fwData.Band = proc.Attributes[TAG_PROCESSOR_ATTR_BAND].Value;

                        XmlNode relNotesNode = root.SelectSingleNode(TAG_REL_NOTE);
                        if (relNotesNode != null)
                            foreach (XmlNode node in relNotesNode.SelectNodes(TAG_NOTE))
                            {
                                RelNote rn = new RelNote() { Text = node.InnerText };
                                rn.IsBugFix = Convert.ToBoolean(node.Attributes[TAG_NOTE_IS_BUG_FIX].Value);
                                fwData.RelNotes.Add(rn);
                            }

                        XmlNode msg = root.SelectSingleNode(TAG_MESSAGE);
                        if (msg != null)
                            foreach (XmlNode node in msg.SelectNodes(TAG_MSG_LINE))
                                fwData.Message.Add(node.InnerText);

                        XmlNode blUpdateNode = root.SelectSingleNode(TAG_UPDATE_BOOTLOADER);
                        if (blUpdateNode != null)
                        {
                            try
                            {
                                string strBlVer = blUpdateNode.Attributes[TAG_ROOT_VER_ATTR].Value;
                                if (!strBlVer.Contains("0.0.0.0"))
                                {
                                    fwData.BootloaderVersion = SeldeVo.Version.CreateFromString(strBlVer, false);
                                }
                                else
                                {
                                    fwData.BootloaderVersion = null;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    return fwData;
                }

                /// <summary>
                /// Throws when Version is null, FileName is empty or FileType is Unknown, before
                /// the Fw element is attached to root.
                /// </summary>
                internal void Save(XmlDocument doc, XmlNode root)
                {
                    XmlElement node = doc.CreateElement(TAG_ROOT);
                    XmlElement child;
                    XmlAttribute attr;

                    if (Version == null)
                        throw new Exception("FW version not defined!");
                    attr = doc.CreateAttribute(TAG_ROOT_VER_ATTR);
                    attr.Value = Version.ToString();
                    node.Attributes.Append(attr);

                    attr = doc.CreateAttribute(TAG_ROOT_DATE_ATTR);
                    attr.Value = Date;
                    node.Attributes.Append(attr);

                    child = doc.CreateElement(TAG_FILE);
                    child.InnerText = FileName;
                    if (string.IsNullOrEmpty(FileName))
                        throw new Exception("FW file not defined!");
                    attr = doc.CreateAttribute(TAG_FILE_ATTR_TYPE);
                    // Both S-record extensions are written as .s19, so a .btl source reloads as
                    // SRec with the type attribute ".s19".
                    switch (FileType)
                    {
                        case FileType.Hex: attr.Value = FILE_EXT_HEX; break;
                        case FileType.SRec: attr.Value = FILE_EXT_S19; break;
                        default:
                            throw new Exception("File type not defined.");
                    }
                    child.Attributes.Append(attr);
                    attr = doc.CreateAttribute(TAG_FILE_ATTR_MD5);
                    attr.Value = MD5;
                    child.Attributes.Append(attr);
                    node.AppendChild(child);

                    child = doc.CreateElement(TAG_PROCESSOR);
                    child.InnerText = ProcessorName;
                    attr = doc.CreateAttribute(TAG_PROCESSOR_ATTR_MAIN);
                    attr.Value = IsMainProcessor.ToString();
                    child.Attributes.Append(attr);
                    if (!string.IsNullOrEmpty(Target))
                    {
                        attr = doc.CreateAttribute(TAG_PROCESSOR_ATTR_TARGET);
                        attr.Value = Target;
                        child.Attributes.Append(attr);
                    }
                    if (!string.IsNullOrEmpty(Band))
                    {
                        attr = doc.CreateAttribute(TAG_PROCESSOR_ATTR_BAND);
                        attr.Value = Band;
                        child.Attributes.Append(attr);
                    }
                    node.AppendChild(child);

                    if (RelNotes.Count > 0)
                    {
                        child = doc.CreateElement(TAG_REL_NOTE);
                        foreach (RelNote item in RelNotes)
                        {
                            XmlNode relNote = doc.CreateElement(TAG_NOTE);
                            relNote.InnerText = item.Text;
                            attr = doc.CreateAttribute(TAG_NOTE_IS_BUG_FIX);
                            attr.Value = item.IsBugFix.ToString();
                            relNote.Attributes.Append(attr);
                            child.AppendChild(relNote);
                        }
                    }
                    node.AppendChild(child);

                    // The Message element is written only when there is at least one line; Load
                    // treats a missing element as no message.
                    if (Message.Count > 0)
                    {
                        child = doc.CreateElement(TAG_MESSAGE);
                        foreach (String item in Message)
                        {
                            XmlNode message = doc.CreateElement(TAG_MSG_LINE);
                            message.InnerText = item;
                            child.AppendChild(message);
                        }
                        node.AppendChild(child);
                    }

                    // The bootloader element exists only for bootloader updates and reuses the Ver
                    // attribute name of the Fw element.
                    if (BootloaderVersion != null)
                    {
                        child = doc.CreateElement(TAG_UPDATE_BOOTLOADER);
                        attr = doc.CreateAttribute(TAG_ROOT_VER_ATTR);
                        attr.Value = BootloaderVersion.ToString();
                        child.Attributes.Append(attr);
                        node.AppendChild(child);
                    }

                    root.AppendChild(node);
                }
                #endregion
            }

            /// <summary>
            /// A serial range, or a single serial when Stop is empty, marked as allowed or
            /// excluded. Only the last five digits of an 8-character serial are compared.
            /// </summary>
            public class Serial
            {
                internal const string TAG_ROOT = "Serials";
                private const string TAG_RANGE = "Range";
                private const string TAG_SINGLE = "Single";
                private const string TAG_ALLOWED_ATTR = "Allowed";
                private const string TAG_START_ATTR = "Start";
                private const string TAG_STOP_ATTR = "Stop";
                private const string TAG_VALUE_ATTR = "value";

                public string Start { get; set; }
                public string Stop { get; set; }
                public bool IsAllowed { get; set; }

                /// <summary>
                /// Defaults describe an allowed single serial with no value yet.
                /// </summary>
                public Serial()
                {
                    Start = "";
                    Stop = "";
                    IsAllowed = true;
                }

                /// <summary>
                /// Start must be a valid serial, and a non-empty Stop must be strictly greater, so
                /// a range whose bounds are equal is rejected; single values pass once Start
                /// parses.
                /// </summary>
                public void Validate()
                {
                    try
                    {
                        int start = SerialToNumber(this.Start);
                        if (this.Stop != "")
                        {
                            if (SerialToNumber(Stop) <= start)
                                throw new Exception("Invalid serial range!");
                        }
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                }

                #region Xml handling

                /// <summary>
                /// Range elements are read before Single elements, so after a save and reload the
                /// singles move behind the ranges. A missing node gives an empty list.
                /// </summary>
                internal static List<Serial> Load(XmlNode root, string ver)
                {
                    List<Serial> serials = new List<Serial>();

                    if (root != null && root.Name == TAG_ROOT)
                    {
                        foreach (XmlNode node in root.SelectNodes(TAG_RANGE))
                            serials.Add(new Serial()
                            {
                                Start = node.Attributes[TAG_START_ATTR].Value,
                                Stop = node.Attributes[TAG_STOP_ATTR].Value,
                                IsAllowed = Convert.ToBoolean(node.Attributes[TAG_ALLOWED_ATTR].Value)
                            });

                        foreach (XmlNode node in root.SelectNodes(TAG_SINGLE))
                            serials.Add(new Serial()
                            {
                                Start = node.Attributes[TAG_VALUE_ATTR].Value,
                                Stop = "",
                                IsAllowed = Convert.ToBoolean(node.Attributes[TAG_ALLOWED_ATTR].Value)
                            });
                    }

                    return serials;
                }

                /// <summary>
                /// Writes nothing at all for an empty list, which Load reads back as an empty list.
                /// </summary>
                internal static void Save(XmlDocument doc, XmlNode root, List<Serial> serials)
                {
                    if (serials.Count > 0)
                    {
                        XmlElement node = doc.CreateElement(Serial.TAG_ROOT);
                        XmlElement child;
                        XmlAttribute attr;

                        foreach (Serial serie in serials)
                        {
                            // An empty Stop marks a single serial, written as a Single element
                            // with a value attribute instead of Start and Stop.
                            if (serie.Stop == "")
                            {
                                child = doc.CreateElement(TAG_SINGLE);
                                attr = doc.CreateAttribute(TAG_VALUE_ATTR);
                                attr.Value = serie.Start;
                                child.Attributes.Append(attr);
                            }
                            else
                            {
                                child = doc.CreateElement(TAG_RANGE);
                                attr = doc.CreateAttribute(TAG_START_ATTR);
                                attr.Value = serie.Start;
                                child.Attributes.Append(attr);

                                attr = doc.CreateAttribute(TAG_STOP_ATTR);
                                attr.Value = serie.Stop;
                                child.Attributes.Append(attr);
                            }

                            attr = doc.CreateAttribute(TAG_ALLOWED_ATTR);
                            attr.Value = serie.IsAllowed.ToString(); ;
                            child.Attributes.Append(attr);

                            node.AppendChild(child);
                        }

                        root.AppendChild(node);
                    }
                }
                #endregion

                #region Static functions

                /// <summary>
                /// The trimmed serial must be exactly 8 characters, and only its last five are read
                /// as a decimal number: "XYZ00150" gives 150. The first three characters are
                /// ignored, and non-digits in the last five throw FormatException.
                /// </summary>
                public static int SerialToNumber(string serial)
                {
                    string s = serial.Trim();
                    if (s.Length != 8) throw new Exception("Invalid serial length.");
                    return Convert.ToInt32(s.Substring(s.Length - 5, 5), 10);
                }
                #endregion

                /// <summary>
                /// Both bounds are inclusive: with Start "ABC00100" and Stop "ABC00200", "ABC00150"
                /// gives 150, which is within 100 to 200, so the result is true. For a single
                /// serial, stop equals start, so only an exact numeric match passes.
                /// </summary>
                public bool IsInRange(string serial)
                {
                    int value = SerialToNumber(serial);
                    int start = SerialToNumber(this.Start);
                    int stop;

                    if (Stop != "") stop = SerialToNumber(Stop);
                    else stop = start;

                    return (value >= start && value <= stop);
                }

                /// <summary>
                /// Compares only the numeric tails, so "AAA00042" and "ZZZ00042" are equal.
                /// </summary>
                public static bool AreEqual(string s1, string s2)
                {
                    int sn1 = SerialToNumber(s1);
                    int sn2 = SerialToNumber(s2);
                    return sn1 == sn2;
                }
            }
        }
        #endregion
    }
}
