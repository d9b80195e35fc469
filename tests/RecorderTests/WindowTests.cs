/*
 * Drives RecorderTest's form through Window as a user would, with CaptureStub as the external
 * program. Each test saves settings for its own OID and creates a recorder from them. It then
 * checks labels, the started program's arguments and exit, or the files CaptureStub writes.
 * WhenOpened answers modal dialogs from a timer, since a click that opens one doesn't return until
 * it closes.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using ExternalRecorder;
using Xunit;

namespace RecorderTests
{
	/// <summary>
	/// RecorderTest's jobs, through its main window as a user drives it.
	/// </summary>
	public class WindowTests
	{
		static string Recording(string name)
		{
			string file = Path.Combine(Harness.Folder, name);
			// Clearing the file first keeps an earlier run's content from passing a check;
			// File.Delete doesn't throw for a missing file.
			File.Delete(file);
			return file;
		}

		static void Record(Window window, string file, string channel)
		{
			window["FileNameTextBox"].Text = file;
			window["ChannelTextBox"].Text = channel;
			window.Click("RecordButton");
		}

		/// <summary>
		/// Answers the first window of that type that the program opens modally, then stops.
		/// </summary>
		static void WhenOpened(string typeName, EventHandler answer)
		{
			Timer timer = new Timer();
			timer.Interval = 200;
			// A Windows Forms timer ticks on the UI thread, also inside the modal dialog's message
			// loop. It stops before answering so that only one dialog is answered.
			timer.Tick += delegate
			{
				foreach (Form open in Application.OpenForms)
				{
					if (open.GetType().Name == typeName)
					{
						timer.Stop();
						answer(open, EventArgs.Empty);
						return;
					}
				}
			};
			timer.Start();
		}

		[Fact]
		public void Start_ListsTheRecorderTypesOfThePlugins_AndSkipsOtherFiles()
		{
			// A folder of its own holds one plug-in under Plugins and a file that isn't an
			// assembly beside it, and is the current directory while the form loads.
			string folder = Path.Combine(Harness.Folder, "start");
			Directory.CreateDirectory(Path.Combine(folder, "Plugins"));
			File.Copy(Path.Combine(Harness.RunFolder, "ExternalRecorder.dll"), Path.Combine(folder, "Plugins/ExternalRecorder.dll"), true);
			File.WriteAllText(Path.Combine(folder, "notes.dll"), "not an assembly");
			string previous = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory(folder);
			try
			{
				RecorderTest.RecorderTest form = new RecorderTest.RecorderTest();
				// RecorderTest_Load is called directly, with a null sender, instead of showing the
				// form.
				Harness.Call(form, "RecorderTest_Load", null, EventArgs.Empty);
				ArrayList names = new ArrayList();
				foreach (object recorder in (ArrayList) Harness.Get(form, "recorders"))
					names.Add(recorder.ToString());
				// Sorting fixes the order: PlugIn is a prefix of PassThrough, so it sorts first.
				names.Sort();
				Assert.Equal(new object[] { Window.PlugIn, Window.PassThrough }, names.ToArray());
				form.Dispose();
			}
			finally
			{
				Directory.SetCurrentDirectory(previous);
			}
		}

		[Fact]
		public void Create_ShowsTheDeviceOfTheOid_CanRecordFM_Dispose()
		{
			using (Window window = new Window())
			{
				foreach (string recorder in new string[] { Window.PlugIn, Window.PassThrough })
				{
					// Both recorder types are expected to give the same identifier for OID 4, and
					// Dispose to restore the buttons as they were before Create.
					window.Create(recorder, 4);
					Assert.Equal("ExternalRecorder:4", window["UniqueDeviceIdentifierLabel"].Text);
					window.Click("CanRecordFMButton");
					Assert.Equal("False", window["CanRecordFMLabel"].Text);
					window.Click("DisposeButton");
					Assert.True(window["CreateButton"].Enabled);
					Assert.False(window["ConfigButton"].Enabled);
				}
			}
		}

		[Fact]
		public void Config_ShowsTheLoadedSettings_AndOkKeepsTheEditedOnes()
		{
			Harness.NewConfig("{channel}", "{channel}", false, false).Save(null, 6);
			string shown = null;
			using (Window window = new Window())
			{
				window.Create(Window.PlugIn, 6);
				// The answer is set up before the click, as Click only returns once the modal
				// dialog is closed.
				WhenOpened("RecorderConfig", delegate(object dialog, EventArgs e)
				{
					shown = ((Control) Harness.Get(dialog, "textBoxRecordingParameters")).Text;
					((Control) Harness.Get(dialog, "textBoxRecordingParameters")).Text = "{channel} \"{filename}\"";
					((CheckBox) Harness.Get(dialog, "checkBoxZeroPad")).Checked = true;
					((Button) Harness.Get(dialog, "buttonOK")).PerformClick();
				});
				window.Click("ConfigButton");
				Assert.StartsWith("ExternalRecorder.RecorderConfig found in ", window["ConfigFormLabel"].Text);
			}
			// shown proves the dialog loaded the saved settings; a fresh Config then proves that
			// OK saved the edits.
			Assert.Equal("{channel}", shown);
			ExternalRecorderConfig saved = new ExternalRecorderConfig();
			new RecorderHelper.Config().Load(6, saved);
			Assert.Equal("{channel} \"{filename}\"", Harness.Get(saved, "recordingParameters"));
			Assert.Equal(true, Harness.Get(saved, "zeroPad"));
		}

		[Fact]
		public void RecordTV_RunsTheProgramOnThePaddedChannel_StopEndsIt()
		{
			Harness.NewConfig("{channel} \"{filename}\"", "{channel}", true, true).Save(null, 7);
			string file = Recording("record.mpg");
			using (Window window = new Window())
			{
				window.Create(Window.PlugIn, 7);
				// With zeroPad and threeDigit set, channel 7 becomes 007, which CaptureStub writes
				// as each line of the file.
				Record(window, file, "7");
				// CaptureStub writes every 200 ms, so 1200 ms gives it several lines and a file
				// size to show.
				Harness.Wait(1200);
				Assert.Equal("RECORDING", window["RecordingStatusLabel"].Text);
				Assert.NotEqual("-", window["FileSizeLabel"].Text);
				// The Process is taken before Stop ends it, so WaitForExit can check that the
				// program really exits.
				Process program = window.Program;
				window.Click("StopRecordingButton");
				Assert.Equal("ENDED", window["RecordingStatusLabel"].Text);
				Assert.True(program.WaitForExit(5000));
			}
			Assert.Equal("007", File.ReadAllLines(file)[0]);
		}

		[Fact]
		public void Change_MovesTheRecordingToTheNewFile_GetShowsIt()
		{
			Harness.NewConfig("{channel} \"{filename}\"", "{channel}", false, false).Save(null, 8);
			string first = Recording("first.mpg");
			string second = Recording("second.mpg");
			using (Window window = new Window())
			{
				window.Create(Window.PassThrough, 8);
				Record(window, first, "8");
				window["FileNameTextBox"].Text = second;
				window.Click("ChangeFileNameButton");
				// The first wait lets the switch take effect. Over the second, first.mpg must keep
				// its length while second.mpg grows.
				Harness.Wait(1000);
				long firstLength = new FileInfo(first).Length;
				long secondLength = new FileInfo(second).Length;
				Harness.Wait(1000);
				Assert.Equal(firstLength, new FileInfo(first).Length);
				Assert.True(new FileInfo(second).Length > secondLength);
				// Clearing the text box means only Get can put second back into it.
				window["FileNameTextBox"].Text = string.Empty;
				window.Click("GetFileNameButton");
				Assert.Equal(second, window["FileNameTextBox"].Text);
				window.Click("StopRecordingButton");
			}
		}

		[Fact]
		public void PreviewTV_RunsThePreviewParameters_ReTuneRestartsOnTheNewChannel()
		{
			Harness.NewConfig("{channel} \"{filename}\"", "-p {channel}", false, false).Save(null, 9);
			using (Window window = new Window())
			{
				window.Create(Window.PlugIn, 9);
				window["ChannelTextBox"].Text = "5";
				window.Click("PreviewButton");
				Assert.Equal("-p 5", window.Program.StartInfo.Arguments);
				// The plug-in disposes the Process object that it replaces, so the test keeps its own.
				Process first = Process.GetProcessById(window.Program.Id);
				window["ChannelTextBox"].Text = "12";
				window.Click("ReTuneButton");
				// ReTune must end the first program and leave a new one running with channel 12 in
				// its arguments.
				Assert.True(first.WaitForExit(5000));
				Assert.Equal("-p 12", window.Program.StartInfo.Arguments);
				Assert.False(window.Program.HasExited);
				window.Click("StopRecordingButton");
			}
		}

		[Fact]
		public void RecordFM_StartsNoProgram()
		{
			Harness.NewConfig("{channel} \"{filename}\"", "{channel}", false, false).Save(null, 10);
			using (Window window = new Window())
			{
				window.Create(Window.PlugIn, 10);
				window.Click("RecordRadioButton");
				Harness.Wait(1200);
				// No program is expected for FM, and the status stays NOT_STARTED.
				Assert.Null(window.Program);
				Assert.Equal("NOT_STARTED", window["RecordingStatusLabel"].Text);
			}
		}

		[Fact]
		public void Assemblies_ListsTheLoadedAssemblies()
		{
			string text = null;
			using (Window window = new Window())
			{
				WhenOpened("MessageBoxForm", delegate(object box, EventArgs e)
				{
					// The caption and text are read before the box is closed, as the click returns
					// only after it closes.
					text = ((Form) box).Text + "\n" + Harness.Get(box, "msgbox_text");
					((Form) box).Close();
				});
				window.Click("AssemblyListButton");
			}
			Assert.StartsWith("Assemblies loaded in the CurrentDomain\n", text);
			Assert.Contains("GBPVR.Public, Version=", text);
		}

		[Fact]
		public void ClosingTheWindow_StopsARunningRecording()
		{
			Harness.NewConfig("{channel} \"{filename}\"", "{channel}", false, false).Save(null, 11);
			Process program;
			using (Window window = new Window())
			{
				window.Create(Window.PlugIn, 11);
				Record(window, Recording("closing.mpg"), "11");
				// The program is taken while the window is open. Leaving the using block closes
				// the form, which must end the program within five seconds.
				program = window.Program;
				Assert.False(program.HasExited);
			}
			Assert.True(program.WaitForExit(5000));
		}
	}
}
