using System;
using System.Linq;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Linq;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;

using Brarolio.Core.Log;
using Brarolio.Core.Data;
using Brarolio.Core.Diagnostic;


namespace Brarolio.Core.DataList
{
    /// <summary>
    /// Class implements XML data-list support for device communications.
    /// </summary>
    public class DataList : ModelBase
    {
        //--------------------------------------------------------------------
        #region Con(de)structors

        /// <summary>
        /// Class creator.
        /// </summary>
        public DataList(ILogger logger)
        {
            _logger = logger;

            Configuration = new DataListConfiguration();
            Enums = new Enums();
            BitMaskData = new BitMaskData();
            Domains = new Domains();
        }

        #endregion


        //--------------------------------------------------------------------
        #region Properties

        /// <summary>
        /// Returns XML definitions version.
        /// </summary>       
        public string XmlVersion { get; private set; }

        /// <summary>
        /// Returns major protocol version.
        /// </summary>
        public int MajorProtocolVersion { get; private set; }

        /// <summary>
        /// Returns minor protocol version.
        /// </summary>
        public int MinorProtocolVersion { get; private set; }

        /// <summary>
        /// Gets/sets loaded status.
        /// </summary>
        public bool IsLoaded
        {
            get { return _isLoaded; }
            set { Set(ref _isLoaded, value, nameof(IsLoaded)); }
        }
        private bool _isLoaded;

        /// <summary>
        /// Holds enums definitions.
        /// </summary>
        public Enums Enums { get; private set; }

        /// <summary>
        /// Holds bit mask definitions.
        /// </summary>
        public BitMaskData BitMaskData { get; private set; }

        /// <summary>
        /// Holds parameter domains.
        /// </summary>
        public Domains Domains { get; private set; }

        /// <summary>
        /// Holds configuration parameters.
        /// </summary>
        public readonly DataListConfiguration Configuration;

        #endregion


        // ------------------------------------------------------------
        #region Datalist properties presetup functionality

        private const string PRESET_VER = "1.0";

        private class PresetTags
        {
            public const string ROOT = "Preset";
            public const string VER = "Ver";
            public const string PARAMETER = "Parameter";
            public const string DOMAIN_NAME = "DomainName";
            public const string DOMAIN_ID = "DomainID";
            public const string NAME = "Name";
            public const string GROUP_NAME = "GroupName";
            public const string ID = "ID";
            public const string INDEX = "Index";
            public const string ADDRESS = "Address";
            public const string VALUE = "Value";
        }

        #endregion


        //--------------------------------------------------------------------
        #region Private fields

        private const string SEP_80 = "//------------------------------------------------------------------------------";
        private const string SEP_60 = "//----------------------------------------------------------";

        private ILogger _logger;

        private string _fname;

        #endregion


        //--------------------------------------------------------------------
        #region Public functions

