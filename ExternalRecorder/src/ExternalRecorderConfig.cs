/*
 * Holds one capture source's settings: the executable, the recording and preview parameter
 * templates and the channel padding flags. Save, Delete and Load keep them in the store returned
 * by Config.getConfig(), keyed by the capture-source OID. Load also registers the instance in a
 * static dictionary by OID. This lets the configuration form, which only gets the OID, edit the
 * same in-memory object the recorder reads. getRecordingSource lazily creates the recorder bound
 * to this config and returns that same instance afterwards.
 */
using System;
using System.Data.OleDb;
using System.Xml.Serialization;
using System.Collections.Specialized;
using GBPVR.Public;
using RecorderHelper;

namespace ExternalRecorder
{
    [XmlType("captureSource")]
    public class ExternalRecorderConfig : IRecordingSourceConfiguration
    {
        /// <summary>
        /// Capture-source OID, overwritten by Save and Load before the store is called.
        /// </summary>
        [XmlAttributeAttribute("oid"), XmlHashKeyAttribute]
        internal int oid;
        internal string executable;
        internal string recordingParameters;
        internal string previewParameters;
        internal bool threeDigit;
        internal bool zeroPad;

        [NonSerialized]
        internal ExternalRecorder recordingSource;

        /// <summary>
        /// Shared by all instances. Keys are OIDs, and a later Load of the same OID replaces the
        /// entry.
        /// </summary>
        [NonSerialized]
        private static HybridDictionary recordingSources = new HybridDictionary();


        public ExternalRecorderConfig()
        {
            Logger.Verbose("ExternalRecorderConfig[" + GetHashCode()
                + "]: ExternalRecorderConfig"
                + "(version=" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()
                + ")");
        }

        public ExternalRecorderConfig(ExternalRecorder recordingSource)
        {
            Logger.Verbose("ExternalRecorderConfig[" + GetHashCode()
                + "]: ExternalRecorderConfig"
                + "(version=" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()
                + ", recordingSource=[" + recordingSource.GetHashCode()
                + "])");
            this.recordingSource = recordingSource;
        }

        public void Save(OleDbConnection connection, int captureSourceOID)
        {
            Logger.Verbose("ExternalRecorderConfig[" + GetHashCode() + "]: Save("
                + captureSourceOID + ")");
            // Set first so the stored record and getUniqueDeviceIdentifier match the OID being
            // saved.
            oid = captureSourceOID;
            Config.getConfig().Save(captureSourceOID, this);
        }

        public void Delete(OleDbConnection connection, int captureSourceOID)
        {
            Logger.Verbose("ExternalRecorderConfig[" + GetHashCode() + "]: Delete("
                + captureSourceOID + ")");

            Config.getConfig().Delete(captureSourceOID);
        }

        public void Load(int captureSourceOID)
        {
            Logger.Verbose("ExternalRecorderConfig[" + GetHashCode() + "]: Load("
                + captureSourceOID + ")");
            oid = captureSourceOID;
            Config.getConfig().Load(captureSourceOID, this);
            // Only Load registers, so a source that has not been loaded is not found by
            // getConfigFromMemory.
            recordingSources[captureSourceOID] = this;
        }

        public string getName()
        {
            return "External Recorder Plugin";
        }

        public string getConfigurationFormClassName()
        {
            return typeof(RecorderConfig).FullName;
        }

        /// <summary>
        /// Later calls return the same recorder, so its process and status persist across calls.
        /// </summary>
        public IRecordingSource getRecordingSource()
        {
            if (recordingSource == null)
            {
                recordingSource = new ExternalRecorder(this);
                recordingSource.config = this;
            }
            return recordingSource;
        }

        /// <summary>
        /// Returns null for an OID with no registered config, since HybridDictionary's indexer
        /// yields null for a missing key.
        /// </summary>
        internal static ExternalRecorderConfig getConfigFromMemory(int captureSourceOID)
        {
            ExternalRecorderConfig result
                = (ExternalRecorderConfig)recordingSources[captureSourceOID];
            Logger.Verbose("ExternalRecorderConfig: getConfigFromMemory("
                + captureSourceOID + "), return ["
                + (result != null ? result.GetHashCode().ToString() : "null")
                + "]");
            return result;
        }

    }

}
