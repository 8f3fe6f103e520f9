// Stand-in for the engine (Unity), which these machines lack: meshes and what holds them. Nothing
// is drawn; the scene only keeps them.
namespace UnityEngine
{
	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];

		public Vector3[] normals { get; set; } = new Vector3[0];

		public Vector2[] uv { get; set; } = new Vector2[0];

		public int[] triangles { get; set; } = new int[0];

		public int vertexCount
		{
			get { return vertices.Length; }
		}

		public Bounds bounds { get; private set; }

		public void RecalculateBounds()
		{
			Bounds result = new Bounds();
			for (int i = 0; i < vertices.Length; i++)
			{
				Vector3 v = vertices[i];
				result.min = i == 0 ? v : new Vector3(System.Math.Min(result.min.x, v.x), System.Math.Min(result.min.y, v.y), System.Math.Min(result.min.z, v.z));
				result.max = i == 0 ? v : new Vector3(System.Math.Max(result.max.x, v.x), System.Math.Max(result.max.y, v.y), System.Math.Max(result.max.z, v.z));
			}
			bounds = result;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}

	public class MeshRenderer : Component
	{
		public Material sharedMaterial { get; set; }
	}

	public class Shader : Object
	{
		/// <summary>
		/// Unlike Unity, Find never gives null here for an unknown name.
		/// </summary>
		public static Shader Find(string name)
		{
			return new Shader { name = name };
		}
	}

	public class Material : Object
	{
		/// <summary>
		/// The shader is dropped here; Unity's material keeps it.
		/// </summary>
		public Material(Shader shader)
		{
		}
	}
}
