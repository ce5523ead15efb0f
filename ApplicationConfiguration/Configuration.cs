using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Security;
using System.Xml;
namespace ApplicationConfiguration
{
    /// <summary>
    /// Holds the appSettings pairs of one XML config file; Update writes AppSettings back to the
    /// file it was built for.
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// XmlDocument object to handle the application configuration.
        /// </summary>
        private XmlDocument xmldoc;
        /// <summary>
        /// Name of the application (exe file name without any extentions)
        /// </summary>
        private string _applicationname = string.Empty;
        /// <summary>
        /// Name of the configuration file (DefaultValue : example.exe.config)
        /// </summary>
        private string _appconfigfile = string.Empty;
        /// <summary>
        /// Dictionary based on application settings. (key,value) pairs.
        /// </summary>
        private Dictionary<string, string> _appSettings = new Dictionary<string, string>();
        /// <summary>
        /// return each key value from configuration file.
        /// </summary>
        public Dictionary<string, string> AppSettings
        {
            get
            {
                return _appSettings;
            }
        }

        /// <summary>
        /// Constructor. Loads the Configuration file specified in parameter.
        /// </summary>
        /// <param name="configfile">The name of the configuration file.</param>
        public Configuration(string configfile)
        {
            Read(configfile);
            _appconfigfile = configfile;
        }

        /// <summary>
        /// Constructor. Looks for a config file with the same name : example.exe.config where example.exe is current Application instance.
        /// If no such file found, no changes will be made.
        /// </summary>
        public Configuration()
        {
            // The calling assembly is the caller's, not this library's: "C:\app\NekoWM.exe" gives
            // "C:\app\NekoWM.exe.config", and "Foo.dll" gives "Foo.exe.config".
            string _path = Assembly.GetCallingAssembly().Location;
            FileInfo _fi = new FileInfo(_path);
            _applicationname = Path.GetFileNameWithoutExtension(_path);
            _appconfigfile = Path.Combine(_fi.DirectoryName, _applicationname + ".exe.config");
            // With no file, AppSettings stays empty and Update writes a fresh document from the
            // template.
            if (File.Exists(_appconfigfile))
            {
                Read(_appconfigfile);
            }
        }

        /// <summary>
        /// Reads all the key value pairs from a specified file.
        /// </summary>
        /// <param name="configfile">Path of the configuration file.</param>
        public void Read(string configfile)
        {
            xmldoc = new XmlDocument();
            // External DTDs and entities are not fetched while loading.
            xmldoc.XmlResolver = null;
            xmldoc.Load(configfile);
            XmlNodeList appsettings = xmldoc.SelectNodes("/configuration/appSettings/add");
            if (appsettings != null)
            {
                foreach (XmlNode node in appsettings)
                {
                    // A missing key or value attribute throws here, and so does a key already
                    // added, from this file or an earlier Read.
                    string key = node.Attributes["key"].Value;
                    string value = node.Attributes["value"].Value;
                    _appSettings.Add(key, value);
                    System.Diagnostics.Debug.WriteLine(key + ", " + value);
                }
            }
        }

        /// <summary>
        /// Save the current configurations to the configuration file.
        /// </summary>
        public void Update()
        {
            string _xmlformat = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><configuration><appSettings>{0}</appSettings></configuration>";
            string _addformat = "<add key=\"{0}\" value=\"{1}\"/>";
            string _addelements = string.Empty;
            foreach (string key in _appSettings.Keys)
            {
                // Escaping lets <, >, & and quotes in keys and values survive a round trip.
                _addelements += string.Format(_addformat, SecurityElement.Escape(key), SecurityElement.Escape(_appSettings[key]));
            }
            _xmlformat = string.Format(_xmlformat, _addelements);
            XmlNode _root = xmldoc == null ? null : xmldoc.SelectSingleNode("/configuration");
            if (_root != null)
            {
                // Only appSettings is replaced; other sections of the loaded document are kept.
                XmlNode _section = _root.SelectSingleNode("appSettings") ?? _root.AppendChild(xmldoc.CreateElement("appSettings"));
                _section.InnerXml = _addelements;
                _xmlformat = xmldoc.OuterXml;
            }
            using (StreamWriter _writer = new StreamWriter(_appconfigfile))
            {
                _writer.Write(_xmlformat);
            }

        }
    }
}
