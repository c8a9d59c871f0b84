/*
 * Keeps a test history as an XML document stored in one entry of a password-protected zip file.
 * Open creates the zip with an empty ServiceLog root when the file is missing, extracts the entry
 * into memory, parses it and rebuilds LoadedTests from each Tests element. AddRecord appends a new
 * Tests element to the in-memory document only, and Close serializes the document and replaces the
 * zip entry. Open must succeed first: until then _root and _doc are null, so AddRecord and Close
 * do nothing. Errors in Open and Close are logged and shown in a message box, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Windows;
using System.Xml.Linq;
using Ionic.Zip;
using SeldeVo;
using Wpf_SelvaVio.Data;

namespace Wpf_SelvaVio.MRK980.Service
{
    public class TestHistoryLog
    {
        #region Constant

        /// <summary>
        /// Element and attribute names shared by reading in LoadXmData and writing in AddRecord;
        /// renaming one stops logs already on disk from loading.
        /// </summary>
        private class Tags
        {
            public const string ROOT = "ServiceLog";

            public const string TESTS = "Tests";
            public const string TEST = "Test";

            public const string START_TIME = "StartTime";
            public const string STOP_TIME = "StopTime";

            public const string USER = "User";
            public const string MANAGER = "Manager";

            public const string DEV_MODEL = "DeviceModel";
            public const string DEV_SERIAL = "DeviceSerial";
            public const string DEV_FW = "DeviceFw";

            public const string DUT_MODEL = "DutModel";
            public const string DUT_SERIAL = "DutSerial";
            public const string DUT_FW = "DutFw";
            public const string DUT_HW_REV = "DutHwRev";

            public const string CODE = "Code";
            public const string AUTH_FILE = "AuthFile";
            public const string RESULT = "Result";
        }
        #endregion

        #region Members

        #endregion

        #region Properties

        /// <summary>
        /// LoadXmData appends here without clearing, so the list grows if Open runs more than once.
        /// </summary>
        public List<TestExecutionRecord> LoadedTests = new List<TestExecutionRecord>();
        #endregion

        /// <summary>
        /// Name of the zip entry that Open reads and Close rewrites.
        /// </summary>
        const string CSV_FNAME = "tests.xml";

        string _fname;
        XDocument _doc;
        const string PSW = "<ZIP_PASSWORD>";
        XElement _root;

        /// <summary>
        /// Create empty log
        /// </summary>
        /// <param name="fname"></param>
        void CreateZip(string fname)
        {
            DateTime now = DateTime.Now;
            MemoryStream ms = new MemoryStream();

            XDocument doc = new XDocument();
            XElement el = new XElement("ServiceLog");
            // The root uses a literal equal to Tags.ROOT, which Open looks up; the date text
            // follows the current culture.
            el.Add(new XAttribute("CreationDate", $"{now.ToShortDateString()} {now.ToLongTimeString()}"));
            doc.Add(el);
            doc.Save(ms);
            // Rewind so AddEntry reads the XML from its start.
            ms.Position = 0;

            using (ZipFile zf = new ZipFile())
            {
                // The password is set before AddEntry, so the entry is written protected with it.
                zf.Password = PSW;
                zf.AddEntry(CSV_FNAME, ms);
                zf.Save(fname);
            }

            ms.Close();
        }

        /// <summary>
        /// Open tests log (xml file within zip container)
        /// </summary>
        /// <param name="fname">Path to log (*.zip)</param>
        public void Open(string fname)
        {
            try
            {
                if (!File.Exists(fname))
                {
                    CreateZip(fname);
                }

                _fname = fname;
                using (var zipFile = ZipFile.Read(_fname))
                {
                    // Set before Extract so the protected entry can be decrypted.
                    zipFile.Password = PSW;
                    MemoryStream stream = new MemoryStream();
                    foreach (ZipEntry entry in zipFile)
                    {
                        if (entry.FileName == CSV_FNAME)
                        {
                            // Only the first entry named CSV_FNAME is read; if there is none, the
                            // stream stays empty and XDocument.Load throws into the catch below.
                            entry.Extract(stream);
                            break;
                        }
                    }

                    if (stream != null)
                    {
                        stream.Seek(0, SeekOrigin.Begin);

                        _doc = XDocument.Load(stream);
                        // If the root element is not named ServiceLog, _root stays null, and both
                        // loading and AddRecord are skipped.
                        _root = _doc.Element(Tags.ROOT);

                        LoadXmData();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
                MyMessageBox.Show(ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
        }

        private void LoadXmData()
        {
            if (_root != null)
            {
                foreach (var node in _root.Elements(Tags.TESTS))
                {
                    // A missing attribute or an unparsable date throws here, and only that Tests
                    // element is skipped.
                    try
                    {
                        // Times are parsed in the current culture, the same culture-dependent
                        // short-date plus long-time form that AddRecord writes.
                        DateTime startTime = DateTime.Parse(node.Attribute(Tags.START_TIME).Value);
                        DateTime stopTime = DateTime.Parse(node.Attribute(Tags.STOP_TIME).Value);
                        string model = node.Attribute(Tags.DUT_MODEL).Value;
                        string serial = node.Attribute(Tags.DUT_SERIAL).Value;
                        string fw = node.Attribute(Tags.DUT_FW).Value;
                        string hwRev = node.Attribute(Tags.DUT_HW_REV).Value;

                        var execRecord = TestExecutionRecord.CreateFromLog(startTime, stopTime, model, serial, fw, hwRev);

                        foreach (var el in node.Elements(Tags.TEST))
                        {
                            string code = el.Attribute(Tags.CODE).Value;
                            // "0" means Fail, and any other value reads as Pass, mirroring the 0/1
                            // written by AddRecord.
                            TestExecution result = el.Attribute(Tags.RESULT).Value == "0" ?  TestExecution.Fail : TestExecution.Pass;

                            // The string overload only adds to the colored summary, so
                            // TestExecuted of a loaded record stays empty.
                            execRecord.AddTestResult(code, result);
                        }

                        LoadedTests.Add(execRecord);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Add new test records and write it immediately to log
        /// </summary>
        /// <param name="record"></param>
        public void AddRecord(TestExecutionRecord record, WDevice device)
        {
            if (_root != null)
            {
                // Built in memory only; it reaches the file when Close saves the document.
                var rootRecord = new XElement(Tags.TESTS);
                rootRecord.Add(new XAttribute(Tags.START_TIME, $"{record.StartTime.ToShortDateString()} {record.StartTime.ToLongTimeString()}"));
                rootRecord.Add(new XAttribute(Tags.STOP_TIME, $"{record.StopTime.ToShortDateString()} {record.StopTime.ToLongTimeString()}"));

                rootRecord.Add(new XAttribute(Tags.USER, Environment.UserName));
                rootRecord.Add(new XAttribute(Tags.MANAGER, Const.APP_VER));
                rootRecord.Add(new XAttribute(Tags.DEV_MODEL, WDevice.GetCommercialName(device.DeviceModel)));
                rootRecord.Add(new XAttribute(Tags.DEV_SERIAL, device.Serial.Value));
                rootRecord.Add(new XAttribute(Tags.DEV_FW, device.ProductVer.ToString()));

                rootRecord.Add(new XAttribute(Tags.DUT_MODEL, record.Model));
                rootRecord.Add(new XAttribute(Tags.DUT_SERIAL, record.Serial));
                rootRecord.Add(new XAttribute(Tags.DUT_FW, record.FW));
                rootRecord.Add(new XAttribute(Tags.DUT_HW_REV, record.HwRev));

                foreach (var kvp in record.TestExecuted)
                {
                    // Tests that never ran are left out of the log.
                    if (kvp.Value.Result != TestExecution.NotExecuted)
                    {
                        XElement testRecord = new XElement(Tags.TEST);
                        testRecord.Add(new XAttribute(Tags.CODE, kvp.Value.TestCode));

                        // Only Fail is stored as 0; every other executed result is stored as 1.
                        switch (kvp.Value.Result)
                        {
                            case TestExecution.Fail:
                                testRecord.Add(new XAttribute(Tags.RESULT, 0));
                                break;
                            default:
                                testRecord.Add(new XAttribute(Tags.RESULT, 1));
                                break;
                        }

                        testRecord.Add(new XAttribute(Tags.AUTH_FILE, ServiceAuthTestTable.Instance.GetAuthFile(kvp.Value.TestCode, record.Serial)));
                        // Each test type appends its own detail attributes, such as ADistNom or
                        // AudioSN.
                        kvp.Value.AddDetailsResultsToLog(testRecord);

                        rootRecord.Add(testRecord);
                    }
                }

                _root.Add(rootRecord);
            }
        }

        /// <summary>
        /// Close file
        /// </summary>
        public void Close()
        {
            if (_doc != null)
            {
                try
                {
                    // The whole document is written again, so loaded records and those added since
                    // Open are saved together.
                    MemoryStream stream = new MemoryStream();
                    _doc.Save(stream);
                    stream.Position = 0;
                    
                    using (var zipFile = ZipFile.Read(_fname)) 
                    {
                        zipFile.Password = PSW;
                        foreach (ZipEntry entry in zipFile)
                        {
                            if (entry.FileName == CSV_FNAME)
                            {
                                // Removing and re-adding replaces the entry under the password set
                                // above; if no entry has this name, nothing is added and the zip
                                // is saved as it was.
                                zipFile.RemoveEntry(CSV_FNAME);
                                zipFile.AddEntry(CSV_FNAME, stream);
                                break;
                            }
                        }

                        zipFile.Save(_fname);
                    }
                    
                    stream.Close();
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                    MyMessageBox.Show(ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
        }
    }
}
