/*
 * A Windows Forms harness for trying out recorder plugins: at startup it loads each DLL in the
 * working directory and in a Plugins subfolder, creates each exported
 * IRecordingSourceConfiguration implementation, and lists it by name. Create builds a fresh
 * configuration of the chosen type, loads it for the capture source number typed in the box, and
 * asks it for an IRecordingSource. The record, FM, preview, retune, change-file and stop buttons
 * then drive that source. Most buttons are enabled and disabled together, so source calls become
 * available only after Create, and file and tuning actions only after a start. A one-second timer
 * polls the source status and the output file size. Closing the window stops a recording that is
 * still running.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using GBPVR.Public;
using DShowNET;

namespace RecorderTest
{
	public class RecorderTest : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ComboBox RecorderComboBox;
		private System.Windows.Forms.Button CreateButton;
		private System.Windows.Forms.Button DisposeButton;
		private System.Windows.Forms.Button CanRecordFMButton;
		private System.Windows.Forms.Button RecordButton;
		private System.Windows.Forms.Button RecordRadioButton;
		private System.Windows.Forms.Label CanRecordFMLabel;
		private System.Windows.Forms.Label UniqueDeviceIdentifierLabel;
		private System.Windows.Forms.Button ConfigButton;
		private System.Windows.Forms.Button StopRecordingButton;
		private System.Windows.Forms.TextBox ChannelTextBox;
		private System.Windows.Forms.Label ChannelLabel;
		private System.Windows.Forms.Label FileNameLabel;
		private System.Windows.Forms.Button ChangeFileNameButton;
		private System.Windows.Forms.TextBox FileNameTextBox;
		private System.Windows.Forms.Label RecordingStatusLabel;
		private System.Windows.Forms.Timer RecordingStatusTimer;
		private System.Windows.Forms.Button GetFileNameButton;
		private System.Windows.Forms.Button AssemblyListButton;
		private System.Windows.Forms.Label FileSizeLabel;
		private System.Windows.Forms.Button PreviewButton;
		private System.Windows.Forms.TextBox CaptureSourceOIDTextBox;
		private System.Windows.Forms.Button ReTuneButton;
		private System.Windows.Forms.Button PlayFileButton;
		private System.Windows.Forms.Label ConfigFormLabel;
		
		/// <summary>
		/// Null until Create and again after Dispose; the timer and Closing handlers check for null
		/// before using it.
		/// </summary>
		private IRecordingSource recordingSource;
		/// <summary>
		/// The configuration that produced recordingSource; it is passed back into startRecording
		/// and reloaded after its config dialog returns OK.
		/// </summary>
		private IRecordingSourceConfiguration recordingSourceConfig;
		
		/// <summary>
		/// Extra assemblies searched for a configuration form type when the plugin's own assembly
		/// does not contain it.
		/// </summary>
		private ArrayList configAssemblies = new ArrayList();
		
		/// <summary>
		/// Holds boxed Recorder values and is bound as the combo box DataSource.
		/// </summary>
		private ArrayList recorders = new ArrayList();
		
		public RecorderTest()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.RecorderComboBox = new System.Windows.Forms.ComboBox();
			this.CreateButton = new System.Windows.Forms.Button();
			this.DisposeButton = new System.Windows.Forms.Button();
			this.CanRecordFMButton = new System.Windows.Forms.Button();
			this.RecordButton = new System.Windows.Forms.Button();
			this.FileNameTextBox = new System.Windows.Forms.TextBox();
			this.RecordRadioButton = new System.Windows.Forms.Button();
			this.UniqueDeviceIdentifierLabel = new System.Windows.Forms.Label();
			this.CanRecordFMLabel = new System.Windows.Forms.Label();
			this.ConfigButton = new System.Windows.Forms.Button();
			this.ConfigFormLabel = new System.Windows.Forms.Label();
			this.StopRecordingButton = new System.Windows.Forms.Button();
			this.ChannelTextBox = new System.Windows.Forms.TextBox();
			this.ChannelLabel = new System.Windows.Forms.Label();
			this.FileNameLabel = new System.Windows.Forms.Label();
			this.ChangeFileNameButton = new System.Windows.Forms.Button();
			this.RecordingStatusLabel = new System.Windows.Forms.Label();
			this.RecordingStatusTimer = new System.Windows.Forms.Timer(this.components);
			this.GetFileNameButton = new System.Windows.Forms.Button();
			this.AssemblyListButton = new System.Windows.Forms.Button();
			this.FileSizeLabel = new System.Windows.Forms.Label();
			this.PreviewButton = new System.Windows.Forms.Button();
			this.CaptureSourceOIDTextBox = new System.Windows.Forms.TextBox();
			this.ReTuneButton = new System.Windows.Forms.Button();
			this.PlayFileButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// RecorderComboBox
			// 
			this.RecorderComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.RecorderComboBox.Location = new System.Drawing.Point(8, 8);
			this.RecorderComboBox.Name = "RecorderComboBox";
			this.RecorderComboBox.Size = new System.Drawing.Size(392, 21);
			this.RecorderComboBox.TabIndex = 0;
			// 
			// CreateButton
			// 
			this.CreateButton.Location = new System.Drawing.Point(8, 40);
			this.CreateButton.Name = "CreateButton";
			this.CreateButton.Size = new System.Drawing.Size(144, 23);
			this.CreateButton.TabIndex = 1;
			this.CreateButton.Text = "Create";
			this.CreateButton.Click += new System.EventHandler(this.CreateButton_Click);
			// 
			// DisposeButton
			// 
			this.DisposeButton.Enabled = false;
			this.DisposeButton.Location = new System.Drawing.Point(200, 40);
			this.DisposeButton.Name = "DisposeButton";
			this.DisposeButton.Size = new System.Drawing.Size(144, 23);
			this.DisposeButton.TabIndex = 2;
			this.DisposeButton.Text = "Dispose";
			this.DisposeButton.Click += new System.EventHandler(this.DisposeButton_Click);
			// 
			// CanRecordFMButton
			// 
			this.CanRecordFMButton.Enabled = false;
			this.CanRecordFMButton.Location = new System.Drawing.Point(8, 72);
			this.CanRecordFMButton.Name = "CanRecordFMButton";
			this.CanRecordFMButton.Size = new System.Drawing.Size(144, 23);
			this.CanRecordFMButton.TabIndex = 3;
			this.CanRecordFMButton.Text = "CanRecordFM";
			this.CanRecordFMButton.Click += new System.EventHandler(this.CanRecordFMButton_Click);
			// 
			// RecordButton
			// 
			this.RecordButton.Enabled = false;
			this.RecordButton.Location = new System.Drawing.Point(8, 168);
			this.RecordButton.Name = "RecordButton";
			this.RecordButton.TabIndex = 4;
			this.RecordButton.Text = "Record TV";
			this.RecordButton.Click += new System.EventHandler(this.RecordButton_Click);
			// 
			// FileNameTextBox
			// 
			this.FileNameTextBox.Location = new System.Drawing.Point(64, 136);
			this.FileNameTextBox.Name = "FileNameTextBox";
			this.FileNameTextBox.Size = new System.Drawing.Size(200, 20);
			this.FileNameTextBox.TabIndex = 5;
			this.FileNameTextBox.Text = "Recordings\\RecorderTest.mpg";
			// 
			// RecordRadioButton
			// 
			this.RecordRadioButton.Enabled = false;
			this.RecordRadioButton.Location = new System.Drawing.Point(96, 168);
			this.RecordRadioButton.Name = "RecordRadioButton";
			this.RecordRadioButton.TabIndex = 4;
			this.RecordRadioButton.Text = "Record FM";
			this.RecordRadioButton.Click += new System.EventHandler(this.RecordRadioButton_Click);
			// 
			// UniqueDeviceIdentifierLabel
			// 
			this.UniqueDeviceIdentifierLabel.AutoSize = true;
			this.UniqueDeviceIdentifierLabel.Location = new System.Drawing.Point(352, 40);
			this.UniqueDeviceIdentifierLabel.Name = "UniqueDeviceIdentifierLabel";
			this.UniqueDeviceIdentifierLabel.Size = new System.Drawing.Size(152, 16);
			this.UniqueDeviceIdentifierLabel.TabIndex = 6;
			this.UniqueDeviceIdentifierLabel.Text = "[UniqueDeviceIdentifierLabel]";
			// 
			// CanRecordFMLabel
			// 
			this.CanRecordFMLabel.AutoSize = true;
			this.CanRecordFMLabel.Location = new System.Drawing.Point(160, 72);
			this.CanRecordFMLabel.Name = "CanRecordFMLabel";
			this.CanRecordFMLabel.Size = new System.Drawing.Size(112, 16);
			this.CanRecordFMLabel.TabIndex = 7;
			this.CanRecordFMLabel.Text = "[CanRecordFMLabel]";
			// 
			// ConfigButton
			// 
			this.ConfigButton.Enabled = false;
			this.ConfigButton.Location = new System.Drawing.Point(8, 104);
			this.ConfigButton.Name = "ConfigButton";
			this.ConfigButton.Size = new System.Drawing.Size(144, 23);
			this.ConfigButton.TabIndex = 3;
			this.ConfigButton.Text = "Config";
			this.ConfigButton.Click += new System.EventHandler(this.ConfigButton_Click);
			// 
			// ConfigFormLabel
			// 
			this.ConfigFormLabel.AutoSize = true;
			this.ConfigFormLabel.Location = new System.Drawing.Point(160, 104);
			this.ConfigFormLabel.Name = "ConfigFormLabel";
			this.ConfigFormLabel.Size = new System.Drawing.Size(97, 16);
			this.ConfigFormLabel.TabIndex = 7;
			this.ConfigFormLabel.Text = "[ConfigFormLabel]";
			// 
			// StopRecordingButton
			// 
			this.StopRecordingButton.Enabled = false;
			this.StopRecordingButton.Location = new System.Drawing.Point(8, 200);
			this.StopRecordingButton.Name = "StopRecordingButton";
			this.StopRecordingButton.Size = new System.Drawing.Size(104, 23);
			this.StopRecordingButton.TabIndex = 4;
			this.StopRecordingButton.Text = "Stop Recording";
			this.StopRecordingButton.Click += new System.EventHandler(this.StopRecordingButton_Click);
			// 
			// ChannelTextBox
			// 
			this.ChannelTextBox.Location = new System.Drawing.Point(184, 200);
			this.ChannelTextBox.Name = "ChannelTextBox";
			this.ChannelTextBox.TabIndex = 9;
			this.ChannelTextBox.Text = "8";
			// 
			// ChannelLabel
			// 
			this.ChannelLabel.Location = new System.Drawing.Point(120, 200);
			this.ChannelLabel.Name = "ChannelLabel";
			this.ChannelLabel.TabIndex = 10;
			this.ChannelLabel.Text = "Channel";
			// 
			// FileNameLabel
			// 
			this.FileNameLabel.Location = new System.Drawing.Point(8, 136);
			this.FileNameLabel.Name = "FileNameLabel";
			this.FileNameLabel.TabIndex = 10;
			this.FileNameLabel.Text = "FileName";
			// 
			// ChangeFileNameButton
			// 
			this.ChangeFileNameButton.Enabled = false;
			this.ChangeFileNameButton.Location = new System.Drawing.Point(272, 136);
			this.ChangeFileNameButton.Name = "ChangeFileNameButton";
			this.ChangeFileNameButton.TabIndex = 4;
			this.ChangeFileNameButton.Text = "Change";
			this.ChangeFileNameButton.Click += new System.EventHandler(this.ChangeFileNameButton_Click);
			// 
			// RecordingStatusLabel
			// 
			this.RecordingStatusLabel.Location = new System.Drawing.Point(280, 176);
			this.RecordingStatusLabel.Name = "RecordingStatusLabel";
			this.RecordingStatusLabel.Size = new System.Drawing.Size(216, 16);
			this.RecordingStatusLabel.TabIndex = 7;
			this.RecordingStatusLabel.Text = "[RecordingStatusLabel]";
			this.RecordingStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// RecordingStatusTimer
			// 
			this.RecordingStatusTimer.Interval = 1000;
			this.RecordingStatusTimer.Tick += new System.EventHandler(this.RecordingStatusTimer_Tick);
			// 
			// GetFileNameButton
			// 
			this.GetFileNameButton.Enabled = false;
			this.GetFileNameButton.Location = new System.Drawing.Point(352, 136);
			this.GetFileNameButton.Name = "GetFileNameButton";
			this.GetFileNameButton.TabIndex = 4;
			this.GetFileNameButton.Text = "Get";
			this.GetFileNameButton.Click += new System.EventHandler(this.GetFileNameButton_Click);
			// 
			// AssemblyListButton
			// 
			this.AssemblyListButton.Location = new System.Drawing.Point(432, 8);
			this.AssemblyListButton.Name = "AssemblyListButton";
			this.AssemblyListButton.TabIndex = 11;
			this.AssemblyListButton.Text = "Assemblies";
			this.AssemblyListButton.Click += new System.EventHandler(this.AssemblyListButton_Click);
			// 
			// FileSizeLabel
			// 
			this.FileSizeLabel.Location = new System.Drawing.Point(384, 200);
			this.FileSizeLabel.Name = "FileSizeLabel";
			this.FileSizeLabel.Size = new System.Drawing.Size(112, 16);
			this.FileSizeLabel.TabIndex = 7;
			this.FileSizeLabel.Text = "[FileSize]";
			this.FileSizeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// PreviewButton
			// 
			this.PreviewButton.Enabled = false;
			this.PreviewButton.Location = new System.Drawing.Point(184, 168);
			this.PreviewButton.Name = "PreviewButton";
			this.PreviewButton.TabIndex = 4;
			this.PreviewButton.Text = "Preview TV";
			this.PreviewButton.Click += new System.EventHandler(this.PreviewButton_Click);
			// 
			// CaptureSourceOIDTextBox
			// 
			this.CaptureSourceOIDTextBox.Location = new System.Drawing.Point(160, 40);
			this.CaptureSourceOIDTextBox.Name = "CaptureSourceOIDTextBox";
			this.CaptureSourceOIDTextBox.Size = new System.Drawing.Size(32, 20);
			this.CaptureSourceOIDTextBox.TabIndex = 9;
			this.CaptureSourceOIDTextBox.Text = "1";
			// 
			// ReTuneButton
			// 
			this.ReTuneButton.Enabled = false;
			this.ReTuneButton.Location = new System.Drawing.Point(288, 200);
			this.ReTuneButton.Name = "ReTuneButton";
			this.ReTuneButton.TabIndex = 4;
			this.ReTuneButton.Text = "Re-Tune";
			this.ReTuneButton.Click += new System.EventHandler(this.ReTuneButton_Click);
			// 
			// PlayFileButton
			// 
			this.PlayFileButton.Location = new System.Drawing.Point(432, 136);
			this.PlayFileButton.Name = "PlayFileButton";
			this.PlayFileButton.TabIndex = 4;
			this.PlayFileButton.Text = "Play";
			this.PlayFileButton.Click += new System.EventHandler(this.PlayFileButton_Click);
			// 
			// RecorderTest
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(512, 230);
			this.Controls.Add(this.AssemblyListButton);
			this.Controls.Add(this.ChannelTextBox);
			this.Controls.Add(this.CanRecordFMLabel);
			this.Controls.Add(this.UniqueDeviceIdentifierLabel);
			this.Controls.Add(this.FileNameTextBox);
			this.Controls.Add(this.ConfigFormLabel);
			this.Controls.Add(this.RecordingStatusLabel);
			this.Controls.Add(this.CaptureSourceOIDTextBox);
			this.Controls.Add(this.ChannelLabel);
			this.Controls.Add(this.RecordButton);
			this.Controls.Add(this.CanRecordFMButton);
			this.Controls.Add(this.DisposeButton);
			this.Controls.Add(this.CreateButton);
			this.Controls.Add(this.RecorderComboBox);
			this.Controls.Add(this.RecordRadioButton);
			this.Controls.Add(this.ConfigButton);
			this.Controls.Add(this.StopRecordingButton);
			this.Controls.Add(this.FileNameLabel);
			this.Controls.Add(this.ChangeFileNameButton);
			this.Controls.Add(this.GetFileNameButton);
			this.Controls.Add(this.FileSizeLabel);
			this.Controls.Add(this.PreviewButton);
			this.Controls.Add(this.ReTuneButton);
			this.Controls.Add(this.PlayFileButton);
			this.Name = "RecorderTest";
			this.Text = "Recorder Plugin Test";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.RecorderTest_Closing);
			this.Load += new System.EventHandler(this.RecorderTest_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.Run(new RecorderTest());
		}
		
		private void RecorderTest_Load(object sender, System.EventArgs e)
		{
			AddConfigAssembly("config.exe");
			
			LoadRecorders();
			
			// The DataSource is set after the list is filled because an ArrayList raises no change
			// notifications, so items added later would not show.
			RecorderComboBox.DataSource = recorders;
		}
		
		private void RecorderTest_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The timer is stopped first so no further tick polls the source while it is being
			// stopped.
			RecordingStatusTimer.Enabled = false;
			if (recordingSource != null && recordingSource.getRecordingStatus() == IRecordingSource.RecordingStatus.RECORDING)
				recordingSource.stopRecording();
		}
		
		void AddConfigAssembly(string FileName)
		{
			// Relative names resolve against the current working directory; a missing file is
			// ignored.
			string FullFileName = Path.GetFullPath(FileName);
			if (File.Exists(FullFileName))
			{
				Assembly ConfigAssembly = Assembly.LoadFile(FullFileName);
				// The Contains check keeps the same assembly from being listed twice.
				if (!configAssemblies.Contains(ConfigAssembly))
					configAssemblies.Add(ConfigAssembly);
			}
		}
		
		void LoadRecorders()
		{
			// Both folders are relative to the current working directory, not the executable's
			// folder.
			foreach (string FileName in Directory.GetFiles(".", "*.dll"))
				LoadRecorders(Path.GetFullPath(FileName));
			
			if (Directory.Exists("Plugins"))
			{
				foreach (string FileName in Directory.GetFiles("Plugins", "*.dll"))
					LoadRecorders(Path.GetFullPath(FileName));
			}
		}
		
		void LoadRecorders(string FileName)
		{
			// Any failure is swallowed: a file that is not a .NET assembly, a failing type load, a
			// throwing constructor or getName. Because the catch is outside the loop, the
			// remaining types of that file are skipped, while recorders added before the failure
			// stay in the list.
			try
			{
				Assembly recorderAssembly = Assembly.LoadFile(FileName);
				foreach (Type type in recorderAssembly.GetExportedTypes())
				{
					// Skips the interface itself and abstract types, which CreateInstance cannot
					// make, and keeps only types that implement it.
					if (type != typeof(IRecordingSourceConfiguration) && !type.IsAbstract && typeof(IRecordingSourceConfiguration).IsAssignableFrom(type))
					{
						Recorder recorder;
						// This instance only supplies the display name and is then dropped; Create
						// makes a new one. The type needs a public parameterless constructor.
						IRecordingSourceConfiguration recordingSourceConfig = Activator.CreateInstance(type) as IRecordingSourceConfiguration;
						recorder.name = recordingSourceConfig.getName();
						recorder.type = type;
						// Recorder is a struct, so Add stores a boxed copy of the local.
						recorders.Add(recorder);
					}
				}
			}
			catch
			{
			}
		}
		
		/// <summary>
		/// Pairs a plugin's display name with its type; ToString returns the name, which is what
		/// the combo box shows.
		/// </summary>
		private struct Recorder
		{
			public string name;
			public Type type;
			
			public override string ToString()
			{
				return name;
			}
		}

		private void CreateButton_Click(object sender, System.EventArgs e)
		{
			// With no recorder found there is nothing to create.
			if (RecorderComboBox.SelectedItem == null)
				return;
			// SelectedItem is a boxed Recorder and is unboxed here to get the type.
			Type recordingSourceType = ((Recorder) RecorderComboBox.SelectedItem).type;
			recordingSourceConfig = Activator.CreateInstance(recordingSourceType) as IRecordingSourceConfiguration;
			// The number in the box (default "1") selects which capture source's settings are
			// loaded; the config form receives the same number.
			recordingSourceConfig.Load(int.Parse(CaptureSourceOIDTextBox.Text));
			recordingSource = recordingSourceConfig.getRecordingSource();
			UniqueDeviceIdentifierLabel.Text = recordingSource.getUniqueDeviceIdentifier();
			// Choosing and creating are locked until Dispose, so the source cannot be replaced
			// while in use.
			RecorderComboBox.Enabled = false;
			CreateButton.Enabled = false;
			DisposeButton.Enabled = true;
			CanRecordFMButton.Enabled = true;
			ConfigButton.Enabled = true;
			RecordButton.Enabled = true;
			RecordRadioButton.Enabled = true;
			PreviewButton.Enabled = true;
		}

		private void DisposeButton_Click(object sender, System.EventArgs e)
		{
			recordingSource = null;
			recordingSourceConfig = null;
			// Nothing here calls a dispose method on the plugin objects. Dropping both references
			// and forcing a collection lets them be collected and their finalizers queued now.
			GC.Collect();
			RecorderComboBox.Enabled = true;
			CreateButton.Enabled = true;
			DisposeButton.Enabled = false;
			ConfigFormLabel.Text = string.Empty;
			CanRecordFMButton.Enabled = false;
			CanRecordFMLabel.Text = string.Empty;
			RecordingStatusLabel.Text = string.Empty;
			ConfigButton.Enabled = false;
			RecordButton.Enabled = false;
			RecordRadioButton.Enabled = false;
			PreviewButton.Enabled = false;
			RecorderComboBox.Select();
		}

		private void CanRecordFMButton_Click(object sender, System.EventArgs e)
		{
			CanRecordFMLabel.Text = recordingSource.canRecordFMRadio().ToString();
		}
		
		private void ConfigButton_Click(object sender, System.EventArgs e)
		{
			// The form type is searched first in the plugin's own assembly, then in each
			// configAssemblies entry in order, and the first match wins. A null or empty name
			// leads to the "could not be found" label.
			string formName = recordingSourceConfig.getConfigurationFormClassName();
			Type formType = null;
			if (formName != null && formName.Length > 0)
			{
				formType = recordingSourceConfig.GetType().Assembly.GetType(formName);
				if (formType == null)
				{
					foreach (Assembly configAssembly in configAssemblies)
					{
						formType = configAssembly.GetType(formName);
						if (formType != null)
						{
							break;
						}
					}
				}
			}
			if (formType != null)
			{
				ConfigFormLabel.Text = recordingSourceConfig.getConfigurationFormClassName() + " found in " + formType.Assembly.Location;
				Form form = null;
				object[] FormArgs = {int.Parse(CaptureSourceOIDTextBox.Text)};
				try
				{
					// This tries a constructor that takes the capture source number. If
					// CreateInstance fails, the exception is swallowed and the reflective path
					// below is used instead.
					form = Activator.CreateInstance(formType, FormArgs) as Form;
				}
				catch
				{
				}
				if (form != null)
				{
					try
					{
						// Only an OK result reloads the configuration so the plugin picks up the
						// saved settings.
						if (form.ShowDialog() == DialogResult.OK)
							recordingSourceConfig.Load(int.Parse(CaptureSourceOIDTextBox.Text));
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.ToString());
					}
				}
				else
				{					
					try
					{
						// This path assumes the first constructor has at least two parameters and
						// that the second parameter's type has a first constructor taking four
						// arguments. The configuration goes in as the second of those four, and
						// "RecorderTest" is the form's first argument. Any mismatch throws and is
						// shown in a message box.
						ConstructorInfo constructor = formType.GetConstructors()[0];
						ParameterInfo parameter = constructor.GetParameters()[1];
						Type parameterType = parameter.ParameterType;
						object[] Args = {null, recordingSourceConfig, null, null};
						object argument = parameterType.GetConstructors()[0].Invoke(Args);
						Args = new object[]{"RecorderTest", argument};
						form = (Form) constructor.Invoke(Args);
						form.ShowDialog();
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.ToString());
					}
				}
			}
			else
				ConfigFormLabel.Text = recordingSourceConfig.getName() + " could not be found";
		}

		private void RecordButton_Click(object sender, System.EventArgs e)
		{
			// The channel box is parsed as an int and wrapped with a null second argument; a
			// non-numeric entry throws before recording starts.
			ChannelTuning channelTuning = new ChannelTuning(int.Parse(ChannelTextBox.Text), null);
			// The timer is started only after this call returns, so a failing start leaves the
			// buttons unchanged.
			recordingSource.startRecording(recordingSourceConfig, 1, FileNameTextBox.Text, channelTuning, 1, true);
			RecordingStatusTimer.Enabled = true;
			DisposeButton.Enabled = false;
			RecordButton.Enabled = false;
			RecordRadioButton.Enabled = false;
			PreviewButton.Enabled = false;
			ReTuneButton.Enabled = true;
			StopRecordingButton.Enabled = true;
			ChangeFileNameButton.Enabled = true;
			GetFileNameButton.Enabled = true;
		}

		private void RecordRadioButton_Click(object sender, System.EventArgs e)
		{
			// The channel box is reused for FM and parsed as an int.
			recordingSource.startFMRecording(FileNameTextBox.Text, int.Parse(ChannelTextBox.Text));
			RecordingStatusTimer.Enabled = true;
			DisposeButton.Enabled = false;
			RecordButton.Enabled = false;
			RecordRadioButton.Enabled = false;
			PreviewButton.Enabled = false;
			ReTuneButton.Enabled = true;
			StopRecordingButton.Enabled = true;
			ChangeFileNameButton.Enabled = true;
			GetFileNameButton.Enabled = true;
		}


		private void PreviewButton_Click(object sender, System.EventArgs e)
		{	
			int result;
			ChannelTuning channelTuning = new ChannelTuning(int.Parse(ChannelTextBox.Text), null);
			PreviewGraph previewGraph = recordingSource.getPreviewGraph(channelTuning);
			// A zero graph pointer skips rendering entirely but still switches the buttons to the
			// running state.
			if (previewGraph.graphBuilder != IntPtr.Zero)
			{
				IGraphBuilder graphBuilder = (IGraphBuilder) Marshal.GetObjectForIUnknown(previewGraph.graphBuilder);
			    IBaseFilter videoSourceFilter;
				// Each negative HRESULT is turned into an exception, which aborts the handler
				// before the buttons change.
				result = graphBuilder.FindFilterByName(previewGraph.sourcePreviewVideoFilterName, out videoSourceFilter);
				if (result < 0) Marshal.ThrowExceptionForHR(result);
				IPin videoOut = null;
				result = DsUtils.FindPin(videoSourceFilter, PinDirection.Output, previewGraph.sourcePreviewVideoPinName, ref videoOut);
				if (result < 0) Marshal.ThrowExceptionForHR(result);
				// Render lets the DirectShow graph builder add the downstream filters needed to
				// display the pin's output.
				result = graphBuilder.Render(videoOut);
				if (result < 0) Marshal.ThrowExceptionForHR(result);
				IPin audioOut = null;
				// Audio is rendered only when the plugin names an audio filter; otherwise audioOut
				// stays null and is not released.
				if (previewGraph.sourceAudioFilterName != null && previewGraph.sourceAudioFilterName.Length > 0)
				{
					IBaseFilter audioSourceFilter;
					result = graphBuilder.FindFilterByName(previewGraph.sourceAudioFilterName, out audioSourceFilter);
					if (result < 0) Marshal.ThrowExceptionForHR(result);
					result = DsUtils.FindPin(audioSourceFilter, PinDirection.Output, previewGraph.sourceAudioPinName, ref audioOut);
					if (result < 0) Marshal.ThrowExceptionForHR(result);
					result = graphBuilder.Render(audioOut);
					if (result < 0) Marshal.ThrowExceptionForHR(result);
				}
				IMediaControl mediaControl = (IMediaControl)graphBuilder;
				mediaControl.Run();
				mediaControl = null;
			    result = Marshal.ReleaseComObject(videoOut); if (result < 0) Marshal.ThrowExceptionForHR(result);
				if (audioOut != null)
				{
					result = Marshal.ReleaseComObject(audioOut); if (result < 0) Marshal.ThrowExceptionForHR(result);
				}
				result = Marshal.ReleaseComObject(graphBuilder); if (result < 0) Marshal.ThrowExceptionForHR(result);
				// This releases a reference on the raw pointer itself, separately from the wrapper
				// released above.
				result = Marshal.Release(previewGraph.graphBuilder); if (result < 0) Marshal.ThrowExceptionForHR(result);
			}
			RecordingStatusTimer.Enabled = true;
			DisposeButton.Enabled = false;
			RecordButton.Enabled = false;
			RecordRadioButton.Enabled = false;
			PreviewButton.Enabled = false;
			ReTuneButton.Enabled = true;
			StopRecordingButton.Enabled = true;
			ChangeFileNameButton.Enabled = true;
			GetFileNameButton.Enabled = true;
		}
		
		private void ReTuneButton_Click(object sender, System.EventArgs e)
		{
			ChannelTuning channelTuning = new ChannelTuning(int.Parse(ChannelTextBox.Text), null);
			recordingSource.setPreviewToChannel(channelTuning);
		}

		private void StopRecordingButton_Click(object sender, System.EventArgs e)
		{
			// The timer is disabled and then a tick is run once by hand, so the labels show the
			// final status and file size.
			recordingSource.stopRecording();
			RecordingStatusTimer.Enabled = false;
			RecordingStatusTimer_Tick(sender, e);
			DisposeButton.Enabled = true;
			RecordButton.Enabled = true;
			RecordRadioButton.Enabled = true;
			PreviewButton.Enabled = true;
			ReTuneButton.Enabled = false;
			StopRecordingButton.Enabled = false;
			ChangeFileNameButton.Enabled = false;
			GetFileNameButton.Enabled = false;
		}

		private void ChangeFileNameButton_Click(object sender, System.EventArgs e)
		{
			ChannelTuning channelTuning = new ChannelTuning(int.Parse(ChannelTextBox.Text), null);
			// Output moves to the name now in the text box while the source keeps running.
			recordingSource.startNewFile(FileNameTextBox.Text, channelTuning);
		}

		private void RecordingStatusTimer_Tick(object sender, System.EventArgs e)
		{
			if (recordingSource != null)
			{
				// A throwing status call shows "unknown" rather than letting an exception escape
				// from every tick.
				try
				{
					IRecordingSource.RecordingStatus recordingStatus = recordingSource.getRecordingStatus();
					RecordingStatusLabel.Text = recordingStatus.ToString();
				}
				catch
				{
					RecordingStatusLabel.Text = "unknown";
				}
			}
			// The size comes from the text box's file name, so after Get it follows the plugin's
			// final file name.
			if (File.Exists(FileNameTextBox.Text))
			{
				FileInfo fileInfo = new FileInfo(FileNameTextBox.Text);
				// The format groups digits and ends in "0", so 1234567 shows as "1,234,567"
				// (separator per culture) and an empty file shows "0" rather than nothing.
				FileSizeLabel.Text = fileInfo.Length.ToString("###,###,###,##0");
			}
			else
				FileSizeLabel.Text = "-";
		}

		private void GetFileNameButton_Click(object sender, System.EventArgs e)
		{
			// This replaces the text box content, which also redirects the size display, Play and
			// any later Record to this name.
			FileNameTextBox.Text = recordingSource.getFinalFileName();
		}

		private void AssemblyListButton_Click(object sender, System.EventArgs e)
		{
			// Lists every assembly in the current domain, including plugin and config assemblies
			// brought in by LoadFile, one per line.
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			String assemblyNames=string.Empty;
			
			for (int i = 0; i < assemblies.Length; i++)
			{
				Assembly assembly = assemblies[i];
				assemblyNames=assemblyNames+assembly.FullName+"\n";
			}
			MessageBox.Show(assemblyNames,"Assemblies loaded in the CurrentDomain");
		}

		private void PlayFileButton_Click(object sender, System.EventArgs e)
		{
			// Opens the file with the shell's associated program; a relative name resolves against
			// the working directory.
			Process.Start(FileNameTextBox.Text);
		}
	}
}
