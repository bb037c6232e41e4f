/*
 * A designer panel for a PHP activity: it lists the .php files of the PHP directory in a drop-down
 * and keeps that list current with a FileSystemWatcher. Watcher events arrive off the UI thread,
 * so they go through Invoke before the list reloads. SetActivity copies an activity into the
 * controls. The SaveActivity hook writes the controls back into that same instance, so SetActivity
 * must run first. Test builds a separate activity from the controls and runs it in the design
 * context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using litsdk;
using litext;
using litext.Properties;

namespace PhpActivityEditor
{
	internal class PhpActivityForm : ILitUI
	{
		private FileSystemWatcher watcher;
		private PHPActivity activity;
		private object syncRoot;
		private IContainer components;
		private Label lbVarNamesCaption;
		private SelectMultVarName selectVarNames;
		private Label lbPhpFileCaption;
		private Label lbPhpDir;
		private Label lbPhpDirCaption;
		private LinkLabel lnkCreateFile;
		private Label lbMsg;
		private LinkLabel lnkFindPhp;
		private Button btnTest;
		private LinkLabel lnkOpenDir;
		private ComboBox cbbPhpFiles;
		/// <summary>
		/// Controls must exist before they are configured. The PHP lookup runs only when no path is
		/// known, and the find link stays visible only if the path is still empty after it. The
		/// file list is filled before the watcher starts raising events.
		/// </summary>
		public PhpActivityForm()
		{
			this.syncRoot = new object();
			this.InitializeComponent();
			this.selectVarNames.ShowVarName(true, true, true, false);
			base.SaveActivity = new Action(this.SaveCurrentActivity);
			if (string.IsNullOrEmpty(PHPActivity.PhpPath))
			{
				PHPActivity.FindPhp();
			}
			this.lnkFindPhp.Visible = string.IsNullOrEmpty(PHPActivity.PhpPath);
			this.LoadPhpFiles();
			this.watcher = new FileSystemWatcher(PHPActivity.PHPDir, "*.php");
			this.watcher.NotifyFilter = NotifyFilters.FileName;
			this.watcher.Created += new FileSystemEventHandler(this.OnPhpFileCreated);
			this.watcher.Deleted += new FileSystemEventHandler(this.OnPhpFileDeleted);
			// Renames take the same path as creates and deletes. Raising is switched off while the
			// list reloads, so no nested refresh can start during it.
			this.watcher.Renamed += delegate(object sender, RenamedEventArgs e)
			{
				this.watcher.EnableRaisingEvents = false;
				this.RefreshPhpFiles();
				this.watcher.EnableRaisingEvents = true;
			};
			this.watcher.EnableRaisingEvents = true;
		}
		private void OnPhpFileDeleted(object sender, FileSystemEventArgs e)
		{
			this.watcher.EnableRaisingEvents = false;
			this.RefreshPhpFiles();
			this.watcher.EnableRaisingEvents = true;
		}
		private void OnPhpFileCreated(object sender, FileSystemEventArgs e)
		{
			this.watcher.EnableRaisingEvents = false;
			this.RefreshPhpFiles();
			this.watcher.EnableRaisingEvents = true;
		}
		/// <summary>
		/// Shared by saving and testing, so both see the same variable list, name and file.
		/// </summary>
		private void ApplyToActivity(PHPActivity target)
		{
			target.VarList = this.selectVarNames.VarNames;
			target.Name = this.tbActivityName.Text;
			target.PhpFile = this.cbbPhpFiles.Text;
		}
		public override void SetActivity(Activity activity)
		{
			// The argument must be a PHPActivity; otherwise the field is null and the next line
			// throws.
			this.activity = (activity as PHPActivity);
			this.tbActivityName.Text = this.activity.Name;
			this.selectVarNames.VarNames = this.activity.VarList;
			this.cbbPhpFiles.Text = this.activity.PhpFile;
			// With no PHP path known, the directory label keeps its designer text.
			if (string.IsNullOrEmpty(PHPActivity.PhpPath))
			{
				return;
			}
			this.lbPhpDir.Text = PHPActivity.PhpPath;
		}
		private void OnFindPhpClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Process.Start("https://www.hualigs.cn/");
		}
		private void OnCreateFileClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = "php files (*.php)|*.php";
			saveFileDialog.InitialDirectory = PHPActivity.PHPDir;
			saveFileDialog.DefaultExt = ".php";
			if (saveFileDialog.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			// Overwrites the chosen file with the UTF-8 template. If the file is saved inside the
			// watched directory, the Created event adds it to the list.
			File.WriteAllText(saveFileDialog.FileName, Resource.PhpText, Encoding.UTF8);
		}
		private void OnTestClicked(object sender, EventArgs e)
		{
			// A fresh instance keeps the stored activity unchanged until a save.
			PHPActivity testActivity = new PHPActivity();
			this.ApplyToActivity(testActivity);
			ActivityContext activityContext = API.GetDesignActivityContext();
			try
			{
				// Validation runs before execution, and an exception from either ends up in the
				// error box.
				testActivity.Validate(activityContext);
				testActivity.TestExecute(activityContext);
				MessageBox.Show("Run callback success", GetResourceString(2384));
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Run error");
			}
		}
		private void LoadPhpFiles()
		{
			lock (this.syncRoot)
			{
				// The selection is kept by file name across the reload. If it ends up empty and
				// files exist, the first one is chosen; for example, with a.php and b.php and
				// nothing selected, a.php is picked.
				string selected = this.cbbPhpFiles.Text;
				this.cbbPhpFiles.Items.Clear();
				string[] files = Directory.GetFiles(PHPActivity.PHPDir, "*.php");
				for (int i = 0; i < files.Length; i++)
				{
					this.cbbPhpFiles.Items.Add(Path.GetFileName(files[i]));
				}
				this.cbbPhpFiles.Text = selected;
				if (string.IsNullOrEmpty(this.cbbPhpFiles.Text) && this.cbbPhpFiles.Items.Count > 0)
				{
					this.cbbPhpFiles.SelectedIndex = 0;
				}
			}
		}
		private void RefreshPhpFiles()
		{
			if (base.IsDisposed)
			{
				return;
			}
			// The refresh is skipped while the form is disposing or before its handle exists.
			// Invoke blocks the watcher thread until the reload finishes on the UI thread.
			if (!base.Disposing && base.IsHandleCreated)
			{
				base.Invoke(new EventHandler(this.OnRefreshInvoke));
				return;
			}
		}
		private void OnOpenDirClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Process.Start(PHPActivity.PHPDir);
		}
		private void OnEditFileClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			string file = PHPActivity.PHPDir + this.cbbPhpFiles.Text;
			if (!File.Exists(file))
			{
				return;
			}
			Process.Start(file);
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(PhpActivityForm));
			this.lbVarNamesCaption = new Label();
			this.selectVarNames = new SelectMultVarName();
			this.lbPhpFileCaption = new Label();
			this.lbPhpDirCaption = new Label();
			this.lbPhpDir = new Label();
			this.lnkCreateFile = new LinkLabel();
			this.lbMsg = new Label();
			this.lnkFindPhp = new LinkLabel();
			this.btnTest = new Button();
			this.cbbPhpFiles = new ComboBox();
			this.lnkOpenDir = new LinkLabel();
			((ISupportInitialize)this.scActivityUI).BeginInit();
			this.scActivityUI.Panel1.SuspendLayout();
			this.scActivityUI.Panel2.SuspendLayout();
			this.scActivityUI.SuspendLayout();
			base.SuspendLayout();
			this.scActivityUI.Panel1.Controls.Add(this.lnkOpenDir);
			this.scActivityUI.Panel1.Controls.Add(this.cbbPhpFiles);
			this.scActivityUI.Panel1.Controls.Add(this.btnTest);
			this.scActivityUI.Panel1.Controls.Add(this.lnkFindPhp);
			this.scActivityUI.Panel1.Controls.Add(this.lnkCreateFile);
			this.scActivityUI.Panel1.Controls.Add(this.selectVarNames);
			this.scActivityUI.Panel1.Controls.Add(this.lbPhpDir);
			this.scActivityUI.Panel1.Controls.Add(this.lbMsg);
			this.scActivityUI.Panel1.Controls.Add(this.lbPhpDirCaption);
			this.scActivityUI.Panel1.Controls.Add(this.lbPhpFileCaption);
			this.scActivityUI.Panel1.Controls.Add(this.lbVarNamesCaption);
			this.lbVarNamesCaption.AutoSize = true;
			this.lbVarNamesCaption.Location = new Point(23, 18);
			this.lbVarNamesCaption.Name = "lbname";
			this.lbVarNamesCaption.Size = new Size(77, 12);
			this.lbVarNamesCaption.TabIndex = 0;
			this.lbVarNamesCaption.Text = GetResourceString(2982);
			this.selectVarNames.Location = new Point(106, 13);
			this.selectVarNames.Name = "selectMultVarName2";
			this.selectVarNames.Size = new Size(307, 23);
			this.selectVarNames.TabIndex = 1;
			this.selectVarNames.VarNames = (List<string>)componentResourceManager.GetObject(GetResourceString(3022));
			this.lbPhpFileCaption.AutoSize = true;
			this.lbPhpFileCaption.Location = new Point(52, 56);
			this.lbPhpFileCaption.Name = "lbBookmark";
			this.lbPhpFileCaption.Size = new Size(47, 12);
			this.lbPhpFileCaption.TabIndex = 0;
			this.lbPhpFileCaption.Text = GetResourceString(3064);
			this.lbPhpDirCaption.AutoSize = true;
			this.lbPhpDirCaption.Location = new Point(28, 96);
			this.lbPhpDirCaption.Name = "lbName";
			this.lbPhpDirCaption.Size = new Size(71, 12);
			this.lbPhpDirCaption.TabIndex = 0;
			this.lbPhpDirCaption.Text = GetResourceString(3078);
			this.lbPhpDir.ForeColor = Color.Green;
			this.lbPhpDir.Location = new Point(106, 96);
			this.lbPhpDir.Name = "lbPHPDir";
			this.lbPhpDir.Size = new Size(353, 38);
			this.lbPhpDir.TabIndex = 0;
			this.lbPhpDir.Text = GetResourceString(3120);
			this.lnkCreateFile.AutoSize = true;
			this.lnkCreateFile.Location = new Point(464, 56);
			this.lnkCreateFile.Name = "linkLabel2";
			this.lnkCreateFile.Size = new Size(71, 12);
			this.lnkCreateFile.TabIndex = 4;
			this.lnkCreateFile.TabStop = true;
			this.lnkCreateFile.Text = GetResourceString(3200);
			this.lnkCreateFile.LinkClicked += new LinkLabelLinkClickedEventHandler(this.OnCreateFileClicked);
			this.lbMsg.ForeColor = Color.Black;
			this.lbMsg.Location = new Point(23, 178);
			this.lbMsg.Name = "lbMsg";
			this.lbMsg.Size = new Size(531, 43);
			this.lbMsg.TabIndex = 0;
			this.lbMsg.Text = GetResourceString(3218);
			this.lnkFindPhp.AutoSize = true;
			this.lnkFindPhp.Location = new Point(465, 94);
			this.lnkFindPhp.Name = "lbPHPFindhualigs";
			this.lnkFindPhp.Size = new Size(77, 12);
			this.lnkFindPhp.TabIndex = 7;
			this.lnkFindPhp.TabStop = true;
			this.lnkFindPhp.Text = GetResourceString(3500);
			this.lnkFindPhp.LinkClicked += new LinkLabelLinkClickedEventHandler(this.OnFindPhpClicked);
			this.btnTest.Location = new Point(106, 136);
			this.btnTest.Name = "btnTest";
			this.btnTest.Size = new Size(75, 23);
			this.btnTest.TabIndex = 8;
			this.btnTest.Text = GetResourceString(3534);
			this.btnTest.UseVisualStyleBackColor = true;
			this.btnTest.Click += new EventHandler(this.OnTestClicked);
			this.cbbPhpFiles.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cbbPhpFiles.FormattingEnabled = true;
			this.cbbPhpFiles.Location = new Point(108, 53);
			this.cbbPhpFiles.Name = "lbPHPFile";
			this.cbbPhpFiles.Size = new Size(284, 20);
			this.cbbPhpFiles.TabIndex = 9;
			this.lnkOpenDir.AutoSize = true;
			this.lnkOpenDir.Location = new Point(406, 57);
			this.lnkOpenDir.Name = "hualigs_path";
			this.lnkOpenDir.Size = new Size(53, 12);
			this.lnkOpenDir.TabIndex = 10;
			this.lnkOpenDir.TabStop = true;
			this.lnkOpenDir.Text = GetResourceString(3590);
			this.lnkOpenDir.LinkClicked += new LinkLabelLinkClickedEventHandler(this.OnOpenDirClicked);
			base.AutoScaleDimensions = new SizeF(6f, 12f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.Name = "PhpActivityForm";
			this.scActivityUI.Panel1.ResumeLayout(false);
			this.scActivityUI.Panel1.PerformLayout();
			this.scActivityUI.Panel2.ResumeLayout(false);
			this.scActivityUI.Panel2.PerformLayout();
			((ISupportInitialize)this.scActivityUI).EndInit();
			this.scActivityUI.ResumeLayout(false);
			base.ResumeLayout(false);
		}

		private void SaveCurrentActivity()
		{
			// Writes into the instance passed to SetActivity.
			this.ApplyToActivity(this.activity);
		}

		private void OnRefreshInvoke(object sender, EventArgs e)
		{
			this.LoadPhpFiles();
		}

		private static string GetResourceString(int id)
		{
			// Captions are looked up by numeric id.
			return StringTable.Get(id);
		}
	}
}
