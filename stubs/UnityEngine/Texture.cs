// Stand-in for the engine (Unity), which these machines lack: textures as pixels in memory, DXT1
// and DXT5 decoding handed on to BCnEncoder.Net, and PNG encoding handed on to System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using BCnEncoder.Decoder;
using BCnEncoder.Shared;

namespace UnityEngine
{
	public enum TextureFormat
	{
		DXT1 = 10,
		DXT5 = 12
	}

	/// <summary>
	/// Pixels are kept row by row from y = 0, the bottom row, up.
	/// </summary>
	public class Texture2D : Object
	{
		private readonly Color[] pixels;

		private readonly TextureFormat format;

		public int width { get; private set; }

		public int height { get; private set; }

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
		{
			format = textureFormat;
		}

		public Color GetPixel(int x, int y)
		{
			return pixels[y * width + x];
		}

		public void SetPixel(int x, int y, Color color)
		{
			pixels[y * width + x] = color;
		}

		public Color[] GetPixels()
		{
			return (Color[])pixels.Clone();
		}

		public void SetPixels(Color[] colors)
		{
			colors.CopyTo(pixels, 0);
		}

		/// <summary>
		/// Decodes the top level of DXT1 (8 bytes a 4x4 block) or DXT5 (16 bytes a block) data into
		/// the rows from y = 0 up; mip levels after it are left alone.
		/// </summary>
		public void LoadRawTextureData(byte[] data)
		{
			int size = (width + 3) / 4 * ((height + 3) / 4) * (format == TextureFormat.DXT5 ? 16 : 8);
			if (data.Length < size)
			{
				throw new ArgumentException("Not enough data for the texture's size and format.");
			}
			byte[] top = new byte[size];
			Array.Copy(data, top, size);
			ColorRgba32[] decoded = new BcDecoder().DecodeRaw(top, width, height, format == TextureFormat.DXT5 ? CompressionFormat.Bc3 : CompressionFormat.Bc1);
			for (int i = 0; i < pixels.Length; i++)
			{
				pixels[i] = new Color(decoded[i].r / 255f, decoded[i].g / 255f, decoded[i].b / 255f, decoded[i].a / 255f);
			}
		}
	}

	public static class ImageConversion
	{
		/// <summary>
		/// A PNG with alpha whose first row is the texture's top row, y = height - 1.
		/// </summary>
		public static byte[] EncodeToPNG(Texture2D tex)
		{
			using (Bitmap bitmap = new Bitmap(tex.width, tex.height, PixelFormat.Format32bppArgb))
			{
				BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, tex.width, tex.height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
				int[] row = new int[tex.width];
				for (int y = 0; y < tex.height; y++)
				{
					for (int x = 0; x < tex.width; x++)
					{
						Color color = tex.GetPixel(x, y);
						row[x] = ToByte(color.a) << 24 | ToByte(color.r) << 16 | ToByte(color.g) << 8 | ToByte(color.b);
					}
					Marshal.Copy(row, 0, bits.Scan0 + (tex.height - 1 - y) * bits.Stride, tex.width);
				}
				bitmap.UnlockBits(bits);
				using (MemoryStream stream = new MemoryStream())
				{
					bitmap.Save(stream, ImageFormat.Png);
					return stream.ToArray();
				}
			}
		}

		private static int ToByte(float value)
		{
			return (int)Math.Round(Math.Max(0f, Math.Min(1f, value)) * 255f);
		}
	}
}
