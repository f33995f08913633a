using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameEngine;
using GameEngine.Cameras;
using GameEngine.Helpers;
using GameEngine.LevelGeneration;
using GameEngine.Xml;
using GamePrototype.GameLogic;
using GamePrototype.GUI.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace GameTests
{
    public class PlayTests
    {
        /// <summary>
        /// Seeds the game's one random source, so that the level and its zombies are the same on every run.
        /// </summary>
        private const uint Seed = 2;
        private static LevelTileNode Tile(ObjectNode node) { return (LevelTileNode)node.Parent; }

        /// <summary>
        /// The way out of a dead-end tile, towards its one neighbour.
        /// </summary>
        private static Vector3 Opening(LevelTileNode tile)
        {
            LevelTile t = tile.Tile;
            if (t.LeftEdge == EdgeState.Edge) return -Vector3.UnitX;
            if (t.RightEdge == EdgeState.Edge) return Vector3.UnitX;
            return t.TopEdge == EdgeState.Edge ? -Vector3.UnitZ : Vector3.UnitZ;
        }

        /// <summary>
        /// Turns the player with the given keys until it faces the direction (half a turn a second, 3 degrees a frame).
        /// </summary>
        private static void Face(GameHarness h, Player p, Vector3 way, Keys left, Keys right)
        {
            float angle = Angle(way, p.Direction);
            int frames = (int)Math.Round(Math.Abs(angle) / (MathHelper.Pi / 60));
            if (frames > 0)
                h.Hold(frames, angle > 0 ? left : right);
            Assert.True(Vector3.Dot(p.Direction, way) > 0.99f);
        }

        /// <summary>
        /// The turn from the direction to the way, left positive.
        /// </summary>
        private static float Angle(Vector3 way, Vector3 direction)
        {
            return MathHelper.WrapAngle((float)(Math.Atan2(-way.Z, way.X) - Math.Atan2(-direction.Z, direction.X)));
        }

        /// <summary>
        /// The first step from a tile on the shortest way through open edges to the goal tile.
        /// </summary>
        private static Vector3 WayTo(LevelTile from, LevelTile goal)
        {
            var first = new Dictionary<LevelTile, Vector3> { { from, Vector3.Zero } };
            var queue = new Queue<LevelTile>(new[] { from });
            while (!first.ContainsKey(goal))
            {
                LevelTile t = queue.Dequeue();
                var next = new[] { (t.LeftEdge, t.TileLeft, -Vector3.UnitX), (t.RightEdge, t.TileRight, Vector3.UnitX),
                                   (t.TopEdge, t.TileAbove, -Vector3.UnitZ), (t.BottomEdge, t.TileBelow, Vector3.UnitZ) };
                foreach (var (edge, tile, way) in next)
                    if (edge == EdgeState.Edge && tile != null && !first.ContainsKey(tile))
                    {
                        first[tile] = t == from ? way : first[t];
                        queue.Enqueue(tile);
                    }
            }
            return first[goal];
        }

        /// <summary>
        /// Plays player 1 with layout 1 as a player would: drives along the middle of each tile towards the exit, turns
        /// to a zombie that blocks the way, fires at a zombie straight ahead and reloads an empty clip. Ends when the
        /// round is won or lost or the frames run out; every tenth frame is drawn.
        /// </summary>
        private static void PlayTowardsTheExit(GameHarness h, GameWrapper g, int frames)
        {
            Player p = g.Players[0];
            Enemy[] pool = (Enemy[])GameHarness.Field(g.enemyController, "enemyPool");
            for (int frame = 0; frame < frames && !(bool)GameHarness.Field(g, "wonGame") && p.CurrentHealth > 0; frame++)
            {
                Vector3 way = Tile(p) == g.goalNode ? Vector3.Zero : WayTo(Tile(p).Tile, g.goalNode.Tile);
                Vector3 side = new Vector3(way.Z, 0, -way.X);
                Vector3 to = (Math.Abs(Vector3.Dot(p.Position, side)) > 50 ? Vector3.Dot(p.Position, way) * way * 0.5f : way * 300) - p.Position;
                Vector3[] zombies = pool.Where(e => e.IsInUse && !e.Dead && e.Parent != null).Select(e => (e.WorldPosition - p.WorldPosition) * new Vector3(1, 0, 1))
                    .Where(d => d.Length() < 250).OrderBy(d => d.Length()).ToArray();
                Vector3 block = zombies.FirstOrDefault(d => d.Length() < 200 && Math.Abs(Angle(d, to)) < 0.35f);
                float turn = Angle(block != Vector3.Zero ? block : to, p.Direction);
                var keys = new List<Keys>();
                if (Math.Abs(turn) > 0.04f)
                    keys.Add(turn > 0 ? Keys.Left : Keys.Right);
                if (block == Vector3.Zero ? Math.Abs(turn) < 0.5f : block.Length() > 90 && Math.Abs(turn) < 0.3f)
                    keys.Add(Keys.Up);
                if (p.CurrentWeapon.AmmoInClip == 0)
                    keys.Add(Keys.R);
                else if (frame % 2 == 0 && zombies.Any(d => Math.Abs(Angle(d, p.Direction)) < 0.12f))
                    keys.Add(Keys.LeftControl);
                h.Step(frame % 10 == 0, keys.ToArray());
            }
        }

        /// <summary>
        /// Moves a node into a tile as the game moves nodes between tiles.
        /// </summary>
        private static void Place(DynamicCircleNode node, LevelTileNode tile, Vector3 position)
        {
            Tile(node).RemoveDynamicNode(node);
            tile.AddDynamicNode(node);
            node.Position = node.LastPosition = position;
        }

        /// <summary>
        /// Sends every zombie back to the pool and holds off new ones, for the jobs that are not about zombies.
        /// </summary>
        private static GameWrapper NoZombies(GameWrapper g, Enemy keep = null)
        {
            foreach (Enemy e in ((Enemy[])GameHarness.Field(g.enemyController, "enemyPool")).Where(e => e.IsInUse && e != keep))
                g.enemyController.DespawnEnemy(e);
            typeof(ZombieController).GetField("toNextSpawn", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(g.enemyController, int.MaxValue);
            return g;
        }

        [Fact]
        public void TheArrowKeysTurnAndDriveThePlayerWallsStopItAndItDrivesIntoTheNextTile()
        {
            using (GameHarness h = new GameHarness())
            {
                GameWrapper g = NoZombies(h.StartLevel(Keys.LeftControl));
                Player p = g.Players[0];
                LevelTileNode start = Tile(p);
                Vector3 way = Opening(start);
                Place(p, start, Vector3.Zero);
                // Driving away from the opening: the wall stops the player.
                Face(h, p, -way, Keys.Left, Keys.Right);
                h.Hold(50, Keys.Up);
                Vector3 stopped = p.Position;
                h.Hold(10, Keys.Up);
                Assert.Same(start, Tile(p));
                Assert.True(Vector3.Distance(stopped, p.Position) < 1);
                // A jump of more than the player's radius in one frame, from short of the wall to beyond it, is swept.
                p.LastPosition = stopped + way * 20;
                p.Position = stopped - way * 100;
                g.CollisionSimulator.Update(new GameTime(), (Point[])GameHarness.Field(g, "playerAbsoluteTilePositions"), GameWrapper.WORLD_MAX_COLLIDE_DIST);
                Assert.True(Vector3.Dot(p.Position - stopped, -way) < 1);
                // Backing out through the opening into the next tile.
                h.Hold(150, Keys.Down);
                Assert.NotSame(start, Tile(p));
                Assert.False(Tile(p).IsEmpty);
            }
        }

        [Fact]
        public void TwoPlayersJoinWithBothLayoutsAndPlaySideBySide()
        {
            using (GameHarness h = new GameHarness())
            {
                GameWrapper g = NoZombies(h.StartLevel(Keys.LeftControl, Keys.W));
                Assert.Equal(2, g.Players.Length);
                int width = h.Game.GraphicsDevice.Viewport.Width;
                Assert.All((ChaseCamera[])GameHarness.Field(g, "cameras"), c => Assert.Equal(width / 2, c.Viewport.Width));
                Player one = g.Players[0], two = g.Players[1];
                // Layout 2 turns and drives only the second player.
                Vector3 at = one.Position, way = Vector3.Transform(two.Direction, Matrix.CreateRotationY(MathHelper.PiOver2));
                Face(h, two, way, Keys.NumPad4, Keys.NumPad6);
                Face(h, two, -way, Keys.NumPad4, Keys.NumPad6);
                Vector3 from = two.Position;
                h.Hold(20, Keys.NumPad5);
                Assert.True(Vector3.Dot(two.Position - from, two.Direction) < -50);
                from = two.Position;
                h.Hold(40, Keys.NumPad8);
                Assert.True(Vector3.Dot(two.Position - from, two.Direction) > 0);
                Assert.Equal(at, one.Position);
                // The 3.5 s intro lasts as long for two players as for one.
                Assert.True((bool)GameHarness.Field(g, "runIntroAnimation"));
                h.Hold(120);
                Assert.False((bool)GameHarness.Field(g, "runIntroAnimation"));
            }
        }

        [Fact]
        public void FiringReloadingSwitchingAndPickingUpWeaponsAmmunitionAndHealth()
        {
            using (GameHarness h = new GameHarness())
            {
                GameWrapper g = NoZombies(h.StartLevel(Keys.LeftControl));
                Player p = g.Players[0];
                Weapon beretta = p.CurrentWeapon;
                Place(p, Tile(p), Vector3.Zero);
                Face(h, p, -Opening(Tile(p)), Keys.Left, Keys.Right);
                for (int i = 0; i < 4; i++)
                    h.Hold(3, Keys.LeftControl);
                // Every fifth shot draws a tracer; a wall hit throws sparks.
                h.Hold(1, Keys.LeftControl);
                Assert.Equal(7, beretta.AmmoInClip);
                Assert.NotEmpty(g.tracer.ActiveParticles);
                Assert.NotEmpty(g.fragments.ActiveParticles);
                h.Hold(1, Keys.R);
                Assert.True(beretta.IsReloading);
                Assert.Equal(14, p.GetAmmoCount(AmmoType.Light));
                h.Hold(120);
                Assert.Equal(12, beretta.AmmoInClip);
                // A rifle on the floor is taken by walking over it; Shift switches between the two.
                g.ThrowItemOnFloor(SpawnPointNode.SpawnType.Weapon, WeaponFactory.GetWeapon(WeaponType.M4), p);
                h.Hold(1);
                Assert.Equal(WeaponType.M4, p.CurrentWeapon.Type);
                h.Hold(1, Keys.LeftShift);
                Assert.Same(beretta, p.CurrentWeapon);
                // A second small weapon needs Space and swaps out the pistol, which lands on the floor.
                g.ThrowItemOnFloor(SpawnPointNode.SpawnType.Weapon, WeaponFactory.GetWeapon(WeaponType.Uzi), p);
                h.Hold(1);
                Assert.Same(beretta, p.CurrentWeapon);
                h.Hold(2, Keys.Space);
                Assert.Equal(WeaponType.Uzi, p.CurrentWeapon.Type);
                Assert.Contains(Tile(p).SpawnPoints, s => s.Name.Contains("thrownSpawnPoint") && s.SpawnPointType == SpawnPointNode.SpawnType.Weapon);
                // Ammunition and medpacks.
                g.ThrowItemOnFloor(SpawnPointNode.SpawnType.Ammunition, "Ammo", p);
                SpawnPointNode ammo = Tile(p).SpawnPoints.Last();
                Face(h, p, Vector3.Normalize(ammo.Position - p.Position), Keys.Left, Keys.Right);
                h.Hold(12, Keys.Up);
                Assert.Equal(15, p.GetAmmoCount(AmmoType.Light));
                p.TakeDamage(30, Vector2.Zero);
                SpawnPointNode medpack = new SpawnPointNode("medpack") { SpawnPointType = SpawnPointNode.SpawnType.Health, ItemIntValue = 20, radius = 35 };
                medpack.Position = p.Position;
                Tile(p).AddSpawnPointNode(medpack);
                h.Hold(1);
                Assert.Equal(90, p.CurrentHealth);
                // With every clip and all ammunition gone, the next-weapon key still ends on a weapon.
                foreach (Weapon w in p.Weapons.Where(w => w != null))
                    w.AmmoInClip = 0;
                Array.Clear((int[])GameHarness.Field(p, "ammoStats"));
                h.Hold(1, Keys.LeftShift);
                Assert.NotNull(p.CurrentWeapon);
            }
        }

        [Fact]
        public void ZombiesSpawnAwayFromTheStartBiteThePlayerAndDieShotLeavingBlood()
        {
            using (GameHarness h = new GameHarness())
            {
                GameWrapper g = h.StartLevel(Keys.LeftControl);
                Player p = g.Players[0];
                LevelTileNode start = Tile(p);
                Enemy[] pool = (Enemy[])GameHarness.Field(g.enemyController, "enemyPool");
                Enemy[] zombies = pool.Where(e => e.IsInUse).ToArray();
                Assert.NotEmpty(zombies);
                Assert.DoesNotContain(zombies, z => Tile(z) == start);
                ZombieBear bear = zombies.OfType<ZombieBear>().First(z => z.superFactor == 1);
                // Big zombies drop a rifle half of the time.
                Assert.Contains(pool.Where(e => !e.IsInUse).OfType<ZombieBear>().Take(15), big =>
                {
                    Tile(bear).AddDynamicNode(big);
                    big.IsInUse = true;
                    big.CurrentTarget = p;
                    big.SetSuper(1.5f);
                    big.TakeDamage(1000, 0, false, Vector2.UnitX);
                    h.Hold(0);
                    return Tile(big).SpawnPoints.Any(s => s.SpawnPointType == SpawnPointNode.SpawnType.Weapon && s.Name.EndsWith("From" + big.Name));
                });
                // A single zombie heading at the player from the opening walks up and bites.
                NoZombies(g, bear);
                Vector3 way = Opening(start);
                Place(p, start, Vector3.Zero);
                Face(h, p, way, Keys.Left, Keys.Right);
                Place(bear, start, way * 150);
                bear.moveDirection = -way;
                bear.currentDirection = (float)Math.Atan2(way.Z, -way.X);
                bear.SetNextWaypoint(p.Position);
                h.Hold(60);
                Assert.True(p.CurrentHealth < 100);
                BloodSplatter[] splatter = (BloodSplatter[])GameHarness.Field(g.blood, "splatter");
                int stains = splatter.Count(s => s.InUse);
                // Pistol shots kill it; it spins away and its blood lands on the floor.
                for (int i = 0; i < 5 && !bear.Dead; i++)
                    h.Hold(3, Keys.LeftControl);
                Assert.True(bear.Dead);
                h.Hold(250);
                Assert.False(bear.IsInUse);
                Assert.True(splatter.Count(s => s.InUse) > stains);
                // A zombie whose player has gone to the next tile heads for the farthest free point it probes: a wall.
                LevelTile next = new[] { start.Tile.TileLeft, start.Tile.TileRight, start.Tile.TileAbove, start.Tile.TileBelow }.First(t => t != null && !t.SceneNode.IsEmpty);
                Place(p, next.SceneNode, Vector3.Zero);
                Enemy z = pool.First(e => !e.IsInUse);
                start.AddDynamicNode(z);
                z.Position = z.LastPosition = Vector3.Zero;
                z.IsInUse = true;
                z.CurrentTarget = p;
                z.TicCounter = 19;
                typeof(ZombieController).GetMethod("DoTic", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(g.enemyController, null);
                Vector2 from = z.Position.ToVector2XZ(), to = ((Vector3)GameHarness.Field(z, "nextWaypoint")).ToVector2XZ();
                Assert.Equal(g.CollisionSimulator.GetClosestPolygonCollisionDistance(new CollisionRay(from, to - from, true), start.Tile), Vector2.Distance(from, to), 1);
            }
        }

        [Fact]
        public void AZombieCannonLaunchesZombiesAtThePlayerAndDropsAnItemWhenDestroyed()
        {
            using (GameHarness h = new GameHarness())
            {
                GameWrapper g = NoZombies(h.StartLevel(Keys.LeftControl));
                LevelTileNode start = Tile(g.Players[0]);
                Place(g.Players[0], start, Opening(start) * 150);
                // Made as a ZombieLauncher spawn point makes one.
                ZombieCannon cannon = new ZombieCannon("cannon1", 600, 0, g) { Position = Opening(start) * -150 };
                Util.LoadRecursive(cannon.ChildNodes, (ContentManager)GameHarness.Field(g, "content"), h.Game.GraphicsDevice);
                start.AddDynamicNode(cannon);
                h.Hold(200);
                Assert.Contains((Enemy[])GameHarness.Field(g.enemyController, "enemyPool"), e => e.IsInUse && ((ZombieBear)e).superFactor < 1.5f);
                // With no zombie left to launch, it waits its interval before trying again.
                FieldInfo poolField = typeof(ZombieController).GetField("enemyPool", BindingFlags.NonPublic | BindingFlags.Instance);
                object pool = poolField.GetValue(g.enemyController);
                poolField.SetValue(g.enemyController, new Enemy[0]);
                h.Hold(200);
                Assert.True((float)GameHarness.Field(cannon, "coolDown") > 0);
                poolField.SetValue(g.enemyController, pool);
                Place(NoZombies(g).Players[0], start, Opening(start) * 150);
                cannon.TakeDamage(600, 0, true, Vector2.UnitX);
                h.Hold(130);
                Assert.Contains(start.SpawnPoints, s => s.Name.EndsWith("Fromcannon1"));
            }
        }

        [Fact]
        public void ThePieQueryTakesTheClosestZombieAheadThatNoWallHides()
        {
            using (GameHarness h = new GameHarness())
            {
                GameWrapper g = NoZombies(h.StartLevel(Keys.LeftControl));
                Player p = g.Players[0];
                LevelTileNode start = Tile(p);
                Vector3 way = Opening(start);
                // The player stands 30 from the wall behind it, facing the opening; two zombies stand ahead, the far one added first.
                float back = g.CollisionSimulator.GetClosestPolygonCollisionDistance(new CollisionRay(Vector2.Zero, -way.ToVector2XZ(), true), start.Tile);
                Place(p, start, -way * (back - 30));
                Enemy[] pool = (Enemy[])GameHarness.Field(g.enemyController, "enemyPool");
                Enemy far = pool[0], near = pool[1];
                foreach (var (zombie, distance) in new[] { (far, 150f), (near, 80f) })
                {
                    start.AddDynamicNode(zombie);
                    zombie.Position = zombie.LastPosition = p.Position + way * distance;
                }
                CollisionRay ray = new CollisionRay(p.Position.ToVector2XZ(), way.ToVector2XZ());
                Vector2 normal;
                // A shot before leaves its own results; the pie query sorts its targets all the same.
                Assert.NotEmpty(g.CollisionSimulator.ShootRay(ray, start.Tile, out normal));
                Assert.Same(near, g.CollisionSimulator.GetClosestTargetInPie(ray, 0.3f, 400, start.Tile));
                Assert.Null(g.CollisionSimulator.GetClosestTargetInPie(ray, 0.3f, 400, null));
            }
        }

        [Fact]
        public void OnNormalAPlayerWhoDrivesAndFiresPlaysLevelOneToItsExit()
        {
            Util.Random = new NPack.MersenneTwister(Seed);
            using (GameHarness h = new GameHarness())
            {
                GameWrapper g = h.StartLevel(Keys.LeftControl);
                PlayTowardsTheExit(h, g, 60 * 90);
                Assert.True((bool)GameHarness.Field(g, "wonGame"));
            }
        }

        [Fact]
        public void TwoPlayersOnHardLiveLongEnoughToMoveAndFire()
        {
            Util.Random = new NPack.MersenneTwister(Seed);
            using (GameHarness h = new GameHarness())
            {
                // Start New Game, Hard in the difficulty dialog, both layouts join.
                h.Keys(Keys.Enter, Keys.Down, Keys.Enter, Keys.LeftControl, Keys.W, Keys.Enter);
                GameWrapper g = h.Continue();
                Assert.Equal(2, GameHarness.Field(g, "difficulty"));
                LevelTileNode start = Tile(g.Players[0]);
                PlayTowardsTheExit(h, g, 60 * 15);
                Assert.NotSame(start, Tile(g.Players[0]));
                Assert.All(g.Players, p => Assert.True(p.CurrentHealth > 0));
            }
        }

        [Fact]
        public void EscapePausesTheGameAndExitLeadsToTheMainMenu()
        {
            using (GameHarness h = new GameHarness())
            {
                GameWrapper g = h.StartLevel(Keys.LeftControl);
                h.Keys(Keys.Escape);
                Assert.Equal(new[] { "DialogueScreen" }, h.Active);
                Vector3 facing = g.Players[0].Direction;
                h.Hold(10, Keys.Right);
                Assert.Equal(facing, g.Players[0].Direction);
                h.Keys(Keys.Enter);
                Assert.Equal(new[] { "InGameScreen" }, h.Active);
                h.Keys(Keys.Escape, Keys.Down, Keys.Enter);
                Assert.Equal(new[] { "MainMenuScreen" }, h.Active);
                h.Hold(1);
                Assert.Null(((object[])GameHarness.Field(g, "targets"))[0]);
            }
        }

        [Fact]
        public void ReachingTheExitShowsTheStatisticsAndLeadsToTheNextLevelUntilTheEnd()
        {
            using (GameHarness h = new GameHarness())
            {
                StatusScreen status = h.Screen<StatusScreen>("StatusScreen");
                GameWrapper g = h.StartLevel(Keys.LeftControl);
                for (int level = 1; level <= 3; level++)
                {
                    Place(g.Players[0], g.goalNode, Vector3.Zero);
                    h.Hold(1);
                    Assert.True((bool)GameHarness.Field(g, "wonGame"));
                    h.Keys(Keys.Enter);
                    Assert.Equal(new[] { "StatusScreen" }, h.Active);
                    Assert.Equal(level, status.CurrentLevel);
                    if (level < 3)
                        g = h.Continue();
                }
                // "The End...": Enter starts no fourth level, Escape returns to the main menu.
                h.Keys(Keys.Enter);
                h.Hold(1);
                Assert.Equal(new[] { "StatusScreen" }, h.Active);
                h.Keys(Keys.Escape);
                Assert.Equal(new[] { "MainMenuScreen" }, h.Active);
            }
        }

        [Fact]
        public void LosingAllHealthShowsTheLossAndEnterReplaysTheLevel()
        {
            using (GameHarness h = new GameHarness())
            {
                GameWrapper g = h.StartLevel(Keys.LeftControl);
                g.Players[0].TakeDamage(100, Vector2.Zero);
                h.Hold(1);
                Assert.True((bool)GameHarness.Field(g, "hasLostAndDrawedIt"));
                h.Keys(Keys.Enter);
                Assert.Equal(new[] { "StatusScreen" }, h.Active);
                Assert.Equal(0, h.Screen<StatusScreen>("StatusScreen").CurrentLevel);
                Assert.NotSame(g, h.Continue());
                Assert.Equal(new[] { "InGameScreen" }, h.Active);
            }
        }
    }
}