        /// <summary>
        /// Reads datalist XML file.
        /// </summary>
        /// <param name="fname">XML file name.</param>
        public void LoadFromXml(string fname)
        {
            if(!File.Exists(fname))
            {
                throw new IOException($"Data list file: \'{fname}\' doesn't exist.");
            }

            try
            {
                LoadFromXml(new FileStream(fname, FileMode.Open, FileAccess.Read, FileShare.Read));

                _fname = fname;
            }
            catch(Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Loads data from stream.
        /// </summary>
        /// <param name="stream">Input stream.</param>
        public void LoadFromXml(Stream stream)
        {
            IsLoaded = false;

            using(stream)
            {
                var dataListElement = XDocument.Load(stream).Element("data_list");
                Domains.Clear();
                Enums.Clear();
                BitMaskData.Clear();

                if(dataListElement != null)
                {
                    // XML_Version
                    XmlVersion = dataListElement.Attribute("xml_ver").Value;

                    // Configuration
                    var configurationElement = dataListElement.Element("configuration");
                    if(configurationElement != null)
                    {
                        try
                        {
                            Configuration.Load(configurationElement);
                        }
                        catch(Exception e)
                        {
                            throw new Exception("Error occurred loading configuration.", e);
                        }
                    }

                    // Enums  
                    var enumsElement = dataListElement.Element("enums");
                    if(enumsElement != null)
                    {
                        try
                        {
                            Enums.Load(enumsElement);
                        }
                        catch(Exception e)
                        {
                            throw new Exception("Error occurred loading enum definitions.", e);
                        }
                    }

                    // Bit-masks    
                    var bitMasksElement = dataListElement.Element("bit_masks");
                    if(bitMasksElement != null)
                    {
                        try
                        {
                            BitMaskData.Load(bitMasksElement);
                        }
                        catch(Exception e)
                        {
                            throw new Exception("Error occurred loading bit mask data definitions.", e);
                        }
                    }

                    // Domains    
                    var domainsElement = dataListElement.Element("domains");
                    if(domainsElement != null)
                    {
                        // Run through all existing domains
                        foreach(var domainElement in domainsElement.Elements("domain"))
                        {
                            var _domain = new Domain();

                            // Load domain
                            try
                            {
                                try
                                {
                                    _domain.Load(domainElement, Configuration, Enums, BitMaskData);
                                }
                                catch(Exception e)
                                {
                                    throw new Exception("Error occurred loading domain data.", e);
                                }

                                if(!(Domains.ContainsKey(_domain.ID)))
                                {
                                    Domains.Add(_domain.ID, _domain);
                                }
                                else
                                {
                                    throw new Exception($"Domain '{_domain.Name}' -  ID = {_domain.ID}: already defined.");
                                }
                            }
                            catch(Exception e)
                            {
                                throw new Exception("Error loading domain data:\n", e);
                            }
                        }
                    }
                    else
                    {
                        throw new MissingFieldException("XML parameters node domains missing.");
                    }
                }
                else
                {
                    throw new MissingFieldException("XML root node data_list missing.");
                }
            }

            IsLoaded = true;
        }

        /// <summary>
        /// Set protocol version data from response payload.
        /// </summary>
        /// <param name="data">Response payload.</param>
        /// <param name="index">Version data index.</param>
        public void Ver_SetFromPayload(byte[] data, int index)
        {
            DebugAssert.Assert(data.Length - index >= 2, $"Data list version: invalid response buffer length.");

            MajorProtocolVersion = data[index++];
            MinorProtocolVersion = data[index];
        }

        /// <summary>
        /// Get parameter on given address.
        /// </summary>
        /// <param name="data">Response payload.</param>
        /// <param name="index">Index indicating start of address.</param>
        public Parameter GetParameterFromPayload(byte[] data, int index)
        {
            Parameter parameter = null;

            if(data.Length - index >= 4)
            {
                var address = BitConverter.ToUInt32(data, index);
                var paddress = new ProtocolAddress(address);

                if(Domains.ContainsKey(paddress.Domain))
                {
                    try
                    {
                        parameter = Domains[paddress.Domain].Parameters.Single(x => x.Key == paddress.Address).Value;
                    }
                    catch
                    {
                    }
                }
            }

            return parameter;
        }

        /// <summary>
        /// Set parameter data from response payload.
        /// </summary>
        /// <param name="data">Response payload.</param>
        /// <param name="index">Parameter data index.</param>
        public Parameter Data_SetFromPayload(byte[] data, int index)
        {
            DebugAssert.Assert(data.Length - index >= 4, $"Data list version: invalid response buffer length.");

            // parameter property: address
            uint address = BitConverter.ToUInt32(data, index);
            index += 4;
            var paddress = new ProtocolAddress(address);

            // update parameter data
            if(Domains.ContainsKey(paddress.Domain))
            {
                Parameter parameter = null;
                try
                {
                    parameter = Domains[paddress.Domain].Parameters.Single(x => x.Key == paddress.Address).Value;
                }
                catch
                {
                }

                if(parameter != null)
                {
                    if(parameter.IsReadable)
                    {
                        parameter.SetFromPayload(data, index);
                    }
                    return parameter;
                }
                else
                {
                    DebugAssert.Assert(false, $"Received response from not handled parameter: Domain: {paddress.Domain}, ID = {paddress.ID}.");
                }
            }

            return null;
        }

        /// <summary>
        /// Delegate to remote device IsSupportedVersion method if we want to check
        /// compatibility of local software with remote device.
        /// </summary>
        /// <param name="isSupportedByTargetPredicate">Delegate to remote device IsSupportedVersion method.</param>
        public void VerifyParameterSupport(Func<string, bool> isSupportedByTargetPredicate)
        {
            if(isSupportedByTargetPredicate != null)
            {
                foreach(var domain in Domains.Values)
                {
                    foreach(var parameter in domain.Parameters.Values)
                    {
                        // set IsSupported flag
                        if(!string.IsNullOrEmpty(parameter.MinimumSupportedVersion))
                        {
                            parameter.IsSupportedByTarget = isSupportedByTargetPredicate(parameter.MinimumSupportedVersion);
                        }
                        else
                        {
                            parameter.IsSupportedByTarget = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves preset file async.
        /// </summary>
        /// <param name="fname">File name.</param>
        /// <param name="parameters">Parameters to save to the file.</param>
        public Task SavePresetAsync(string fname, List<Parameter> parameters)
        {
            if(parameters == null)
            {
                throw new Exception("SavePreset error: parameters list is null.");
            }

            try
            {
                return Task.Run(() =>
                {
                    SavePreset(fname, parameters);
                });
            }
            catch(Exception e)
            {
                throw new Exception("Error occurred saving parameter preset.", e);
            }
        }

        /// <summary>
        /// Loads preset file async.
        /// </summary>
        /// <param name="fname">File name.</param>
        /// <param name="device">Remote communication device.</param>
        public Task LoadPresetAsync(string fname, IDataListDevice device)
        {
            if(!File.Exists(fname))
            {
                throw new Exception("LoadPreset error: file " + fname + " doesn't exist.");
            }
            if(device == null)
            {
                throw new NullReferenceException("LoadPreset error: null reference to device.");
            }

            try
            {
                return Task.Run(() =>
                {
                    LoadPreset(fname, device);
                });
            }
            catch(Exception e)
            {
                throw new Exception("Error occurred loading parameter preset.", e);
            }
        }

        #endregion


        //--------------------------------------------------------------------
        #region Private functions

        /// <summary>
        /// Loads preset file.
        /// </summary>
        /// <param name="fname">File name.</param>
        /// <param name="device">Reference to remote communication device.</param>
        private void LoadPreset(string fname, IDataListDevice device)
        {
            XDocument doc;
            try
            {
                doc = XDocument.Load(fname);
            }
            catch(Exception e)
            {
                throw new Exception("Error opening preset file: " + fname + ".", e);
            }

            var presetElement = doc?.Element(PresetTags.ROOT);
            if(presetElement != null)
            {
                foreach(var parameterElement in presetElement.Elements(PresetTags.PARAMETER))
                {
                    string domainName = "";
                    XmlParser.GetAttribute(parameterElement, PresetTags.DOMAIN_NAME, ref domainName, false);
                    
                    var domain = this.Domains.Where(kvp => kvp.Value.Name == domainName)
                        .Select(kvp => kvp.Value)
                        .FirstOrDefault();
                    if(domain != null)
                    {
                        string groupName = "";
                        XmlParser.GetAttribute(parameterElement, PresetTags.GROUP_NAME, ref groupName, true);

                        string parameterName = "";
                        XmlParser.GetAttribute(parameterElement, PresetTags.NAME, ref parameterName, true);

                        int index = -1;
                        XmlParser.GetAttribute(parameterElement, PresetTags.INDEX, ref index, true);

                        var parameter = domain.Parameters.Where(kvp => kvp.Value.Name == parameterName && kvp.Value.Index == index && kvp.Value.GroupName == groupName)
                            .Select(kvp => kvp.Value)
                            .FirstOrDefault();
                        if(parameter != null)
                        {
                            if(parameter.IsWritable)
                            {
                                if(parameter.DataType == DataType.String)
                                {
                                    string val = string.Empty;
                                    XmlParser.GetAttribute(parameterElement, PresetTags.VALUE, ref val, true);
                                    device.SendCmd_DataListWriteData(parameter, val);
                                }
                                else
                                {
                                    double val = 0.0d;
                                    XmlParser.GetAttribute(parameterElement, PresetTags.VALUE, ref val, true);
                                    device.SendCmd_DataListWriteData(parameter, val);
                                }
                            }
                        }
                        else
                        {
                            throw new Exception($"Parameter not found: {parameterElement}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves preset file.
        /// </summary>
        /// <param name="fname">File name.</param>
        /// <param name="parameters">List of parameters to save to file.</param>
        private void SavePreset(string fname, List<Parameter> parameters)
        {
            XDocument doc = new XDocument();

            XElement presetElement = new XElement(PresetTags.ROOT);
            presetElement.Add(new XAttribute(PresetTags.VER, PRESET_VER));

            foreach(var parameter in parameters)
            {
                var parameterElement = new XElement(PresetTags.PARAMETER);

                parameterElement.Add(new XAttribute(PresetTags.DOMAIN_NAME, Domains[parameter.DomainId].Name));
                parameterElement.Add(new XAttribute(PresetTags.DOMAIN_ID, parameter.DomainId));

                parameterElement.Add(new XAttribute(PresetTags.GROUP_NAME, parameter.GroupName));
                parameterElement.Add(new XAttribute(PresetTags.NAME, parameter.Name));
                parameterElement.Add(new XAttribute(PresetTags.ID, parameter.ID));
                parameterElement.Add(new XAttribute(PresetTags.INDEX, parameter.Index));

                if(parameter is StringParameter strParameter)
                {
                    parameterElement.Add(new XAttribute(PresetTags.VALUE, strParameter.TextValue ?? ""));
                }
                else if(parameter is NumericParameter numParameter)
                {
                    parameterElement.Add(new XAttribute(PresetTags.VALUE, Math.Round(numParameter.NumericValue, GetStepDecimals(numParameter.Step))));
                }

                presetElement.Add(parameterElement);
            }

            doc.Add(presetElement);
            doc.Save(fname);
        }

        /// <summary>
        /// Generate fw_source files with Datalist definitions.
        /// </summary>
        /// <param name="path">Path to directory where to put generated source files.</param>
        /// <param name="appName">Generating application name.</param>
        /// <param name="appVersion">Generating application version.</param>
        public async Task GenerateFilesAsync(string path, string appName, string appVersion)
        {
            if(!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException("Required path: " + path + ", doesn't exist.");
            }

            if(!IsLoaded)
            {
                throw new InvalidOperationException("Datalist not loaded.");
            }

            try
            {
                await Task.Run(() =>
                {
                    CreateFwFiles(path, appName, appVersion);
                });
            }
            catch(Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Create fw_sources files with Datalist parameters.
        /// </summary>
        /// <param name="path">Path where to build files.</param>
        private void CreateFwFiles(string path, string appName, string appVersion)
        {
            try
            {
                GenerateEnumFile(Path.Combine(path, "dl_enum.h"), appName, appVersion);
            }
            catch(Exception e)
            {
                throw new Exception("Error occurred creating enum file.", e);
            }

            try
            {
                GenerateBitMaskFile(Path.Combine(path, "dl_bitmask.h"), appName, appVersion);
            }
            catch(Exception e)
            {
                throw new Exception("Error occurred creating bitmask file.", e);
            }

            try
            {
                GenerateDefinitionsFile(Path.Combine(path, "dl_def.h"), appName, appVersion);
            }
            catch(Exception e)
            {
                throw new Exception("Error occurred creating definitions file.", e);
            }
        }

        /// <summary>
        /// Returns number of decimal places of given step (at most 15).
        /// </summary>
        /// <param name="step">Parameter step.</param>
        private static int GetStepDecimals(double step)
        {
            return Math.Min(15, (decimal.GetBits((decimal)step)[3] >> 16) & 0xFF);
        }

        private void AddGeneratedFileHeader(StringCollection lines, string info, string appName, string appVersion)
        {
            lines.Add("/*");
            lines.Add($"\t{info}.");
            lines.Add($"\tDatalist source file: {(_fname != null ? new FileInfo(_fname).Name : "stream")}.");
            lines.Add($"\tGenerated by: {appName} {appVersion}.");
            lines.Add("\tDO NOT EDIT THIS FILE!");
            lines.Add("*/");
            lines.Add(string.Empty);
        }


        #region Enums file
        /// <summary>
        /// Write enums definitions source file.
        /// </summary>
        /// <param name="fname">Path to file.</param>
        /// <param name="appName">Generating application name.</param>
        /// <param name="appVersion">Generating application version.</param>
        private void GenerateEnumFile(string fname, string appName, string appVersion)
        {
            StringCollection lines = new StringCollection();
            string guard = "__DL_ENUM_H__";

            AddGeneratedFileHeader(lines, "Data list enums definitions", appName, appVersion);

            lines.Add("#ifndef " + guard);
            lines.Add("#define " + guard);
            lines.Add(string.Empty);
            lines.Add(string.Empty);
            lines.Add(SEP_80);
            lines.Add("// User defined enums");

            foreach(var _enum in Enums)
            {
                int _enumItems = 0;
                string enumName = $"DL_{_enum.Name}";

                lines.Add(string.Empty);
                lines.Add($"// Enum: {_enum.Name}; ID = {_enum.ID}");
                lines.Add("typedef enum");
                lines.Add("{");

                foreach(var item in _enum.Values)
                {
                    lines.Add($"\t{enumName}__{item.Value.Name} = {item.Key},");
                    _enumItems++;
                }

                lines.Add(string.Empty);
                lines.Add($"\t{enumName}__ITEMS_NUM = {_enumItems},");

                lines.Add("} " + enumName + ";");
            }

            lines.Add(SEP_80);
            lines.Add(string.Empty);
            lines.Add(string.Empty);

            lines.Add("#endif // " + guard);

            using(StreamWriter sw = new StreamWriter(fname))
            {
                foreach(var s in lines)
                {
                    sw.WriteLine(s);
                }
            }
        }
        #endregion Enums file


        #region Bitmask file
        /// <summary>
        /// Write bitmasks definitions source file.
        /// </summary>
        /// <param name="fname">Path to file.</param>
        /// <param name="appName">Generating application name.</param>
        /// <param name="appVersion">Generating application version.</param>
        private void GenerateBitMaskFile(string fname, string appName, string appVersion)
        {
            StringCollection lines = new StringCollection();
            string guard = "__DL_BITMASK_H__";

            AddGeneratedFileHeader(lines, "Data list bitmask definitions", appName, appVersion);
            lines.Add("#ifndef " + guard);
            lines.Add("#define " + guard);
            lines.Add(string.Empty);
            lines.Add(string.Empty);

            foreach(var _bitMask in this.BitMaskData)
            {
                lines.Add(SEP_80);
                lines.Add("// " + _bitMask.Name);

                foreach(var bit in _bitMask.Bits)
                {
                    string prefix = $"DL_BITMASK__{_bitMask.Name}_{bit.Name}__POS";

                    lines.Add($"#define {prefix}         {bit.Position}u");
                    lines.Add(
                        $"#define DL_BITMASK__{_bitMask.Name}__{bit.Name}__MASK       (1 << {prefix})\t// 0x{1 << bit.Position:X8}");
                }

                lines.Add(SEP_80);
                lines.Add(string.Empty);
            }

            lines.Add(SEP_80);
            lines.Add(string.Empty);

            lines.Add("#endif // " + guard);

            using(StreamWriter sw = new StreamWriter(fname))
            {
                foreach(var s in lines)
                {
                    sw.WriteLine(s);
                }
            }
        }
        #endregion Bitmask file


        /// <summary>
        /// Generate datalist definitions file.
        /// </summary>
        /// <param name="fname">Path to file.</param>
        /// <param name="appName">Generating application name.</param>
        /// <param name="appVersion">Generating application version.</param>
        private void GenerateDefinitionsFile(string fname, string appName, string appVersion)
        {
            StringCollection lines = new StringCollection();
            string guard = "__DL_DEF_H__";

            AddGeneratedFileHeader(lines, "Data list definitions", appName, appVersion);

            lines.Add("#ifndef " + guard);
            lines.Add("#define " + guard);
            lines.Add(string.Empty);
            lines.Add(string.Empty);

            lines.Add(SEP_80);
            lines.Add("// Definitions");
            lines.Add(string.Empty);
            lines.Add($"#define DL_VER_MAJ\t\t{MajorProtocolVersion}");
            lines.Add($"#define DL_VER_MIN\t\t{MinorProtocolVersion}");
            lines.Add(SEP_80);

            AddDomainsId(lines);
            AddParametersRangeAndDefaults(lines);
            AddParametersAddress(lines);
            AddParameterItemsTable(lines);
            AddParameterNames(lines);

            lines.Add(string.Empty);
            lines.Add(string.Empty);
            lines.Add("#endif // " + guard);

            using(StreamWriter sw = new StreamWriter(fname))
            {
                foreach(var s in lines)
                {
                    sw.WriteLine(s);
                }
            }
        }

        private void AddDomainsId(StringCollection lines)
        {
            lines.Add(string.Empty);
            lines.Add(SEP_80);
            lines.Add(string.Empty);
            lines.Add("// Domains IDs");

            string domain = "DL_DOMAIN";
            lines.Add("typedef enum");
            lines.Add("{");

            foreach(var d in Domains.Values)
            {
                lines.Add($"\t{domain}__{d.Name} = {d.ID},");
            }
            lines.Add("} " + domain + ";");
            lines.Add(string.Empty);

            int index = 0;
            domain = domain + "_ID";
            lines.Add("// Domains indexes");
            lines.Add("typedef enum");
            lines.Add("{");
            foreach(var d in Domains.Values)
            {
                lines.Add($"\t{domain}__{d.Name} = {index++},");
            }
            lines.Add(string.Empty);
            lines.Add($"\t{domain}__ITEMS_NUM = {index},");
            lines.Add("} " + domain + ";");
            lines.Add(SEP_80);
        }

        private void AddParametersId(StringCollection lines)
        {
            lines.Add(string.Empty);
            int itemIndex;
            string tblName;
            foreach(var d in Domains.Values)
            {
                lines.Add(SEP_80);
                lines.Add("// Domain " + d.Name + " Parameters IDs");
                itemIndex = 0;
                tblName = "DL_DOMAIN_" + d.Name + "_PARAM";
                lines.Add("typedef enum");
                lines.Add("{");

                foreach(var g in d.Parameters.Select(kvp => kvp.Value).OrderBy(p => p.ID).GroupBy(p => p.GroupName))
                {
                    string groupName = RemoveCamelAndMakeUpper(g.Key);

                    lines.Add($"\t//----------------------------------------------------------");
                    lines.Add($"\t// Group: " + groupName);
                    lines.Add($"\t{"DL_DOMAIN_" + d.Name + "_" + groupName}__FIRST = {g.First().ID},");
                    lines.Add(string.Empty);

                    itemIndex = 0;
                    foreach(var p in g)
                    {
                        lines.Add($"\t{tblName}__{groupName}_{p.Name} = {p.ID},");
                        itemIndex++;
                    }

                    lines.Add(string.Empty);
                    lines.Add($"\t{"DL_DOMAIN_" + d.Name + "_" + groupName}__LAST = {g.Last().ID},");
                    lines.Add($"\t//----------------------------------------------------------");
                    lines.Add(string.Empty);
                }
                lines.Add("} " + tblName + ";");
                lines.Add(string.Empty);

                lines.Add("// Domain " + d.Name + " Parameters indexes");
                tblName = "DL_DOMAIN_" + d.Name + "_PARAM_ID";
                lines.Add("typedef enum");
                lines.Add("{");
                itemIndex = 0;
                foreach(var p in d.Parameters.Values)
                {
                    lines.Add($"\t{tblName}__{RemoveCamelAndMakeUpper(p.GroupName)}_{p.Name} = {itemIndex++},");
                }
                lines.Add(string.Empty);
                lines.Add($"\t{tblName}__ITEMS_NUM = {itemIndex},");
                lines.Add("} " + tblName + ";");
                lines.Add(SEP_80);
                lines.Add(string.Empty);
            }
        }

        /// <summary>
        /// Write out parameters range control macros and default values.
        /// </summary>
        /// <param name="lines">Output lines collection.</param>
        private void AddParametersRangeAndDefaults(StringCollection lines)
        {
            lines.Add(string.Empty);
            lines.Add(SEP_80);
            lines.Add("// Parameters range control macros and default values");
            lines.Add(string.Empty);

            foreach(var d in Domains.Values)
            {
                string domainName = d.Name;

                lines.Add(SEP_60);
                lines.Add("// Domain " + d.Name);
                lines.Add(string.Empty);

                foreach(var p in d.Parameters.Values)
                {
                    string groupName = RemoveCamelAndMakeUpper(p.GroupName);
                    string parameterName = p.Name;
                    if(p.Index == 0)
                    {
                        parameterName = parameterName.Replace("[0]", "");
                    }
                    else if(p.Index > 0)
                    {
                        continue;
                    }

                    lines.Add("// " + parameterName);

                    if(p is NumericParameter np)
                    {
                        string typeSuffix = GetNumericParameterTypeSpecifier(np);

                        lines.Add("#define DL_PARAM__" + domainName + "__" + groupName + "__" + parameterName + "__MIN        " + GetNumericParameterValueFormat(np, np.CommunicationRange.Minimum) + typeSuffix);
                        lines.Add("#define DL_PARAM__" + domainName + "__" + groupName + "__" + parameterName + "__MAX        " + GetNumericParameterValueFormat(np, np.CommunicationRange.Maximum) + typeSuffix);

                        if(np.DefaultValue != null)
                        {
                            lines.Add("#define DL_PARAM__" + domainName + "__" + groupName + "__" + parameterName + "__DEFAULT     " + GetNumericParameterValueFormat(np, (double)(double)np.DefaultValueDataListFormat) + typeSuffix);
                        }
                    }
                    else if(p is StringParameter sp)
                    {
                        lines.Add(string.Format("#define DL_DOMAIN_{0}__{1}__{2}__LEN             {3}", domainName, groupName, parameterName, sp.EffectiveMaxLength));
                        if(sp.MustBeNullTerminated)
                        {
                            lines.Add("#define DL_DOMAIN_" + domainName + "__" + groupName + "__" + parameterName + "__IS_NULL_TERM    1");
                        }
                        else
                        {
                            lines.Add("#define DL_DOMAIN_" + domainName + "__" + groupName + "__" + parameterName + "__IS_NULL_TERM    0");
                        }

                        if(!string.IsNullOrEmpty((string)sp.DefaultValue))
                        {
                            lines.Add($"#define DL_PARAM__{domainName}__{groupName}__{parameterName}__DEFAULT    \"{sp.DefaultValue}\"");
                        }
                    }
                }

                lines.Add(SEP_60);
                lines.Add(string.Empty);
            }
            lines.RemoveAt(lines.Count - 1);
            lines.RemoveAt(lines.Count - 1);
            lines.Add(SEP_80);
        }

        /// <summary>
        /// Write out parameters addresses.
        /// </summary>
        /// <param name="lines">Output lines collection.</param>
        private void AddParametersAddress(StringCollection lines)
        {
            lines.Add(string.Empty);
            lines.Add(SEP_80);
            lines.Add("// Parameters datalist addresses");

            foreach(var d in Domains.Values)
            {
                string domainName = d.Name.ToUpper();

                foreach(var g in d.Parameters.Select(kvp => kvp.Value).OrderBy(p => p.ID).GroupBy(p => p.GroupName))
                {
                    string groupName = RemoveCamelAndMakeUpper(g.Key);

                    foreach(var p in g)
                    {
                        string parameterName = p.Name;
                        if(p.Index <= 0)
                        {
                            if(p.Index == 0)
                            {
                                parameterName = parameterName.Replace("[0]", "");
                            }

                            lines.Add(string.Format("#define DL_ITEM_ADDR__{0}__{1}__{2}\t\t\t0x{3:X8}", domainName, groupName, parameterName, p.Address));
                        }
                    }
                }
            }
            lines.Add(SEP_80);
        }

        /// <summary>
        /// Write out parameter items table.
        /// </summary>
        /// <param name="lines">Output lines collection.</param>
        private void AddParameterItemsTable(StringCollection lines)
        {
            lines.Add(string.Empty);
            lines.Add(SEP_80);
            lines.Add("// Parameters unique ordered IDs");

            lines.Add("typedef enum");
            lines.Add("{");

            int uniqueId = 0;
            foreach(var d in Domains.Values)
            {
                string domainName = d.Name.ToUpper();

                foreach(var g in d.Parameters.Select(kvp => kvp.Value).OrderBy(p => p.ID).GroupBy(p => p.GroupName))
                {
                    string groupName = RemoveCamelAndMakeUpper(g.Key);

                    foreach(var p in g)
                    {
                        string parameterName = p.Name;
                        if(p.Index <= 0)
                        {
                            if(p.Index == 0)
                            {
                                parameterName = parameterName.Replace("[0]", "");
                            }

                            lines.Add(string.Format("\tDL_ITEM_ID__{0}__{1}__{2} = {3},", domainName, groupName, parameterName, uniqueId));
                            uniqueId++;
                        }
                    }
                }
            }
            lines.Add(string.Empty);
            lines.Add("\tDL_ITEM_ID__NUM,");
            lines.Add("} DL_ITEM_ID;");
            lines.Add(string.Empty);

            lines.Add(SEP_80);

            int firstDomainIndex = 0;
            int lastDomainIndex;
            lines.Add("// Domains ranges");
            foreach(var d in Domains.Values)
            {
                string domainName = d.Name.ToUpper();
                lastDomainIndex = d.Parameters.Count - d.Parameters.Where(x => x.Value.Index > 0).Count();

                lines.Add($"#define DL_DOMAIN__{domainName}__FIRST\t\t{firstDomainIndex}");
                lines.Add($"#define DL_DOMAIN__{domainName}__LAST\t\t{firstDomainIndex + lastDomainIndex - 1}");
                lines.Add($"#define DL_DOMAIN__{domainName}__NUM\t\t{lastDomainIndex}");
                lines.Add(string.Empty);

                firstDomainIndex += lastDomainIndex;
            }

            lines.Add("// Parameters IDs ranges");
            firstDomainIndex = 0;
            foreach(var d in Domains.Values)
            {
                string domainName = d.Name.ToUpper();
                lastDomainIndex = d.Parameters.Count - d.Parameters.Where(x => x.Value.Index > 0).Count();

                lines.Add($"#define DL_ITEM_ID__{domainName}__FIRST\t\t{firstDomainIndex}");
                lines.Add($"#define DL_ITEM_ID__{domainName}__LAST\t\t{firstDomainIndex + lastDomainIndex - 1}");

                var groups = d.Parameters.Select(kvp => kvp.Value).OrderBy(p => p.ID).GroupBy(p => p.GroupName);
                int firstGroupIndex = firstDomainIndex;
                foreach(var g in groups)
                {
                    string groupName = RemoveCamelAndMakeUpper(g.Key);
                    int groupItemsNum = g.Count(x => x.Index <= 0);
                    lines.Add($"#define DL_ITEM_ID__{domainName}__{groupName}__FIRST\t\t{firstGroupIndex}");
                    lines.Add($"#define DL_ITEM_ID__{domainName}__{groupName}__LAST\t\t{firstGroupIndex + groupItemsNum - 1}");
                    lines.Add($"#define DL_ITEM_ID__{domainName}__{groupName}__NUM\t\t{groupItemsNum}");

                    firstGroupIndex += groupItemsNum;
                }
                firstDomainIndex += lastDomainIndex;

                lines.Add(string.Empty);
            }

            lines.Add("// Parameters tables initialization items");
            uniqueId = 0;
            lines.Add("#define DL_DOMAIN_ITEMS() \\");
            foreach(var d in Domains.Values)
            {
                string domainName = d.Name.ToUpper();

                foreach(var g in d.Parameters.Select(kvp => kvp.Value).OrderBy(p => p.ID).GroupBy(p => p.GroupName))
                {
                    string groupName = RemoveCamelAndMakeUpper(g.Key);

                    lines.Add($"\t/* Group: {domainName}.{groupName} */ \\");
                    foreach(var p in g)
                    {
                        if(p.Index <= 0)
                        {
                            if(p is EnumParameter ep)
                            {
                                string typeSuffix = GetNumericParameterTypeSpecifier(ep);
                                lines.Add($"\tDL_ITEM_MK__{ep.Enum.DataSize.ToString().ToUpper()}({uniqueId}" + $", 0x{p.Address:X8}, {p.Access}, " +
                                    $"{ep.CommunicationRange.Minimum}{typeSuffix}, " +
                                    $"{ep.CommunicationRange.Maximum}{typeSuffix}, " +
                                    $"{ep.DefaultValue}{typeSuffix}, 1, NONE), \\");
                            }
                            else if(p is BoolParameter bp)
                            {
                                string typeSuffix = GetNumericParameterTypeSpecifier(bp);
                                lines.Add($"\tDL_ITEM_MK__{p.DataType.ToString().ToUpper()}({uniqueId}" + $", 0x{p.Address:X8}, {p.Access}, " +
                                    $"{bp.DefaultValue}{typeSuffix}), \\");
                            }
                            else if(p is BitMaskParameter bmp)
                            {
                                lines.Add($"\tDL_ITEM_MK__{bmp.BitMask.DataSize.ToString().ToUpper()}({uniqueId}" + $", 0x{p.Address:X8}, {p.Access}, " +
                                    $"{bmp.CommunicationRange.Minimum}u, " +
                                    $"{bmp.CommunicationRange.Maximum}u, " +
                                    $"{bmp.DefaultValueDataListFormat}u, " +
                                    $"1, NONE), \\");
                            }
                            else if(p is NumericParameter np)
                            {
                                string typeSuffix = GetNumericParameterTypeSpecifier(np);
                                string unit = np.Unit != string.Empty ? np.Unit : "NONE";
                                lines.Add($"\tDL_ITEM_MK__{p.DataType.ToString().ToUpper()}({uniqueId}" + $", 0x{p.Address:X8}, {p.Access}, " +
                                    $"{ GetNumericParameterValueFormat(np, np.CommunicationRange.Minimum)}{typeSuffix}, " +
                                    $"{ GetNumericParameterValueFormat(np, np.CommunicationRange.Maximum)}{typeSuffix}, " +
                                    $"{GetNumericParameterValueFormat(np, (double)np.DefaultValueDataListFormat)}{typeSuffix}, " +
                                    $"{np.GetDataListResolution()}, " +
                                    $"{unit}), \\");
                            }
                            else if(p is StringParameter sp)
                            {
                                int mandatoryNulTerm = sp.MustBeNullTerminated ? 1 : 0;
                                lines.Add("\tDL_ITEM_MK__STR(" + $"{uniqueId}" + $", 0x{p.Address:X8}, {p.Access}, {sp.EffectiveMaxLength}, {mandatoryNulTerm}), \\");
                            }
                            else if(p is BinaryParameter binp)
                            {
                                lines.Add("\tDL_ITEM_MK__BIN(" + $"{uniqueId}" + $", 0x{p.Address:X8}, {p.Access}, {binp.Size}), \\");
                            }
                            uniqueId++;
                        }
                    }
                }
            }
            lines[lines.Count - 1] = lines[lines.Count - 1].Replace(", \\", ",");
            lines.Add(SEP_80);
        }

        /// <summary>
        /// Write out parameters names.
        /// </summary>
        /// <param name="lines">Output lines collection.</param>
        private void AddParameterNames(StringCollection lines)
        {
            lines.Add(string.Empty);
            lines.Add(SEP_80);
            lines.Add("// Parameters names");

            foreach(var d in Domains.Values)
            {
                string domainName = d.Name.ToUpper();
                lines.Add(string.Empty);
                lines.Add("// Domain: " + domainName);

                var groups = d.Parameters.Select(kvp => kvp.Value).OrderBy(p => p.ID).GroupBy(p => p.GroupName);

                List<string> itemNameMacros = new List<string>();

                foreach(var group in groups)
                {
                    string groupName = RemoveCamelAndMakeUpper(group.Key);
                    string groupNameMacro = "DL_ITEM_NAME__" + domainName + "__" + groupName;
                    lines.Add("#define " + groupNameMacro + " \\");
                    itemNameMacros.Add(groupNameMacro);

                    foreach(var p in d.Parameters.Select(kvp => kvp.Value).Where(x => x.GroupName == group.Key && x.Index <= 0))
                    {
                        string parameterName = p.Name;
                        if(p.Index == 0)
                        {
                            parameterName = parameterName.Replace("[0]", "");
                        }
                        lines.Add("\t\"" + RemoveCamelAndMakeUpper(p.GroupName) + "__" + parameterName + "\"" + ", \\");
                    }
                    lines[lines.Count - 1] = lines[lines.Count - 1].Replace(", \\", "");
                    lines.Add(string.Empty);
                }

                lines.Add("#define " + "DL_ITEM_NAME__" + domainName + " \\");
                foreach(var im in itemNameMacros)
                {
                    lines.Add("\t" + im + ", \\");
                }
                lines[lines.Count - 1] = lines[lines.Count - 1].Replace(", \\", "");
            }
            lines.Add(SEP_80);
        }

        /// <summary>
        /// Replace spaces with underscores and converts to uppercase.
        /// </summary>
        /// <param name="name">String to process.</param>
        private string RemoveCamelAndMakeUpper(string name)
        {
            name = name.Replace(' ', '_');
            return name.ToUpper();
        }

        private string GetNumericParameterTypeSpecifier(NumericParameter parameter)
        {
            string typeSuffix = string.Empty;
            switch(parameter.DataType)
            {
                case DataType.Float32:
                    typeSuffix = "f";
                    break;

                case DataType.UInt8:
                case DataType.UInt16:
                case DataType.UInt32:
                case DataType.UInt64:
                    typeSuffix = "u";
                    break;
            }
            return typeSuffix;
        }

        private string GetNumericParameterValueFormat(NumericParameter parameter, double value)
        {
            string valueStr;
            switch(parameter.DataType)
            {
                case DataType.Float32:
                case DataType.Float64:
                    {
                        valueStr = string.Format(CultureInfo.InvariantCulture, "{0:0.0###########}", value);
                        break;
                    }

                case DataType.UInt8:
                    {
                        valueStr = string.Format("{0:D}", (byte)value);
                        break;
                    }

                case DataType.Int8:
                    {
                        valueStr = string.Format("{0:D}", (sbyte)value);
                        break;
                    }

                case DataType.UInt16:
                    {
                        valueStr = string.Format("{0:D}", (ushort)value);
                        break;
                    }

                case DataType.Int16:
                    {
                        valueStr = string.Format("{0:D}", (short)value);
                        break;
                    }

                case DataType.UInt32:
                    {
                        valueStr = string.Format("{0:D}", (uint)value);
                        break;
                    }

                case DataType.Int32:
                    {
                        valueStr = string.Format("{0:D}", (int)value);
                        break;
                    }

                case DataType.UInt64:
                    {
                        valueStr = string.Format("{0:G}", (ulong)value);
                        break;
                    }

                case DataType.Int64:
                    {
                        valueStr = string.Format("{0:D}", (long)value);
                        break;
                    }

                default:
                    {
                        valueStr = string.Format("{0}", value);
                        break;
                    }
            }
            return valueStr;
        }

        #endregion
    }
}
