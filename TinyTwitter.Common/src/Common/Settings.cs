/*
 * Keeps application settings as key/value pairs loaded from and saved to an XML file in the
 * executing assembly's directory. Fetch must run first: it builds the collection that GetSetting
 * reads, SetSetting changes and UpdateFile writes back as configuration/appSettings/add elements
 * with key and value attributes.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.IO;
using System.Xml;

namespace TinyTwitter.Common
{
	public class Settings
	{
		private NameValueCollection settingsCollection;
		public Settings() : this("AppConfig.xml")
		{
		}
		
		string file = "";

		public Settings(string filePath)
		{
			// The path is the directory of the assembly's first module joined to filePath with a
			// backslash, so filePath is treated as relative.
			file = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\" + filePath;
		}

		public void Fetch()
		{
			StreamReader sReader = null;
			XmlTextReader reader = null;
			// Replaced on every call, so fetching again drops values set with SetSetting but not
			// yet written; a missing file leaves it empty.
			settingsCollection = new NameValueCollection();

			try
			{
				if (File.Exists(file))
				{
					sReader = new StreamReader(file);
					reader = new XmlTextReader(sReader);

					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element && reader.Name == "add")
						{
							string key = "";
							string val = "";
							while (reader.MoveToNextAttribute())
							{
								if (reader.Name == "key")
								{
									key = reader.Value;
								}
								else if (reader.Name == "value")
								{
									val = reader.Value;
								}
							}

							// An add element at any depth counts. A missing attribute is stored as
							// an empty string, and a repeated key gains a second value instead of
							// replacing the first.
							settingsCollection.Add(key,val);
						}
					}
				}
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				if (reader != null)
					reader.Close();

				if (sReader != null)
					sReader.Close();
			}
		}
		
		/// <summary>
		/// Returns the first value stored for the key if it is non-empty, otherwise defaultSetting;
		/// an unknown key, or a call before Fetch, throws inside the try and also yields the
		/// default.
		/// </summary>
		public string GetSetting(string settingName, string defaultSetting)
		{
			string firstSetting = defaultSetting;
			try
			{
				string[] settings = settingsCollection.GetValues(settingName);
				if(settings[0].Length > 0)
					firstSetting = settings[0];
			}
			catch(Exception)
			{   
			}
			
			return firstSetting;
		}
		
		public void SetSetting(string settingName, string newValue)
		{
			try
			{				
			    // Set replaces every value of the key, or adds the key if it is new.
			    settingsCollection.Set(settingName, newValue);
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}
		
		public void UpdateFile()
		{
			XmlTextWriter writer = null;

			try
			{
				writer = new XmlTextWriter(file, System.Text.Encoding.UTF8);
				writer.WriteStartDocument();
				writer.WriteStartElement("configuration");
				writer.WriteStartElement("appSettings");
				for(int i = 0; i < this.settingsCollection.Count; i++)
				{
					writer.WriteStartElement("add");
					writer.WriteStartAttribute("key", string.Empty);
					writer.WriteString(settingsCollection.GetKey(i));
					writer.WriteEndAttribute();
					writer.WriteStartAttribute("value", string.Empty);
					// Only the first value of each key is written.
					writer.WriteString(settingsCollection.GetValues(i)[0]);
					writer.WriteEndAttribute();
					writer.WriteEndElement();
				}

				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				if (writer != null)
					writer.Close();
			}
		}
	}
}
