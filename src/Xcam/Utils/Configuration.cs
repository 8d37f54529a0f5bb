using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Xml;

namespace Xcam.Utils
{
    /// <summary>
    /// In our XML files, all elements are children of the single root element<br></br>
    /// Most elements can be parsed directly from XML and their types are known strongly typed in the specific classes<br></br>
    /// However in the configuration file we have a hybrid class which has schematized data that can be directly parsed from
    /// XML, but also has free format string data.  Therefore the Configuration class needs to deal with the XML in two
    /// different ways.  Namely we represent the configuration file as a bunch of string to string maps which is populated
    /// with schematized data from the XML and unschematized data from a key-value space.  Thus a Configuration object allows
    /// more flexibility in accessing free format data from the configuration file by utilizing the map 
    /// interfaces GetXYZ and SetXYZ
    /// 
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// Must be set before Instance is first read, or before Reload, to take effect. When null
        /// or empty, sys/configuration.xml is used, relative to the working directory.
        /// </summary>
        static public string FileName;
        private static Configuration _instance;
        private Dictionary<string,string> _fileMap = new Dictionary<string,string>();
        private Dictionary<string,string> _stringMap = new Dictionary<string,string>();
        private Dictionary<string,string> _boolMap = new Dictionary<string,string>();
        private Dictionary<string,string> _intMap = new Dictionary<string,string>();
        private Dictionary<string,string> _doubleMap = new Dictionary<string,string>();
        private List<string> _scenarioComponents = new List<string>();
        private List<string> _saveRegions = new List<string>();
        private string _description;

        /// <summary>
        /// Loading runs in the constructor, so a missing or malformed file surfaces on the first
        /// read of Instance.
        /// </summary>
        Configuration()
        {
            Load();
        }

        public static Configuration Instance {
            get {
                if (_instance == null) {
                    _instance = new Configuration();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Returns a string representing a file in the configuration file
        /// </summary>
        /// <name="key">Represents the key in the &lt;files&gt; section of the configuration file</name>
        /// <name="defName">If the key may not exist, specify a default value</name>
        /// <returns>String representing a file in the configuration file</returns>
        public string GetFile(string key, string defName = "") {
            if(_fileMap.ContainsKey(key)) {
                return _fileMap[key];
            }
            return defName;
        }

        public int GetInt(string key, int defaultValue) {
            if (_intMap.ContainsKey(key)) {
                string v = _intMap[key];
                // Parsed on every call. Non-numeric text throws FormatException.
                return Int32.Parse(v);
            }
            return defaultValue;
        }

        public void SetInt(string key, int value) {
            // Only keys already present are overwritten. An unknown key is ignored, so SetInt
            // cannot add entries.
            if (_intMap.ContainsKey(key)) {
                _intMap[key] = value.ToString();
            }
        }

        /// <summary>
        /// Returns a double value in the configuration file
        /// </summary>
        /// <name="key">Represents the key in the &lt;double&gt; section of the configuration file</name>
        /// <name="defaultValue">A default value if no key is found</name>
        /// <returns>Double value of the requested key</returns>
        internal double GetDouble(string key, double defaultValue) {
            if (_doubleMap.ContainsKey(key)) {
                // Parsed with the invariant culture, so the decimal separator is always a dot.
                return Double.Parse(_doubleMap[key], CultureInfo.InvariantCulture);
            }
            return defaultValue;
        }

        /// <summary>
        /// Returns a boolean value in the configuration file
        /// </summary>
        /// <name="key">Represents the key in the &lt;bool&gt; section of the configuration file</name>
        /// <name="defaultValue">A default value if no key is found</name>
        /// <returns>Boolean value of the requested key</returns>
        internal bool GetBool(string key, bool defaultValue = false) {
            if(_boolMap.ContainsKey(key)) {
                // Booleans are stored as integer text and any nonzero value is true. Text such as
                // "true" throws FormatException.
                return (Int32.Parse(_boolMap[key]) == 0) ? false : true;
            }
            return defaultValue;
        }

        /// <summary>
        /// Returns a string value in the configuration file
        /// </summary>
        /// <name="key">Represents the key in the <strings> section of the configuration file</name>
        /// <name="defaultValue">A default value if no key is found</name>
        /// <returns>String value of the requested key</returns>
        public string GetString(string key, string defaultValue = "") {
            if (_stringMap.ContainsKey(key)) {
                return _stringMap[key];
            }
            return defaultValue;
        }

        public List<string> ScenarioComponents {
            get { return _scenarioComponents; }
        }

        void LoadSection(XmlNode node, Dictionary<string,string> map) {
            var valueNodes = node.SelectNodes("Value");
            if (valueNodes != null) {
                foreach (XmlNode childNode in valueNodes) {
                    // A Value without a name attribute throws. For duplicate names, the last one
                    // wins.
                    string name = childNode.Attributes["name"].InnerText;
                    map[name] = childNode.InnerText;
                }
            }
        }

        /// <summary>
        /// The maps are cleared before reloading, so a failed load leaves them empty or partly
        /// filled.
        /// </summary>
        public void Reload() {
            _fileMap.Clear();
            _stringMap.Clear();
            _boolMap.Clear();
            _intMap.Clear();
            _doubleMap.Clear();
            _scenarioComponents.Clear();
            _saveRegions.Clear();
            Load();
        }

        /// <summary>
        /// Load the configuration from the configuration file
        /// </summary>
        private void Load() {
            string file = "sys/configuration.xml";
            if (!string.IsNullOrEmpty(FileName))
            {
                file = FileName;
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            // Only direct children of the root element are read. Any unlisted element name aborts
            // the load.
            foreach (XmlNode node in doc.DocumentElement.ChildNodes) {
                if (node.NodeType == XmlNodeType.Comment) continue;
                if (node.Name == "Files") {
                    LoadSection(node, _fileMap);
                }
                else if(node.Name == "Strings") {
                    LoadSection(node, _stringMap);
                }
                else if(node.Name == "Bools") {
                    LoadSection(node, _boolMap);
                }
                else if(node.Name == "Ints") {
                    LoadSection(node, _intMap);
                }
                else if(node.Name == "Doubles") {
                    LoadSection(node, _doubleMap);
                }
                else if(node.Name == "ScenarioComponents") {
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        if (childNode.Name == "Value")
                        {
                            string v = XmlHelper.GetValue<string>(childNode);
                            _scenarioComponents.Add(v);
                        }
                    }
                }
                else if(node.Name == "Description") {
                    _description = node.InnerText.Trim();
                }
                else if(node.Name == "global-db") {
                    // global-db values share the bool map with Bools, and whichever section comes
                    // later wins on a shared key.
                    LoadSection(node, _boolMap);
                }
                else if(node.Name == "regional-db") {
                    foreach (XmlNode childNode in node.ChildNodes) {
                        if (childNode.Name == "region") {
                            string v = XmlHelper.GetValue<string>(childNode);
                            _saveRegions.Add(v);
                        }
                    }
                }
                else {
                    throw new ApplicationException(string.Format("Unknown node:{0}", node.Name));
                }
            }
        }

        public bool IsCalibrationActive
        {
            get
            {
                // A missing key reads as false.
                return GetBool("CalibrationActive");
            }
        }

        public bool ExcludesAglu
        {
            get
            {
                // Always false, whatever the file contains.
                return false;
            }
        }
    }
}
