/*
 * Turns a 2D polygon outline into a flat, upward-facing floor mesh that can be drawn. GenerateSize
 * finds the outline's bounding box, and Generate uses it to scale texture coordinates. Generate
 * then splits the outline into triangle indices and builds one vertex per outline point. Finally
 * it fills the buffer, declaration and count fields inherited from Geometry.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamePrototype;

namespace GameEngine.Helpers {
/// <summary>
/// A geometry subclass that tesselates a polygon into triangles
/// </summary>
public class TesselatedPolygonNormals : Geometry, IDisposable {
	private TesselatedPolygonNormals()
		: base() {
	}

	~TesselatedPolygonNormals() {
		Dispose();
	}

	/// <summary>
	/// Computers the bounds of a list of a polygons points
	/// </summary>
	/// <param name="points">The points in a polygons</param>
	/// <returns>x,y,width,height as a vector4</returns>
	private static Vector4 GenerateSize(List<Vector2> points) {
		float minX = float.MaxValue, maxY = float.MinValue;
		float minY = float.MaxValue, maxX = float.MinValue;
		foreach (Vector2 point in points) {
			minX = MathHelper.Min(minX,point.X);
			maxX = MathHelper.Max(maxX,point.X);
			minY = MathHelper.Min(minY,point.Y);
			maxY = MathHelper.Max(maxY,point.Y);
		}
		return new Vector4(minX,minY,maxX-minX,maxY-minY);
	}

	/// <summary>
	/// Generates a TesselatedPolygonNormals object
	/// </summary>
	/// <param name="device">Graphics Device</param>
	/// <param name="points">Points forming a polygon</param>
	/// <param name="texOffset">Texture Offset</param>
	/// <param name="texSize">Texture size</param>
	/// <param name="color">Floor color by fixed function pipeline</param>
	/// <returns>A TesselatedPolygonNormals object</returns>
	public static TesselatedPolygonNormals Generate(GraphicsDevice device, List<Vector2> points, Vector3 offset, Vector2 texOffset, Vector2 texSize, Vector4 color) {
		Vector4 polygonMeasurements = GenerateSize(points);
		Vector2 boundMin = new Vector2(polygonMeasurements.X, polygonMeasurements.Y);
		// A zero texSize stretches one texture copy across the bounding box and ignores texOffset.
		// For example, points spanning (2,3)–(6,5) give texSize (4,2), so the vertex at (6,5) gets
		// UV (1,1).
		if (texSize == Vector2.Zero) {
			texSize = new Vector2(polygonMeasurements.Z, polygonMeasurements.W);
			texOffset = Vector2.Zero;
		}
		Color colorHelper = new Color(color);
		TesselatedPolygonNormals result = new TesselatedPolygonNormals();

		//triangulate
		List<int> indices = new List<int>();
		// Process fills indices with three entries per triangle; the vertex buffer below keeps the
		// outline's point order so these indices stay valid.
		Triangulator2Dflipcode.Process(points, indices);
		result.indices = new IndexBuffer(device, typeof(int), indices.Count, BufferUsage.WriteOnly);
		result.indices.SetData<int>(indices.ToArray());

		// create vertex array
		result.buffer = new VertexBuffer(device, typeof(VertexPositionNormalTexture), points.Count, BufferUsage.WriteOnly);
		VertexPositionNormalTexture[] data = new VertexPositionNormalTexture[points.Count];
		for (int i = 0; i < points.Count; ++i) {
			// Outline X/Y map to world X/Z at height 0 plus offset, with a straight-up normal.
			// With texSize (2,2) and texOffset (1,0), the point (4,3) on bounds starting at (2,3)
			// gets UV ((2,0)+(1,0))/2 = (1.5,0), so the texture repeats.
			data[i] = new VertexPositionNormalTexture(
                new Vector3(points[i].X, 0.0f, points[i].Y) + offset,
                Vector3.UnitY,
				(points[i]-boundMin+texOffset)/texSize
			);
		}
		result.buffer.SetData<VertexPositionNormalTexture>(data);

		result.decl = new VertexDeclaration(VertexPositionNormalTexture.VertexElements);

		result.vertexCount = points.Count;
		// Three indices make one triangle in a list.
		result.primitiveCount = indices.Count / 3;
		result.primitiveType = PrimitiveType.TriangleList;
		return result;
	}
}

} /* namespace GameEngine.Helpers */
