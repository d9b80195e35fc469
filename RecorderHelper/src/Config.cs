/*
 * Reads and writes an XML settings file whose folder comes from a registry value, giving access to
 * per-module global settings and per-capture-source configuration objects. LoadFromFile parses the
 * file into two lookup tables, one keyed by element name and one by integer oid. Reads reuse the
 * first loaded document. Save and Delete hold a system-wide named mutex, force a reload, change a
 * table and then rebuild the whole file from both tables. CopyNodeToObject and ConvertObjectToNode
 * use reflection to map an object's non-public instance fields to and from XML, honouring the
 * XmlArray, XmlArrayItem, XmlAttribute, XmlElement and XmlHashKey markers.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;
using GBPVR.Public;

namespace RecorderHelper
{
	[XmlType("settings")]
	public class Config
	{
		/// <summary>
		/// Maps a module's assembly name to its child element under settings/globalSettings;
		/// LoadFromFile rebuilds it and SaveToFile writes it back in sorted order.
		/// </summary>
		[NonSerialized]
		private HybridDictionary globalSettingNodes;
		/// <summary>
		/// Maps an integer oid to its settings/captureSources/captureSource element, with the same
		/// rebuild and write cycle as globalSettingNodes.
		/// </summary>
		[NonSerialized]
		private HybridDictionary captureSourceNodes;
		[NonSerialized]
		private string configFileName;
		/// <summary>
		/// Null until the first LoadFromFile; once set, both tables are filled and every node they
		/// hold belongs to this document.
		/// </summary>
		[NonSerialized]
		private XmlDocument doc;

		[NonSerialized]
		private static Config config = new Config();
		public static Config getConfig()
		{
			return config;
		}

		/// <summary>
		/// The module name is the simple name of the assembly that defines moduleObject's type, so
		/// an object from assembly Foo reads settings/globalSettings/Foo/settingName. Returns null
		/// if either element is missing. Because the document is loaded only once, changes written
		/// by other processes are not seen until a Save or Delete reloads it.
		/// </summary>
		public String GetSetting(Object moduleObject, String settingName)
		{
			String moduleName = moduleObject.GetType().Assembly.GetName().Name;
			Logger.Verbose("RecorderHelperConfig: GetSettings(" + moduleName + ", " + settingName + ")");

			LoadFromFile(false);

			XmlNode globalSettingNode = (XmlNode)globalSettingNodes[moduleName];
			if (globalSettingNode == null)
				return null;

			XmlNode settingNode = globalSettingNode.SelectSingleNode(settingName);
			if (settingNode == null)
				return null;

			return settingNode.InnerText;
		}

		/// <summary>
		/// Fills the caller's object in place; when the oid has no entry, the object keeps its
		/// current values.
		/// </summary>
		public void Load(int captureSourceOID, IRecordingSourceConfiguration config)
		{
			Logger.Verbose("RecorderHelperConfig: Load(" + captureSourceOID + ")");

			LoadFromFile(false);

			XmlNode node = (XmlNode)captureSourceNodes[captureSourceOID];
			if (node != null)
				CopyNodeToObject(node, config);
			else
				Logger.Verbose("RecorderHelperConfig: Load(" + captureSourceOID + "): Missing!");
		}

		public void Save(int captureSourceOID, IRecordingSourceConfiguration config)
		{
			Logger.Verbose("RecorderHelperConfig: Save(" + captureSourceOID + ")");

			// A named mutex is shared across processes, so concurrent writers take turns; after
			// waiting 5000 ms this throws instead of writing.
			Mutex mutex = new Mutex(false, "RecorderHelper");
			if (!mutex.WaitOne(5000, false))
				throw new ApplicationException("Could not acquire RecorderHelper mutex");

			try
			{
				// Forces a reload so entries saved by other processes since the last load survive
				// the full rewrite in SaveToFile.
				LoadFromFile(true);

				// The node is created in the freshly loaded doc, which SaveToFile needs so it can
				// append it. LoadFromFile finds this entry again only if the type maps to the
				// element name captureSource and one field writes an integer oid attribute.
				XmlNode node = ConvertObjectToNode(config);

				captureSourceNodes[captureSourceOID] = node;

				SaveToFile();
			}
			finally
			{
				mutex.ReleaseMutex();
				mutex.Close();
			}
		}

		public void Delete(int captureSourceOID)
		{
			Logger.Verbose("RecorderHelperConfig: Delete(" + captureSourceOID + ")");

			Mutex mutex = new Mutex(false, "RecorderHelper");
			if (!mutex.WaitOne(5000, false))
				throw new ApplicationException("Could not acquire RecorderHelper mutex");

			try
			{
				LoadFromFile(true);

				// Removing an oid that is not present leaves the table unchanged, and the file is
				// still rewritten.
				captureSourceNodes.Remove(captureSourceOID);

				SaveToFile();
			}
			finally
			{
				mutex.ReleaseMutex();
				mutex.Close();
			}
		}

		/// <summary>
		/// Returns the value of the last XmlHashKey-marked field that was assigned, or null. The
		/// dictionary branch uses this value as the item's key.
		/// </summary>
		private object CopyNodeToObject(XmlNode node, object value)
		{
			Type type = value.GetType();

			FieldInfo[] fieldInfos = type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic);

			object hashValue = null;

			foreach (FieldInfo fieldInfo in fieldInfos)
			{
				if ((fieldInfo.Attributes & FieldAttributes.NotSerialized) == FieldAttributes.NotSerialized)
					continue;

				// see if we've been marked as [XmlArray()]
				XmlArrayAttribute[] arrayAttrs = (XmlArrayAttribute[])fieldInfo.GetCustomAttributes(typeof(XmlArrayAttribute), false);
				XmlArrayItemAttribute[] arrayItemAttrs = (XmlArrayItemAttribute[])fieldInfo.GetCustomAttributes(typeof(XmlArrayItemAttribute), false);

				// see if we've been marked as [XmlAttribute()]
				XmlAttributeAttribute[] attrAttrs = (XmlAttributeAttribute[])fieldInfo.GetCustomAttributes(typeof(XmlAttributeAttribute), false);

				// see if we've been marked as [XmlElement()]
				XmlElementAttribute[] elemAttrs = (XmlElementAttribute[])fieldInfo.GetCustomAttributes(typeof(XmlElementAttribute), false);

				XmlHashKeyAttribute[] hashKeyAttrs = (XmlHashKeyAttribute[])fieldInfo.GetCustomAttributes(typeof(XmlHashKeyAttribute), false);

				Object valueToAssign = null;

				// The array form needs both XmlArray and XmlArrayItem on the field; the item type
				// comes from XmlArrayItem.Type and needs a public parameterless constructor,
				// because GetConstructor(Type.EmptyTypes) finds only public ones.
				if (arrayAttrs.Length > 0 && arrayItemAttrs.Length > 0)
				{
					string arrayNodeName;
					if (elemAttrs.Length > 0 && elemAttrs[0].ElementName.Length > 0)
						arrayNodeName = elemAttrs[0].ElementName; // use name from [XmlElem()]
					else
						arrayNodeName = fieldInfo.Name; // use member name

					XmlNode arrayNode = node.SelectSingleNode(arrayNodeName);
					if (arrayNode != null)
					{
						Logger.Verbose("RecorderHelperConfig: LoadArray: " + arrayNodeName);

						if (typeof(IDictionary).IsAssignableFrom(fieldInfo.FieldType))
						{
							// Each child is keyed by the value of its XmlHashKey field.
							// Hashtable.Add throws on a duplicate or null key.
							IDictionary dict = new Hashtable();

							foreach (XmlNode keyedNode in arrayNode.ChildNodes)
							{
								Logger.Verbose("RecorderHelperConfig: LoadDictionaryItem: " + arrayItemAttrs[0].Type.Name);

								ConstructorInfo ctor = arrayItemAttrs[0].Type.GetConstructor(Type.EmptyTypes);

								Object itemObject = ctor.Invoke(null);
								Object hashKey = CopyNodeToObject(keyedNode, itemObject);
								dict.Add(hashKey, itemObject);
							}

							valueToAssign = dict;
						}
						else
						{
							// Non-dictionary collections are loaded as an ArrayList, so the
							// field's type must accept an ArrayList.
							ArrayList list = new ArrayList();

							foreach (XmlNode arrayItemNode in arrayNode.ChildNodes)
							{
								Logger.Verbose("RecorderHelperConfig: LoadArrayItem: " + arrayItemAttrs[0].Type.Name);

								ConstructorInfo ctor = arrayItemAttrs[0].Type.GetConstructor(Type.EmptyTypes);

								Object itemObject = ctor.Invoke(null);

								CopyNodeToObject(arrayItemNode, itemObject);
								list.Add(itemObject);
							}

							valueToAssign = list;
						}
					}
					else
						Logger.Verbose("RecorderHelperConfig: LoadArray: Missing!: " + arrayNodeName);
				}
				else if (attrAttrs.Length > 0)
				{
					string nodeAttributeName;
					// An XmlAttribute with no name set has an empty AttributeName, so the field
					// name is used instead.
					if (attrAttrs[0].AttributeName.Length > 0)
						nodeAttributeName = attrAttrs[0].AttributeName; // use name from [XmlAttr()]
					else
						nodeAttributeName = fieldInfo.Name; // use member name

					XmlAttribute attrNode = node.Attributes[nodeAttributeName];
					if (attrNode != null)
					{
						Logger.Verbose("RecorderHelperConfig: LoadAttribute: " + nodeAttributeName + "=" + attrNode.Value);
						valueToAssign = attrNode.Value;
					}
					else
						Logger.Verbose("RecorderHelperConfig: LoadAttribute: Missing!: " + nodeAttributeName);
				}
				else
				{
					string nodeElementName;
					if (elemAttrs.Length > 0 && elemAttrs[0].ElementName.Length > 0)
						nodeElementName = elemAttrs[0].ElementName; // use name from [XmlElem()]
					else
						nodeElementName = fieldInfo.Name; // use member name

					XmlNode elemNode = node.SelectSingleNode(nodeElementName);
					if (elemNode != null)
					{
						Logger.Verbose("RecorderHelperConfig: LoadElement: " + nodeElementName + "=" + elemNode.InnerText);
						valueToAssign = elemNode.InnerText;
					}
					else
						Logger.Verbose("RecorderHelperConfig: LoadElement: Missing!: " + nodeElementName);
				}

				// A missing element or attribute leaves the field's existing value alone. Text
				// becomes an enum through Enum.Parse by member name; other values go through
				// Convert.ChangeType, so "42" for an int field gives 42, and text that cannot be
				// converted throws.
				if (valueToAssign != null)
				{
					if (typeof(ICollection).IsAssignableFrom(fieldInfo.FieldType))
						fieldInfo.SetValue(value, valueToAssign);
					else if (fieldInfo.FieldType.IsEnum)
						fieldInfo.SetValue(value, Enum.Parse(fieldInfo.FieldType, valueToAssign.ToString()));
					else
						fieldInfo.SetValue(value, Convert.ChangeType(valueToAssign, fieldInfo.FieldType));

					if (hashKeyAttrs.Length > 0)
						hashValue = fieldInfo.GetValue(value);
				}
			}

			return hashValue;
		}

		/// <summary>
		/// The element name comes from XmlType.TypeName or, failing that, the class name; null
		/// fields are omitted. Unlike loading, only XmlArray is needed here to take the collection
		/// path.
		/// </summary>
		private XmlNode ConvertObjectToNode(object value)
		{
			Type type = value.GetType();

			XmlTypeAttribute[] typeAttrs = (XmlTypeAttribute[])type.GetCustomAttributes(typeof(XmlTypeAttribute), false);

			XmlNode node;

			if (typeAttrs.Length > 0 && typeAttrs[0].TypeName != null)
				node = doc.CreateElement(typeAttrs[0].TypeName);
			else
				node = doc.CreateElement(type.Name);

			FieldInfo[] fieldInfos = type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic);

			foreach (FieldInfo fieldInfo in fieldInfos)
			{
				Object fieldValue = fieldInfo.GetValue(value);

				if ((fieldInfo.Attributes & FieldAttributes.NotSerialized) == FieldAttributes.NotSerialized)
					continue;

				if (fieldValue == null)
					continue;

				// see if we've been marked as [XmlArray()]
				XmlArrayAttribute[] arrayAttrs = (XmlArrayAttribute[])fieldInfo.GetCustomAttributes(typeof(XmlArrayAttribute), false);

				// see if we've been marked as [XmlAttribute()]
				XmlAttributeAttribute[] attrAttrs = (XmlAttributeAttribute[])fieldInfo.GetCustomAttributes(typeof(XmlAttributeAttribute), false);

				// see if we've been marked as [XmlElement()]
				XmlElementAttribute[] elemAttrs = (XmlElementAttribute[])fieldInfo.GetCustomAttributes(typeof(XmlElementAttribute), false);

				if (arrayAttrs.Length > 0)
				{
					string arrayNodeName;
					if (elemAttrs.Length > 0 && elemAttrs[0].ElementName.Length > 0)
						arrayNodeName = elemAttrs[0].ElementName; // use name from [XmlElem()]
					else
						arrayNodeName = fieldInfo.Name; // use member name

					Logger.Verbose("RecorderHelperConfig: SaveArray: " + arrayNodeName);
					XmlNode arrayNode = doc.CreateElement(arrayNodeName);

					if (typeof(IDictionary).IsAssignableFrom(fieldInfo.FieldType))
					{
						// Only the values are written; on load the keys are rebuilt from each
						// value's XmlHashKey field.
						foreach (DictionaryEntry entry in fieldValue as IDictionary)
						{
							Logger.Verbose("RecorderHelperConfig: SaveDictionaryItem: " + entry.GetType().Name);

							XmlNode childNode = ConvertObjectToNode(entry.Value);
							arrayNode.AppendChild(childNode);
						}
					}
					else
					{
						foreach (Object arrayItem in fieldValue as IEnumerable)
						{
							Logger.Verbose("RecorderHelperConfig: SaveArrayItem: " + arrayItem.GetType().Name);

							XmlNode childNode = ConvertObjectToNode(arrayItem);
							arrayNode.AppendChild(childNode);
						}
					}

					node.AppendChild(arrayNode);
				}
				else if (attrAttrs.Length > 0)
				{
					string nodeAttributeName;
					if (attrAttrs[0].AttributeName.Length > 0)
						nodeAttributeName = attrAttrs[0].AttributeName; // use name from [XmlAttr()]
					else
						nodeAttributeName = fieldInfo.Name; // use member name

					XmlAttribute attrNode = doc.CreateAttribute(nodeAttributeName);

					// Enums are written by name through ToString, which is what Enum.Parse reads
					// back.
					attrNode.Value = fieldValue.ToString();

					node.Attributes.Append(attrNode);
					Logger.Verbose("RecorderHelperConfig: SaveAttribute: " + attrNode.Name + "=" + attrNode.Value);
				}
				else
				{
					string nodeElementName;
					if (elemAttrs.Length > 0 && elemAttrs[0].ElementName.Length > 0)
						nodeElementName = elemAttrs[0].ElementName; // use name from [XmlElem()]
					else
						nodeElementName = fieldInfo.Name; // use member name

					XmlNode elemNode = doc.CreateElement(nodeElementName);

					elemNode.InnerText = fieldValue.ToString();

					node.AppendChild(elemNode);
					Logger.Verbose("RecorderHelperConfig: SaveElement: " + elemNode.Name + "=" + elemNode.InnerText);
				}
			}

			return node;
		}

		/// <summary>
		/// With reload false, a loaded document is reused. A missing file gives an empty document
		/// and empty tables.
		/// </summary>
		private void LoadFromFile(bool reload)
		{
			if (!reload && doc != null)
				return;

			Logger.Verbose("RecorderHelperConfig: LoadFromFile()");

			doc = new XmlDocument();

			if (File.Exists(GetConfigFileName()))
				doc.Load(GetConfigFileName());

			globalSettingNodes = new HybridDictionary();

			foreach (XmlNode node in doc.SelectNodes("settings/globalSettings/*"))
				globalSettingNodes[node.Name] = node;

			captureSourceNodes = new HybridDictionary();

			foreach (XmlNode node in doc.SelectNodes("settings/captureSources/captureSource"))
			{
				// A captureSource with no oid attribute, or with non-integer text in it, makes
				// loading throw; with a repeated oid the later element wins.
				int captureSourceOID = Convert.ToInt32(node.Attributes.GetNamedItem("oid").Value);
				captureSourceNodes[captureSourceOID] = node;
			}
		}

		private void SaveToFile()
		{
			Logger.Verbose("RecorderHelperConfig: SaveToFile()");

			// RemoveAll empties the document, but the nodes held in the tables still belong to it
			// and are appended again below.
			doc.RemoveAll();
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null));

			XmlNode settingsNode = doc.CreateElement("settings");
			doc.AppendChild(settingsNode);

			XmlNode globalSettingsNode = doc.CreateElement("globalSettings");
			settingsNode.AppendChild(globalSettingsNode);

			ArrayList globalNames = new ArrayList(globalSettingNodes.Keys);
			// Sorting makes the output order stable no matter what order the tables hold.
			globalNames.Sort();

			foreach (String name in globalNames)
				globalSettingsNode.AppendChild((XmlNode)globalSettingNodes[name]);

			XmlNode captureSourcesNode = doc.CreateElement("captureSources");
			settingsNode.AppendChild(captureSourcesNode);

			ArrayList captureSourceOIDs = new ArrayList(captureSourceNodes.Keys);
			// The keys are boxed ints, so they sort numerically, for example 2 before 10.
			captureSourceOIDs.Sort();

			foreach (int oid in captureSourceOIDs)
				captureSourcesNode.AppendChild((XmlNode)captureSourceNodes[oid]);

			doc.Save(GetConfigFileName());
		}

		/// <summary>
		/// The path is resolved once from the install folder value in HKEY_LOCAL_MACHINE and then
		/// cached; the registry key must exist, or the lookup throws.
		/// </summary>
		private String GetConfigFileName()
		{
			if (configFileName == null)
			{
				RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\devnz\");
				String gbPVRInstallDir = (String) key.GetValue("GBPVR InstallDir");
				key.Close();

				configFileName = Path.Combine(gbPVRInstallDir, "config-recorders.xml");
			}

			return configFileName;
		}
	}

	/// <summary>
	/// Marks the field whose loaded value becomes the item's key when it is read into a
	/// dictionary-typed XmlArray field.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class XmlHashKeyAttribute : System.Attribute
	{
	}
}
