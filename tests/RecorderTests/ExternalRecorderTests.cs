/*
 * Checks the command line that the plug-in gives the capture program. Each case starts the program
 * through a recording source, reads the started Process from a private field and stops it again.
 * Preview covers the channel rules on the preview parameters; the last case covers the recording
 * parameters with a file name and minutes.
 */
using System.Diagnostics;
using System.IO;
using ExternalRecorder;
using GBPVR.Public;
using Xunit;

namespace RecorderTests
{
	/// <summary>
	/// The rules by which the plug-in builds the capture program's command line.
	/// </summary>
	public class ExternalRecorderTests
	{
		static string Preview(string parameters, bool zeroPad, bool threeDigit, int channel)
		{
			IRecordingSource source = Harness.NewConfig(null, parameters, zeroPad, threeDigit).getRecordingSource();
			source.getPreviewGraph(new ChannelTuning(channel, null));
			Process program = (Process) Harness.Get(source, "process");
			source.stopRecording();
			return program.StartInfo.Arguments;
		}

		[Fact]
		public void Parameters_PadOrAppendTheChannel_AndTakeTheMinutes()
		{
			// With neither flag set the channel is used as given, so threeDigit alone is expected
			// to leave 7 unpadded.
			Assert.Equal("7", Preview("{channel}", false, true, 7));
			Assert.Equal("07", Preview("{channel}", true, false, 7));
			Assert.Equal("007", Preview("{channel}", true, true, 7));
			// Padding only fills up to two or three digits, so 1234 stays whole.
			Assert.Equal("1234", Preview("{channel}", true, true, 1234));
			// With no {channel} placeholder, the channel is expected to be appended after a space.
			Assert.Equal("-x 7", Preview("-x", false, false, 7));

			ExternalRecorderConfig config = Harness.NewConfig("{channel} \"{filename}\" {minutes}", null, false, false);
			IRecordingSource source = config.getRecordingSource();
			string file = Path.Combine(Harness.Folder, "minutes.mpg");
			source.startRecording(config, 1, file, new ChannelTuning(3, null), 30, true);
			Process program = (Process) Harness.Get(source, "process");
			source.stopRecording();
			Assert.Equal("3 \"" + file + "\" 30", program.StartInfo.Arguments);
		}
	}
}
