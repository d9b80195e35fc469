/*
 * Checks how RecorderHelper.Config keeps capture-source settings and global settings in
 * config-recorders.xml. It covers values that a fresh Config gives back, a delete that leaves the
 * other sources, and a later save that still works after failures on a malformed file. It also
 * covers global settings read per module, and a plain test type whose fields map to XML by their
 * attributes. Most tests first rewrite the file through Harness.
 */
using System;
using System.Collections;
using System.Data.OleDb;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using ExternalRecorder;
using GBPVR.Public;
using RecorderHelper;
using Xunit;

namespace RecorderTests
{
	public enum Quality
	{
		Low,
		High
	}

	[XmlType("channel")]
	public class Channel
	{
		/// <summary>
		/// The test expects the Hashtable loaded from these channels to be keyed by this number.
		/// </summary>
		[XmlAttribute("number"), XmlHashKey]
		internal int number;
		internal string name;
	}

	/// <summary>
	/// Its interface members do nothing; only its fields, marked for attribute, element, list and
	/// dictionary mapping, are exercised.
	/// </summary>
	[XmlType("captureSource")]
	public class Mapped : IRecordingSourceConfiguration
	{
		[XmlAttribute("oid"), XmlHashKey]
		internal int oid;
		/// <summary>
		/// quality has no XML attribute, so the test also checks that an unmarked enum field
		/// round-trips.
		/// </summary>
		internal Quality quality;
		[XmlElement("title")]
		internal string name;
		[XmlArray, XmlArrayItem(typeof(Channel))]
		internal ArrayList channels;
		[XmlArray, XmlArrayItem(typeof(Channel))]
		internal Hashtable byNumber;

		public void Save(OleDbConnection connection, int captureSourceOID) { }
		public void Delete(OleDbConnection connection, int captureSourceOID) { }
		public void Load(int captureSourceOID) { }
		public string getName() { return null; }
		public string getConfigurationFormClassName() { return null; }
		public IRecordingSource getRecordingSource() { return null; }
	}

	/// <summary>
	/// Capture sources and global settings kept in config-recorders.xml.
	/// </summary>
	public class SettingsStoreTests
	{
		/// <summary>
		/// Globals holds one global setting, under the ExternalRecorder module, and no capture
		/// sources.
		/// </summary>
		const string Globals = "<?xml version=\"1.0\"?><settings><globalSettings><ExternalRecorder><logLevel>2</logLevel>"
			+ "</ExternalRecorder></globalSettings><captureSources /></settings>";

		[Fact]
		public void Save_ThenLoadInAFreshConfig_GivesTheValuesBack()
		{
			Harness.WriteConfigFile(Globals);
			// NewConfig sets no OID, so the later check that oid reads 3 shows that it comes from
			// the number passed in.
			Harness.NewConfig("{channel} {filename}", "{channel}", true, false).Save(null, 3);
			// Source 12 goes through the pass-through recorder, whose inner config field is
			// changed before it saves.
			ExternalRecorder.ExternalRecorder passThrough = new ExternalRecorder.ExternalRecorder();
			passThrough.Load(12);
			Harness.Set(Harness.Get(passThrough, "config"), "executable", "other.exe");
			passThrough.Save(null, 12);

			// Fresh Config objects do the loading, so the values must come from the file.
			ExternalRecorderConfig three = new ExternalRecorderConfig();
			new Config().Load(3, three);
			Assert.Equal(3, Harness.Get(three, "oid"));
			Assert.Equal("{channel} {filename}", Harness.Get(three, "recordingParameters"));
			Assert.Equal(true, Harness.Get(three, "zeroPad"));
			ExternalRecorderConfig twelve = new ExternalRecorderConfig();
			new Config().Load(12, twelve);
			Assert.Equal("other.exe", Harness.Get(twelve, "executable"));
		}

		[Fact]
		public void Delete_RemovesOnlyThatSource_AndKeepsTheGlobalSettings()
		{
			Harness.WriteConfigFile(Globals);
			Harness.NewConfig("a", "a", false, false).Save(null, 3);
			Harness.NewConfig("b", "b", false, false).Save(null, 12);
			new ExternalRecorder.ExternalRecorder().Delete(null, 3);

			XmlDocument doc = new XmlDocument();
			doc.Load(Harness.ConfigFile);
			Assert.Null(doc.SelectSingleNode("settings/captureSources/captureSource[@oid='3']"));
			Assert.NotNull(doc.SelectSingleNode("settings/captureSources/captureSource[@oid='12']"));
			Assert.Equal("2", doc.SelectSingleNode("settings/globalSettings/ExternalRecorder/logLevel").InnerText);
		}

		[Fact]
		public void SaveAndDelete_ThatFailOnAMalformedFile_LeaveTheFileUnlocked()
		{
			File.WriteAllText(Harness.ConfigFile, "<settings>");
			Assert.Throws<XmlException>(delegate { Harness.NewConfig("a", "a", false, false).Save(null, 3); });
			Assert.Throws<XmlException>(delegate { new ExternalRecorderConfig().Delete(null, 3); });
			Harness.WriteConfigFile(Globals);

			Exception failure = null;
			// The second save runs on another thread, so a lock that the failed calls left held
			// would block it rather than be re-entered by the same thread.
			Thread otherProgram = new Thread(delegate()
			{
				try { Harness.NewConfig("b", "b", false, false).Save(null, 12); }
				catch (Exception e) { failure = e; }
			});
			otherProgram.Start();
			otherProgram.Join();
			Assert.Null(failure);
		}

		[Fact]
		public void GetSetting_ReadsTheSettingOfTheCallersModule()
		{
			Harness.WriteConfigFile(Globals);
			Config config = new Config();
			Assert.Equal("2", config.GetSetting(new ExternalRecorderConfig(), "logLevel"));
			Assert.Null(config.GetSetting(new ExternalRecorderConfig(), "missing"));
			// Mapped belongs to another module, for which Globals holds no setting, so null is
			// expected.
			Assert.Null(config.GetSetting(new Mapped(), "logLevel"));
		}

		[Fact]
		public void Mapping_RoundTripsAttributesElementsListsDictionariesAndEnums()
		{
			Harness.WriteConfigFile(Globals);
			Mapped mapped = new Mapped();
			mapped.oid = 40;
			mapped.quality = Quality.High;
			mapped.name = "hall";
			mapped.channels = new ArrayList();
			mapped.byNumber = new Hashtable();
			foreach (int number in new int[] { 5, 9 })
			{
				Channel channel = new Channel();
				channel.number = number;
				channel.name = "ch" + number;
				mapped.channels.Add(channel);
				// Both collections hold the same Channel objects. After loading, the list keeps
				// the order 5, 9 and the table is looked up by number 5.
				mapped.byNumber[number] = channel;
			}
			new Config().Save(40, mapped);

			Mapped loaded = new Mapped();
			new Config().Load(40, loaded);
			Assert.Equal(40, loaded.oid);
			Assert.Equal(Quality.High, loaded.quality);
			Assert.Equal("hall", loaded.name);
			Assert.Equal(2, loaded.channels.Count);
			Assert.Equal("ch9", ((Channel) loaded.channels[1]).name);
			Assert.Equal("ch5", ((Channel) loaded.byNumber[5]).name);
		}
	}
}
