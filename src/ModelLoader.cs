/*
 * Reads a packed binary archive and either rebuilds its meshes as Unity objects under one root or
 * writes its textures out as PNG files. LoadFile drives each load. LoadArchive walks the archive's
 * entries at 2048-byte steps and hands each mesh to ReadMesh, decoding packed data with
 * DecompressLz4 first where needed. ReadMesh widens maxExtent and minY, and FrameCamera then uses
 * these to place the view through meshTuner. Start must run before any load, since it sets the
 * material, the exporter, meshTuner and exportPath, and it gives this instance to an ExportForm.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Linq;

public class ModelLoader : UnityEngine.MonoBehaviour
{
	/// <summary>
	/// Parent of every mesh object from the current load. LoadFile replaces it on each mesh load.
	/// </summary>
	private UnityEngine.Transform meshRoot;

	/// <summary>
	/// One diffuse material shared by every mesh renderer this class creates.
	/// </summary>
	private UnityEngine.Material material;

	private string exportPath = string.Empty;

	private MeshExporter exporter;

	private MeshTuner meshTuner;

	private ExportForm exportForm;

	/// <summary>
	/// Largest bounds max.x or max.y over all submeshes of the current archive. LoadArchive resets
	/// it to 0, so it never falls below 0.
	/// </summary>
	private float maxExtent;

	/// <summary>
	/// Lowest bounds min.y over all submeshes, also reset to 0 for each archive, so it never rises
	/// above 0.
	/// </summary>
	private float minY;

	public bool ScanForPackedBlock(BinaryReader reader)
	{
		Stream stream = reader.BaseStream;
		long limit = stream.Position + 480L;
		while (stream.Position + 4L < limit)
		{
			int value = reader.ReadInt32();
			if (value == 65567)
			{
				stream.Seek(-8L, SeekOrigin.Current);
				return true;
			}
			// Reading the int moved 4 bytes, so stepping back 3 gives a net one-byte advance.
			stream.Seek(-3L, SeekOrigin.Current);
		}
		return false;
	}

	public bool ScanForMeshHeader(BinaryReader reader)
	{
		Stream stream = reader.BaseStream;
		long limit = stream.Position + 480L;
		while (stream.Position + 4L < limit)
		{
			int value = reader.ReadInt32();
			if (value == 1 || value == 2 || value == 3)
			{
				stream.Seek(8L, SeekOrigin.Current);
				int format = reader.ReadInt32();
				if (format == 2)
				{
					stream.Seek(-16L, SeekOrigin.Current);
					return true;
				}
				// After 16 bytes have been read, -15 resumes the scan at p+1.
				stream.Seek(-15L, SeekOrigin.Current);
				continue;
			}
			stream.Seek(-3L, SeekOrigin.Current);
		}
		return false;
	}

	public void SaveObj(string fileName)
	{
		if (!Directory.Exists(exportPath))
		{
			Directory.CreateDirectory(exportPath);
		}
		// The directory is created first, because the exporter writes its files into exportPath.
		exporter.WriteObjWithMtlLibrary(exportPath, fileName);
	}

	/// <summary>
	/// When texturesOnly is true, the existing scene is kept and no camera fitting happens, because
	/// that pass only exports textures.
	/// </summary>
	public void LoadFile(string path, bool texturesOnly)
	{
		if (!texturesOnly)
		{
			// Destroying the previous root makes each mesh load replace the earlier model instead
			// of adding to it.
			if (meshRoot != null)
			{
				UnityEngine.Object.Destroy(meshRoot.gameObject);
			}
			meshRoot = new UnityEngine.GameObject("MeshRoot").transform;
			// Unity rejects a tag that is not defined in the project's tag settings.
			meshRoot.tag = "MeshRoot";
		}
		LoadArchive(path, texturesOnly);
		if (!texturesOnly)
		{
			FrameCamera();
		}
	}

	private void Start()
	{
		FloatFormatting.Initialize();
		material = new UnityEngine.Material(UnityEngine.Shader.Find("Legacy Shaders/Diffuse"));
		// Both components are looked up on this GameObject, so they must be attached beside this
		// one.
		exporter = GetComponent<MeshExporter>();
		meshTuner = GetComponent<MeshTuner>();
		exportPath = UnityEngine.Application.dataPath + "/../Export/";
		exportForm = new ExportForm(this);
		exportForm.Show();
	}

	private void Update()
	{
	}

	private void OnApplicationQuit()
	{
		// Closes the form together with the application.
		exportForm.Close();
	}

	/// <summary>
	/// NaN in either value skips framing. Example: maxExtent 10 and minY -2 give distance 26,
	/// SetHeight(12) and SetCentre(4).
	/// </summary>
	private void FrameCamera()
	{
		if (!float.IsNaN(maxExtent) && !float.IsNaN(minY))
		{
			meshTuner.distance = maxExtent * 2.6f;
			meshTuner.SetHeight(maxExtent * 1.2f);
			meshTuner.SetCentre((maxExtent + minY) / 2f);
		}
	}

	private void ReadMesh(BinaryReader reader, int meshIndex)
	{
		Stream stream = reader.BaseStream;
		if (!ScanForMeshHeader(reader))
		{
			return;
		}
		int bufferCount = reader.ReadInt32();
		List<UnityEngine.Vector3[]> vertexSets = new List<UnityEngine.Vector3[]>();
		List<UnityEngine.Vector3[]> normalSets = new List<UnityEngine.Vector3[]>();
		List<UnityEngine.Vector2[]> uvSets = new List<UnityEngine.Vector2[]>();
		for (int i = 0; i < bufferCount; i++)
		{
			int vertexCount = reader.ReadInt32();
			int stride = reader.ReadInt32();
			int format = reader.ReadInt32();
			long start = stream.Position;
			// Format 2 reads 24 bytes per vertex at offsets stride*v, so the bounds check counts
			// at least 24 bytes even when the stride is smaller.
			long vertexSize = format == 2 ? Math.Max(stride, 24) : stride;
			if (vertexCount < 0 || stride < 0 || vertexSize * vertexCount > stream.Length - start)
			{
				throw new InvalidDataException();
			}
			if (format != 2)
			{
				// Buffers in other formats are skipped whole and are not added to the lists, so
				// list positions count format-2 buffers only.
				stream.Seek(start + stride * vertexCount, SeekOrigin.Begin);
				continue;
			}
			UnityEngine.Vector3[] vertices = new UnityEngine.Vector3[vertexCount];
			UnityEngine.Vector3[] normals = new UnityEngine.Vector3[vertexCount];
			UnityEngine.Vector2[] uvs = new UnityEngine.Vector2[vertexCount];
			for (int v = 0; v < vertexCount; v++)
			{
				stream.Seek(start + stride * v, SeekOrigin.Begin);
				// Layout per vertex: three floats for position, 4 bytes skipped, three signed
				// bytes for the normal scaled to -1..1, 1 byte skipped, then two half floats for
				// UV. X is negated for both position and normal, so the two stay consistent.
				vertices[v] = new UnityEngine.Vector3(0f - reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
				reader.ReadInt32();
				normals[v] = new UnityEngine.Vector3(-reader.ReadSByte() / 127f, reader.ReadSByte() / 127f, reader.ReadSByte() / 127f);
				reader.ReadByte();
				uvs[v] = new UnityEngine.Vector2(UnityEngine.Mathf.HalfToFloat(reader.ReadUInt16()), UnityEngine.Mathf.HalfToFloat(reader.ReadUInt16()));
			}
			// This seeks past the whole buffer even when the stride is larger than the bytes read,
			// so the next buffer header is found.
			stream.Seek(start + stride * vertexCount, SeekOrigin.Begin);
			vertexSets.Add(vertices);
			normalSets.Add(normals);
			uvSets.Add(uvs);
		}
		int subMeshCount = reader.ReadInt32();
		for (int s = 0; s < subMeshCount; s++)
		{
			int indexCount = reader.ReadInt32();
			int reserved = reader.ReadInt32();
			// Indices are 16-bit, so indexCount*2 bytes must still be left in the stream.
			if (indexCount < 0 || indexCount * 2L > stream.Length - stream.Position)
			{
				throw new InvalidDataException();
			}
			int[] triangles = new int[indexCount];
			for (int t = 0; t < indexCount; t++)
			{
				triangles[t] = reader.ReadUInt16();
			}
			UnityEngine.Mesh mesh = new UnityEngine.Mesh();
			// Submesh s takes vertex set s, pairing the nth index list with the nth format-2
			// buffer.
			mesh.vertices = vertexSets[s];
			mesh.normals = normalSets[s];
			mesh.uv = uvSets[s];
			mesh.triangles = triangles;
			mesh.RecalculateBounds();
			if (mesh.bounds.max.y > maxExtent)
			{
				maxExtent = mesh.bounds.max.y;
			}
			if (mesh.bounds.max.x > maxExtent)
			{
				maxExtent = mesh.bounds.max.x;
			}
			if (mesh.bounds.min.y < minY)
			{
				minY = mesh.bounds.min.y;
			}
			UnityEngine.GameObject meshObject = new UnityEngine.GameObject("Mesh_" + meshIndex + "_" + s);
			meshObject.transform.parent = meshRoot;
			UnityEngine.MeshFilter meshFilter = meshObject.AddComponent<UnityEngine.MeshFilter>();
			UnityEngine.MeshRenderer meshRenderer = meshObject.AddComponent<UnityEngine.MeshRenderer>();
			meshFilter.sharedMesh = mesh;
			meshRenderer.sharedMaterial = material;
		}
	}

	private static byte[] DecompressLz4(byte[] compressed)
	{
		List<byte> output = new List<byte>();
		MemoryStream stream = new MemoryStream(compressed);
		BinaryReader reader = new BinaryReader(stream);
		try
		{
			while (stream.Position < stream.Length)
			{
				byte token = reader.ReadByte();
				int matchNibble = token & 0xF;
				int literalNibble = token >> 4;
				int literalLength = literalNibble;
				if (literalNibble == 15)
				{
					byte extra;
					do
					{
						extra = reader.ReadByte();
						literalLength += extra;
					}
					while (extra == byte.MaxValue);
				}
				output.AddRange(reader.ReadBytes(literalLength));
				ushort offset = reader.ReadUInt16();
				int matchLength = matchNibble;
				if (matchLength == 15)
				{
					byte extra;
					do
					{
						extra = reader.ReadByte();
						matchLength += extra;
					}
					while (extra == byte.MaxValue);
				}
				// The match length is 4 plus the nibble and its extensions.
				int remaining = matchLength + 4;
				if (offset == 0)
				{
					break;
				}
				// A match may overlap its own output. Example: offset 2 and length 5 copy a 2-byte
				// chunk, then remaining 3 gives one repeat and a rest of 1, so 2+2+1 bytes are
				// appended.
				int start = output.Count - offset;
				int chunkLength = UnityEngine.Mathf.Min(remaining, output.Count - start);
				byte[] chunk = new byte[chunkLength];
				output.CopyTo(start, chunk, 0, chunkLength);
				output.AddRange(chunk);
				remaining -= offset;
				if (remaining > 0)
				{
					int repeats = remaining / offset;
					int rest = remaining % offset;
					for (int i = 0; i < repeats; i++)
					{
						output.AddRange(chunk);
					}
					output.AddRange(chunk.Take(rest));
				}
			}
		}
		catch
		{
		}
		reader.Close();
		return output.ToArray();
	}

	private static byte[] ReadBlock(BinaryReader reader, int count)
	{
		Stream stream = reader.BaseStream;
		// Clamps the count to the bytes left in the stream, so the result is empty when the stream
		// is at its end.
		return reader.ReadBytes((int)Math.Min(count, Math.Max(0L, stream.Length - stream.Position)));
	}

	private UnityEngine.Texture2D ConvertTexture(UnityEngine.Texture2D source, bool swapChannels)
	{
		UnityEngine.Texture2D result = new UnityEngine.Texture2D(source.width, source.height);
		if (swapChannels)
		{
			for (int x = 0; x < result.width; x++)
			{
				for (int y = 0; y < result.height; y++)
				{
					UnityEngine.Color color = source.GetPixel(x, y);
					float red = color.r;
					color.r = color.a;
					color.a = 1f - red;
					result.SetPixel(x, y, color);
				}
			}
		}
		else
		{
			result.SetPixels(source.GetPixels());
		}
		return result;
	}

	private void AlignTo2048(Stream stream)
	{
		long position = stream.Position;
		long remainder = position % 2048;
		if (remainder != 0)
		{
			long target = 2048 - remainder + position;
			stream.Seek(target, SeekOrigin.Begin);
		}
	}

	/// <summary>
	/// Reads a packed archive from its fixed 4096-byte header onward, one entry at a time. When
	/// texturesOnly is false, only mesh entries are read into meshRoot. When texturesOnly is true,
	/// only texture entries are read, and each is written as a PNG under exportPath/Textures.
	/// </summary>
	private void LoadArchive(string path, bool texturesOnly)
	{
		FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read);
		BinaryReader reader = new BinaryReader(stream);
		stream.Seek(4096L, SeekOrigin.Begin);
		int textureIndex = 0;
		int meshIndex = 0;
		// The bounds trackers are reset here so that FrameCamera sees this archive only.
		minY = 0f;
		maxExtent = 0f;
		if (texturesOnly && !Directory.Exists(exportPath + "Textures"))
		{
			Directory.CreateDirectory(exportPath + "Textures");
		}
		while (stream.Position < stream.Length)
		{
			long entryStart = stream.Position;
			int entrySize = 0;
			try
			{
				int entryType = reader.ReadInt32();
				// The entry header keeps the type at offset 0 and the size at offset 24, and the
				// entry spans 48 plus that size bytes.
				stream.Seek(20L, SeekOrigin.Current);
				entrySize = reader.ReadInt32();
				// A size of zero or less ends the walk.
				if (entrySize <= 0)
				{
					break;
				}
				if (!texturesOnly && entryType == -1168673059)
				{
					stream.Seek(entryStart + 36, SeekOrigin.Begin);
					// The int at offset 36 chooses between mesh data stored plainly and mesh data
					// packed within the entry.
					if (reader.ReadInt32() == 0)
					{
						stream.Seek(entryStart + 240, SeekOrigin.Begin);
						ReadMesh(reader, meshIndex++);
					}
					else
					{
						stream.Seek(entryStart + 240, SeekOrigin.Begin);
						if (ScanForPackedBlock(reader))
						{
							// ScanForPackedBlock leaves the stream on the int just before its marker,
							// and that int is read here as the packed size.
							int compressedSize = reader.ReadInt32();
							byte[] data = DecompressLz4(ReadBlock(reader, compressedSize));
							BinaryReader meshReader = new BinaryReader(new MemoryStream(data));
							ReadMesh(meshReader, meshIndex++);
							meshReader.Close();
						}
					}
				}
				else if (texturesOnly && entryType == -1007472019)
				{
					stream.Seek(entryStart + 36, SeekOrigin.Begin);
					int compressed = reader.ReadInt32();
					stream.Seek(entryStart + 58, SeekOrigin.Begin);
					int width = reader.ReadInt32();
					int height = reader.ReadInt32();
					stream.Seek(entryStart + 74, SeekOrigin.Begin);
					int dataSize = reader.ReadInt32();
					UnityEngine.TextureFormat format = UnityEngine.TextureFormat.DXT1;
					// DXT1 uses half a byte per pixel and DXT5 uses one. A data size of at least
					// width*height therefore selects DXT5. For example, 256x256 with 32768 bytes
					// stays DXT1, while 65536 bytes selects DXT5.
					if (dataSize >= width * height)
					{
						format = UnityEngine.TextureFormat.DXT5;
					}
					stream.Seek(entryStart + 80, SeekOrigin.Begin);
					// A value of 16 at offset 80 selects the channel swap in ConvertTexture.
					bool swapChannels = reader.ReadInt32() == 16;
					stream.Seek(entryStart + 103, SeekOrigin.Begin);
					// Texture data starts at offset 103. For a packed texture, two ints come
					// first, and the second minus 8 is the packed byte count.
					if (compressed == 0)
					{
						byte[] raw = ReadBlock(reader, dataSize);
						UnityEngine.Texture2D texture = new UnityEngine.Texture2D(width, height, format, mipChain: false);
						texture.LoadRawTextureData(raw);
						UnityEngine.Texture2D converted = ConvertTexture(texture, swapChannels);
						// File names run tex_000, tex_001 and so on, counted over written textures
						// only.
						File.WriteAllBytes(exportPath + "Textures/tex_" + textureIndex++.ToString("000") + ".png", UnityEngine.ImageConversion.EncodeToPNG(converted));
						UnityEngine.Object.Destroy(texture);
						UnityEngine.Object.Destroy(converted);
					}
					else
					{
						int unpackedSize = reader.ReadInt32();
						int packedSize = reader.ReadInt32() - 8;
						byte[] raw = DecompressLz4(ReadBlock(reader, packedSize));
						UnityEngine.Texture2D texture = new UnityEngine.Texture2D(width, height, format, mipChain: true);
						texture.LoadRawTextureData(raw);
						UnityEngine.Texture2D converted = ConvertTexture(texture, swapChannels);
						File.WriteAllBytes(exportPath + "Textures/tex_" + textureIndex++.ToString("000") + ".png", UnityEngine.ImageConversion.EncodeToPNG(converted));
						UnityEngine.Object.Destroy(texture);
						UnityEngine.Object.Destroy(converted);
					}
				}
			}
			catch
			{
			}
			// This seek is relative to entryStart, so skipped, partly read and failed entries all
			// advance the same way.
			stream.Seek(entryStart + 48 + entrySize, SeekOrigin.Begin);
			AlignTo2048(stream);
		}
		reader.Close();
	}
}
