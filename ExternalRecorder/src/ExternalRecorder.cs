/*
 * Runs a user-configured external program as a recording or preview source, driven through the
 * IRecordingSource calls. Every start path (startRecording, startNewFile, getPreviewGraph,
 * setPreviewToChannel) goes through startProgram. startProgram fills the channel, filename and
 * minutes placeholders in a parameter template from config, launches the program at idle priority
 * and marks the status RECORDING. stopRecording kills the running process and marks the status
 * ENDED. startNewFile and setPreviewToChannel call it before restarting. The configuration methods
 * at the end forward to the ExternalRecorderConfig held in config.
 */
using System;
using System.Data.OleDb;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using GBPVR.Public;
using RecorderHelper;

namespace ExternalRecorder
{
    public class ExternalRecorder : IRecordingSource, IRecordingSourceConfiguration
    {
        /// <summary>
        /// Target file of the latest start; getFinalFileName returns it, and after a preview it is
        /// the empty string.
        /// </summary>
        private string filename;
        internal ExternalRecorderConfig config;
        /// <summary>
        /// Last non-null tuning seen, so a start with a null tuning reuses the previous channel.
        /// </summary>
        private ChannelTuning currentTuning;
        /// <summary>
        /// NOT_STARTED until the first start, RECORDING after any start (preview included), ENDED
        /// after stopRecording.
        /// </summary>
        private RecordingStatus currentStatus = RecordingStatus.NOT_STARTED;
        private Process process;
        /// <summary>
        /// Set only by startRecording, so startNewFile and previews reuse the last value, or 0 if
        /// none was set.
        /// </summary>
        private int minutes;


        /// <summary>
        /// Creates its own config, linked back to this instance.
        /// </summary>
        public ExternalRecorder()
        {
            Logger.Verbose("ExternalRecorder[" + GetHashCode()
                + "]: ExternalRecorder"
                + "(version=" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()
                + ")");
            config = new ExternalRecorderConfig(this);
        }

        /// <summary>
        /// Shares the given config; the config's back-reference is left as it is.
        /// </summary>
        public ExternalRecorder(ExternalRecorderConfig config)
        {
            Logger.Verbose("ExternalRecorder[" + GetHashCode()
                + "]: ExternalRecorder"
                + "(version=" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()
                + ", config=[" + config.GetHashCode()
                + "])");
            this.config = config;
        }

        private void startProgram(string parameters, string filename, ChannelTuning channelTuning, bool previewMode)
        {
            this.filename = filename;

            if (channelTuning != null)
                currentTuning = channelTuning;

            // Channel 7 gives "007" with zeroPad and threeDigit, "07" with zeroPad only, and "7"
            // otherwise; threeDigit has no effect without zeroPad. Padding never truncates, so 123
            // stays "123" under "00".
            string channel;
            if (config.zeroPad)
            {
                if (config.threeDigit)
                  channel = currentTuning.analogChannelNumber.ToString("000");
                else
                  channel = currentTuning.analogChannelNumber.ToString("00");
            }
            else
            {
                channel = currentTuning.analogChannelNumber.ToString();
            }

            // With no {channel} placeholder the number is appended after a space, so "-c" with
            // channel 5 becomes "-c 5"; otherwise every occurrence is replaced.
            if (parameters.IndexOf("{channel}") == -1)
                parameters = parameters + " " + channel;
            else
                parameters = parameters.Replace("{channel}", channel);

            // {filename} is only substituted, never appended; in preview the filename is empty, so
            // the placeholder becomes empty.
            if (parameters.IndexOf("{filename}") != -1)
                parameters = parameters.Replace("{filename}", filename);

            parameters = parameters.Replace("{minutes}", minutes.ToString());

            Logger.Verbose("ExternalRecorder[" + GetHashCode() + "]: startProgram-Process.Start('"
                + config.executable + "','" + parameters + "')");

            ProcessStartInfo processStartInfo = new ProcessStartInfo(config.executable, parameters);
            // Recordings run hidden; previews keep the default window style.
            if (!previewMode)
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // Only the old handle is released here and the old program is not stopped, which is
            // why startNewFile and setPreviewToChannel call stopRecording first.
            if (process != null)
                process.Dispose();
            process = Process.Start(processStartInfo);
            process.PriorityClass = ProcessPriorityClass.Idle;

            if (!previewMode)
            {
                // Waits at most 50 × 100 ms = 5 s for the program to create its output file and
                // returns early once it exists; if the file never appears, the status still
                // becomes RECORDING.
                for (int i = 0; i < 50 && !File.Exists(filename); i++)
                    Thread.Sleep(100);
            }

            currentStatus = RecordingStatus.RECORDING;
        }

