/*
 * Saves a device's preset names to a small XML file and reads them back. A static constructor
 * loads an XML schema once from an embedded resource. LoadPreset validates the file against it,
 * checks the device ID and preset count, and places each name by its Index attribute.
 */
using System;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace Norberio.Common.File
{
	public class NorberioDeviceConfigFile
	{
		public static XmlSchema Schema { get; private set; }
		/// <summary>
		/// Schema read events go to a handler that does nothing with them.
		/// </summary>
		static NorberioDeviceConfigFile()
		{
			var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Norberio.Common.File.NorberioDeviceConfig.xsd");
			Schema = XmlSchema.Read(stream, myDelegateHandler);
		}

		private static void myDelegateHandler(object sender, ValidationEventArgs e)
		{
			
		}

		//<Norberio ver="1.0" Creation="18/04/2016 17:46:17">
		//	<Device ID="MPR55-2" ver="1.0">
		//		<Presets User="4">
		//			<Preset Index="0" Name="Test Preset 1"/>
		//			<Preset Index="1" Name="Test Preset 2"/>
		//			<Preset Index="2" Name="Test Preset 3"/>
		//			<Preset Index="3" Name="Test Preset 4"/>
		//		</Presets>
		//	</Device>
		//</Norberio>
		public void SavePreset(string fname, string id, string[] presetNames)
		{
			// Null or empty arrays are rejected, so the User count written below is at least 1.
			if (presetNames == null)
				throw new Exception("Prset name array is null");
			if (presetNames.Length == 0)
				throw new Exception("Prset name array is empty");

			XmlDocument xmlDoc = new System.Xml.XmlDocument();
			int numPresets = presetNames.Length;

			//Default information node.
			XmlDeclaration xmldecl;
			xmldecl = xmlDoc.CreateXmlDeclaration("1.0", Encoding.UTF8.WebName, null);
			xmlDoc.AppendChild(xmldecl);

			XmlElement info = xmlDoc.CreateElement("Norberio");
			info.SetAttribute("ver", "1.0");
			// The date and time use the current culture's formats, so the Creation text differs
			// between machines with different settings.
			info.SetAttribute("Creation", DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString());
			xmlDoc.AppendChild(info);

			XmlElement deviceNode = xmlDoc.CreateElement("Device");
			deviceNode.SetAttribute("ID", id);
			deviceNode.SetAttribute("ver", "1.0");
			info.AppendChild(deviceNode);

			XmlElement presets = xmlDoc.CreateElement("Presets");
			// LoadPreset compares this count with the number it is asked for.
			presets.SetAttribute("User", presetNames.Length.ToString());
			deviceNode.AppendChild(presets);

			for (int i = 0; i < numPresets; i++)
			{
				XmlElement preset = xmlDoc.CreateElement("Preset");
				preset.SetAttribute("Index", i.ToString());
				preset.SetAttribute("Name", presetNames[i]);
				presets.AppendChild(preset);
			}


			xmlDoc.Save(fname);
		}

		/// <summary>
		/// Returns exactly num names. A slot with no Preset element stays null, and a repeated
		/// Index overwrites the earlier name.
		/// </summary>
		public string[] LoadPreset(string fname, string id, int num)
		{
			string[] names = null;
			var validator = new XmlSchemaValidator();
			if (validator.ValidateXml(fname, Schema))
			{
				System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
				xmlDoc.Load(fname);

				var deviceNode = xmlDoc.SelectSingleNode("Norberio").SelectSingleNode("Device");
				if (deviceNode.Attributes["ID"].InnerText != id)
					throw new Exception("Invalid device ID.");
				
				var presets = deviceNode.SelectSingleNode("Presets");

				if (presets == null) throw new Exception("Presets node missing.");
                // The count is compared as text, so "4" matches num 4 but "04" would not.
                if (presets.Attributes["User"].InnerText == num.ToString())
				{
					names = new string[num];
					
					foreach (System.Xml.XmlNode node in presets.ChildNodes)
					{
						var idx = Convert.ToInt32(node.Attributes["Index"].InnerText);
						// An Index at or above num throws here; a negative one fails at the array
						// access.
						if (idx < num)
						{
							names[idx] = node.Attributes["Name"].InnerText;
						}
						else
						{
							throw new Exception($"Invalid preset index ({idx}).");
						}
							
					}
				}
				else
				{
					throw new Exception( "Selected file contains an invalid number of presets nodes.\n"+
										 "It must contains " + num + " nodes.");
				}
			}
			else
			{
				throw new Exception(validator.ValidationErrors);
			}
			return names;
		}
	}
}
