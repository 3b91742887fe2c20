/*
 * Shows the installer's window: the constructor puts the system check's light and text on screen
 * and lists the setup types that CreateSetup found. A click on the install button takes the chosen
 * type, sets the feature from it, builds the registry anew and starts DFInstall.Install on a
 * BackgroundWorker. When the worker ends, the status label shows success or the error and the
 * log's path. The Light setter ties the install button to the light.
 */
using WeldaDor.SetupKernel;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WeldaDor.Lizenz.Installer
{
    /// <summary>
    /// The installer's window: the system check as a light with its text, the setup types to choose
    /// from and the install button, which stays disabled while the light is red.
    /// </summary>
    public class MainForm : Form, ILightControl
    {
        private readonly DFSetup setup;
        private readonly PictureBox pictureBoxLight = new PictureBox();
        private readonly Label labelComponent = new Label();
        private readonly ListBox listBoxSetupTypes = new ListBox();
        private readonly Button buttonInstall = new Button();
        private readonly Label labelStatus = new Label();
        private readonly BackgroundWorker backgroundWorker = new BackgroundWorker();
        /// <summary>
        /// Backing value of Light; set it through the property so the button follows.
        /// </summary>
        private DFSetup.Light light;

        public PictureBox PictureBox
        {
            get { return this.pictureBoxLight; }
        }

        public Label LabelComponent
        {
            get { return this.labelComponent; }
        }

        public DFSetup.Light Light
        {
            get { return this.light; }
            set
            {
                this.light = value;
                // Green and yellow both allow installing; only red blocks it.
                this.buttonInstall.Enabled = value != DFSetup.Light.Red;
            }
        }

        public MainForm(DFSetup setup)
        {
            this.setup = setup;
            this.InitializeComponent();

            this.SetLight(DFInstSupport.OS_Light);
            this.Add(DFInstSupport.MinOsName_Required);
            foreach (DFSetup.SetupTypes setupType in setup.AvailableSetupTypes)
            {
                this.listBoxSetupTypes.Items.Add(DFSetup.GetSetupTypeString(setupType));
            }
            // CreateSetup adds at least one setup type in each branch, so index 0 exists.
            this.listBoxSetupTypes.SelectedIndex = 0;
        }

        private void InitializeComponent()
        {
            this.Text = Properties.Resources.Produktname + " Setup";
            this.ClientSize = new Size(480, 300);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;

            this.pictureBoxLight.Location = new Point(12, 12);
            this.pictureBoxLight.Size = new Size(32, 32);
            this.pictureBoxLight.SizeMode = PictureBoxSizeMode.StretchImage;
            this.labelComponent.Location = new Point(56, 12);
            this.labelComponent.Size = new Size(412, 40);
            this.listBoxSetupTypes.Location = new Point(12, 64);
            this.listBoxSetupTypes.Size = new Size(456, 100);
            this.buttonInstall.Location = new Point(368, 176);
            this.buttonInstall.Size = new Size(100, 28);
            this.buttonInstall.Text = "Installieren";
            this.buttonInstall.Click += new EventHandler(this.buttonInstall_Click);
            this.labelStatus.Location = new Point(12, 216);
            this.labelStatus.Size = new Size(456, 72);

            this.backgroundWorker.DoWork += new DoWorkEventHandler(this.backgroundWorker_DoWork);
            this.backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);

            this.Controls.AddRange(new Control[] { this.pictureBoxLight, this.labelComponent, this.listBoxSetupTypes, this.buttonInstall, this.labelStatus });
        }

        private void buttonInstall_Click(object sender, EventArgs e)
        {
            // The list items were added in the order of AvailableSetupTypes, so the selected index
            // maps back to the type.
            DFSetup.SetupTypes setupType = this.setup.AvailableSetupTypes[this.listBoxSetupTypes.SelectedIndex];
            // Server, Server_Update, Server_Repair and Server_Newer start with "Server" and choose
            // the server feature; every other type is local.
            this.setup.Settings.FeatureType = setupType.ToString().StartsWith("Server") ? DFSetupSettings.Features.Server : DFSetupSettings.Features.Local;
            // The server key exists only for the server feature, so the registry is built anew.
            this.setup.DF_Registry = new DFRegistry(this.setup);

            // Disabled while the worker runs, since a second RunWorkerAsync on a busy worker
            // throws.
            this.buttonInstall.Enabled = false;
            this.listBoxSetupTypes.Enabled = false;
            this.labelStatus.Text = "Installiere " + DFSetup.GetSetupTypeString(setupType) + " ...";
            this.backgroundWorker.RunWorkerAsync(this.setup);
        }

        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; the worker is passed on so Install can report to it.
            e.Result = DFInstall.Install((BackgroundWorker)sender, (DFSetup)e.Argument);
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception thrown in DoWork arrives here as e.Error instead of ending the program.
            if (e.Error != null)
            {
                this.setup.LogFile.WriteExceptionError("Installation fehlgeschlagen!", e.Error);
                this.labelStatus.Text = "Fehler: " + e.Error.Message;
            }
            else
            {
                this.labelStatus.Text = "Fertig.";
            }
            // The log's path is shown in both cases.
            this.labelStatus.Text += Environment.NewLine + "Protokoll: " + this.setup.LogFile.Filename;
        }
    }
}