        /// <summary>
        /// Formats a tuning for the log lines, tolerating null.
        /// </summary>
        private string repr(ChannelTuning value)
        {
            if (value == null)
                return "null";
            else
                return "{" + value.analogChannelNumber.ToString()
                    + ",'" + value.digitalTuningRequest
                    + "'}";
        }


        /// <summary>
        /// The config argument is not read; the parameters come from this instance's own config.
        /// </summary>
        public override void startRecording(IRecordingSourceConfiguration config, int qualityLevel, string filename, ChannelTuning channelTuning, int minutes, bool useStreamBufferEngineIfAvailable)
        {
            Logger.Verbose("ExternalRecorder[" + GetHashCode() + "]: enter startRecording(qualityLevel:="
                + qualityLevel + ",filename:=" + filename
                + ",channelTuning:=" + repr(channelTuning)
                + ")");

            // Must be stored before startProgram, which reads the field when filling {minutes}.
            this.minutes = minutes;
            startProgram(this.config.recordingParameters, filename, channelTuning, false);
        }

        public override void startNewFile(string filename, ChannelTuning channelTuning)
        {
            Logger.Verbose("ExternalRecorder[" + GetHashCode() + "]: enter startNewFile(filename:="
                + filename + ", channelTuning:=" + repr(channelTuning)
                + ")");

            // Kills the current program before starting the next file on the same or a new
            // channel.
            stopRecording();

            startProgram(config.recordingParameters, filename, channelTuning, false);
        }

        public override IRecordingSource.RecordingStatus getRecordingStatus()
        {
            return currentStatus;
        }

        /// <summary>
        /// Kill ends the program immediately without asking it to close. The status becomes ENDED
        /// even when no process was ever started or it had already exited.
        /// </summary>
        public override void stopRecording()
        {
            Logger.Verbose("ExternalRecorder[" + GetHashCode() + "]: enter stopRecording()");

            if (process != null)
            {
                if (!process.HasExited)
                {
                    Logger.Verbose("ExternalRecorder[" + GetHashCode() + "]: stopRecording-Process.Kill()");
                    process.Kill();
                }
                else
                {
                    Logger.Verbose("ExternalRecorder[" + GetHashCode() + "]: stopRecording-Process.HasExited=true");
                }
            }
            currentStatus = RecordingStatus.ENDED;
        }


        public override string getFinalFileName()
        {
            return filename;
        }


        public override bool canRecordFMRadio()
        {
            return false;
        }

        public override void startFMRecording(string filename, int freq)
        {
        }


        /// <summary>
        /// Unique per capture source because oid is set from the source's OID by Load and Save.
        /// </summary>
        public override string getUniqueDeviceIdentifier()
        {
            return "ExternalRecorder:" + config.oid.ToString();
        }


        public override PreviewGraph getPreviewGraph(ChannelTuning channelTuning)
        {
            Logger.Verbose("ExternalRecorder[" + GetHashCode() + "]: enter getPreviewGraph"
                + "(channelTuning:={"
                + channelTuning.analogChannelNumber.ToString()
                + ","
                + channelTuning.digitalTuningRequest
                + "})");

            // An empty filename skips the file wait and {filename} substitution.
            startProgram(config.previewParameters, string.Empty, channelTuning, true);

            return new PreviewGraph();
        }

        public override void setPreviewToChannel(ChannelTuning channelTuning)
        {
            Logger.Verbose("ExternalRecorder[" + GetHashCode() + "]: setPreviewToChannel"
                + "(channelTuning:={"
                + channelTuning.analogChannelNumber.ToString()
                + ","
                + channelTuning.digitalTuningRequest
                + "})");

            // Stops the running preview so that only the program for the new channel keeps
            // running.
            stopRecording();
            startProgram(config.previewParameters, string.Empty, channelTuning, true);
        }

        public void Save(OleDbConnection connection, int captureSourceOID)
        {
            config.Save(connection, captureSourceOID);
        }

        public void Delete(OleDbConnection connection, int captureSourceOID)
        {
            config.Delete(connection, captureSourceOID);
        }

        public void Load(int captureSourceOID)
        {
            config.Load(captureSourceOID);
        }

        /// <summary>
        /// Same name as the config's, with a suffix marking that it is forwarded.
        /// </summary>
        public string getName()
        {
            return config.getName() + " (IRecordingSourceConfiguration Pass-Through)";
        }

        public string getConfigurationFormClassName()
        {
            return config.getConfigurationFormClassName();
        }

        public IRecordingSource getRecordingSource()
        {
            return config.getRecordingSource();
        }
    }
}
