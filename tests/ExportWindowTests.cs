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
			seen = form.Visible + " " + string.Join(" ", new[] { "btnBrw", "btnLMod", "btnObj", "btnPNG" }.Select(name => Find(form, name).Enabled));
			form.Close();
		};
		timer.Start();
		Player.Main();
		Assert.Equal("True True False False False", seen);
	}

	[Fact]
	public void BrowseOffersAllFilesAndCancelLeavesTheActionsDisabled()
	{
		Player.Load();
		Form form = System.Windows.Forms.Application.OpenForms[0];
		Assert.Equal("All files (*.*)", Browse(form, null));
		Assert.Equal("", Find(form, "txtFile").Text);
		Assert.False(Find(form, "btnLMod").Enabled || Find(form, "btnPNG").Enabled);
	}

	[Fact]
	public void ModelThenObjWritesBothMeshesOfTheNewModel()
	{
		Transform main = Player.Load().transform;
		Form form = System.Windows.Forms.Application.OpenForms[0];
		Browse(form, Archive("first", Mesh(false, 7, 1)));
		Click(form, "btnLMod");
		Browse(form, Archive("model", Mesh(false, 1, 1), Mesh(true, 4, 2)));
		Assert.Equal("model.bin", Find(form, "txtFile").Text);
		Click(form, "btnLMod");
		Click(form, "btnObj");

		Assert.Equal("Model exported.", Find(form, "lblStatus").Text);
		MeshFilter[] filters = GameObject.FindGameObjectWithTag("MeshRoot").transform.GetComponentsInChildren<MeshFilter>();
		Assert.Equal(new[] { 3, 3 }, filters.Select(filter => filter.sharedMesh.vertexCount));
		Vector3 camera = main.GetComponent<MeshTuner>().transform.position;
		Assert.Equal(0f, camera.x);
		Assert.Equal(4.6, camera.y, 4);
		Assert.Equal(-7.8, camera.z, 4);
		Assert.Equal(new[]
		{
			"mtllib model.mtl",
			"g Mesh_0_0", "usemtl Mesh_0_0",
			"v 1 -1 2", "vt 0.5 0.75", "vn 1 0 -1",
			"v 2 0 2", "vt 0.5 0.75", "vn 1 0 -1",
			"v 3 1 2", "vt 0.5 0.75", "vn 1 0 -1",
			"f 2/2/2 1/1/1 3/3/3",
			"g Mesh_1_0", "usemtl Mesh_1_0",
			"v 4 -1 2", "vt 0.5 0.75", "vn 1 0 -1",
			"v 5 1 2", "vt 0.5 0.75", "vn 1 0 -1",
			"v 6 3 2", "vt 0.5 0.75", "vn 1 0 -1",
			"f 5/5/5 4/4/4 6/6/6"
		}, File.ReadAllLines(Path.Combine(export, "model.obj")));
		Assert.Equal(new[]
		{
			"newmtl Mesh_0_0", "Ka 1.000 1.000 1.000", "Kd 1.000 1.000 1.000", "Ks 0.000 0.000 0.000",
			"newmtl Mesh_1_0", "Ka 1.000 1.000 1.000", "Kd 1.000 1.000 1.000", "Ks 0.000 0.000 0.000"
		}, File.ReadAllLines(Path.Combine(export, "model.mtl")));
	}

	[Fact]
	public void PngWritesEachTextureAsItsPicture()
	{
		Player.Load();
		Form form = System.Windows.Forms.Application.OpenForms[0];
		byte[] red = Dxt1(0xF800), blue = Dxt1(0x001F), green = Dxt1(0x07E0);
		byte[] halfGreen = new byte[] { 0x80, 0, 0, 0, 0, 0, 0, 0 }.Concat(green).ToArray();
		byte[] dxt5 = new byte[32].Concat(halfGreen).ToArray();
		string textures = Archive("textures",
			Texture(false, 4, 8, red.Concat(blue).ToArray(), 0),
			Texture(true, 4, 12, dxt5, 0),
			Texture(false, 4, 4, green, 16));
		Browse(form, textures);
		// The game may hold its archive open, letting others only read it.
		using (File.OpenRead(textures))
		{
			Click(form, "btnPNG");
		}

		Assert.Equal("Textures exported.", Find(form, "lblStatus").Text);
		Assert.Equal(new[] { "tex_000.png", "tex_001.png", "tex_002.png" }, Directory.GetFiles(Path.Combine(export, "Textures")).Select(Path.GetFileName).OrderBy(name => name));
		// The first row of a PNG is the texture's top row; the swap flag puts alpha in red and
		// 1 - red in alpha.
		Assert.Equal(new[] { "0 0 255 255", "255 0 0 255" }, Pixels("tex_000.png", 0, 7));
		Assert.Equal(new[] { "0 255 0 128", "0 0 0 0" }, Pixels("tex_001.png", 0, 11));
		Assert.Equal(new[] { "255 255 0 255" }, Pixels("tex_002.png", 0));
	}

	[Fact]
	public void AMistakeGivesNoMeshNoPictureAndNoCrash()
	{
		Player.Load();
		Form form = System.Windows.Forms.Application.OpenForms[0];
		byte[] mesh = Mesh(false, 1, 1);
		string cut = Archive("cut", mesh);
		File.WriteAllBytes(cut, File.ReadAllBytes(cut).Take(4096 + 300).ToArray());
		Browse(form, cut);
		Click(form, "btnLMod");
		Assert.Empty(GameObject.FindGameObjectWithTag("MeshRoot").transform.GetComponentsInChildren<MeshFilter>());

		// A mesh whose vertex count runs past the file fails, and the entry after it still loads.
		BitConverter.GetBytes(1000000).CopyTo(mesh, 244);
		Browse(form, Archive("broken", mesh, Mesh(false, 4, 2)));
		Click(form, "btnLMod");
		Assert.Equal(new[] { "Mesh_1_0" }, GameObject.FindGameObjectWithTag("MeshRoot").transform.GetComponentsInChildren<MeshFilter>().Select(filter => filter.name));

		string text = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "notes.txt");
		File.WriteAllText(text, "no archive");
		Browse(form, text);
		Click(form, "btnLMod");
		Click(form, "btnPNG");
		Assert.Empty(GameObject.FindGameObjectWithTag("MeshRoot").transform.GetComponentsInChildren<MeshFilter>());
		Assert.Empty(Directory.GetFiles(Path.Combine(export, "Textures")));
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
	/// presses Cancel; returns the file type that the dialog showed.
	/// </summary>
	private static string Browse(Form form, string path)
	{
		string fileType = null;
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
		timer.Tick += (sender, e) =>
		{
			Form dialog = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(open => open != form);
			if (dialog == null)
			{
				return;
			}
			timer.Stop();
			ComboBox[] boxes = dialog.Controls.OfType<ComboBox>().Where(box => box.GetType() == typeof(ComboBox)).OrderBy(box => box.Top).ToArray();
			fileType = boxes[1].Text;
			if (path != null)
			{
				boxes[0].Text = path;
			}
			dialog.Controls.OfType<Button>().First(button => button.Text == (path == null ? "Cancel" : "Open")).PerformClick();
		};
		timer.Start();
		Click(form, "btnBrw");
		timer.Dispose();
		return fileType;
	}

	private static string[] Pixels(string file, params int[] rows)
	{
		using (Bitmap bitmap = new Bitmap(Path.Combine(export, "Textures", file)))
		{
			return rows.Select(row => bitmap.GetPixel(0, row)).Select(color => color.R + " " + color.G + " " + color.B + " " + color.A).ToArray();
		}
	}

	/// <summary>
	/// An archive: a 4096-byte header, then each entry from the next 2048-byte boundary.
	/// </summary>
	private static string Archive(string name, params byte[][] entries)
	{
		MemoryStream archive = new MemoryStream();
		foreach (byte[] entry in entries)
		{
			archive.Position = Math.Max(4096, (archive.Length + 2047) / 2048 * 2048);
			archive.Write(entry, 0, entry.Length);
		}
		string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".bin");
		File.WriteAllBytes(path, archive.ToArray());
		return path;
	}

	/// <summary>
	/// An entry: type at +0, size at +24, the packed flag at +36, the given ints, and data from
	/// offset on; the next entry starts after it.
	/// </summary>
	private static byte[] Entry(int type, bool packed, int offset, byte[] data, params int[] atAndValue)
	{
		byte[] entry = new byte[offset + data.Length];
		int[] ints = new[] { 0, type, 24, entry.Length - 48, 36, packed ? 1 : 0 }.Concat(atAndValue).ToArray();
		for (int i = 0; i < ints.Length; i += 2)
		{
			BitConverter.GetBytes(ints[i + 1]).CopyTo(entry, ints[i]);
		}
		data.CopyTo(entry, offset);
		return entry;
	}

	/// <summary>
	/// A mesh of one triangle, stored at +240 raw, or LZ4-packed behind its packed size: vertex v
	/// at (x + v, v * scale - 1, 2), normal (-1, 0, -1) once mirrored, UV (0.5, 0.25).
	/// </summary>
	private static byte[] Mesh(bool packed, float x, float scale)
	{
		BinaryWriter data = new BinaryWriter(new MemoryStream());
		data.Write(new byte[packed ? 32 : 0]);
		data.Write(new[] { 1, 3, 24, 2 }.SelectMany(BitConverter.GetBytes).ToArray());
		for (int v = 0; v < 3; v++)
		{
			data.Write(x + v);
			data.Write(v * scale - 1);
			data.Write(2f);
			data.Write(new byte[] { 0, 0, 0, 0, 127, 0, 129, 0, 0, 0x38, 0, 0x34 });
		}
		data.Write(new[] { 1, 3, 0 }.SelectMany(BitConverter.GetBytes).Concat(new byte[] { 0, 0, 1, 0, 2, 0 }).ToArray());
		byte[] mesh = ((MemoryStream)data.BaseStream).ToArray();
		if (packed)
		{
			byte[] lz4 = Lz4(mesh);
			mesh = BitConverter.GetBytes(lz4.Length).Concat(lz4).ToArray();
		}
		return Entry(-1168673059, packed, 240, mesh);
	}

	/// <summary>
	/// A texture: width and height at +58, data size at +74, the swap flag at +80, and its data
	/// at +103 raw, or LZ4-packed behind its unpacked size and its packed size plus 8.
	/// </summary>
	private static byte[] Texture(bool packed, int width, int height, byte[] data, int swap)
	{
		byte[] stored = data;
		if (packed)
		{
			byte[] lz4 = Lz4(data);
			stored = new[] { data.Length, lz4.Length + 8 }.SelectMany(BitConverter.GetBytes).Concat(lz4).ToArray();
		}
		return Entry(-1007472019, packed, 103, stored, 58, width, 62, height, 74, data.Length, 80, swap);
	}

	/// <summary>
	/// A DXT1 block all of one RGB565 colour.
	/// </summary>
	private static byte[] Dxt1(int colour)
	{
		return new byte[] { (byte)colour, (byte)(colour >> 8), 0, 0, 0, 0, 0, 0 };
	}

	/// <summary>
	/// LZ4 for data that starts with 20 to 274 zero bytes, then at least 15 others: one literal
	/// zero and a run at offset 1, which begins with the bytes 1F 00 01 00, then the rest as
	/// literals.
	/// </summary>
	private static byte[] Lz4(byte[] data)
	{
		int zeros = Array.FindIndex(data, value => value != 0);
		MemoryStream lz4 = new MemoryStream();
		lz4.Write(new byte[] { 0x1F, 0, 1, 0, (byte)(zeros - 20), 0xF0 }, 0, 6);
		int rest = data.Length - zeros;
		for (int length = rest - 15; length >= 0; length -= 255)
		{
			lz4.WriteByte((byte)Math.Min(length, 255));
		}
		lz4.Write(data, zeros, rest);
		return lz4.ToArray();
	}
}
