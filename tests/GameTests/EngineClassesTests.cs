/*
 * Checks engine classes on their own with xUnit; each test builds its objects directly and asserts
 * numbers that can be worked out by hand. The two triangulator tests share the static L outline
 * and the Area helper, and each copies the outline before reversing it, so both windings are tried
 * without changing the shared array. Only the animation test needs a running game: it loads a
 * built model through GameHarness, which the using block disposes. The culture test switches the
 * thread's culture and restores it in a finally block, and both it and the binary test write files
 * into the working folder.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml;
using System;
using BinarySerialization;
using GameEngine;
using GameEngine.LevelGeneration;
using GameEngine.Physics;
using GameEngine.Animation;
using GameEngine.Cameras;
using GameEngine.Helpers;
using GameEngine.Xml;
using GamePrototype;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// The tests keep no instance state; the shared LOutline array is only read, through a list
    /// copy or a clone, so its order is the same for every test.
    /// </summary>
    public class EngineClassesTests
    {
        /// <summary>
        /// An L-shaped wall outline, 100 across with arms 25 wide: 6 points, a reflex corner at (25, 25).
        /// </summary>
        private static readonly Vector2[] LOutline = {
            new Vector2(0, 0), new Vector2(0, 100), new Vector2(25, 100),
            new Vector2(25, 25), new Vector2(100, 25), new Vector2(100, 0) };

        /// <summary>
        /// The summed areas of the triangles the indices cut from the outline.
        /// </summary>
        private static float Area(IList<Vector2> outline, IList<int> indices)
        {
            float area = 0;
            // Steps through whole triples, so the index count must be a multiple of three.
            for (int i = 0; i < indices.Count; i += 3)
            {
                Vector2 a = outline[indices[i]], b = outline[indices[i + 1]], c = outline[indices[i + 2]];
                // The cross product of edges a→b and a→c is twice the signed area, and its size
                // makes winding irrelevant; for (0,0), (0,100), (25,100) it is 0·100 − 100·25 =
                // −2500, giving 1250.
                area += Math.Abs((b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X)) / 2;
            }
            return area;
        }

        [Fact]
        public void TriangulatorCutsAConcaveOutlineInEitherWinding()
        {
            // The L outline: 4 triangles, whose areas add up to the outline's.
            List<Vector2> outline = new List<Vector2>(LOutline);
            for (int pass = 0; pass < 2; pass++)
            {
                List<int> indices = new List<int>();
                Assert.True(Triangulator2Dflipcode.Process(outline, indices));
                // Six points cut into 6 − 2 = 4 triangles, three indices each.
                Assert.Equal(12, indices.Count);
                // The L is a 25 × 100 upright arm plus a 75 × 25 foot, 4375 in all; a triangle
                // spilling outside the outline or overlapping another would generally move the
                // summed total off that.
                Assert.Equal(100 * 25 + 25 * 75, Area(outline, indices), 2);
                outline.Reverse();
            }
            // Two points enclose nothing, and Process must say so by returning false.
            Assert.False(Triangulator2Dflipcode.Process(new List<Vector2> { Vector2.Zero, Vector2.One }, new List<int>()));
        }

        [Fact]
        public void OrientedBoxGivesTheEnclosingAxisAlignedSizeAndPlaneSide()
        {
            OrientedBoundingBox box = new OrientedBoundingBox { Center = new Vector3(10, 0, 0), Extent = new Vector3(2, 1, 0) };
            Assert.Equal(new Vector3(2, 1, 0), box.MaxAAExtent());
            box.Rotation = Matrix.CreateRotationZ(MathHelper.PiOver2);
            // A quarter turn about Z swaps the X and Y extents to (1, 2); the checks allow 4
            // decimals because the float cosine of the turn is not exactly zero. The box now spans
            // x 9 to 11.
            Vector3 rotated = box.MaxAAExtent();
            Assert.Equal(1, rotated.X, 4);
            Assert.Equal(2, rotated.Y, 4);
            // The plane x = 5 facing +X has the box in front, facing -X behind it.
            Assert.True(box.Intersects(new Plane(Vector3.UnitX, -5)) > 0);
            // Negating both the normal and the distance names the same plane x = 5 from its other
            // side, so only the sign may change.
            Assert.True(box.Intersects(new Plane(-Vector3.UnitX, 5)) < 0);
        }

        [Fact]
        public void XmlHelperReadsWhatItWritesAndTileInfoTakesTheCameraOffset()
        {
            XmlDocument doc = new XmlDocument();
            // The Point text uses exponent notation, so 1e2 must read as 100; CameraOffset holds
            // three space-separated numbers.
            doc.LoadXml("<TileInfoNode Name=\"info\" CameraOffset=\"0 300.5 -120\"><Point>-250 1e2</Point></TileInfoNode>");
            XmlElement element = doc.DocumentElement;
            Assert.Equal(new Vector2(-250, 100), XmlHelper.ParseVector2(element.FirstChild));
            TileInfoNode info = new TileInfoNode("info");
            info.SetFromXml(element);
            Assert.Equal(new Vector3(0, 300.5f, -120), info.CameraOffset);

            XmlHelper.SetAttribute(element, "Rotation", new Quaternion(0.1f, 0.2f, 0.3f, 0.9f));
            // Exact equality: the written text must read back to the very same floats.
            Assert.Equal(new Quaternion(0.1f, 0.2f, 0.3f, 0.9f), XmlHelper.ParseQuaternion(element.Attributes["Rotation"]));
            Assert.Equal(new Vector2(3.25f, -4), XmlHelper.ParseVector2(XmlHelper.CreateElement("Point", new Vector2(3.25f, -4), doc)));
            element.SetAttribute("Color", "1 2 3");
            // Three numbers for a four-part vector must throw rather than leave a part unset.
            Assert.Throws<System.FormatException>(() => XmlHelper.ParseVector4(element.Attributes["Color"]));
        }

        [Fact]
        public void ChaseCameraSpringsBehindTheChasedObjectAndRenewsItsFrustum()
        {
            Viewport viewport = new Viewport(0, 0, 640, 480);
            ChaseCamera camera = new ChaseCamera(MathHelper.PiOver2, Vector3.Zero, Vector3.Zero, Vector3.Up, viewport, 1, 2000, Vector3.Zero, Vector3.UnitX);
            camera.DesiredPositionOffset = new Vector3(0, 260, 100);
            camera.Stiffness = 3000;
            // Reset moves the camera straight to its desired spot with no spring step, so the
            // position is exact: (0,0,0) − 100·(1,0,0) + 260·(0,1,0) = (−100, 260, 0).
            camera.Reset();
            // Facing +X, "behind" is -X.
            Assert.Equal(new Vector3(-100, 260, 0), camera.Position);
            Assert.Equal(ContainmentType.Contains, camera.Frustrum.Contains(Vector3.Zero));

            // Moving the chased point to x = 400 moves the desired spot to x = 300.
            camera.ChasePosition = new Vector3(400, 0, 0);
            GameTime step = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));
            camera.UpdateCamera(step);
            float first = camera.Position.X;
            // After one step the camera must have moved at least 0.1 toward the target and not
            // past it.
            Assert.InRange(first, -99.9f, 300);
            // Six hundred more steps are ten simulated seconds, enough for the stiff spring to
            // settle on x = 300 to one decimal place.
            for (int i = 0; i < 600; i++)
                camera.UpdateCamera(step);
            Assert.Equal(300, camera.Position.X, 1);
            Assert.Equal(ContainmentType.Contains, camera.Frustrum.Contains(new Vector3(400, 0, 0)));
            // A perspective projection has M22 = yScale and M11 = yScale / aspect, so their ratio
            // is the viewport's aspect, 640/480 ≈ 1.333.
            Assert.Equal(640f / 480f, camera.Projection.M22 / camera.Projection.M11, 3);
        }
        [Fact]
        public void TriangulatorEndsOnAConvexOutlineAndClipsNoReflexCorner()
        {
            // A regular hexagon: every corner is over ninety degrees, 4 triangles.
            Vector2[] hexagon = Enumerable.Range(0, 6).Select(i => new Vector2((float)Math.Cos(i * Math.PI / 3), (float)Math.Sin(i * Math.PI / 3)) * 10).ToArray();
            // Running on a task with a 5-second wait turns a triangulation that never ends into a
            // failed assertion instead of a stalled run.
            Task<int[]> run = Task.Run(() => Triangulator2D.Triangulate(hexagon));
            Assert.True(run.Wait(5000));
            Assert.Equal(12, run.Result.Length);
            // The L outline again: triangles over its reflex corner would add area outside it.
            Vector2[] outline = (Vector2[])LOutline.Clone();
            for (int pass = 0; pass < 2; pass++)
            {
                Assert.Equal(100 * 25 + 25 * 75, Area(outline, Triangulator2D.Triangulate(outline)), 2);
                Array.Reverse(outline);
            }
        }

        [Fact]
        public void AnimationPlayerPlacesTheSkinRootAndShowsBoneManipulatorsOnAnyModel()
        {
            using (GameHarness h = new GameHarness())
            {
                Model model = h.Game.Content.Load<Model>(@"models\weapons\weapon_m4_x");
                Matrix pose = Matrix.CreateTranslation(5, 6, 7);
                // A skin of one bone, the skeleton's root, which is model bone 1.
                AnimationData skin = new AnimationData { Skinned = true, BindPoses = new[] { pose }, InverseBindPoses = new[] { Matrix.Identity },
                    SkeletonHierarchy = new[] { -1 }, ModelBoneToSkinMap = model.Bones.Select(b => b.Index == 1 ? 0 : -1).ToArray() };
                // Only model bone 1 maps to skin bone 0; every other bone maps to −1, outside the
                // skin.
                AnimationPlayer skinned = new AnimationPlayer(skin, model);
                skinned.Update(TimeSpan.Zero, true);
                Assert.Equal(pose, skinned.WorldTransforms[1]);
                // With the inverse bind pose the identity, the skin transform equals the pose
                // whichever order the two are multiplied in.
                Assert.Equal(pose, skinned.SkinTransforms[0]);
                // Without a skin a manipulator names a model bone; added or changed while paused, it shows at the next update.
                AnimationPlayer plain = new AnimationPlayer(new AnimationData(), model) { Pause = true };
                string bone = model.Bones[0].Name;
                plain.BoneManipulators.Add(new BoneManipulator(bone, pose, true));
                plain.Update(TimeSpan.Zero, true);
                Assert.Equal(pose, plain.WorldTransforms[0]);
                // Replacing the list entry, not altering the old manipulator, must also reach the
                // next paused update.
                plain.BoneManipulators[0] = new BoneManipulator(bone, Matrix.Identity, true);
                plain.Update(TimeSpan.Zero, true);
                Assert.Equal(Matrix.Identity, plain.WorldTransforms[0]);
            }
        }

        [Fact]
        public void ForestFindsAPathOnlyWhenEveryPartOfItIsThere()
        {
            ForestHandler forest = new ForestHandler();
            SceneNode a = new SceneNode("a"), d = new SceneNode("d");
            a.ChildNodes.Add(d);
            forest.AddRoot(a);
            forest.AddRoot(new SceneNode("c"));
            SceneNode found;
            // A path is dot-separated names from a root downward: a, then its child d.
            Assert.True(forest.ContainsNode("a.d", out found));
            Assert.Same(d, found);
            // "b" is gone, so "b.c" is not the root "c".
            Assert.False(forest.ContainsNode("b.c", out found));
            // A failed lookup leaves the out value null.
            Assert.Null(found);
        }

        [Fact]
        public void PolygonTellsInsideFromOutsideAcrossASlantedEdge()
        {
            PolygonNode triangle = new PolygonNode("triangle");
            Vector2[] points = { Vector2.Zero, new Vector2(10, 0), new Vector2(0, 10) };
            for (int pass = 0; pass < 2; pass++)
            {
                triangle.SetPoints(points);
                // The slanted edge is x + y = 10: (2, 2) sums to 4, inside.
                Assert.True(triangle.ContainsPoint(new Vector2(2, 2)));
                // (6, 6) sums to 12, outside, yet lies within the 10 × 10 bounding box, so a box
                // test alone would accept it.
                Assert.False(triangle.ContainsPoint(new Vector2(6, 6)));
                Array.Reverse(points);
            }
        }

        [Fact]
        public void VerletGravityAndPushesActForOneStepEach()
        {
            VerletSystem system = new VerletSystem(10, 0, 100);
            system.AddParticle("p", 50, 50, 50);
            // Gravity moves it 0.1 in a step of 0.1 s, which the next step carries on, plus 0.1 more.
            system.Update(0.1f);
            system.Update(0.1f);
            // The height goes 50 → 49.9 → 49.7, matching 10 × 0.1 × 0.1 = 0.1 of gravity per step.
            Assert.Equal(49.7f, system.Verlets["p"].Position.Y, 3);
            // A push of 100 moves it 1 in the next step, and the step after carries that 1 on.
            system.HitIt(Vector3.UnitX, 100, 100, 1);
            system.Update(0.1f);
            system.Update(0.1f);
            // X goes 50 → 51 → 52; a push still acting in the second step would add another 1 and
            // give 53.
            Assert.Equal(52f, system.Verlets["p"].Position.X, 3);
        }

        [Fact]
        public void GridSnapsToItsLinesWhenItHasAnOddNumberOfThem()
        {
            // Five columns 4 apart, centred: x = -10, -6, -2, 2, 6; four rows: y = -8, -4, 0, 4.
            Grid grid = new Grid(5, 4, 4, Color.White);
            // 2.9 is 0.9 from column 2 but 3.1 from 6, and 1.5 is nearer row 0 than row 4, giving
            // (2, 0).
            Assert.Equal(new Vector2(2, 0), grid.Snap(new Vector2(2.9f, 1.5f)));
            // −9.5 is 0.5 from column −10, and −5.9 is 1.9 from row −4 but 2.1 from row −8.
            Assert.Equal(new Vector2(-10, -4), grid.Snap(new Vector2(-9.5f, -5.9f)));
        }

        [Fact]
        public void ALevelGrowsAroundABaseTileLeftOfItsCentre()
        {
            LevelGenerator generator = new LevelGenerator(10, 2);
            LevelTile start = new LevelTile(-1, 0) { TopEdge = EdgeState.Edge, RightEdge = EdgeState.Blocked, BottomEdge = EdgeState.Blocked, LeftEdge = EdgeState.Blocked };
            generator.ConstructLevel(10, 2, new List<LevelTile> { start });
            // The tile array is indexed by coordinate plus 12, so tile (−1, −1) sits at [11, 11];
            // growing up from the start's top edge means smaller Y.
            LevelTile above = generator.LevelTiles[12 - 1, 12 - 1];
            Assert.NotNull(above);
            Assert.Equal(-1, above.X);
            Assert.Equal(-1, above.Y);
            Assert.Contains(above, generator.CreatedTiles);
        }

        [Fact]
        public void SavedNodesReadTheSameUnderAnyCultureAndFromAnIncludedFile()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // Saved where numbers have a decimal comma, and a spawn point saved where they have a point.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                XmlDocument doc = new XmlDocument();
                XmlElement element = doc.CreateElement("PointLightNode");
                new PointLightNode("light") { LightRadius = 2.5f, LightIntensity = 0.75f }.PopulateXml(element, doc);
                XmlElement spawn = doc.CreateElement("SpawnPointNode");
                // Culture-bound parsing under de-DE would take the point in "0.5" as a group
                // separator and read 5, so the assertion demands a culture-independent read.
                spawn.SetAttribute("SpawnLikelyhood", "0.5");
                SpawnPointNode point = new SpawnPointNode("spawn");
                point.SetFromXml(spawn);
                Assert.Equal(0.5f, point.SpawnLikelyhood);
                // The light loaded where numbers have a decimal point.
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                PointLightNode light = new PointLightNode("light");
                // Text such as "2,5" would fail here, since the invariant culture reads the comma
                // as a group separator.
                light.SetFromXml(element);
                Assert.Equal(2.5f, light.LightRadius);
                Assert.Equal(0.75f, light.LightIntensity);
            }
            finally
            {
                // Restores the culture even when an assertion fails, so later tests on this thread
                // keep theirs.
                CultureInfo.CurrentCulture = culture;
            }
            // A document loaded without a file name takes a relative Include from the working folder.
            File.WriteAllText("IncludedLight.xml", "<Scene><PointLightNode Name=\"light\" LightRadius=\"40\" /></Scene>");
            XmlDocument scene = new XmlDocument();
            scene.LoadXml("<Scene><PointLightNode Name=\"light\" Include=\"IncludedLight.xml\" /></Scene>");
            // The include must yield a single node, whose radius of 40 comes from the file since
            // the including element sets none.
            Assert.Equal(40, ((PointLightNode)XmlTest.LoadTest(scene).Single()).LightRadius);
        }

        [Fact]
        public void BinaryFilesGiveBackTheGamesDataButNoOtherTypes()
        {
            BinarySerializer.Serialize(new[] { 1, 2, 3 }, "numbers.bin");
            Assert.Equal(new[] { 1, 2, 3 }, (int[])BinarySerializer.Deserialize("numbers.bin"));
            BinarySerializer.Serialize(new System.Collections.ArrayList { 1 }, "list.bin");
            // ArrayList is not among the types Deserialize accepts, so reading it back throws
            // though serializing it succeeded.
            Assert.Throws<SerializationException>(() => BinarySerializer.Deserialize("list.bin"));
        }
    }
}
