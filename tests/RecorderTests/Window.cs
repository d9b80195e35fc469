/*
 * Opens RecorderTest's form with the run folder as current directory and drives it by private
 * field names. Create picks a recorder type and OID, Click presses an enabled button, and Program
 * reads the capture Process through the form's recording source. Dispose closes the form and
 * restores the directory, so tests hold a Window in a using block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace RecorderTests
{
	/// <summary>
	/// RecorderTest's main window, shown in its run folder and driven through its own buttons.
	/// </summary>
	class Window : IDisposable
	{
		public const string PlugIn = "External Recorder Plugin";
		public const string PassThrough = "External Recorder Plugin (IRecordingSourceConfiguration Pass-Through)";

		public readonly Form Form;
		/// <summary>
		/// Read at field initialisation, before the constructor changes the directory.
		/// </summary>
		private string previousFolder = Directory.GetCurrentDirectory();

		public Window()
		{
			Directory.SetCurrentDirectory(Harness.RunFolder);
			Form = new RecorderTest.RecorderTest();
			Form.Show();
			Harness.Wait(100);
		}

		public Control this[string name]
		{
			get { return (Control) Harness.Get(Form, name); }
		}

		public void Click(string button)
		{
			// PerformClick does nothing on a disabled button, so that case throws instead of
			// passing silently.
			Assert(((Button) this[button]).Enabled, button + " is enabled");
			((Button) this[button]).PerformClick();
			Harness.Wait(100);
		}

		public void Create(string recorder, int oid)
		{
			ComboBox combo = (ComboBox) this["RecorderComboBox"];
			foreach (object item in combo.Items)
				if (item.ToString() == recorder)
					combo.SelectedItem = item;
			this["CaptureSourceOIDTextBox"].Text = oid.ToString();
			Click("CreateButton");
		}

		/// <summary>The capture program that the plug-in started last.</summary>
		public Process Program
		{
			get { return (Process) Harness.Get(Harness.Get(Form, "recordingSource"), "process"); }
		}

		static void Assert(bool condition, string what)
		{
			if (!condition)
				throw new InvalidOperationException("expected: " + what);
		}

		public void Dispose()
		{
			Form.Close();
			Form.Dispose();
			Directory.SetCurrentDirectory(previousFolder);
		}
	}
}
