// Stand-in for the host program's API (namespace GBPVR.Public). The host can't be had here;
// this holds only the members that the project's files call, so the plug-in and RecorderTest run.
using System;
using System.Data.OleDb;

namespace GBPVR.Public
{
	/// <summary>
	/// A recorder that the host drives: one capture source, as its configuration hands it out.
	/// </summary>
	public abstract class IRecordingSource
	{
		public enum RecordingStatus
		{
			NOT_STARTED,
			RECORDING,
			ENDED
		}

		public abstract void startRecording(IRecordingSourceConfiguration config, int qualityLevel, string filename, ChannelTuning channelTuning, int minutes, bool useStreamBufferEngineIfAvailable);
		public abstract void startNewFile(string filename, ChannelTuning channelTuning);
		public abstract RecordingStatus getRecordingStatus();
		public abstract void stopRecording();
		public abstract string getFinalFileName();
		public abstract bool canRecordFMRadio();
		public abstract void startFMRecording(string filename, int freq);
		public abstract string getUniqueDeviceIdentifier();
		public abstract PreviewGraph getPreviewGraph(ChannelTuning channelTuning);
		public abstract void setPreviewToChannel(ChannelTuning channelTuning);
	}

	/// <summary>
	/// A recorder type's settings for one capture source, which the host keeps by its OID.
	/// </summary>
	public interface IRecordingSourceConfiguration
	{
		void Save(OleDbConnection connection, int captureSourceOID);
		void Delete(OleDbConnection connection, int captureSourceOID);
		void Load(int captureSourceOID);
		string getName();
		string getConfigurationFormClassName();
		IRecordingSource getRecordingSource();
	}

	public class ChannelTuning
	{
		public int analogChannelNumber;
		public object digitalTuningRequest;

		public ChannelTuning(int analogChannelNumber, object digitalTuningRequest)
		{
			this.analogChannelNumber = analogChannelNumber;
			this.digitalTuningRequest = digitalTuningRequest;
		}
	}

	/// <summary>
	/// A DirectShow graph that a recorder built for preview, with the filters and pins to render;
	/// graphBuilder is IntPtr.Zero when it built none.
	/// </summary>
	public class PreviewGraph
	{
		public IntPtr graphBuilder;
		public string sourcePreviewVideoFilterName;
		public string sourcePreviewVideoPinName;
		public string sourceAudioFilterName;
		public string sourceAudioPinName;
	}

	public class Logger
	{
		public static void Verbose(string message)
		{
			Console.WriteLine(message);
		}
	}
}
