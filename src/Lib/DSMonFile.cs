/*
 * Writes and reads the program's settings as XML. The saver emits a root element with a version
 * attribute, then optionally a Settings element and a Drives element. It builds the Settings
 * element by reflecting over the writable properties tagged with a setting-type attribute, and it
 * writes one entry for each monitored drive. The loader validates its input against an embedded
 * schema and parses the same two sections into a private dictionary and an item array, recording
 * which setting types were present. OverwriteSettings later copies the chosen types onto a
 * settings object. Property values go out through ToString and come back through the property
 * type's TypeConverter.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System.Reflection;

namespace DSMon.Lib
{
	/// <summary>
	/// Provides a method to save DSMon settings in text XML format.
	/// </summary>
	public static class DSMonXmlSaver
	{
		/// <summary>
		/// Saves specified settings to specified XML writer.
		/// </summary>
		public static void Save(DSMonSettings settings, XmlWriter writer, DSMonSettingTypes saveTypes)
		{
			writer.WriteStartDocument();
			writer.WriteStartElement("DSMon", "http://www.diskmonitor.net/DSMonSettings.xsd");
			writer.WriteAttributeString("Version", "1.0");

			// AllSettings is tested as a mask, so the Settings element is written when any of its
			// bits is requested. Each property is then filtered by its own type below.
			if ((saveTypes & DSMonSettingTypes.AllSettings) != 0)
			{
				writer.WriteStartElement("Settings");
				foreach (PropertyInfo pi in typeof(DSMonSettings).GetProperties())
				{
					// Read-only and untagged properties are skipped, which matches the loader's
					// filter, so only properties the loader can restore are written.
					if (pi.CanWrite == false) continue;
					object[] typeAttribs = pi.GetCustomAttributes(typeof(DSMonSettingTypeAttribute), false);
					if (typeAttribs.Length == 0) continue;
					DSMonSettingTypeAttribute typeAttrib = (DSMonSettingTypeAttribute)typeAttribs[0];
					if ((typeAttrib.SettingType & saveTypes) != 0)
					{
						writer.WriteStartElement("Setting");
						writer.WriteAttributeString("Property", pi.Name);
						object value = pi.GetValue(settings, null);
						// A null value produces an empty Setting element that has only its
						// Property attribute.
						if (value != null)
						{
							// The loader converts this text back with the property type's
							// TypeConverter, so a property's ToString output must be text that
							// converter accepts.
							writer.WriteValue(value.ToString());
						}
						writer.WriteEndElement();
					}
				}
				writer.WriteEndElement();
			}

			// The Drives element is omitted when the list is empty, and the loader then reports
			// Drives as null rather than as an empty array.
			if ((saveTypes & DSMonSettingTypes.Drives) != 0 && settings.MonitoredDisks.Count > 0)
			{
				writer.WriteStartElement("Drives");
				foreach (DSMonItem drive in settings.MonitoredDisks)
				{
					writer.WriteStartElement("Drive");
					writer.WriteElementString("DriveValue", drive.DriveValue);
					writer.WriteElementString("ThresholdValue", drive.ThresholdValue.ToString());
					writer.WriteElementString("ThresholdUnit", drive.ThresholdUnit.ToString());
					writer.WriteElementString("DiskSpaceUnit", drive.DisplayUnit.ToString());
					// Description is optional, and the loader leaves it unset when the element is
					// absent.
					if (string.IsNullOrEmpty(drive.Description) == false)
					{
						writer.WriteElementString("Description", drive.Description);
					}
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Flush();
		}
	}

	/// <summary>
	/// Provides a method to load DSMon settings from text XML format.
	/// </summary>
	public class DSMonXmlLoader
	{
		private static XmlSchema _dsMonSettingsSchema;
		private static XmlSchema DSMonSettingsSchema
		{
			get
			{
				if (_dsMonSettingsSchema == null)
				{
					// The schema is read once from an embedded resource and kept in a static field
					// for all later loads.
					using (Stream xsdStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DSMon.Lib.DSMonSettings.xsd"))
					{
						_dsMonSettingsSchema = XmlSchema.Read(xsdStream, null);
					}
				}
				return _dsMonSettingsSchema;
			}
		}

		/// <summary>
		/// Loads DSMon settings from specified XML reader.
		/// </summary>
		public static DSMonXmlLoader Load(XmlReader xr)
		{
			XmlReaderSettings readerSettings = new XmlReaderSettings();
			readerSettings.Schemas.Add(DSMonSettingsSchema);
			readerSettings.ValidationType = ValidationType.Schema;
			// Validation happens while the XPathDocument reads through this wrapping reader, so
			// schema errors surface from its constructor below.
			XmlReader validatingReader = XmlReader.Create(xr, readerSettings);

			DSMonXmlLoader loader = new DSMonXmlLoader();

			System.Xml.XPath.XPathDocument document;
			try
			{
				document = new System.Xml.XPath.XPathDocument(validatingReader);
			}
			catch (XmlSchemaValidationException ex)
			{
				// Both kinds of failure are rethrown as XmlException with the original as the
				// inner exception, so callers need to catch only one type.
				throw new XmlException("Invalid settings XML document.", ex);
			}

			try
			{
				loader.ParseDocument(document);
			}
			catch (Exception ex)
			{
				throw new XmlException("Error while parsing settings XML document.", ex);
			}
			return loader;
		}

		private DSMonXmlLoader()
		{
		}

		private Dictionary<string, object> _settings;
		private DSMonSettingTypes _settingTypes;
		private DSMonItem[] _items;

		/// <summary>
		/// Gets setting types presented in XML file.
		/// </summary>
		public DSMonSettingTypes SettingTypes
		{
			get { return _settingTypes; }
		}
		/// <summary>
		/// Gets list of <see cref="DSMonItem"/> in XML file.
		/// This value is null if the Drives element is omitted.
		/// </summary>
		public DSMonItem[] Drives
		{
			get { return _items; }
		}

		private void ParseDocument(System.Xml.XPath.XPathDocument settingsDoc)
		{
			System.Xml.XPath.XPathNavigator xn = settingsDoc.CreateNavigator();
			// Moves from the document node to the root element, whose Version attribute must be
			// exactly "1.0".
			xn.MoveToFirstChild();

			string version = xn.GetAttribute("Version", "");
			if (version != "1.0")
			{
				throw new Exception("Unknown settings version.");
			}

			System.Xml.XmlNamespaceManager xnm = new XmlNamespaceManager(xn.NameTable);
			// The prefix binds the namespace the saver writes on the root element, because
			// unprefixed XPath names match only elements with no namespace.
			xnm.AddNamespace("x", "http://www.diskmonitor.net/DSMonSettings.xsd");

			#region Settings element
			System.Xml.XPath.XPathNavigator settingsElem = xn.SelectSingleNode("x:Settings", xnm);
			if (settingsElem != null)
			{
				// The dictionary exists only when a Settings element is present. Without that
				// element no non-drive type bit is set, so OverwriteSettings returns before it
				// reads the dictionary.
				_settings = new Dictionary<string, object>();
				foreach (System.Reflection.PropertyInfo pi in typeof(DSMonSettings).GetProperties())
				{
					if (pi.CanWrite == false) continue;
					object[] typeAttribs = pi.GetCustomAttributes(typeof(DSMonSettingTypeAttribute), false);
					if (typeAttribs.Length == 0) continue;
					// Each tagged property is looked up by its Property attribute. A property with
					// no matching Setting element adds neither a value nor its type bit.
					System.Xml.XPath.XPathNavigator settingElem = settingsElem.SelectSingleNode("./x:Setting[@Property='" + pi.Name + "']", xnm);
					if (settingElem != null)
					{
						DSMonSettingTypeAttribute typeAttrib = (DSMonSettingTypeAttribute)typeAttribs[0];
						_settingTypes |= typeAttrib.SettingType;
						System.ComponentModel.TypeConverter tc = System.ComponentModel.TypeDescriptor.GetConverter(pi.PropertyType);
						// Conversion failures propagate to Load, which wraps them. The value is
						// stored already typed, ready for SetValue later.
						object value = tc.ConvertFromString(settingElem.ToString());
						_settings[pi.Name] = value;
					}
				}
			}
			#endregion Settings element

			#region Drives element
			System.Xml.XPath.XPathNavigator drivesElem = xn.SelectSingleNode("x:Drives", xnm);
			if (drivesElem != null)
			{
				// The Drives bit is set whenever the element exists, even when every drive inside
				// it is rejected and the array ends up empty.
				_settingTypes |= DSMonSettingTypes.Drives;
				var itemsOut = new List<DSMonItem>();
				System.Xml.XPath.XPathNodeIterator iter = drivesElem.Select("x:Drive", xnm);
				foreach (System.Xml.XPath.XPathNavigator driveElem in iter)
				{
					string driveValue = driveElem.SelectSingleNode("x:DriveValue", xnm).ToString();
					long thresholdValue = long.Parse(driveElem.SelectSingleNode("x:ThresholdValue", xnm).ToString());
					ThresholdUnit thresholdUnit = (ThresholdUnit)Enum.Parse(typeof(ThresholdUnit), driveElem.SelectSingleNode("x:ThresholdUnit", xnm).ToString());
					DiskSpaceUnit unit = (DiskSpaceUnit)Enum.Parse(typeof(DiskSpaceUnit), driveElem.SelectSingleNode("x:DiskSpaceUnit", xnm).ToString());
					DSMonItem item;
					try
					{
						// An ArgumentException from the constructor drops only this drive. A
						// missing or unparsable child element throws from the lines above instead,
						// and the whole load fails.
						item = new DSMonItem(driveValue, unit, 0, thresholdUnit);
					}
					catch (ArgumentException)
					{
						// invalid drive specified
						continue;
					}
					item.ThresholdValue = thresholdValue;
					System.Xml.XPath.XPathNavigator descrElem = driveElem.SelectSingleNode("x:Description", xnm);
					if (descrElem != null)
					{
						item.Description = descrElem.ToString();
					}
					itemsOut.Add(item);
				}
				_items = itemsOut.ToArray();
			}
			#endregion Drives element
		}

		/// <summary>
		/// Overwrites specified setting types of settings object by values from DSMonXmlLoader object.
		/// </summary>
		public void OverwriteSettings(DSMonSettings settings, DSMonSettingTypes settingTypes)
		{
			// Drives are never handled here, so callers read the Drives array separately.
			settingTypes &= ~DSMonSettingTypes.Drives;
			// Returns early when none of the requested types was present in the file, which also
			// covers the case where the dictionary was never created.
			if ((settingTypes & _settingTypes) == 0) return;
			foreach (System.Reflection.PropertyInfo pi in typeof(DSMonSettings).GetProperties())
			{
				if (pi.CanWrite == false) continue;
				object[] typeAttribs = pi.GetCustomAttributes(typeof(DSMonSettingTypeAttribute), false);
				if (typeAttribs.Length == 0) continue;
				DSMonSettingTypeAttribute typeAttrib = (DSMonSettingTypeAttribute)typeAttribs[0];
				if ((typeAttrib.SettingType & settingTypes) != 0)
				{
					// A requested type can cover properties the file lacked, and those properties
					// keep their current values.
					if (_settings.ContainsKey(pi.Name) == false) continue;
					pi.SetValue(settings, _settings[pi.Name], null);
				}
			}
		}
	}
}
