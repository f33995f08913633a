/*
 * Builds vertical wall quads along every edge of a closed 2D outline, from height 0 up to a given
 * height, as a drawable Geometry. Each edge runs from point i to point (i+1) mod n, so the last
 * edge closes the loop. Texture U follows the distance walked around the outline, so a tiled
 * texture runs on across corners. The vertex and index arrays are filled in one pass, then copied
 * into the inherited buffer fields.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameEngine.Helpers {
/// <summary>
/// Generates a wall based on a polygon space
/// </summary>
public class PolygonWallNormals : Geometry {
	private PolygonWallNormals()
		: base() {
	}

	~PolygonWallNormals() {
		Dispose();
	}

	/// <summary>
	/// Generates a solid wall
	/// </summary>
	/// <param name="device">GraphicsDevice</param>
	/// <param name="points">Points forming the corners of a polygon</param>
	/// <param name="texOffset">Texture Offset</param>
	/// <param name="texSize">Texture size</param>
	/// <param name="color">Color of the wall by fixed function pipleline</param>
	/// <returns>A Geometry object that can be rendered</returns>
	public static PolygonWallNormals Generate(GraphicsDevice device, List<Vector2> points, float height, Vector2 texOffset, Vector2 texSize, Vector4 color) {
		PolygonWallNormals result = new PolygonWallNormals();
		Color colorH = new Color(color);
		// Each edge owns four vertices and six indices (two triangles), so no vertex is shared
		// between neighbouring walls.
		VertexPositionNormalTexture[] verts = new VertexPositionNormalTexture[points.Count * 4];
		int[] indices = new int[points.Count*6];
		// Distance walked around the outline so far, starting at texOffset.X, so each edge's U
		// begins where the previous edge's ended.
		float runningDistance = texOffset.X;
		for (int i = 0; i < points.Count; ++i) {
			int next = (i+1) % points.Count;
			Vector3 pt = new Vector3(points[i].X, height, points[i].Y);
			Vector3 ptb = new Vector3(points[i].X, 0, points[i].Y);
			Vector3 ptn = new Vector3(points[next].X, height, points[next].Y);
			Vector3 ptnb = new Vector3(points[next].X, 0, points[next].Y);
			// A zero texSize gives every edge the full 0–1 texture by itself. Otherwise, for a 2×2
			// square with texSize (4,4), height 2 and no offset: edge 0 spans U 0–0.5, edge 1
			// spans U 0.5–1, and V runs from 0 at the top to 0.5 at the bottom.
			Vector2 uv0 = texSize != Vector2.Zero ? new Vector2(runningDistance/texSize.X, texOffset.Y / texSize.Y) : new Vector2(0,0);
			Vector2 uv2 = texSize != Vector2.Zero ? new Vector2(runningDistance/texSize.X, (height+texOffset.Y) / texSize.Y) : new Vector2(0,1);
			// Advancing here, between the start-of-edge and end-of-edge UVs, is what lets the end
			// UVs use the edge's length.
			runningDistance += Vector2.Distance(points[i],points[next]);
			Vector2 uv1 = texSize != Vector2.Zero ? new Vector2(runningDistance/texSize.X, texOffset.Y / texSize.Y) : new Vector2(1,0);
			Vector2 uv3 = texSize != Vector2.Zero ? new Vector2(runningDistance/texSize.X, (height+texOffset.Y) / texSize.Y) : new Vector2(1,1);
			uint baseIndex = (uint)i*4;
			int iBaseIndex = i*4;
			// One normal, taken from the edge direction with Y set to 0, is shared by all four
			// corners, so each wall face is lit flat.
			Vector2 positivePerp = Util.GetPerpendicular(points[next]-points[i]);
			Vector3 normal = new Vector3(positivePerp.X, 0, positivePerp.Y);
			// Corner order: 0 top at i, 1 top at next, 2 bottom at next, 3 bottom at i.
			verts[baseIndex + 0] = new VertexPositionNormalTexture(pt, normal, uv0);
			verts[baseIndex + 1] = new VertexPositionNormalTexture(ptn, normal, uv1);
			verts[baseIndex + 2] = new VertexPositionNormalTexture(ptnb, normal, uv3);
			verts[baseIndex + 3] = new VertexPositionNormalTexture(ptb, normal, uv2);
			int iBaseIndices = i*6;
			// The quad is split along the diagonal from corner 1 to corner 3 into triangles
			// (0,1,3) and (1,2,3).
			indices[iBaseIndices + 0] = iBaseIndex + 0;
			indices[iBaseIndices + 1] = iBaseIndex + 1;
			indices[iBaseIndices + 2] = iBaseIndex + 3;
			indices[iBaseIndices + 3] = iBaseIndex + 1;
			indices[iBaseIndices + 4] = iBaseIndex + 2;
			indices[iBaseIndices + 5] = iBaseIndex + 3;
		}

		// Create vertexs / float normals
		result.buffer = new VertexBuffer(device, typeof(VertexPositionNormalTexture), verts.Length, BufferUsage.WriteOnly);
		result.buffer.SetData<VertexPositionNormalTexture>(verts);

		// Create indices
		result.indices = new IndexBuffer(device, typeof(int), indices.Length, BufferUsage.WriteOnly);
		result.indices.SetData<int>(indices);

		result.decl = new VertexDeclaration(VertexPositionNormalTexture.VertexElements);
		// Two triangles per edge give the primitive count.
		result.vertexCount = result.primitiveCount = points.Count * 2;
		result.primitiveType = PrimitiveType.TriangleList;

		return result;
	}
}
} /* namespace GameEngine.Helpers */
