/*
 * A Windows Forms dialog that drives a ModelLoader through browse, load and export steps. Browse
 * stores the chosen path and a model name, then enables the Model and PNG buttons. Model calls
 * LoadFile with false and, if it returns, enables OBJ. OBJ hands modelName to SaveObj, and PNG
 * calls LoadFile with true on the stored path. Each failure is caught and shown in lblStatus.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public class ExportForm : System.Windows.Forms.Form
{
	private ModelLoader loader;

	private string filePath;

	/// <summary>
	/// Passed to SaveObj and replaced by the file name without its extension on each successful
	/// Browse.
	/// </summary>
	private string modelName = "Model";

	private System.ComponentModel.IContainer components;

	private System.Windows.Forms.Label label1;

	private System.Windows.Forms.TextBox txtFile;

	private System.Windows.Forms.Button btnBrw;

	private System.Windows.Forms.Button btnLMod;

	private System.Windows.Forms.GroupBox groupBox1;

	private System.Windows.Forms.Button btnPNG;

	private System.Windows.Forms.Button btnObj;

	private System.Windows.Forms.GroupBox groupBox2;

	private System.Windows.Forms.Label label2;

	private System.Windows.Forms.Label label3;

	private System.Windows.Forms.Label lblStatus;

	public ExportForm(ModelLoader modelLoader)
	{
		loader = modelLoader;
		InitializeComponent();
		SetButtonsEnabled(false);
		// The path can only come from the Browse dialog, so typing in the box never changes
		// filePath.
		txtFile.Enabled = false;
	}

	private void SetButtonsEnabled(bool enabled)
	{
		btnLMod.Enabled = enabled;
		btnObj.Enabled = enabled;
		btnPNG.Enabled = enabled;
		if (!enabled)
		{
			lblStatus.Visible = false;
		}
	}

	private void btnPNG_Click(object sender, EventArgs e)
	{
		try
		{
			loader.LoadFile(filePath, true);
			lblStatus.Text = "Textures exported.";
			lblStatus.Visible = true;
		}
		catch
		{
			lblStatus.Text = "Export error.";
			lblStatus.Visible = true;
		}
	}

	private void InitializeComponent()
	{
		label1 = new System.Windows.Forms.Label();
		txtFile = new System.Windows.Forms.TextBox();
		btnBrw = new System.Windows.Forms.Button();
		btnLMod = new System.Windows.Forms.Button();
		groupBox1 = new System.Windows.Forms.GroupBox();
		btnPNG = new System.Windows.Forms.Button();
		btnObj = new System.Windows.Forms.Button();
		groupBox2 = new System.Windows.Forms.GroupBox();
		label2 = new System.Windows.Forms.Label();
		label3 = new System.Windows.Forms.Label();
		lblStatus = new System.Windows.Forms.Label();
		groupBox1.SuspendLayout();
		groupBox2.SuspendLayout();
		base.SuspendLayout();
		label1.AutoSize = true;
		label1.Location = new System.Drawing.Point(12, 19);
		label1.Name = "label1";
		label1.Size = new System.Drawing.Size(32, 13);
		label1.TabIndex = 0;
		label1.Text = "File : ";
		txtFile.Location = new System.Drawing.Point(50, 16);
		txtFile.Name = "txtFile";
		txtFile.Size = new System.Drawing.Size(134, 20);
		txtFile.TabIndex = 1;
		btnBrw.Location = new System.Drawing.Point(190, 14);
		btnBrw.Name = "btnBrw";
		btnBrw.Size = new System.Drawing.Size(75, 23);
		btnBrw.TabIndex = 2;
		btnBrw.Text = "Browse";
		btnBrw.UseVisualStyleBackColor = true;
		btnBrw.Click += new System.EventHandler(btnBrw_Click);
		btnLMod.Location = new System.Drawing.Point(13, 19);
		btnLMod.Name = "btnLMod";
		btnLMod.Size = new System.Drawing.Size(75, 23);
		btnLMod.TabIndex = 3;
		btnLMod.Text = "Model";
		btnLMod.UseVisualStyleBackColor = true;
		btnLMod.Click += new System.EventHandler(btnLMod_Click);
		groupBox1.Controls.Add(btnPNG);
		groupBox1.Controls.Add(btnObj);
		groupBox1.Location = new System.Drawing.Point(12, 136);
		groupBox1.Name = "groupBox1";
		groupBox1.Size = new System.Drawing.Size(253, 75);
		groupBox1.TabIndex = 4;
		groupBox1.TabStop = false;
		groupBox1.Text = "Export";
		btnPNG.Location = new System.Drawing.Point(153, 34);
		btnPNG.Name = "btnPNG";
		btnPNG.Size = new System.Drawing.Size(75, 23);
		btnPNG.TabIndex = 1;
		btnPNG.Text = "PNG";
		btnPNG.UseVisualStyleBackColor = true;
		btnPNG.Click += new System.EventHandler(btnPNG_Click);
		btnObj.Location = new System.Drawing.Point(16, 34);
		btnObj.Name = "btnObj";
		btnObj.Size = new System.Drawing.Size(75, 23);
		btnObj.TabIndex = 0;
		btnObj.Text = "OBJ";
		btnObj.UseVisualStyleBackColor = true;
		btnObj.Click += new System.EventHandler(btnObj_Click);
		groupBox2.Controls.Add(btnLMod);
		groupBox2.Location = new System.Drawing.Point(15, 62);
		groupBox2.Name = "groupBox2";
		groupBox2.Size = new System.Drawing.Size(250, 64);
		groupBox2.TabIndex = 5;
		groupBox2.TabStop = false;
		groupBox2.Text = "Load";
		label2.AutoSize = true;
		label2.Location = new System.Drawing.Point(12, 223);
		label2.Name = "label2";
		label2.Size = new System.Drawing.Size(113, 13);
		label2.TabIndex = 6;
		label2.Text = "Developer : example-dev";
		label3.AutoSize = true;
		label3.Location = new System.Drawing.Point(12, 244);
		label3.Name = "label3";
		label3.Size = new System.Drawing.Size(120, 13);
		label3.TabIndex = 7;
		label3.Text = "Contact : PM on Xentax";
		lblStatus.AutoSize = true;
		lblStatus.Location = new System.Drawing.Point(170, 223);
		lblStatus.Name = "lblStatus";
		lblStatus.Size = new System.Drawing.Size(0, 13);
		lblStatus.TabIndex = 8;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.ClientSize = new System.Drawing.Size(275, 266);
		base.Controls.Add(lblStatus);
		base.Controls.Add(label3);
		base.Controls.Add(label2);
		base.Controls.Add(groupBox2);
		base.Controls.Add(groupBox1);
		base.Controls.Add(btnBrw);
		base.Controls.Add(txtFile);
		base.Controls.Add(label1);
		base.Name = "MainForm";
		Text = "APTViewer";
		groupBox1.ResumeLayout(performLayout: false);
		groupBox2.ResumeLayout(performLayout: false);
		base.ResumeLayout(performLayout: false);
		base.PerformLayout();
	}

	private void btnObj_Click(object sender, EventArgs e)
	{
		try
		{
			loader.SaveObj(modelName);
			lblStatus.Text = "Model exported.";
			lblStatus.Visible = true;
		}
		catch
		{
			lblStatus.Text = "Export error.";
			lblStatus.Visible = true;
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void btnLMod_Click(object sender, EventArgs e)
	{
		try
		{
			// OBJ export is enabled only after this load returns; a failed load leaves OBJ
			// disabled and shows a status.
			loader.LoadFile(filePath, false);
			btnObj.Enabled = true;
		}
		catch
		{
			lblStatus.Text = "Load error.";
			lblStatus.Visible = true;
		}
	}

	private void btnBrw_Click(object sender, EventArgs e)
	{
		// Everything is disabled first. If the dialog is cancelled (null path), the buttons stay
		// off, so an earlier file can't be exported by mistake.
		SetButtonsEnabled(enabled: false);
		string path = NativeDialogs.ShowOpenFileDialog("Select File", string.Empty, "All files (*.*)|*.*");
		if (path != null)
		{
			// For example, "data/hero.bin" gives modelName "hero" and the box shows "hero.bin".
			modelName = GetModelName(path);
			filePath = path;
			txtFile.Text = System.IO.Path.GetFileName(path);
			// OBJ is left disabled until the new file loads through the Model button.
			btnPNG.Enabled = true;
			btnLMod.Enabled = true;
		}
	}

	private string GetModelName(string path)
	{
		return System.IO.Path.GetFileNameWithoutExtension(path);
	}
}
