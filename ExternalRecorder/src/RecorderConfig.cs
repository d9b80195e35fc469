/*
 * Dialog that edits the ExternalRecorderConfig registered in memory under a capture-source OID.
 * The constructor looks the config up. On Load the controls are filled from it, or, if none is
 * registered, a message is shown and the dialog closes with OK. The OK button copies the control
 * values back and saves them under the config's own oid. The executable box is read-only, so
 * Browse is the only way to change the path.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Data.OleDb;
using GBPVR.Public;

namespace ExternalRecorder
{
    public class RecorderConfig : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.TextBox textBoxExecutable;
        private System.Windows.Forms.Label labelExecutable;
        private System.Windows.Forms.TextBox textBoxRecordingParameters;
        private System.Windows.Forms.Label labelInstructions;
        private System.Windows.Forms.CheckBox checkBoxZeroPad;
        private System.Windows.Forms.CheckBox checkBoxThreeDigit;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Null when no config is registered for the OID; RecorderConfig_Load handles that case.
        /// </summary>
        private ExternalRecorderConfig captureSource;
        private System.Windows.Forms.TextBox textBoxPreviewParameters;
        private System.Windows.Forms.Label labelPreviewParameters;
        private System.Windows.Forms.Label labelRecordingParameters;

        /// <summary>
        /// The null case is left to the Load event so the message appears once the dialog is shown.
        /// </summary>
        public RecorderConfig(int captureSourceOID)
        {
            InitializeComponent();

            captureSource = ExternalRecorderConfig.getConfigFromMemory(captureSourceOID);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RecorderConfig));
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.textBoxExecutable = new System.Windows.Forms.TextBox();
            this.labelExecutable = new System.Windows.Forms.Label();
            this.checkBoxThreeDigit = new System.Windows.Forms.CheckBox();
            this.textBoxRecordingParameters = new System.Windows.Forms.TextBox();
            this.labelInstructions = new System.Windows.Forms.Label();
            this.checkBoxZeroPad = new System.Windows.Forms.CheckBox();
            this.textBoxPreviewParameters = new System.Windows.Forms.TextBox();
            this.labelPreviewParameters = new System.Windows.Forms.Label();
            this.labelRecordingParameters = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(304, 288);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.Text = "Cancel";
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(224, 288);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.TabIndex = 5;
            this.buttonOK.Text = "Ok";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Location = new System.Drawing.Point(472, 13);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.TabIndex = 1;
            this.buttonBrowse.Text = "Browse";
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // textBoxExecutable
            // 
            this.textBoxExecutable.Location = new System.Drawing.Point(128, 14);
            this.textBoxExecutable.Name = "textBoxExecutable";
            this.textBoxExecutable.ReadOnly = true;
            this.textBoxExecutable.Size = new System.Drawing.Size(336, 20);
            this.textBoxExecutable.TabIndex = 0;
            this.textBoxExecutable.Text = "";
            // 
            // labelExecutable
            // 
            this.labelExecutable.Location = new System.Drawing.Point(8, 16);
            this.labelExecutable.Name = "labelExecutable";
            this.labelExecutable.Size = new System.Drawing.Size(72, 16);
            this.labelExecutable.TabIndex = 10;
            this.labelExecutable.Text = "Executable:";
            // 
            // checkBoxThreeDigit
            // 
            this.checkBoxThreeDigit.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
            this.checkBoxThreeDigit.Location = new System.Drawing.Point(128, 248);
            this.checkBoxThreeDigit.Name = "checkBoxThreeDigit";
            this.checkBoxThreeDigit.Size = new System.Drawing.Size(344, 24);
            this.checkBoxThreeDigit.TabIndex = 4;
            this.checkBoxThreeDigit.Text = "Use three digit channel numbers (ignored if not zero padded)";
            // 
            // textBoxRecordingParameters
            // 
            this.textBoxRecordingParameters.Location = new System.Drawing.Point(128, 46);
            this.textBoxRecordingParameters.Name = "textBoxRecordingParameters";
            this.textBoxRecordingParameters.Size = new System.Drawing.Size(336, 20);
            this.textBoxRecordingParameters.TabIndex = 2;
            this.textBoxRecordingParameters.Text = "";
            // 
            // labelInstructions
            // 
            this.labelInstructions.Location = new System.Drawing.Point(128, 104);
            this.labelInstructions.Name = "labelInstructions";
            this.labelInstructions.Size = new System.Drawing.Size(360, 120);
            this.labelInstructions.TabIndex = 18;
            this.labelInstructions.Text = "Note: The parameters should include the text {channel}. This will be replaced wit" +
                                          "h required channel number. If this text is not supplied, the channel number will" +
                                          " be appended.\r\nThe recording parameters should include the text {filename}.  Th" +
                                          "is will be replaced with the name of the file that the external program is requ" +
                                          "ired to record to.\r\nThe recording paramters can also include the text {minute" +
                                          "s}.  This will be replace with the length of the recording that has been request" +
                                          "ed";
            // 
            // checkBoxZeroPad
            // 
            this.checkBoxZeroPad.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
            this.checkBoxZeroPad.Location = new System.Drawing.Point(128, 224);
            this.checkBoxZeroPad.Name = "checkBoxZeroPad";
            this.checkBoxZeroPad.Size = new System.Drawing.Size(272, 24);
            this.checkBoxZeroPad.TabIndex = 3;
            this.checkBoxZeroPad.Text = "Zero pad channel numbers (ie 3 will be 03)";
            // 
            // textBoxPreviewParameters
            // 
            this.textBoxPreviewParameters.Location = new System.Drawing.Point(128, 72);
            this.textBoxPreviewParameters.Name = "textBoxPreviewParameters";
            this.textBoxPreviewParameters.Size = new System.Drawing.Size(336, 20);
            this.textBoxPreviewParameters.TabIndex = 2;
            this.textBoxPreviewParameters.Text = "";
            // 
            // labelPreviewParameters
            // 
            this.labelPreviewParameters.Location = new System.Drawing.Point(8, 76);
            this.labelPreviewParameters.Name = "labelPreviewParameters";
            this.labelPreviewParameters.Size = new System.Drawing.Size(128, 16);
            this.labelPreviewParameters.TabIndex = 16;
            this.labelPreviewParameters.Text = "Preview Parameters:";
            // 
            // labelRecordingParameters
            // 
            this.labelRecordingParameters.Location = new System.Drawing.Point(8, 48);
            this.labelRecordingParameters.Name = "labelRecordingParameters";
            this.labelRecordingParameters.Size = new System.Drawing.Size(128, 16);
            this.labelRecordingParameters.TabIndex = 16;
            this.labelRecordingParameters.Text = "Recording Parameters:";
            // 
            // RecorderConfig
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(560, 318);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.checkBoxZeroPad,
                                                                          this.textBoxRecordingParameters,
                                                                          this.textBoxExecutable,
                                                                          this.textBoxPreviewParameters,
                                                                          this.checkBoxThreeDigit,
                                                                          this.buttonCancel,
                                                                          this.buttonOK,
                                                                          this.buttonBrowse,
                                                                          this.labelExecutable,
                                                                          this.labelPreviewParameters,
                                                                          this.labelRecordingParameters,
                                                                          this.labelInstructions});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "RecorderConfig";
            this.ShowInTaskbar = false;
            this.Text = "External Recorder Configuration";
            this.Load += new System.EventHandler(this.RecorderConfig_Load);
            this.ResumeLayout(false);

        }

        private void RecorderConfig_Load(object sender, System.EventArgs e)
        {
            // Provides a flat style for the buttons on this dialog if running on XP and the manifest 
            // file exists in the same folder as the defined console application's Application.ExecutablePath.
            if (Environment.OSVersion.Version.Major > 4 & Environment.OSVersion.Version.Minor > 0 &
                File.Exists(Application.ExecutablePath + ".manifest"))
            {
                // Loops through all the controls on the form and sets buttons to flatstyle.
                for (int i = 0; i < this.Controls.Count; i++)
                {
                    // Matches only direct subclasses of ButtonBase, which here covers both the
                    // buttons and the two check boxes.
                    if (Controls[i].GetType().BaseType == typeof(ButtonBase))
                    {
                        ((ButtonBase)Controls[i]).FlatStyle = FlatStyle.System;
                    }
                }
            }

            if (captureSource == null)
            {
                // Closing with OK lets the caller proceed normally even though nothing was edited
                // or saved.
                MessageBox.Show("Please save the capture source first, then you can configure it's settings");
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            else
            {
                // Copies every stored setting into its control; buttonOK_Click writes them back.
                textBoxExecutable.Text = captureSource.executable;
                textBoxRecordingParameters.Text = captureSource.recordingParameters;
                textBoxPreviewParameters.Text = captureSource.previewParameters;
                checkBoxThreeDigit.Checked = captureSource.threeDigit;
                checkBoxZeroPad.Checked = captureSource.zeroPad;
            }
        }

        /// <summary>
        /// Runs before the dialog closes through buttonOK's DialogResult. It passes null as the
        /// connection, which ExternalRecorderConfig.Save does not use. Changes are stored on the
        /// same object the recorder reads.
        /// </summary>
        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            captureSource.executable = textBoxExecutable.Text;
            captureSource.recordingParameters = textBoxRecordingParameters.Text;
            captureSource.previewParameters = textBoxPreviewParameters.Text;
            captureSource.threeDigit = checkBoxThreeDigit.Checked;
            captureSource.zeroPad = checkBoxZeroPad.Checked;
            captureSource.Save(null, captureSource.oid);
        }

        private void buttonBrowse_Click(object sender, System.EventArgs e)
        {
            FileDialog Dialog = new OpenFileDialog();
            // Starts the dialog at the current path; cancelling leaves the text box unchanged.
            Dialog.FileName = textBoxExecutable.Text;
            Dialog.Filter = "External Recorder Executable (*.exe)|*.exe";
            if (Dialog.ShowDialog() == DialogResult.OK)
                textBoxExecutable.Text = Dialog.FileName;
        }
    }
}
