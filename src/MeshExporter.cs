/*
 * Exports every mesh under the object tagged "MeshRoot" as one Wavefront OBJ file, plus an MTL
 * file with a plain white material per distinct renderer name. Renderers and filters are paired by
 * index, and each pair becomes an OBJ group with its own vertices, texture coordinates, normals
 * and faces. Positions and normals have X negated and V is flipped, converting from Unity's
 * coordinate conventions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class MeshExporter : MonoBehaviour
{
    /// <summary>
    /// Material names already written to the MTL file during the current export, so each newmtl
    /// entry appears once.
    /// </summary>
    private List<string> exported = new List<string>();

    public void WriteObjWithMtlLibrary(string directory, string fileName)
    {
        exported = new List<string>();
        String objPath = directory + fileName + ".obj";
        // The mtllib line and the MTL file both use this underscored name, so the reference
        // resolves.
        String mtlName = fileName.Replace(' ', '_');
        String mtlPath = directory + mtlName + ".mtl";
        TextWriter objWriter = new StreamWriter(objPath);
        TextWriter mtlWriter = new StreamWriter(mtlPath);
        objWriter.WriteLine("mtllib " + mtlName + ".mtl");
        Transform root = GameObject.FindGameObjectWithTag("MeshRoot").transform;
        MeshRenderer[] renderers = root.GetComponentsInChildren<MeshRenderer>();
        MeshFilter[] filters = root.GetComponentsInChildren<MeshFilter>();
        // OBJ indices are global across the file, so each mesh's indices shift by the vertices
        // already written.
        int vertexOffset = 0;
        for (int meshIndex = 0; meshIndex < renderers.Length; meshIndex++)
        {
            MeshRenderer renderer = renderers[meshIndex];
            MeshFilter filter = filters[meshIndex];
            Mesh mesh = filter.sharedMesh;
            string materialName = renderer.name;

            objWriter.WriteLine("g " + renderer.name);
            objWriter.WriteLine("usemtl " + materialName);


            // Renderers sharing a name share one material entry.
            if (!exported.Contains(materialName))
            {
                exported.Add(materialName);
                mtlWriter.WriteLine("newmtl " + materialName);
                mtlWriter.WriteLine("Ka 1.000 1.000 1.000");
                mtlWriter.WriteLine("Kd 1.000 1.000 1.000");
                mtlWriter.WriteLine("Ks 0.000 0.000 0.000");
            }
            Vector3[] vertices = mesh.vertices.ToArray<Vector3>();
            Vector3[] normals = mesh.normals.ToArray<Vector3>();
            Vector2[] uvs = mesh.uv.ToArray<Vector2>();
            int[] triangles = mesh.triangles.ToArray<int>();

            for (int vertexIndex = 0; vertexIndex < mesh.vertexCount; vertexIndex++)
            {
                Vector2 uv = uvs[vertexIndex];
                Vector3 vertex = vertices[vertexIndex];
                Vector3 normal = normals[vertexIndex];

                objWriter.WriteLine(string.Format("v {0} {1} {2}", FloatFormatting.ToInvariantString(-vertex.x), FloatFormatting.ToInvariantString(vertex.y), FloatFormatting.ToInvariantString(vertex.z)));
                // Flips V because OBJ's texture origin differs from Unity's.
                objWriter.WriteLine(string.Format("vt {0} {1}", FloatFormatting.ToInvariantString(uv.x), FloatFormatting.ToInvariantString(1f - uv.y)));
                objWriter.WriteLine(string.Format("vn {0} {1} {2}", FloatFormatting.ToInvariantString(-normal.x), FloatFormatting.ToInvariantString(normal.y), FloatFormatting.ToInvariantString(normal.z)));
            }
            // Swapping the first two indices reverses winding, which keeps faces outward after the
            // X mirror; e.g. with offset 4, triangle 0,1,2 becomes "f 6 5 7".
            for (int triangleIndex = 0; triangleIndex < triangles.Length; triangleIndex += 3)
                objWriter.WriteLine(string.Format("f {1}/{1}/{1} {0}/{0}/{0} {2}/{2}/{2}",
                    triangles[triangleIndex] + 1 + vertexOffset,
                    triangles[triangleIndex + 1] + 1 + vertexOffset,
                    triangles[triangleIndex + 2] + 1 + vertexOffset));

            vertexOffset += mesh.vertexCount;
        }

        // Flushing and closing both writers completes both files on disk.
        objWriter.Flush();
        objWriter.Close();
        mtlWriter.Flush();
        mtlWriter.Close();
    }
}
