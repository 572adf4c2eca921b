/*
 * Keeps application settings as key/value pairs in a NameValueCollection, loaded from and saved to
 * an appSettings-style XML file beside the executing assembly's module. Fetch replaces the
 * collection with the key and value of every add element in the file. GetSetting and SetSetting
 * work on the collection in memory, and UpdateFile rewrites the whole file from it. The collection
 * is created only by Fetch, so SetSetting and UpdateFile need Fetch to have run, while GetSetting
 * returns its default until then.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Xml;

namespace TinyTwitter.Common
{
    /// <summary>
    /// App Preferences Object.
    /// </summary>
    public class Preferences
    {
        /// <summary>
        /// Null until Fetch runs; each Fetch replaces it with a new collection, so changes not yet
        /// written by UpdateFile are dropped.
        /// </summary>
        private NameValueCollection settingsCollection;


        const string XML_TAG_ROOT = "configuration";
        const string XML_TAG_APP_SETTINGS = "appSettings";
        /// <summary>
        /// Fetch compares element and attribute names with these, while UpdateFile writes the same
        /// names as literals, so a rename must change both places.
        /// </summary>
        const string XML_ATTRIB_ADD = "add";
        const string XML_ATTRIB_KEY = "key";
        const string XML_ATTRIB_VALUE = "value";

        public Preferences()
            : this("AppConfig.xml")
        {
        }

        private string file = "";

        public Preferences(string filePath)
        {
            // Joins the directory of the assembly's first module and filePath with a backslash.
            // For example, a module at \Program Files\App\App.exe with "AppConfig.xml" gives
            // \Program Files\App\AppConfig.xml. A rooted filePath is still appended rather than
            // used as given.
            file = Path.GetDirectoryName(
                Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\" + filePath;
        }

        /// <summary>
        /// Loads the settings from the preference file.
        /// </summary>
        public void Fetch()
        {
            StreamReader stream = null;
            XmlTextReader txtReader = null;
            // Created before the existence check, so a missing file leaves an empty collection and
            // every GetSetting returns its default.
            settingsCollection = new NameValueCollection();
            try
            {
                if (File.Exists(file) == true)
                {
                    stream = new StreamReader(file);
                    txtReader = new XmlTextReader(stream);
                    // With no resolver, external DTDs and entities referenced by the file are not
                    // fetched while parsing.
                    txtReader.XmlResolver = null;

                    while (txtReader.Read())
                    {
                        // Any element named add is taken wherever it appears; the configuration
                        // and appSettings parents are not checked.
                        if ((txtReader.NodeType == XmlNodeType.Element) && (txtReader.Name == XML_ATTRIB_ADD))
                        {
                            // A missing key or value attribute leaves an empty string, so an add
                            // element without a key is stored under "".
                            string key = "";
                            string value = "";
                            while (txtReader.MoveToNextAttribute())
                            {
                                if (txtReader.Name == XML_ATTRIB_KEY)
                                {
                                    key = txtReader.Value;
                                }
                                else if (txtReader.Name == XML_ATTRIB_VALUE)
                                {
                                    value = txtReader.Value;
                                }
                            }
                            // Add appends rather than replaces. With two add elements for key "a"
                            // holding "1" and "2", GetSetting("a") returns "1", while UpdateFile
                            // writes one element whose value is "1,2", because Get(i) joins all
                            // values with commas.
                            settingsCollection.Add(key, value);
                        }

                    }
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                if (txtReader != null)
                {
                    txtReader.Close();
                }
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Returns the requested setting value.
        /// </summary>
        /// <param name="settingName">The name of the XML setting node.</param>
        /// <returns>Returns the value of the preference.</returns>
        public string GetSetting(string settingName, string defaultSetting)
        {
            // The default is returned when the key is absent (GetValues gives null and indexing it
            // throws), when the first value is empty, or when Fetch has not run yet.
            string retVal = defaultSetting;

            try
            {
                string[] arrSettings = settingsCollection.GetValues(settingName);
                if (arrSettings[0].Length > 0)
                {
                    retVal = arrSettings[0];
                }
            }
            catch (Exception)
            {
            }

            return retVal;
        }

        /// <summary>
        /// Sets the requested setting to the specified value.
        /// </summary>
        /// <param name="settingName">Setting to change.</param>
        /// <param name="newValue">New value for the setting</param>
        public void SetSetting(string settingName, string newValue)
        {
            try
            {
                // Set replaces every value stored for the key, or adds the key if absent. Nothing
                // reaches the file until UpdateFile.
                settingsCollection.Set(settingName, newValue);
            }
            catch (Exception xcp)
            {
                throw xcp;
            }
        }

        /// <summary>
        /// Updates the preference file with the current settings.
        /// </summary>
        public void UpdateFile()
        {
            XmlTextWriter txtWriter = null;
            try
            {
                // Opening by path creates or truncates the file, so the previous contents are
                // fully replaced by what this method writes.
                txtWriter = new XmlTextWriter(file, System.Text.Encoding.UTF8);
                txtWriter.WriteStartDocument();

                // <configuration>
                txtWriter.WriteStartElement("configuration");
                //  <appSettings>
                txtWriter.WriteStartElement("appSettings");
                // Indexing by position writes each distinct key once, with all of its values
                // joined by Get(i).
                for (int i = 0; i < settingsCollection.Count; ++i)
                {
                    // <add key="x" value="y" />
                    txtWriter.WriteStartElement("add");
                    txtWriter.WriteStartAttribute("key", string.Empty);
                    txtWriter.WriteString(settingsCollection.GetKey(i));
                    txtWriter.WriteEndAttribute();
                    txtWriter.WriteStartAttribute("value", string.Empty);
                    txtWriter.WriteString(settingsCollection.Get(i));
                    txtWriter.WriteEndAttribute();
                    txtWriter.WriteEndElement();
                }
                //  </appSettings>
                txtWriter.WriteEndElement();
                // </configuration>
                txtWriter.WriteEndElement();

            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                if (txtWriter != null)
                {
                    // Closing here also runs when writing failed, which can leave a partly written
                    // file after truncation.
                    txtWriter.Close();
                }
            }
        }
    }
}
