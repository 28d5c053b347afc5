using System;
using System.Reflection;
using System.Xml;
using System.IO;
using System.Collections.Specialized;
using Microsoft.Win32;

#pragma warning disable 0168
namespace SmsServerClient
{
    /// <summary>
    /// Manages the XML configuration file for this app.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Used when the stored port is not a number or is outside the Int16 range.
        /// </summary>
        private const short DefaultTcpPort = 30451;

        // Lookup for the settings
        private static NameValueCollection m_settings;
        /// <summary>
        /// Full path of Settings.xml, located in the same directory as the executing assembly.
        /// </summary>
        private static string m_settingsPath;

        public Settings()
        {
        }

        /// <summary>
        ///  Initializes settings from a default XML configuration file.
        /// </summary>
        static Settings()
        {

            // Get the config file directory, which assumes the config is in the same directory as the application assembly
            m_settingsPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            m_settingsPath = m_settingsPath + Path.DirectorySeparatorChar + "Settings.xml";

            // Check the file exists
            if (!File.Exists(m_settingsPath))
            {
                // Throwing from the static constructor surfaces as TypeInitializationException on
                // first use of any Settings member. The type then stays unusable.
                throw new FileNotFoundException(m_settingsPath + " could not be found.");
            }

            // Read in the configuration file
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(m_settingsPath);
            XmlElement rootNode = xDoc.DocumentElement;
            // Settings are read by position, not by key. Six elements must follow in this fixed
            // order, or values swap. If there are fewer, Item returns null and a
            // NullReferenceException is thrown.
            XmlNodeList xNodeList = rootNode.ChildNodes.Item(0).ChildNodes;
            // The order in which keys are added here is the order Update writes them back.
            m_settings = new NameValueCollection();
            m_settings.Add("DeleteInbox", xNodeList.Item(0).Attributes["value"].Value);
            m_settings.Add("AdminNumber", xNodeList.Item(1).Attributes["value"].Value);
            m_settings.Add("InformAdmin", xNodeList.Item(2).Attributes["value"].Value);
            m_settings.Add("BlockNonNumberic", xNodeList.Item(3).Attributes["value"].Value);
            m_settings.Add("InformClient", xNodeList.Item(4).Attributes["value"].Value);
            m_settings.Add("TcpPort", xNodeList.Item(5).Attributes["value"].Value);

            

        }

        /// <summary>
        /// Rewrites the whole file from the in-memory values. Changes made through the setters
        /// reach the file only when this is called.
        /// </summary>
        public static void Update()
        {
            // Write it out to the XML configuration file
            XmlTextWriter xtw = new XmlTextWriter(m_settingsPath, System.Text.Encoding.UTF8);
            xtw.WriteStartDocument();
            xtw.WriteStartElement("configuration");
            xtw.WriteStartElement("appSettings");
            for (int i = 0; i < m_settings.Count; i++)
            {
                xtw.WriteStartElement("add");
                xtw.WriteStartAttribute("key", String.Empty);
                xtw.WriteString(m_settings.GetKey(i));
                xtw.WriteEndAttribute();
                xtw.WriteStartAttribute("value", String.Empty);
                xtw.WriteString(m_settings.Get(i));
                xtw.WriteEndAttribute();
                xtw.WriteEndElement();
            }
            xtw.WriteEndElement();
            xtw.WriteEndElement();

            // Closing flushes the writer. Without it, the file may be left incomplete.
            xtw.Close();

        }

        public static string DeleteInbox
        {
            get { return m_settings.Get("DeleteInbox"); }
            set { m_settings.Set("DeleteInbox", value); }
        }

        public static string AdminNumber
        {
            get { return m_settings.Get("AdminNumber"); }
            set { m_settings.Set("AdminNumber", value); }
        }

        public static string InformAdmin
        {
            get { return m_settings.Get("InformAdmin"); }
            set { m_settings.Set("InformAdmin", value); }
        }

        public static string BlockNonNumberic
        {
            get { return m_settings.Get("BlockNonNumberic"); }
            set { m_settings.Set("BlockNonNumberic", value); }
        }

        public static string InformClient
        {
            get { return m_settings.Get("InformClient"); }
            set { m_settings.Set("InformClient", value); }
        }

        /// <summary>
        /// The port is stored as a short, so values above 32767 cannot be represented. For example,
        /// "40000" reads back as 30451.
        /// </summary>
        public static short TcpPort
        {
            get
            {
                // In case of errors we will return back default port. 
                try
                {
                    return Convert.ToInt16(m_settings.Get("TcpPort"));
                }
                catch
                { }
                return DefaultTcpPort;

            }
            set
            {
                // The setter updates memory and the registry at once, while the XML file changes
                // only on Update.
                m_settings.Set("TcpPort", value.ToString());
                // Saves the new port settings in the Registry as well so that other applications
                // can retrieve it.
                RegistryKey _RegKey = Registry.LocalMachine.CreateSubKey(@"Software\ELVILIA");
                // CreateSubKey opens the key, or creates it if missing. The port is stored as a
                // string.
                _RegKey.SetValue("TcpPort", value.ToString());
                _RegKey.Close();
            }
        }
    }
}
