using System.Collections.Generic;
using System.Xml;
using System;
using GameEngine.Cameras;
using GameEngine.Helpers;
using GameEngine.Xml;
using GamePrototype;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace GameTests
{
    public class EngineClassesTests
    {
        [Fact]
        public void TriangulatorCutsAConcaveOutlineInEitherWinding()
        {
            // An L-shaped wall outline: 6 points, 4 triangles, whose areas add up to the outline's.
            List<Vector2> outline = new List<Vector2> {
                new Vector2(0, 0), new Vector2(0, 100), new Vector2(25, 100),
                new Vector2(25, 25), new Vector2(100, 25), new Vector2(100, 0) };
            for (int pass = 0; pass < 2; pass++)
            {
                List<int> indices = new List<int>();
                Assert.True(Triangulator2Dflipcode.Process(outline, indices));
                Assert.Equal(12, indices.Count);
                float area = 0;
                for (int i = 0; i < indices.Count; i += 3)
                {
                    Vector2 a = outline[indices[i]], b = outline[indices[i + 1]], c = outline[indices[i + 2]];
                    area += System.Math.Abs((b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X)) / 2;
                }
                Assert.Equal(100 * 25 + 25 * 75, area, 2);
                outline.Reverse();
            }
            Assert.False(Triangulator2Dflipcode.Process(new List<Vector2> { Vector2.Zero, Vector2.One }, new List<int>()));
        }

        [Fact]
        public void OrientedBoxGivesTheEnclosingAxisAlignedSizeAndPlaneSide()
        {
            OrientedBoundingBox box = new OrientedBoundingBox { Center = new Vector3(10, 0, 0), Extent = new Vector3(2, 1, 0) };
            Assert.Equal(new Vector3(2, 1, 0), box.MaxAAExtent());
            box.Rotation = Matrix.CreateRotationZ(MathHelper.PiOver2);
            Vector3 rotated = box.MaxAAExtent();
            Assert.Equal(1, rotated.X, 4);
            Assert.Equal(2, rotated.Y, 4);
            // The plane x = 5 facing +X has the box in front, facing -X behind it.
            Assert.True(box.Intersects(new Plane(Vector3.UnitX, -5)) > 0);
            Assert.True(box.Intersects(new Plane(-Vector3.UnitX, 5)) < 0);
        }

        [Fact]
        public void XmlHelperReadsWhatItWritesAndTileInfoTakesTheCameraOffset()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<TileInfoNode Name=\"info\" CameraOffset=\"0 300.5 -120\"><Point>-250 1e2</Point></TileInfoNode>");
            XmlElement element = doc.DocumentElement;
            Assert.Equal(new Vector2(-250, 100), XmlHelper.ParseVector2(element.FirstChild));
            TileInfoNode info = new TileInfoNode("info");
            info.SetFromXml(element);
            Assert.Equal(new Vector3(0, 300.5f, -120), info.CameraOffset);

            XmlHelper.SetAttribute(element, "Rotation", new Quaternion(0.1f, 0.2f, 0.3f, 0.9f));
            Assert.Equal(new Quaternion(0.1f, 0.2f, 0.3f, 0.9f), XmlHelper.ParseQuaternion(element.Attributes["Rotation"]));
            Assert.Equal(new Vector2(3.25f, -4), XmlHelper.ParseVector2(XmlHelper.CreateElement("Point", new Vector2(3.25f, -4), doc)));
            element.SetAttribute("Color", "1 2 3");
            Assert.Throws<System.FormatException>(() => XmlHelper.ParseVector4(element.Attributes["Color"]));
        }

        [Fact]
        public void ChaseCameraSpringsBehindTheChasedObjectAndRenewsItsFrustum()
        {
            Viewport viewport = new Viewport(0, 0, 640, 480);
            ChaseCamera camera = new ChaseCamera(MathHelper.PiOver2, Vector3.Zero, Vector3.Zero, Vector3.Up, viewport, 1, 2000, Vector3.Zero, Vector3.UnitX);
            camera.DesiredPositionOffset = new Vector3(0, 260, 100);
            camera.Stiffness = 3000;
            camera.Reset();
            // Facing +X, "behind" is -X.
            Assert.Equal(new Vector3(-100, 260, 0), camera.Position);
            Assert.Equal(ContainmentType.Contains, camera.Frustrum.Contains(Vector3.Zero));

            camera.ChasePosition = new Vector3(400, 0, 0);
            GameTime step = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));
            camera.UpdateCamera(step);
            float first = camera.Position.X;
            Assert.InRange(first, -99.9f, 300);
            for (int i = 0; i < 600; i++)
                camera.UpdateCamera(step);
            Assert.Equal(300, camera.Position.X, 1);
            Assert.Equal(ContainmentType.Contains, camera.Frustrum.Contains(new Vector3(400, 0, 0)));
            Assert.Equal(640f / 480f, camera.Projection.M22 / camera.Projection.M11, 3);
        }
    }
}
