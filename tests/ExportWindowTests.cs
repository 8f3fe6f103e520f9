using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives the export window as a user does, under a culture with a decimal comma, on archives
/// built here as LoadArchive reads them.
/// </summary>
public class ExportWindowTests : IDisposable
{
	private static readonly string export = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Export");

	public ExportWindowTests()
	{
		Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
		if (Directory.Exists(export))
		{
			Directory.Delete(export, true);
		}
	}

	public void Dispose()
	{
		foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray())
		{
			form.Close();
		}
		// Each test leaves at most its last model in the scene.
		UnityEngine.Object.Destroy(GameObject.FindGameObjectWithTag("MeshRoot"));
	}

	[Fact]
	public void StartShowsTheWindowWithOnlyBrowseEnabledAndClosingItEnds()
	{
		string seen = null;
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
		timer.Tick += (sender, e) =>
		{
			timer.Stop();
			Form form = System.Windows.Forms.Application.OpenForms[0];
			seen = string.Join(" ", new[] { "btnBrw", "btnLMod", "btnObj", "btnPNG" }.Select(name => Find(form, name).Enabled));
			form.Close();
		};
		timer.Start();
		Player.Main();
		Assert.Equal("True False False False", seen);
	}

	[Fact]
	public void BrowseCancelledLeavesTheActionsDisabled()
	{
		Player.Load();
		Form form = System.Windows.Forms.Application.OpenForms[0];
		Browse(form, null);
		Assert.Equal("", Find(form, "txtFile").Text);
		Assert.False(Find(form, "btnLMod").Enabled || Find(form, "btnPNG").Enabled);
	}

	private static Control Find(Form form, string name)
	{
		return form.Controls.Find(name, true)[0];
	}

	private static void Click(Form form, string name)
	{
		((Button)Find(form, name)).PerformClick();
	}

	/// <summary>
	/// Presses Browse, then in the file dialog types the path and presses Open, or with no path
	/// presses Cancel.
	/// </summary>
	private static void Browse(Form form, string path)
	{
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
		timer.Tick += (sender, e) =>
		{
			Form dialog = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(open => open != form);
			if (dialog == null)
			{
				return;
			}
			timer.Stop();
			if (path != null)
			{
				dialog.Controls.OfType<ComboBox>().Where(box => box.GetType() == typeof(ComboBox)).OrderBy(box => box.Top).First().Text = path;
			}
			dialog.Controls.OfType<Button>().First(button => button.Text == (path == null ? "Cancel" : "Open")).PerformClick();
		};
		timer.Start();
		Click(form, "btnBrw");
		timer.Dispose();
	}
}
