/*
 * Provides the designer panel that edits a PythonActivity: the constructor locates Python if
 * needed, fills the script combo box from PythonActivity.PythonDir and starts a FileSystemWatcher
 * on that folder. Watcher events arrive off the UI thread, so they go through RefreshPyFiles,
 * which marshals LoadPyFiles onto the UI thread with Invoke. SetActivity copies an activity's
 * values into the controls, and SaveToActivity copies them back, both for the host's SaveActivity
 * callback and for the Test button's throwaway activity.
 */
namespace PythonActivityUi
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;
    using litsdk;
    using litext;

    internal class PythonActivityEditor : ILitUI
    {
        private FileSystemWatcher fileWatcher;
        private PythonActivity activity;
        /// <summary>
        /// Serialises LoadPyFiles so two refreshes cannot clear and refill the combo box items at
        /// the same time.
        /// </summary>
        private object refreshLock;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblVariables;
        private litsdk.SelectMultVarName selectVarNames;
        private System.Windows.Forms.Label lblPyFile;
        private System.Windows.Forms.Label lblPythonPath;
        private System.Windows.Forms.Label lblPythonPathCaption;
        private System.Windows.Forms.LinkLabel llNewFile;
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.LinkLabel llHelp;
        private System.Windows.Forms.Button btnTest;
        private System.Windows.Forms.LinkLabel llOpenFolder;
        private System.Windows.Forms.ComboBox cbPyFile;

        public PythonActivityEditor()
        {
            this.refreshLock = new object();
            this.InitializeComponent();
            this.selectVarNames.ShowVarName(true, true, true, false);
            // The host invokes SaveActivity to write the edited values back into the activity
            // passed to SetActivity.
            this.SaveActivity = new Action(this.UpdateActivity);
            // FindPython runs only when no path is known yet; if the search still leaves
            // PythonPath empty, the help link stays visible.
            if (string.IsNullOrEmpty(PythonActivity.PythonPath))
            {
                PythonActivity.FindPython();
            }
            this.llHelp.Visible = string.IsNullOrEmpty(PythonActivity.PythonPath);
            // Files must be listed before SetActivity runs, so that the activity's PyFile can be
            // matched against the combo box items.
            this.LoadPyFiles();
            this.fileWatcher = new FileSystemWatcher(PythonActivity.PythonDir, StringTable.Get(3616));
            // Only file-name changes are watched, so the list is refreshed on create, delete and
            // rename but not when a file's contents are edited.
            this.fileWatcher.NotifyFilter = NotifyFilters.FileName;
            this.fileWatcher.Created += new FileSystemEventHandler(this.OnWatcherCreated);
            this.fileWatcher.Deleted += new FileSystemEventHandler(this.OnWatcherChanged);
            this.fileWatcher.Renamed += new RenamedEventHandler(this.OnWatcherRenamed);
            this.fileWatcher.EnableRaisingEvents = true;
        }

        private void OnWatcherRenamed(object sender, RenamedEventArgs e)
        {
            // Events are paused while the list is reloaded and resumed afterwards; the other two
            // watcher handlers follow the same pattern.
            fileWatcher.EnableRaisingEvents = false;
            RefreshPyFiles();
            fileWatcher.EnableRaisingEvents = true;
        }

        private void OnWatcherChanged(object sender, FileSystemEventArgs e)
        {
            fileWatcher.EnableRaisingEvents = false;
            RefreshPyFiles();
            fileWatcher.EnableRaisingEvents = true;
        }

        private void OnWatcherCreated(object sender, FileSystemEventArgs e)
        {
            fileWatcher.EnableRaisingEvents = false;
            RefreshPyFiles();
            fileWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Copies the control values into the given activity without validating them; OnTestClicked
        /// and UpdateActivity both depend on this.
        /// </summary>
        private void SaveToActivity(PythonActivity target)
        {
            target.VarList = this.selectVarNames.VarNames;
            target.PyFile = this.cbPyFile.Text;
            target.Name = this.tbActivityName.Text;
        }

        /// <summary>
        /// Expects a PythonActivity; the "as" cast leaves the field null for any other type. The
        /// path label keeps its designer text when no Python path is known.
        /// </summary>
        public override void SetActivity(Activity activity)
        {
            this.activity = activity as PythonActivity;
            this.tbActivityName.Text = this.activity.Name;
            this.cbPyFile.Text = this.activity.PyFile;
            if (!string.IsNullOrEmpty(PythonActivity.PythonPath))
            {
                this.lblPythonPath.Text = PythonActivity.PythonPath;
            }
            this.selectVarNames.VarNames = this.activity.VarList;
        }

        private void OnHelpClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(StringTable.Get(2754));
        }

        private void OnNewFileClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = StringTable.Get(3628);
            saveFileDialog.InitialDirectory = PythonActivity.PythonDir;
            saveFileDialog.DefaultExt = StringTable.Get(3650);
            if (saveFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            // The chosen file is overwritten with the bundled template in UTF-8. The watcher's
            // Created event then adds it to the list.
            File.WriteAllText(saveFileDialog.FileName, litext.Properties.Resource.python, Encoding.UTF8);
        }

        private void OnTestClicked(object sender, EventArgs e)
        {
            // A fresh activity is tested, so a failed test leaves the edited activity unchanged.
            PythonActivity testActivity = new PythonActivity();
            this.SaveToActivity(testActivity);
            ActivityContext context = API.GetDesignActivityContext();
            try
            {
                // Validate runs before TestExecute, so invalid settings are reported without
                // running the script. Any exception from either call is shown in a message box
                // instead of reaching the host.
                testActivity.Validate(context);
                testActivity.TestExecute(context);
                MessageBox.Show(StringTable.Get(2922), StringTable.Get(2384));
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, StringTable.Get(2970));
            }
        }

        private void LoadPyFiles()
        {
            lock (refreshLock)
            {
                // The current choice is kept across the reload. If the restored text leaves the
                // box empty and files exist, the first file is selected; with no files the box
                // stays empty.
                string selected = this.cbPyFile.Text;
                this.cbPyFile.Items.Clear();
                string[] files = Directory.GetFiles(PythonActivity.PythonDir, StringTable.Get(3616));
                for (int i = 0; i < files.Length; i++)
                {
                    this.cbPyFile.Items.Add(Path.GetFileName(files[i]));
                }
                this.cbPyFile.Text = selected;
                if (string.IsNullOrEmpty(this.cbPyFile.Text))
                {
                    if (this.cbPyFile.Items.Count > 0)
                    {
                        this.cbPyFile.SelectedIndex = 0;
                    }
                }
            }
        }

        private void RefreshPyFiles()
        {
            // Invoke needs a live window handle, so events that arrive before the handle exists or
            // while the editor is being disposed are dropped.
            if (!this.IsDisposed)
            {
                if (!this.Disposing && this.IsHandleCreated)
                {
                    this.Invoke(new EventHandler(this.OnRefreshInvoked));
                    return;
                }
            }
        }

        private void OnOpenFolderClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(PythonActivity.PythonDir);
        }

        private void OnEditFileClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The folder path and file name are joined as plain strings, and the file is opened
            // only if that exact path exists.
            var file = PythonActivity.PythonDir + cbPyFile.Text;
            if (!File.Exists(file))
            {
                return;
            }
            System.Diagnostics.Process.Start(file);
        }

        protected override void Dispose(bool disposing)
        {
            // Only designer components are disposed here.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PythonActivityEditor));
            this.lblVariables = new System.Windows.Forms.Label();
            this.selectVarNames = new litsdk.SelectMultVarName();
            this.lblPyFile = new System.Windows.Forms.Label();
            this.lblPythonPathCaption = new System.Windows.Forms.Label();
            this.lblPythonPath = new System.Windows.Forms.Label();
            this.llNewFile = new System.Windows.Forms.LinkLabel();
            this.lblDescription = new System.Windows.Forms.Label();
            this.llHelp = new System.Windows.Forms.LinkLabel();
            this.btnTest = new System.Windows.Forms.Button();
            this.cbPyFile = new System.Windows.Forms.ComboBox();
            this.llOpenFolder = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)this.scActivityUI).BeginInit();
            this.scActivityUI.Panel1.SuspendLayout();
            this.scActivityUI.Panel2.SuspendLayout();
            this.scActivityUI.SuspendLayout();
            this.SuspendLayout();
            // 
            // scActivityUI.Panel1
            // 
            this.scActivityUI.Panel1.Controls.Add(this.llOpenFolder);
            this.scActivityUI.Panel1.Controls.Add(this.cbPyFile);
            this.scActivityUI.Panel1.Controls.Add(this.btnTest);
            this.scActivityUI.Panel1.Controls.Add(this.llHelp);
            this.scActivityUI.Panel1.Controls.Add(this.llNewFile);
            this.scActivityUI.Panel1.Controls.Add(this.selectVarNames);
            this.scActivityUI.Panel1.Controls.Add(this.lblPythonPath);
            this.scActivityUI.Panel1.Controls.Add(this.lblDescription);
            this.scActivityUI.Panel1.Controls.Add(this.lblPythonPathCaption);
            this.scActivityUI.Panel1.Controls.Add(this.lblPyFile);
            this.scActivityUI.Panel1.Controls.Add(this.lblVariables);
            // 
            // lblVariables
            // 
            this.lblVariables.AutoSize = true;
            this.lblVariables.Location = new System.Drawing.Point(33, 14);
            this.lblVariables.Name = StringTable.Get(1382);
            this.lblVariables.Size = new System.Drawing.Size(77, 12);
            this.lblVariables.TabIndex = 0;
            this.lblVariables.Text = StringTable.Get(2982);
            // 
            // selectVarNames
            // 
            this.selectVarNames.Location = new System.Drawing.Point(116, 9);
            this.selectVarNames.Name = StringTable.Get(2998);
            this.selectVarNames.Size = new System.Drawing.Size(307, 23);
            this.selectVarNames.TabIndex = 1;
            this.selectVarNames.VarNames = ((System.Collections.Generic.List<string>)(resources.GetObject(StringTable.Get(3022))));
            // 
            // lblPyFile
            // 
            this.lblPyFile.AutoSize = true;
            this.lblPyFile.Location = new System.Drawing.Point(45, 55);
            this.lblPyFile.Name = StringTable.Get(1854);
            this.lblPyFile.Size = new System.Drawing.Size(65, 12);
            this.lblPyFile.TabIndex = 0;
            this.lblPyFile.Text = StringTable.Get(3660);
            // 
            // lblPythonPathCaption
            // 
            this.lblPythonPathCaption.AutoSize = true;
            this.lblPythonPathCaption.Location = new System.Drawing.Point(20, 95);
            this.lblPythonPathCaption.Name = StringTable.Get(2146);
            this.lblPythonPathCaption.Size = new System.Drawing.Size(89, 12);
            this.lblPythonPathCaption.TabIndex = 0;
            this.lblPythonPathCaption.Text = StringTable.Get(3680);
            // 
            // lblPythonPath
            // 
            this.lblPythonPath.ForeColor = System.Drawing.Color.Green;
            this.lblPythonPath.Location = new System.Drawing.Point(116, 96);
            this.lblPythonPath.Name = StringTable.Get(3100);
            this.lblPythonPath.Size = new System.Drawing.Size(353, 38);
            this.lblPythonPath.TabIndex = 0;
            this.lblPythonPath.Text = StringTable.Get(3708);
            // 
            // llNewFile
            // 
            this.llNewFile.AutoSize = true;
            this.llNewFile.Location = new System.Drawing.Point(474, 54);
            this.llNewFile.Name = StringTable.Get(3166);
            this.llNewFile.Size = new System.Drawing.Size(89, 12);
            this.llNewFile.TabIndex = 4;
            this.llNewFile.TabStop = true;
            this.llNewFile.Text = StringTable.Get(3760);
            this.llNewFile.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnNewFileClicked);
            // 
            // lblDescription
            // 
            this.lblDescription.ForeColor = System.Drawing.Color.Black;
            this.lblDescription.Location = new System.Drawing.Point(33, 184);
            this.lblDescription.Name = StringTable.Get(2174);
            this.lblDescription.Size = new System.Drawing.Size(531, 39);
            this.lblDescription.TabIndex = 0;
            this.lblDescription.Text = StringTable.Get(3784);
            // 
            // llHelp
            // 
            this.llHelp.AutoSize = true;
            this.llHelp.Location = new System.Drawing.Point(475, 94);
            this.llHelp.Name = StringTable.Get(3470);
            this.llHelp.Size = new System.Drawing.Size(77, 12);
            this.llHelp.TabIndex = 7;
            this.llHelp.TabStop = true;
            this.llHelp.Text = StringTable.Get(3500);
            this.llHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnHelpClicked);
            // 
            // btnTest
            // 
            this.btnTest.Location = new System.Drawing.Point(116, 145);
            this.btnTest.Name = StringTable.Get(3516);
            this.btnTest.Size = new System.Drawing.Size(75, 23);
            this.btnTest.TabIndex = 8;
            this.btnTest.Text = StringTable.Get(3534);
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new System.EventHandler(this.OnTestClicked);
            // 
            // cbPyFile
            // 
            this.cbPyFile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPyFile.FormattingEnabled = true;
            this.cbPyFile.Location = new System.Drawing.Point(118, 51);
            this.cbPyFile.Name = StringTable.Get(3546);
            this.cbPyFile.Size = new System.Drawing.Size(284, 20);
            this.cbPyFile.TabIndex = 9;
            // 
            // llOpenFolder
            // 
            this.llOpenFolder.AutoSize = true;
            this.llOpenFolder.Location = new System.Drawing.Point(416, 55);
            this.llOpenFolder.Name = StringTable.Get(3566);
            this.llOpenFolder.Size = new System.Drawing.Size(53, 12);
            this.llOpenFolder.TabIndex = 10;
            this.llOpenFolder.TabStop = true;
            this.llOpenFolder.Text = StringTable.Get(3590);
            this.llOpenFolder.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnOpenFolderClicked);
            // 
            // PythonActivityEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = StringTable.Get(4082);
            this.scActivityUI.Panel1.ResumeLayout(false);
            this.scActivityUI.Panel1.PerformLayout();
            this.scActivityUI.Panel2.ResumeLayout(false);
            this.scActivityUI.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)this.scActivityUI).EndInit();
            this.scActivityUI.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private void UpdateActivity()
        {
            SaveToActivity(activity);
        }

        /// <summary>
        /// Runs on the UI thread through Invoke, the only place where the watcher's events reach
        /// the controls.
        /// </summary>
        private void OnRefreshInvoked(object sender, EventArgs e)
        {
            LoadPyFiles();
        }
    }
}
