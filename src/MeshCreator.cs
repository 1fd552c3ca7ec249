/*
 * Builds procedural Unity meshes from scratch: flat and bumpy rings, a rounded box, domes,
 * spheres, a subdivided plane and a two-part ocean shell. Most builders fill vertex and UV arrays
 * row by row, join neighbouring rows into quads of two triangles, assign the arrays to a new Mesh
 * and return it without keeping a reference. Grid rows repeat their first column at angle 2π so
 * the seam can carry its own UV instead of wrapping back to zero. The only shared state is the
 * three static counts read by the two ocean builders, which are sized so their meshes meet at one
 * lowered rim.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace Thoracle
{
  public static class MeshCreator
  {
    /// <summary>
    /// Read only by the two ocean builders as angular steps per row; CreateSerpentMesh,
    /// CreateHoopMesh and CreateSphere take a parameter of the same name that hides it.
    /// </summary>
    static int segments = 64;
    /// <summary>
    /// Ring index, counted from the top pole, where the ocean surface sits: 18 of 32 steps is
    /// 101.25 degrees, just below the equator.
    /// </summary>
    static int surfaceRings = 18;
    /// <summary>
    /// Latitude steps from top pole to bottom pole of the ocean sphere, each 180 / 32 = 5.625
    /// degrees.
    /// </summary>
    static int totalRings = 32;

    /// <summary>
    /// Builds a closed band around the Y axis with a rectangular section from radius to radius +
    /// thickness outward and width tall, each section shifted vertically by a cosine wave. The last
    /// of the segments + 1 sections repeats angle 2π, so the band closes without wrapping indices;
    /// segments must be positive. With bumpHeight 0 the result matches CreateHoopMesh.
    /// </summary>
    public static Mesh CreateSerpentMesh(float radius, float width, float thickness, int segments, int bumps, float bumpHeight)
    {
      var mesh = new Mesh();
      var vertices = new Vector3[(segments + 1) * 4];
      var triangles = new List<int>();
      float step = 2 * Mathf.PI / segments;

      for (int i = 0; i <= segments; i++)
      {
        float angle = i * step;
        float outerX = Mathf.Cos(angle) * (radius + thickness);
        float outerZ = Mathf.Sin(angle) * (radius + thickness);
        float innerX = Mathf.Cos(angle) * radius;
        float innerZ = Mathf.Sin(angle) * radius;
        // Shared by all four corners of the section; because bumps is an integer the wave ends at
        // its starting height. Example: bumps 3, bumpHeight 0.1, width 2 gives +0.2 peaks at 0,
        // 120 and 240 degrees.
        float bump = Mathf.Cos(bumps * i * step) * bumpHeight * width;

        int baseIdx = i * 4;
        vertices[baseIdx] = new Vector3(innerX, -width / 2 + bump, innerZ);
        vertices[baseIdx + 1] = new Vector3(outerX, -width / 2 + bump, outerZ);
        vertices[baseIdx + 2] = new Vector3(outerX, width / 2 + bump, outerZ);
        vertices[baseIdx + 3] = new Vector3(innerX, width / 2 + bump, innerZ);

        if (i < segments)
        {
          int idx = i * 4;
          int nextIdx = (i + 1) * 4;
          // Same outer wall, inner wall, top and bottom faces as CreateHoopMesh; each corner
          // vertex is shared by two faces, so RecalculateNormals averages their normals at the
          // edges.
          triangles.Add(idx + 1); triangles.Add(idx + 2); triangles.Add(nextIdx + 2);
          triangles.Add(idx + 1); triangles.Add(nextIdx + 2); triangles.Add(nextIdx + 1);
          triangles.Add(idx); triangles.Add(nextIdx + 3); triangles.Add(idx + 3);
          triangles.Add(idx); triangles.Add(nextIdx); triangles.Add(nextIdx + 3);
          triangles.Add(idx + 3); triangles.Add(nextIdx + 2); triangles.Add(idx + 2);
          triangles.Add(idx + 3); triangles.Add(nextIdx + 3); triangles.Add(nextIdx + 2);
          triangles.Add(idx); triangles.Add(idx + 1); triangles.Add(nextIdx + 1);
          triangles.Add(idx); triangles.Add(nextIdx + 1); triangles.Add(nextIdx);
        }
      }

      mesh.vertices = vertices;
      mesh.triangles = triangles.ToArray();
      mesh.RecalculateNormals();
      mesh.RecalculateBounds();
      return mesh;
    }

    /// <summary>
    /// Flat version of CreateSerpentMesh with the same section layout and triangles. Example:
    /// segments 64 gives 65 × 4 = 260 vertices and 64 × 8 = 512 triangles.
    /// </summary>
    public static Mesh CreateHoopMesh(float radius, float width, float thickness, int segments)
    {
      var mesh = new Mesh();
      var vertices = new Vector3[(segments + 1) * 4];
      var triangles = new List<int>();
      float step = 2 * Mathf.PI / segments;

      for (int i = 0; i <= segments; i++)
      {
        float angle = i * step;
        float outerX = Mathf.Cos(angle) * (radius + thickness);
        float outerZ = Mathf.Sin(angle) * (radius + thickness);
        float innerX = Mathf.Cos(angle) * radius;
        float innerZ = Mathf.Sin(angle) * radius;

        // Section i owns vertices i × 4 to i × 4 + 3; the seam section sits on section 0 but keeps
        // separate vertices, so normals are not averaged across the seam.
        int baseIdx = i * 4;
        vertices[baseIdx] = new Vector3(innerX, -width / 2, innerZ);
        vertices[baseIdx + 1] = new Vector3(outerX, -width / 2, outerZ);
        vertices[baseIdx + 2] = new Vector3(outerX, width / 2, outerZ);
        vertices[baseIdx + 3] = new Vector3(innerX, width / 2, innerZ);

        if (i < segments)
        {
          int idx = i * 4;
          int nextIdx = (i + 1) * 4;
          // Vây ngoài
          triangles.Add(idx + 1); triangles.Add(idx + 2); triangles.Add(nextIdx + 2);
          triangles.Add(idx + 1); triangles.Add(nextIdx + 2); triangles.Add(nextIdx + 1);
          // Vây trong
          triangles.Add(idx); triangles.Add(nextIdx + 3); triangles.Add(idx + 3);
          triangles.Add(idx); triangles.Add(nextIdx); triangles.Add(nextIdx + 3);
          // Mặt trên
          triangles.Add(idx + 3); triangles.Add(nextIdx + 2); triangles.Add(idx + 2);
          triangles.Add(idx + 3); triangles.Add(nextIdx + 3); triangles.Add(nextIdx + 2);
          // Mặt dưới
          triangles.Add(idx); triangles.Add(idx + 1); triangles.Add(nextIdx + 1);
          triangles.Add(idx); triangles.Add(nextIdx + 1); triangles.Add(nextIdx);
        }
      }

      mesh.vertices = vertices;
      mesh.triangles = triangles.ToArray();
      mesh.RecalculateNormals();
      mesh.RecalculateBounds();
      return mesh;
    }
    /// <summary>
    /// Builds a box centred on the origin, width along X, length along Z, height along Y, with its
    /// four vertical edges rounded by arcs of the given radius. Caps are triangle fans from one
    /// centre vertex each; perimeter points follow as interleaved pairs, top at 2 + 2k and bottom
    /// at 3 + 2k.
    /// </summary>
    public static Mesh CreateRoundedBoxMesh(float width, float height, float length, float radius, int segmentsPerCorner)
    {
      Mesh mesh = new Mesh();
      mesh.name = "Procedural_RoundedBox";

      List<Vector3> vertices = new List<Vector3>();
      List<Vector2> uv = new List<Vector2>();
      List<int> triangles = new List<int>();

      float y = height * 0.5f;

      // --- BƯỚC 1: TÂM BOX ---
      // Tạo 1 đỉnh duy nhất ở giữa trên và giữa dưới thay vì rải chữ thập
      vertices.Add(new Vector3(0, y, 0)); // Tâm trên (Index 0)
      uv.Add(new Vector2(0.5f, 0.5f));

      vertices.Add(new Vector3(0, -y, 0)); // Tâm dưới (Index 1)
      uv.Add(new Vector2(0.5f, 0.5f));

      // --- BƯỚC 2: TẠO 4 GÓC BO TRÒN ---
      float hw = (width - 2 * radius) * 0.5f;
      float hl = (length - 2 * radius) * 0.5f;

      Vector2[] cornerCenters = {
        new Vector2(hw, hl),   // Góc 1
        new Vector2(-hw, hl),  // Góc 2
        new Vector2(-hw, -hl), // Góc 3
        new Vector2(hw, -hl)   // Góc 4
    };

      // Corner c sweeps c × 90 to (c + 1) × 90 degrees, covering the +X+Z, -X+Z, -X-Z and +X-Z
      // quadrants in turn, so the perimeter is walked once in order.
      for (int c = 0; c < 4; c++)
      {
        float startAngle = c * 90 * Mathf.Deg2Rad;
        float endAngle = (c + 1) * 90 * Mathf.Deg2Rad;
        Vector2 center = cornerCenters[c];

        // Each arc has segmentsPerCorner + 1 points including both ends. The skip below fires only
        // when neighbouring centres coincide, i.e. hw or hl is zero; otherwise the gap between
        // arcs becomes a straight side.
        for (int i = 0; i <= segmentsPerCorner; i++)
        {
          // Tránh lặp đỉnh giữa các góc để giảm vertices thừa
          if (i == 0 && c > 0 && cornerCenters[c] == cornerCenters[c - 1]) continue;

          float t = (float)i / segmentsPerCorner;
          float angle = Mathf.Lerp(startAngle, endAngle, t);

          float x = center.x + radius * Mathf.Cos(angle);
          float z = center.y + radius * Mathf.Sin(angle);

          // Thêm vertex trên và dưới cho góc này
          vertices.Add(new Vector3(x, y, z));
          // Top-down planar UVs mapping the box extent to 0..1; the bottom copy reuses the same
          // UV.
          uv.Add(new Vector2(x / width + 0.5f, z / length + 0.5f));

          vertices.Add(new Vector3(x, -y, z));
          uv.Add(new Vector2(x / width + 0.5f, z / length + 0.5f));
        }
      }

      // --- BƯỚC 3: TẠO TRIANGLES ---
      int capVertCount = (vertices.Count - 2) / 2;

      // Lặp qua từng vertex trên đường viền để nối tâm lại
      for (int i = 0; i < capVertCount; i++)
      {
        // The modulo sends the last point's next back to point 0, closing fan and side strip.
        // Example: segmentsPerCorner 4 with nonzero hw and hl gives 20 points, 42 vertices and 80
        // triangles.
        int current = 2 + i * 2;
        int next = 2 + ((i + 1) % capVertCount) * 2;

        // Mặt trên (Top): Tâm 0 -> Next -> Current
        triangles.Add(0);
        triangles.Add(next);
        triangles.Add(current);

        // Mặt dưới (Bottom): Tâm 1 -> Current -> Next (Đảo chiều vòng tròn)
        triangles.Add(1);
        triangles.Add(current + 1);
        triangles.Add(next + 1);

        // Dinh (Side): Tạo 2 tam giác nối 2 mặt Trên/Dưới của dải mỏng này
        triangles.Add(current);
        triangles.Add(next);
        triangles.Add(current + 1);

        triangles.Add(next);
        triangles.Add(next + 1);
        triangles.Add(current + 1);
      }

      // Caps and sides share perimeter vertices, so RecalculateNormals blends their normals along
      // the box edges.
      mesh.vertices = vertices.ToArray();
      mesh.uv = uv.ToArray();
      mesh.triangles = triangles.ToArray();
      mesh.RecalculateNormals();
      mesh.RecalculateBounds();

      return mesh;
    }

    /// <summary>
    /// Builds a spherical cap from the top pole down, with rows of slices + 1 vertices at polar
    /// angle π × i / stacks, keeping only effectiveStacks rows. Example: stacks 10, domeDepth 0.33
    /// rounds up to 4 stacks, ending at 72 degrees.
    /// </summary>
    public static Mesh CreateAdjustableDome(string name, int stacks, int slices, float radius, float domeDepth, bool inverted)
    {
      Mesh mesh = new Mesh();
      mesh.name = name;

      // Phần domeDepth: Nếu bằng 0.5 sẽ có hình bán cầu, nhỏ hơn sẽ thấp, lớn hơn sẽ cao.
      float clampedDepth = Mathf.Clamp(domeDepth, 0.1f, 1f);
      int effectiveStacks = Mathf.CeilToInt(stacks * clampedDepth);

      // Row 0 is the pole, where rXZ is 0, so one triangle of each quad in the first strip is
      // degenerate.
      int vertCount = (effectiveStacks + 1) * (slices + 1);
      Vector3[] vertices = new Vector3[vertCount];
      Vector2[] uvs = new Vector2[vertCount];

      int index = 0;
      for (int i = 0; i <= effectiveStacks; i++)
      {
        // tìm Y và bán kính XZ của lát cắt hiện tại
        float phi = (Mathf.PI * i) / stacks;
        float y = radius * Mathf.Cos(phi);
        float rXZ = radius * Mathf.Sin(phi);

        // Bán kính UV tăng đều theo từng tầng
        float uvRadius = (i + 1) / (float)(effectiveStacks + 1) * radius;

        // UVs follow the row index, not the vertex position. Example: 4 stacks put row 0 on a UV
        // circle of radius 0.1 and row 4 on 0.5, so even the pole row is a ring.
        for (int j = 0; j <= slices; j++)
        {
          float theta = (2 * Mathf.PI * j) / slices;

          float x = rXZ * Mathf.Sin(theta);
          float z = rXZ * Mathf.Cos(theta);

          vertices[index] = new Vector3(x, y, z);

          float uvX = uvRadius * Mathf.Sin(theta);
          float uvZ = uvRadius * Mathf.Cos(theta);

          float u = uvX / (radius * 2f) + 0.5f;
          float v = uvZ / (radius * 2f) + 0.5f;
          uvs[index] = new Vector2(u, v);
          
          index++;
        }
      }
      // Tạo triangles
      int[] triangles = new int[effectiveStacks * slices * 6];
      int triIndex = 0;
      int verticesInRow = slices + 1;

      for (int i = 0; i < effectiveStacks; i++)
      {
        for (int j = 0; j < slices; j++)
        {
          // first and second are neighbours in row i, and third and fourth are the same columns
          // one row farther from the pole.
          int first = (i * verticesInRow) + j;
          int second = first + 1;
          int third = ((i + 1) * verticesInRow) + j;
          int fourth = third + 1;
          // Khi inverted = false: Mặt ngoài nhìn thấy
          // Khi inverted = true : Mặt trong là mặt nhìn thấy

          if (inverted)
          {
            // Swapping the middle and last corners of both triangles reverses the winding and so
            // the side Unity renders.
            triangles[triIndex++] = first;
            triangles[triIndex++] = third;
            triangles[triIndex++] = second;
            triangles[triIndex++] = third;
            triangles[triIndex++] = fourth;
            triangles[triIndex++] = second;
          }
          else
          {
            triangles[triIndex++] = first;
            triangles[triIndex++] = second;
            triangles[triIndex++] = third;
            triangles[triIndex++] = third;
            triangles[triIndex++] = second;
            triangles[triIndex++] = fourth;
          }
        }
      }

      // các dữ liệu ghi vào mesh + thông tin cần thiết
      mesh.vertices = vertices;
      mesh.uv = uvs;
      mesh.triangles = triangles;

      mesh.RecalculateNormals();
      mesh.RecalculateBounds();

      return mesh;
    }

    /// <summary>
    /// A dome like CreateAdjustableDome at fixed depth 0.68, so rows pass the equator: stacks 20
    /// gives 14 rows ending 126 degrees from the top. Triangles use the order of
    /// CreateAdjustableDome's inverted branch.
    /// </summary>
    public static Mesh CreateCloudDome(int stacks, int slices, float radius)
    {
      Mesh mesh = new Mesh();
      mesh.name = "CloudDome";

      // Để giảm đa giác, ta chỉ giữ effectiveStacks còn 68%
      int effectiveStacks = Mathf.CeilToInt(stacks * 0.68f);
      int vertCount = (effectiveStacks + 1) * (slices + 1);

      Vector3[] vertices = new Vector3[vertCount];
      Vector2[] uvs = new Vector2[vertCount];
      int[] triangles = new int[effectiveStacks * slices * 6];

      int index = 0;

      for (int i = 0; i <= effectiveStacks; i++)
      {
        float phi = (Mathf.PI * i) / stacks;
        float y = radius * Mathf.Cos(phi);
        float rXZ = radius * Mathf.Sin(phi);
        float sinPhi = Mathf.Sin(phi);

        for (int j = 0; j <= slices; j++)
        {
          float theta = (2 * Mathf.PI * j) / slices;

          float x = rXZ * Mathf.Sin(theta);
          float z = rXZ * Mathf.Cos(theta);
          vertices[index] = new Vector3(x, y, z);

          // Blend giữa UV chiếu ngang và UV dạng lưới
          float uHoriz = x / (radius * 2f) + 0.5f;
          float vHoriz = z / (radius * 2f) + 0.5f;

          // hình vuông 2D của UV (từ 0 dến 1)
          float normalU = (float)j / slices;
          float normalV = (y + radius) / (radius * 2f);

          // Weight sinPhi × 0.7: pure top-down projection at the pole, 70 percent toward the grid
          // UV at the equator, 0.35 at 30 degrees.
          float u = Mathf.Lerp(uHoriz, normalU, sinPhi * 0.7f);
          float v = Mathf.Lerp(vHoriz, normalV, sinPhi * 0.7f);
          uvs[index] = new Vector2(u, v);
          
          index++;
        }
      }

      int triIndex = 0;
      int verticesInRow = slices + 1;
      for (int i = 0; i < effectiveStacks; i++)
      {
        for (int j = 0; j < slices; j++)
        {
          int first = (i * verticesInRow) + j;
          int second = first + 1;
          int third = ((i + 1) * verticesInRow) + j;
          int fourth = third + 1;

          triangles[triIndex++] = first;
          triangles[triIndex++] = third;
          triangles[triIndex++] = second;
          triangles[triIndex++] = third;
          triangles[triIndex++] = fourth;
          triangles[triIndex++] = second;
        }
      }

      mesh.vertices = vertices;
      mesh.uv = uvs;
      mesh.triangles = triangles;
      mesh.RecalculateNormals();
      mesh.RecalculateBounds();
      return mesh;
    }

    /// <summary>
    /// Hemisphere from the zenith to the horizon with top-down UVs and the triangle order of
    /// CreateSkySphere.
    /// </summary>
    public static Mesh CreateSkyDome(int stacks, int slices, float radius)
    {
      Mesh mesh = new Mesh();
      mesh.name = "DioramaSkyDome";

      // Chỉ phủ nửa trên vòm cầu để rút gọn đa giác.
      int effectiveStacks = stacks / 2;
      int vertCount = (effectiveStacks + 1) * (slices + 1);

      Vector3[] vertices = new Vector3[vertCount];
      Vector2[] uvs = new Vector2[vertCount];
      int[] triangles = new int[effectiveStacks * slices * 6];

      int index = 0;

      // Chỉ phủ từ đỉnh đến đường chân trời (cắt 90 độ)
      for (int i = 0; i <= effectiveStacks; i++)
      {
        // Dividing by 2 × effectiveStacks puts the last row exactly at 90 degrees; with 3 stacks
        // rows sit at 0, 30, 60 and 90 degrees.
        float phi = (Mathf.PI * i) / (2 * effectiveStacks);
        float y = radius * Mathf.Cos(phi);
        float rXZ = radius * Mathf.Sin(phi);

        for (int j = 0; j <= slices; j++)
        {
          float theta = (2 * Mathf.PI * j) / slices;
          float x = rXZ * Mathf.Sin(theta);
          float z = rXZ * Mathf.Cos(theta);

          vertices[index] = new Vector3(x, y, z);

          // UV chiếu thẳng từ trên xuống
          float u = x / (radius * 2f) + 0.5f;
          float v = z / (radius * 2f) + 0.5f;
          // The horizon row has rXZ = radius, so it maps to a UV circle of radius 0.5 touching the
          // texture edges; the zenith maps to (0.5, 0.5).
          uvs[index] = new Vector2(u, v);
          
          index++;
        }
      }

      int triIndex = 0;
      int verticesInRow = slices + 1;
      for (int i = 0; i < effectiveStacks; i++)
      {
        for (int j = 0; j < slices; j++)
        {
          int first = (i * verticesInRow) + j;
          int second = first + 1;
          int third = ((i + 1) * verticesInRow) + j;
          int fourth = third + 1;

          // Vòm là lồi, nhìn từ trong ra, cull back faces, invert triangle order!!!!!
          triangles[triIndex++] = first;
          triangles[triIndex++] = third;
          triangles[triIndex++] = second;

          triangles[triIndex++] = third;
          triangles[triIndex++] = fourth;
          triangles[triIndex++] = second;
        }
      }

      mesh.vertices = vertices;
      mesh.uv = uvs;
      mesh.triangles = triangles;

      mesh.RecalculateNormals();
      mesh.RecalculateBounds();

      return mesh;
    }

    
    // Equirectangular projection
    public static Mesh CreateSkySphere(int stacks, int slices, float radius)
    {
      // Full sphere of stacks + 1 rows from the top pole down. Example: stacks 16, slices 32 gives
      // 17 × 33 = 561 vertices.
      Mesh mesh = new Mesh();
      mesh.name = "DioramaSkySphere";

      int vertCount = (stacks + 1) * (slices + 1);
      Vector3[] vertices = new Vector3[vertCount];
      Vector2[] uvs = new Vector2[vertCount];
      int[] triangles = new int[stacks * slices * 6];

      int index = 0;

      for (int i = 0; i <= stacks; i++)
      {
        float phi = (Mathf.PI * i) / stacks;

        float y = radius * Mathf.Cos(phi);
        float rXZ = radius * Mathf.Sin(phi);

        // v runs 0 at the top pole to 1 at the bottom; the repeated column j = slices gets u = 1,
        // so the seam quad does not sample back across the texture.
        float v = (float)i / stacks; // texture coordinates

        for (int j = 0; j <= slices; j++)
        {
          float theta = (2 * Mathf.PI * j) / slices;

          float x = rXZ * Mathf.Sin(theta);
          float z = rXZ * Mathf.Cos(theta);

          vertices[index] = new Vector3(x, y, z);

          float u = (float)j / slices;

          uvs[index] = new Vector2(u, v);
          index++;
        }
      }

      int triIndex = 0;
      int verticesInRow = slices + 1;

      for (int i = 0; i < stacks; i++)
      {
        for (int j = 0; j < slices; j++)
        {
          int first = (i * verticesInRow) + j;
          int second = first + 1;
          int third = ((i + 1) * verticesInRow) + j;
          int fourth = third + 1;

          triangles[triIndex++] = first; // 1
          triangles[triIndex++] = third; // 3
          triangles[triIndex++] = second; // 2
          triangles[triIndex++] = third; // 3
          triangles[triIndex++] = fourth; // 4
          triangles[triIndex++] = second; // 2
        }
      }

      mesh.vertices = vertices;
      mesh.uv = uvs;
      mesh.triangles = triangles;

      mesh.RecalculateNormals();
      mesh.RecalculateBounds();

      return mesh;
    }

    /// <summary>
    /// Flat grid at y = 0 of xwidth × zwidth cells of size factor, from the origin toward +X and
    /// +Z, so not centred. UVs span 0..uvFactor per axis; xwidth and zwidth must be positive.
    /// </summary>
    public static Mesh CreatePlane(int xwidth, int zwidth, float factor, float uvFactor = 1f, bool renderDoubleSided = true)
    {
      Mesh mesh = new Mesh();
      mesh.name = "DioramaPlane";

      int vertCount = (xwidth + 1) * (zwidth + 1);
      // A double-sided plane holds a second vertex copy from vertCount, so back faces get their
      // own normals instead of averaging with the front to zero.
      int backOffset = renderDoubleSided ? vertCount : 0;
      Vector3[] vertices = new Vector3[vertCount + backOffset];
      Vector2[] uvs = new Vector2[vertCount + backOffset];

      float xUVFactor = uvFactor / xwidth;
      float zUVFactor = uvFactor / zwidth;
      int vertIndex = 0;

      // Generate grid mesh (từng x rồi đến từng dòng z)
      for (int x = 0; x <= xwidth; x++)
      {
        for (int z = 0; z <= zwidth; z++)
        {
          // Vertex (x, z) sits at x × (zwidth + 1) + z, the layout the corner indices assume; with
          // backOffset 0 both writes hit one slot.
          vertices[vertIndex] = vertices[vertIndex + backOffset] = new Vector3(x * factor, 0, z * factor);
          uvs[vertIndex] = uvs[vertIndex + backOffset] = new Vector2(x * xUVFactor, z * zUVFactor);
          ++vertIndex;
        }
      }

      // Create triangles, render mặt sau
      int triCount = renderDoubleSided ? 12 : 6;
      int[] triangles = new int[xwidth * zwidth * triCount];

      int index = 0;
      int rowLength = zwidth + 1;
      for (int x = 0; x < xwidth; x++)
      {
        for (int z = 0; z < zwidth; z++)
        {
          int corner00 = x * rowLength + z;
          int corner01 = x * rowLength + (z + 1);
          int corner10 = (x + 1) * rowLength + z;
          int corner11 = (x + 1) * rowLength + (z + 1);
          triangles[index++] = corner00;
          triangles[index++] = corner10;
          triangles[index++] = corner01;
          triangles[index++] = corner01;
          triangles[index++] = corner10;
          triangles[index++] = corner11;

          if (renderDoubleSided)
          {
            // Same corners on the copy with the last two swapped, reversing the winding so this
            // pair faces the other way.
            triangles[index++] = backOffset + corner00;
            triangles[index++] = backOffset + corner01;
            triangles[index++] = backOffset + corner10;
            triangles[index++] = backOffset + corner01;
            triangles[index++] = backOffset + corner11;
            triangles[index++] = backOffset + corner10;
          }
        }
      }

      mesh.vertices = vertices;
      mesh.uv = uvs;
      mesh.triangles = triangles;
      mesh.RecalculateNormals();
      mesh.RecalculateBounds();

      return mesh;
    }

    /// <summary>
    /// UV sphere of rings + 1 rows from the top pole, each with segments + 1 vertices ending at u =
    /// 1. Only bounds are recalculated, so the mesh has no normals.
    /// </summary>
    public static Mesh CreateSphere(float radius, float cutoff = 0.3333f, int rings = 24, int segments = 24)
    {
      Mesh mesh = new Mesh();
      mesh.name = "RegularSphere";

      int vcount = (segments + 1) * (rings + 1);
      Vector3[] vertices = new Vector3[vcount];
      Vector2[] uvs = new Vector2[vcount];

      int vertIndex = 0;

      // Create grids
      for (int i = 0; i <= rings; i++)
      {
        float ringT = i / (float)rings;
        float polar = ringT * Mathf.PI;

        for (int j = 0; j <= segments; j++)
        {
          float segmentT = j / (float)segments;
          float azimuth = segmentT * Mathf.PI * 2f;
          float x = Mathf.Sin(polar) * Mathf.Cos(azimuth);
          float y = Mathf.Cos(polar);
          float z = Mathf.Sin(polar) * Mathf.Sin(azimuth);
          Vector3 vector = new Vector3(x, y, z) * radius;
          vertices[vertIndex] = vector;

          // V là 1 - ringT: từ trên xuống dưới 1F -> 0F
          float uv_x = segmentT;
          float uv_y = 1f - ringT;

          // Cutoff UV calculation
          float v_cutoff;
          // Above the cutoff height fraction v spans 0..1; below, it clamps to 0. With cutoff
          // 0.3333 and 24 rings, ring 0 gets 1, ring 8 about 0.5, ring 16 and below about 0.
          // cutoff must stay below 1.
          if (uv_y < cutoff)
          {
            v_cutoff = 0;
          }
          else
          {
            v_cutoff = (uv_y - cutoff) / (1.0F - cutoff);
          }

          uvs[vertIndex] = new Vector2(uv_x, v_cutoff);

          ++vertIndex;
        }
      }

      int[] triangles = new int[segments * rings * 6];
      int triIndex = 0;

      // Create triangles
      for (int i = 0; i < rings; i++)
      {
        for (int j = 0; j < segments; j++)
        {
          int topLeft = i * (segments + 1) + j;
          int topRight = topLeft + 1;
          int bottomLeft = topLeft + (segments + 1);
          int bottomRight = bottomLeft + 1;
          triangles[triIndex++] = topLeft;
          triangles[triIndex++] = topRight;
          triangles[triIndex++] = bottomLeft;
          triangles[triIndex++] = topRight;
          triangles[triIndex++] = bottomRight;
          triangles[triIndex++] = bottomLeft;
        }
      }

      mesh.vertices = vertices;
      mesh.uv = uvs;
      mesh.triangles = triangles;

      mesh.RecalculateBounds();

      return mesh;
    }


    /// <summary>
    /// Same vertices and cutoff UVs as CreateSphere with the second and third corners of each
    /// triangle swapped, so the opposite side is the front face; it also sets no normals.
    /// </summary>
    public static Mesh CreateInvertedSphere(float radius, float cutoff = 0.3333f, int rings = 24, int segments = 24)
    {
      Mesh mesh = new Mesh();
      mesh.name = "InvertedSphere";

      int vcount = (segments + 1) * (rings + 1);
      Vector3[] vertices = new Vector3[vcount];
      Vector2[] uvs = new Vector2[vcount];

      int vertIndex = 0;

      // Create grids
      for (int i = 0; i <= rings; i++)
      {
        float ringT = i / (float)rings;
        float polar = ringT * Mathf.PI;

        for (int j = 0; j <= segments; j++)
        {
          float segmentT = j / (float)segments;
          float azimuth = segmentT * Mathf.PI * 2f;
          float x = Mathf.Sin(polar) * Mathf.Cos(azimuth);
          float y = Mathf.Cos(polar);
          float z = Mathf.Sin(polar) * Mathf.Sin(azimuth);
          Vector3 vector = new Vector3(x, y, z) * radius;
          vertices[vertIndex] = vector;

          // V là 1 - ringT: từ trên xuống dưới 1F -> 0F
          float uv_x = segmentT;
          float uv_y = 1f - ringT;

          // Cutoff UV calculation
          float v_cutoff;
          if (uv_y < cutoff)
          {
            v_cutoff = 0;
          }
          else
          {
            v_cutoff = (uv_y - cutoff) / (1.0F - cutoff);
          }

          uvs[vertIndex] = new Vector2(uv_x, v_cutoff);

          ++vertIndex;
        }
      }

      int[] triangles = new int[segments * rings * 6];
      int triIndex = 0;

      // Create triangles
      for (int i = 0; i < rings; i++)
      {
        for (int j = 0; j < segments; j++)
        {
          int topLeft = i * (segments + 1) + j;
          int topRight = topLeft + 1;
          int bottomLeft = topLeft + (segments + 1);
          int bottomRight = bottomLeft + 1;
          triangles[triIndex++] = topLeft;
          triangles[triIndex++] = bottomLeft;
          triangles[triIndex++] = topRight;
          triangles[triIndex++] = topRight;
          triangles[triIndex++] = bottomLeft;
          triangles[triIndex++] = bottomRight;
        }
      }

      mesh.vertices = vertices;
      mesh.uv = uvs;
      mesh.triangles = triangles;

      mesh.RecalculateBounds();

      return mesh;
    }

    /// <summary>
    /// Builds the flat water disc: at 101.25 degrees the ocean sphere's circle has radius about
    /// 0.981 × radius at height about -0.195 × radius, filled with 19 concentric rows of 65
    /// vertices. The outer row is lowered by 2 percent of radius to meet the first row of
    /// CreateOceanCupMesh.
    /// </summary>
    public static Mesh CreateOceanSurfaceMesh(string name, float radius)
    {
      Mesh mesh = new Mesh();
      mesh.name = name;

      // Hạ thấp vòng ngoài cùng một chút để che khe hở
      float depthOffset = -radius * 0.02f;

      var vertices = new List<Vector3>();
      var uvs = new List<Vector2>();
      var triangles = new List<int>();

      // Calculate Radius and Height depends on surfaceRings
      float theta = Mathf.PI * surfaceRings / totalRings;
      float surfaceRadius = radius * Mathf.Sin(theta);
      float surfaceHeight = radius * Mathf.Cos(theta);

      // Upper Dome
      for (int i = 0; i <= surfaceRings; i++)
      {
        // Circle small radius in the Y axis
        float layerRadius = surfaceRadius * ((float)i / surfaceRings);

        // On the bottom ring, lower by a small amount to cover up gaps
        float yOverride = (i == surfaceRings) ? depthOffset : 0f;

        // a circle on the X Z plane

        for (int j = 0; j <= segments; j++)
        {
          // Row radii grow linearly from 0, so row 0 is 65 copies of the centre and one triangle
          // per quad in the first strip is degenerate.
          float phi = (float)j / segments;

          float x = layerRadius * Mathf.Sin(phi * 2 * Mathf.PI);
          float z = layerRadius * Mathf.Cos(phi * 2 * Mathf.PI);

          Vector3 vertex = new Vector3(x, surfaceHeight + yOverride, z);
          vertices.Add(vertex);

          // map UVs to triangles 
          float u = (x / (radius * 2f)) + 0.5f;
          float v = (z / (radius * 2f)) + 0.5f;
          // Dividing by the sphere diameter keeps the cup's UV scale, so textures line up across
          // the rim; the disc spans about 0.01 to 0.99.
          Vector2 uv = new Vector2(u, v);
          uvs.Add(uv);
        }
      }

      // Upper Dome Triangles
      for (int i = 0; i < surfaceRings; i++)
      {
        // Index theo hàng
        int currentRowStart = i * (segments + 1);

        for (int j = 0; j < segments; j++)
        {
          int topLeft = currentRowStart + j;
          int topRight = currentRowStart + j + 1;
          int bottomLeft = currentRowStart + segments + 1 + j;
          int bottomRight = currentRowStart + segments + 1 + j + 1;

          // With Unity's clockwise front faces this order makes the disc face +Y.
          triangles.Add(topLeft);
          triangles.Add(bottomLeft);
          triangles.Add(topRight);

          triangles.Add(topRight);
          triangles.Add(bottomLeft);
          triangles.Add(bottomRight);
        }
      }

      mesh.vertices = vertices.ToArray();
      mesh.triangles = triangles.ToArray();
      mesh.SetUVs(0, uvs);
      mesh.RecalculateNormals();

      return mesh;
    }
    /// <summary>
    /// Builds the bowl below the surface: a rim row matching the disc's lowered outer row, then
    /// sphere rows 20 to 32 down to the bottom pole, 14 rows in all.
    /// </summary>
    public static Mesh CreateOceanCupMesh(string name, float radius)
    {
      Mesh mesh = new Mesh();
      mesh.name = name;

      // Hạ thấp vòng đầu tiên một chút để che khe hở
      float depthOffset = -radius * 0.02f;

      var vertices = new List<Vector3>();
      var uvs = new List<Vector2>();
      var triangles = new List<int>();

      // Calculate Radius and Height depends on surfaceRings
      float theta = Mathf.PI * surfaceRings / totalRings;
      float surfaceRadius = radius * Mathf.Sin(theta);
      float surfaceHeight = radius * Mathf.Cos(theta);

      // Vòng mở đầu của lòng đại dương


      for (int j = 0; j <= segments; j++)
      {
        float phi = (float)j / segments;

        float x = surfaceRadius * Mathf.Sin(phi * 2 * Mathf.PI);
        float z = surfaceRadius * Mathf.Cos(phi * 2 * Mathf.PI);

        Vector3 vertex = new Vector3(x, surfaceHeight + depthOffset, z);
        vertices.Add(vertex);

        // map UVs to triangles 
        float u = (x / (radius * 2f)) + 0.5f;
        float v = (z / (radius * 2f)) + 0.5f;
        Vector2 uv = new Vector2(u, v);
        uvs.Add(uv);
      }

      // Ring 19 is never built, so the first strip runs from the rim to ring 20 at 112.5 degrees;
      // ring 32 is the pole, where every vertex coincides.
      int offset = 2 + surfaceRings;

      for (int i = offset; i <= totalRings; i++)
      {
        float theta2 = Mathf.PI * i / totalRings;
        float layerHeight = radius * Mathf.Cos(theta2);
        float layerRadius = radius * Mathf.Sin(theta2);

        // a circle on the X Z plane
        for (int j = 0; j <= segments; j++)
        {
          float phi = (float)j / segments;

          float x = layerRadius * Mathf.Sin(phi * 2 * Mathf.PI);
          float z = layerRadius * Mathf.Cos(phi * 2 * Mathf.PI);

          Vector3 vertex = new Vector3(x, layerHeight, z);
          vertices.Add(vertex);

          // map UVs to triangles 
          float u = (x / (radius * 2f)) + 0.5f;
          float v = (z / (radius * 2f)) + 0.5f;
          Vector2 uv = new Vector2(u, v);
          uvs.Add(uv);
        }
      }

      // Cup Triangles
      int stripCount = totalRings - surfaceRings - 1;
      // 13 strips join the 14 rows; if offset changes without this count, strips would index past
      // the last row or leave it unjoined.
      for (int i = 0; i < stripCount; i++)
      {
        // Index theo hàng
        int currentRowStart = i * (segments + 1);

        for (int j = 0; j < segments; j++)
        {
          int topLeft = currentRowStart + j;
          int topRight = currentRowStart + j + 1;
          int bottomLeft = currentRowStart + segments + 1 + j;
          int bottomRight = currentRowStart + segments + 1 + j + 1;

          triangles.Add(topLeft);
          triangles.Add(bottomLeft);
          triangles.Add(topRight);

          triangles.Add(topRight);
          triangles.Add(bottomLeft);
          triangles.Add(bottomRight);
        }
      }

      mesh.vertices = vertices.ToArray();
      mesh.triangles = triangles.ToArray();
      mesh.uv = uvs.ToArray();
      mesh.RecalculateNormals();

      return mesh;
    }
  }
}
