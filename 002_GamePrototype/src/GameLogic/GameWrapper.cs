/*
 * Runs one round of play. The constructor stores the chosen players, controls, level generator and
 * difficulty. Initialize then builds the scene from the generated level, and the host calls Update
 * and Draw each frame until Dispose. Initialize fills the spawn points and places every player on
 * the start tile with a pistol, a light and a chase camera; it then creates the enemy controller
 * and one render target and deferred renderer per player. Update reads input, tracks each player's
 * absolute tile and checks win and loss; only while nobody has died does it advance collisions,
 * cameras, particles and enemies, and collisions with spawn points hand out items through the
 * pickup helpers. Draw renders each player's camera into its own target and tiles the targets into
 * a split screen, or shows a loss message or the end-of-round statistics.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using GameEngine;
using GameEngine.Cameras;
using GameEngine.LevelGeneration;
using GameEngine.Helpers;
using GameEngine.Xml;
using GamePrototype.GUI;
using GameEngine.ScreenSystem;
using GameEngine.Physics;
using GamePrototype.GUI.Screens;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GamePrototype.GameLogic
{
    /// <summary>
    /// Contains everything used by GameLogic
    /// </summary>
    public class GameWrapper : IDisposable
    {
        /// <summary>
        /// Built in Initialize from the level grid. Its OnCollision event routes
        /// player-versus-spawn-point contacts into the pickup code below.
        /// </summary>
        public CollisionSimulator CollisionSimulator { get; set; }

        /// <summary>
        /// One entry per joined player, in the same order as PlayerControllerTypes, cameras,
        /// targets and renderers, so index i means the same player in all of them. Entries stay
        /// null until Initialize.
        /// </summary>
        public Player[] Players { get; set; }

        /// <summary>
        /// The finalizer runs the same cleanup as Dispose, releasing the per-player render targets
        /// and renderers.
        /// </summary>
        ~GameWrapper()
        {
            Dispose();
        }

        /// <summary>
        /// Disposes the current game logic.
        /// Make sure you call this at the end!
        /// </summary>
        public void Dispose()
        {
            // renderers is read at the same index as targets, so both arrays must keep the same
            // length; the constructor sizes both by playerCount.
            if (targets != null)
            {
                for (int i = 0; i < targets.Length; i++)
                {
                    if (targets[i] != null)
                    {
                        targets[i].Dispose();
                    }

                    if (renderers[i] != null)
                    {
                        renderers[i].Dispose();
                    }
                    // Nulling the slots makes a later call skip the disposal, because the null
                    // checks above then fail; both Update's exit paths and the finalizer reach
                    // this method.
                    renderers[i] = null;
                    targets[i] = null;
                }
            }

            // After an explicit Dispose the finalizer has nothing left to do, so the runtime is
            // told to skip it.
            GC.SuppressFinalize(this);
        }

        #region Private fields

        private readonly Color BACKGROUND_COLOR = Color.Black;
        private ContentManager content = null;
        private DrawInfo drawInfo = new DrawInfo();
        private bool horizontalSplit = false;
        private bool verticalSplit = false;

        /// <summary>
        /// Passed each step to CollisionSimulator.Update together with the players' absolute tile
        /// positions.
        /// </summary>
        public const int WORLD_MAX_COLLIDE_DIST = 2;

        private LevelGenerator levelGenerator;

        private ChaseCamera[] cameras;
        /// <summary>
        /// Created in Initialize only after every player exists, because it receives the Players
        /// array.
        /// </summary>
        public ZombieController enemyController;
        // If the players control the controls of the keys is saved here
        private Keys[,] playerControls;

        /// <summary>
        /// Fixed from joinedPlayers.Length in the constructor; every per-player array and loop is
        /// sized by it.
        /// </summary>
        private int playerCount;

        // Rendering
        private LevelRenderer render = null;
        /// <summary>
        /// Each player's current tile plus render.LevelOffset, refreshed at the start of every
        /// Update. Both the collision step and the 5-by-5 tile culling in Draw read it, so Draw
        /// shows the tiles from the latest Update.
        /// </summary>
        private Point[] playerAbsoluteTilePositions;
        /// <summary>
        /// One render target and one deferred renderer per player, built by MakeTargets at the
        /// split-screen size and rebuilt after a device reset.
        /// </summary>
        private RenderTarget2D[] targets;
        private DeferredRenderer[] renderers;
        // / Rendering

        // Misc
        private float SPAWNPOINTRADIUS = 35;
        /// <summary>
        /// Radius given to weapon spawn points, larger than the 35 used for other pickups;
        /// ThrowItemOnFloor and InitializeSpawnPoint choose between the two.
        /// </summary>
        private float SPAWNPOINTWEAPONSRADIUS = 80;

        /// <summary>
        /// Shared particle emitters with fixed capacities. Update advances them once per step and
        /// Draw draws them into every player's view: the ParticleRenderer draws tracers and
        /// fragments as lines and blood as points.
        /// </summary>
        public FragmentEmitter fragments = new FragmentEmitter(200);
        public TraceEmitter tracer = new TraceEmitter(100);
        public BloodEmitter blood = new BloodEmitter(200);
        private ParticleRenderer particles = new ParticleRenderer();

        /// <summary>
        /// Values stored in ItemIntValue of generated pickups, one clip for ammo and 20 health for
        /// medpacks, and later handed to Player.GiveAmmo or TryGiveHealth when collected.
        /// </summary>
        private int AMMO_PER_SPAWN = 1;
        private int HEALTH_PER_SPAWN = 20;

        /// <summary>
        /// Respawn delays in seconds, with the suffix matching difficulty 1 to 3. A value of -1
        /// marks a pickup that does not come back, so on difficulty 3 ammo, health and weapons can
        /// each be taken only once.
        /// </summary>
        private const int AMMO_RESPAWN_1 = 60;
        private const int AMMO_RESPAWN_2 = 90;
        private const int AMMO_RESPAWN_3 = -1;
        private const int HEALTH_RESPAWN_1 = 60;
        private const int HEALTH_RESPAWN_2 = 90;
        private const int HEALTH_RESPAWN_3 = -1;
        private const int WEAPON_RESPAWN_1 = 60;
        private const int WEAPON_RESPAWN_2 = 180;
        private const int WEAPON_RESPAWN_3 = -1;

        /// <summary>
        /// Expected to be 1, 2 or 3. For any other value GetRespawnTime falls through to -1 on
        /// ammo, health and weapon points.
        /// </summary>
        private int difficulty;
        /// <summary>
        /// On a loss this value is written to the status screen so the same level is played again.
        /// A win instead adds one to the status screen's own CurrentLevel.
        /// </summary>
        private int currentLevel;
        /// The goal node, when this is in Players[i].Parent the game ends
        public LevelTileNode goalNode;

        /// <summary>
        /// Used only when leaving the round, to fetch the status screen and switch screens.
        /// </summary>
        private ScreenController controller;

        /// If players are dead this is true
        private bool hasLost = false;
        /// <summary>
        /// Set by Draw once the loss message has been shown. Update waits for it before accepting
        /// Enter or Start, so the round cannot be left before the message has reached the screen.
        /// </summary>
        private bool hasLostAndDrawedIt = false;

        /// <summary>
        /// Each entry is cast to int in UpdateInput: values below 2 select a keyboard row of
        /// playerControls, and higher values select a gamepad.
        /// </summary>
        public ControllerType[] PlayerControllerTypes;

        /// <summary>
        /// Every value of the spawn-type and weapon-type enums, read once in the constructor.
        /// </summary>
        private SpawnPointNode.SpawnType[] possibleSpawnTypes;
        private WeaponType[] possibleWeaponTypes;

        /// <summary>
        /// Sounds are loaded in Initialize, and the emitter is advanced at the start of every
        /// Update.
        /// </summary>
        private BearSoundsEmitter bearSoundsEmitter;
        /// <summary>
        /// Passed to GUIhelper to center the loss message.
        /// </summary>
        private Game game;

        #endregion


        /* ^^^ Other ^^^*/

        private GeometryDrawer geomDrawer;
        /// <summary>
        /// A 1-by-1 white texture made in Initialize. It is tinted to draw the split-screen divider
        /// and is also passed to GameStatistics.Draw.
        /// </summary>
        private Texture2D texture;
        /// Containts the amount of Zombie Cannons spawned at the current level
        private int cannonAmount;
        /// Half the size of a tile
        private float halfTile;
        /// <summary>
        /// Created in Initialize with the primitives effect.
        /// </summary>
        PrimitivesDrawer primDrawer;

        /// Updates that have been completed since last check, for fps purposes
        private int updatesPrDraw = 0;

        /// <summary>
        /// Set as soon as any player's parent node is the goal tile. From then on Draw shows only
        /// the statistics, and Enter or Start moves on to the next level.
        /// </summary>
        private bool wonGame = false;



        /// <summary>
        /// Frame-rate bookkeeping: time sums real seconds, frames counts draws, and fps is
        /// recomputed about once per second.
        /// </summary>
        float time = 0;
        float frames = 0;
        float fps = 0;

        /// <summary>
        /// Makes the radar sweep sound play only once for this GameWrapper.
        /// </summary>
        bool playingRadarSound = false;


        // Timer variables
        float introAnimationStarted = 0; // what is time since intro animation started?
        /// <summary>
        /// Both values are in milliseconds. Once more than 3500 ms of intro time have accumulated,
        /// the cameras leave the intro offset.
        /// </summary>
        float introAnimationLength = 3500; // what is max length of intro animation
        /// <summary>
        /// True while the intro runs. While it is set, Update leaves the camera offset at the intro
        /// value instead of the tile's CameraOffset.
        /// </summary>
        bool runIntroAnimation = true;

        #region Constructor

        /// <summary>
        /// Only stores the settings and sizes the per-player arrays; no graphics work happens here.
        /// Initialize must be called with a device before Update or Draw.
        /// </summary>
        public GameWrapper(
            ContentManager content,
            ControllerType[] joinedPlayers,
            int difficulty,
            Keys[,] playerControls,
            LevelGenerator levelGenerator,
            int currentLevel,
            ScreenController controller,
            Game game)
        {
            this.content = content;
            this.playerControls = playerControls;
            PlayerControllerTypes = joinedPlayers;
            // The number of joined players fixes the size of every per-player array below.
            this.playerCount = joinedPlayers.Length;
            this.difficulty = difficulty;
            this.levelGenerator = levelGenerator;
            this.currentLevel = currentLevel;
            this.controller = controller;
            this.game = game;
            Players = new Player[playerCount];
            cameras = new ChaseCamera[playerCount];
            targets = new RenderTarget2D[playerCount];
            playerAbsoluteTilePositions = new Point[playerCount];

            render = new LevelRenderer();

            renderers = new DeferredRenderer[playerCount];

            bearSoundsEmitter = new BearSoundsEmitter();

            // Weapons must be loaded before Initialize asks WeaponFactory for the starting Beretta
            // and before any pickup creates a weapon.
            WeaponFactory.LoadAllWeapons(content);

            // The as-casts turn the results of Enum.GetValues into typed arrays holding every enum
            // value.
            possibleSpawnTypes = Enum.GetValues(typeof(SpawnPointNode.SpawnType)) as SpawnPointNode.SpawnType[]; ;
            possibleWeaponTypes = Enum.GetValues(typeof(WeaponType)) as WeaponType[];
        }
        #endregion

        /// <summary>
        /// Initializes game stuff
        /// </summary>
        /// <param name="graphics">GraphicsDevice</param>
        public void Initialize(GraphicsDevice graphics)
        {
            // Clears the round-end flags, so a new round starts neither won nor lost.
            this.hasLost = false;
            this.wonGame = false;
            this.hasLostAndDrawedIt = false;
            // After a device reset the handler rebuilds the per-player render targets and
            // renderers, whose size depends on the viewport.
            graphics.DeviceReset += graphics_DeviceReset;
            texture = new Texture2D(graphics, 1, 1, false, SurfaceFormat.Color);
            texture.SetData<Color>(new Color[] { Color.White });

            // The level renderer is set up first because render.Level and render.LevelOffset come
            // from it; collisions, spawn points and the enemy controller all use them.
            render.Initialize(graphics, content, this.levelGenerator);
            // Points of interest are read by index: entry 2 is the goal tile whose entry ends the
            // round, and entry 0 below is the start tile where all players spawn.
            this.goalNode = levelGenerator.PointsOfInterest[2].SceneNode;
            primDrawer = new PrimitivesDrawer(content.Load<Effect>("HUD/primitives"), graphics);

            // Sounds are loaded up front so that later PlaySoundEffect calls, such as the radar
            // sweep during the intro, find them.
            AudioManager.LoadSoundEffect(content, new string[] { "Audio/radarsweep" });
            AudioManager.LoadSoundEffect(content, new string[] { "Audio/teleport_activate" });
            AudioManager.LoadSoundEffect(content, new string[] { "Audio/floomp" });
            AudioManager.LoadSoundEffect(content, new string[] { "Audio/whack" });
            foreach (string s in ZombieBear.SuperSounds)
                AudioManager.LoadSoundEffect(content, new string[] { s });

            // Tile system initializing
            LevelTileNode startNode = this.levelGenerator.PointsOfInterest[0].SceneNode;

            // Tile constants for spawning objects and players
            halfTile = TilesetManager.CurrentTileset.TileSize / 2f;

            // Built over the level grid. Subscribing before players and pickups are placed means
            // every contact from the first Update reaches collisionSimulator_OnCollision.
            CollisionSimulator = new CollisionSimulator(render.Level);
            CollisionSimulator.OnCollision += new OnCollision(collisionSimulator_OnCollision);

            // First make spawn points

            for (int x = 0; x < render.Level.GetLength(0); x++)
            {
                // Every non-null tile that has a scene node gets its spawn points filled; empty
                // grid cells are skipped.
                for (int y = 0; y < render.Level.GetLength(1); y++)
                {
                    LevelTile t = render.Level[x, y];
                    if (t != null && t.SceneNode != null)
                    {
                        MakeSpawnPointsInTile(t.SceneNode, graphics);
                    }
                }
            }

            // Then spawn players, since they depend on the right collisions


            for (int i = 0; i < playerCount; i++)
            {
                // Each player receives its index i together with the full control table.
                Players[i] = new Player(
                    "Player " + i,
                    this,
                    content,
                    graphics,
                    playerControls,
                    i);

                // Each player takes a Player-type spawn point on the start tile; the spawn points
                // were initialized above, so its position is ready.
                SpawnPointNode sNode = startNode.GetGoodSpawnPoint(SpawnPointNode.SpawnType.Player);
                Players[i].Position = sNode.Position;

                // Every player starts holding a Beretta from WeaponFactory.
                Players[i].TryGiveWeapon( WeaponFactory.GetWeapon(WeaponType.Beretta));

                // Flood lighting
                PointLightNode light = new PointLightNode("test");
                // A light at tileset height, added as the player's child node so it moves with the
                // player, with radius 500 and full intensity.
                light.Position = new Vector3(0, GameEngine.TilesetManager.CurrentTileset.Height, 0);
                light.LightRadius = 500;
                light.LightIntensity = 1f;

                Players[i].ChildNodes.Add(light);

                Players[i].InitializeWeaponModels(content, graphics);

                // Adding the player to the start tile makes the tile its parent; from then on
                // Update reads Players[i].Parent as the player's current tile.
                startNode.AddDynamicNode(Players[i]);

                // 90-degree field of view, near plane 1 and far plane 2000. The full device
                // viewport given here is replaced by MakeTargets with the split-screen size.
                cameras[i] = new ChaseCamera(
                    MathHelper.ToRadians(90),
                    Players[i].WorldPosition,
                    Vector3.Zero,
                    Vector3.Up,
                    graphics.Viewport,
                    1f,
                    2000f,
                    Vector3.Zero,
                    Vector3.UnitZ);


                // Intro offset close above the player. Stiffness sets how strongly the camera
                // springs toward its desired position.
                this.cameras[i].DesiredPositionOffset = new Vector3(0, 140, 40);
                this.cameras[i].Stiffness = 3000;

                this.runIntroAnimation = true;
                cameras[i].Reset();
            }

            // Prepares the zombie bear model before the enemy controller is created.
            FixZombies(graphics, startNode);

            // Enemy controller needs the players to exist
            enemyController = new ZombieController(difficulty, Players, CollisionSimulator, render.Level, render.LevelOffset, content, graphics, this);
            enemyController.Initialize();

            drawInfo.GraphicsDevice = graphics;

            // drawInfo exposes all cameras to the drawing code. MakeTargets has to come after the
            // cameras exist, because it sets each camera's viewport.
            drawInfo.AllCameras = cameras;
            MakeTargets(graphics);

            // One update with an empty GameTime primes the level renderer before the first real
            // frame.
            render.Update(new GameTime(), drawInfo);

            // Statistics are cleared for the current player count, ready to be drawn when a round
            // is won.
            GameStatistics.Reset(playerCount);

            // Cameras are reset and moved onto their players again after MakeTargets changed their
            // viewports, so the first frame starts from each player's position.
            for (int i = 0; i < cameras.Length; i++)
            {
                cameras[i].Reset();
                cameras[i].Position = Players[i].WorldPosition;
            }

            blood.Load(content, graphics);
            particles.Load(content, graphics);

            bearSoundsEmitter.LoadSounds(content);

            geomDrawer = new GeometryDrawer();
            geomDrawer.Load(content, graphics);
        }

        /// <summary>
        /// Disposes each player's renderer and render target and builds new ones for the reset
        /// device; sender is expected to be that GraphicsDevice.
        /// </summary>
        private void graphics_DeviceReset(object sender, EventArgs e)
        {
            for (int i = 0; i < this.targets.Length; i++)
            {
                if (this.renderers[i] != null)
                {
                    this.renderers[i].Dispose();
                }
                if (targets[i] != null)
                {
                    targets[i].Dispose();
                }
            }
            MakeTargets(sender as GraphicsDevice);
        }

        /// <summary>
        /// Loads the dead bear model and passes it to ZombieBear.FixZombieModel; Initialize calls
        /// this before creating the enemy controller.
        /// </summary>
        private void FixZombies(GraphicsDevice graphics, LevelTileNode startNode)
        {
            Model bear = content.Load<Model>(@"models\zombiebear\deadbear");

            ZombieBear.FixZombieModel(bear);
        }

        #region Update method

        /// <summary>
        /// Runs one game step. Input is read first, then each player's absolute tile is updated and
        /// the intro, win and loss checks run. Once any player has died the method returns before
        /// collisions, renderer update, cameras, particles and enemies, so the world stops while
        /// input and the end-screen checks keep running.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            bearSoundsEmitter.Update(gameTime);

            // The shared list of updated bear animations is emptied before anything else updates
            // in this step.
            ModelNode.UpdatedAnimationBears.Clear();
            UpdateInput(gameTime);

            for (int i = 0; i < this.playerCount; i++)
            {
                // Every player's parent is expected to be a LevelTileNode. Example: tile (3, 4)
                // with LevelOffset (10, 2) gives absolute position (13, 6).
                LevelTile current = (Players[i].Parent as LevelTileNode).Tile;
                playerAbsoluteTilePositions[i] = 
                    new Point(current.X + this.render.LevelOffset.X,
                              current.Y + this.render.LevelOffset.Y);

                #region Run intro cinematic

                // runIntroAnimation and its timer are shared by all players, so only the first
                // player's pass advances the intro, once per step whatever the player count.
                if (this.runIntroAnimation && i == 0)
                {
                    RunIntroAnimation(gameTime, cameras[i]);
                }

                #endregion

                #region Win condition

                // Leaving after a win needs wonGame already set and a fresh Enter or Start press.
                // The status screen's level is then increased by one and the menu music starts.
                if ((InputState.KeyPressed(Keys.Enter) || InputState.ButtonPressedOnAnyGamePad(Buttons.Start)) && wonGame)
                {
                    StatusScreen statScreen = (StatusScreen)controller.GetScreen("StatusScreen");
                    statScreen.CurrentLevel += 1;
                    statScreen.Difficulty = this.difficulty;
                    statScreen.PlayerCount = this.playerCount;
                    statScreen.Prepare();
                    controller.SetHiddenScreen("InGameScreen");
                    controller.SetActiveScreen("StatusScreen");
                    AudioManager.PlayMusic(Game1.MUSIC_MENU);

                    // The break ends the player loop right after Dispose, so no further player is
                    // handled this step; the code after the loop still runs.
                    Dispose();
                    break;
                }

                // Any one player reaching the goal tile wins the round for everyone; only
                // Initialize clears the flag again.
                if (Players[i].Parent == goalNode && !wonGame)
                {
                    wonGame = true;
                }

                #endregion

                // After a loss, Enter or Start leads to the status screen with the level
                // unchanged, but only after Draw has shown the loss message at least once.
                if ((InputState.KeyPressed(Keys.Enter) || InputState.ButtonPressedOnAnyGamePad(Buttons.Start)) && this.hasLost && this.hasLostAndDrawedIt)
                {
                    StatusScreen statScreen = (StatusScreen)controller.GetScreen("StatusScreen");
                    statScreen.CurrentLevel = this.currentLevel;
                    statScreen.Difficulty = this.difficulty;
                    statScreen.PlayerCount = this.playerCount;
                    controller.SetHiddenScreen("InGameScreen");
                    controller.SetActiveScreen("StatusScreen");
                    Dispose();
                }

                // One player at zero health or below ends the round for the whole team. The death
                // music starts only on the first such frame, because hasLost is checked before it
                // is set.
                if (Players[i].CurrentHealth <= 0)
                {
                    if (!hasLost)
                    {
                        AudioManager.PlayMusic(Game1.MUSIC_DEATH);
                    }

                    hasLost = true;
                }
            }

            if (hasLost)
            { // if player has lost we do not want to update game entities
                return;
            }

            // The absolute tile positions computed above are passed in, so they must be current
            // before this call. Spawn-point contacts raised during it reach
            // collisionSimulator_OnCollision.
            CollisionSimulator.Update(gameTime, playerAbsoluteTilePositions, WORLD_MAX_COLLIDE_DIST);

            this.render.Update(gameTime, drawInfo);

            // Update cameras and player models
            for (int i = 0; i < playerCount; i++)
            {
                if (!this.runIntroAnimation)
                {
                    // After the intro each tile supplies its own camera offset, so the view
                    // changes as a player moves from tile to tile.
                    this.cameras[i].DesiredPositionOffset = (Players[i].Parent as LevelTileNode).CameraOffset;
                }
                this.cameras[i].ChaseDirection = Players[i].Direction;
                this.cameras[i].ChasePosition = Players[i].WorldPosition;
                // Chase position and direction are set before UpdateCamera so the camera follows
                // this step's movement.
                cameras[i].UpdateCamera(gameTime);
                
                
            }

            tracer.Update(gameTime);
            fragments.Update(gameTime);
            blood.Update(gameTime);

            // Enemies update last, after the players have moved and collisions have run.
            enemyController.Update(gameTime);

            // Counts steps between draws; Draw resets it to zero.
            updatesPrDraw++;
        }

        #endregion

        #region Draw method

        /// <summary>
        /// The game draw method
        /// </summary>
        /// <param name="gameTime">The games time</param>
        /// <param name="graphics">GraphicsDevice</param>
        /// <param name="spriteBatch">SpriteBatch</param>
        /// <param name="spriteFont">SpriteFont</param>
        public void Draw(GameTime gameTime, GraphicsDevice graphics, SpriteBatch spriteBatch, SpriteFont spriteFont)
        {

            // A won round shows only the statistics screen; nothing of the world is drawn any
            // more.
            if (wonGame)
            {
                GameStatistics.Draw(gameTime, graphics, spriteBatch, spriteFont, this.texture);
                return;
            }

            if (!hasLost)
            {
                int level = 0;
                for (int p = 0; p < playerCount; p++)
                {
                    // Each player gets a full pass with their own camera into their own deferred
                    // renderer.
                    drawInfo.Camera = cameras[p];

                    renderers[p].BeginRender(drawInfo);

                    // Only a 5-by-5 block of tiles around the player is considered, clamped to the
                    // grid. Example: a player at (1, 8) in a 10-by-10 level gives x from 0 to 3
                    // and y from 6 to 9.
                    Point current = playerAbsoluteTilePositions[p];
                    int startX = Math.Max(current.X - 2, 0);
                    int endX = Math.Min(current.X + 2, render.Level.GetLength(0) - 1);
                    int startY = Math.Max(current.Y - 2, 0);
                    int endY =
                         Math.Min(current.Y + 2, render.Level.GetLength(1) - 1);

                    for (int i = startX; i <= endX; i++)
                    {
                        for (int j = startY; j <= endY; j++)
                        {
                            LevelTile l = render.Level[i, j];
                            if (l != null)
                            {
                                // The tile's box is one tile wide, centred on its scene node, and
                                // as tall as the tileset. Tiles whose box misses the camera
                                // frustum are skipped.
                                BoundingBox tileBox = new BoundingBox(
                                    new Vector3(-halfTile, 0, -halfTile) + l.SceneNode.Position,
                                    new Vector3(halfTile, TilesetManager.CurrentTileset.Height, halfTile) + l.SceneNode.Position);

                                if (drawInfo.Camera.Frustrum.Intersects(tileBox))
                                {
                                    l.SceneNode.Draw(gameTime, drawInfo);
                                    level++;
                                }
                            }
                        }
                    }
                    int models = drawInfo.Models.Count;

                    geomDrawer.Draw(drawInfo);

                    // Particles are drawn after the level in the same deferred pass: tracers and
                    // fragments as lines, blood as points followed by its splatter.
                    particles.DrawAsLines(drawInfo, tracer, Color.Red, 50, .5f);
                    particles.DrawAsLines(drawInfo, fragments, Color.Wheat, 20, .5f);
                    particles.DrawAsPoints(drawInfo, blood, Color.DarkRed, 3, 6, 0);

                    blood.DrawSplatter(drawInfo);

                    // Ends the pass into this player's render target, which is drawn onto the
                    // screen below.
                    renderers[p].EndRender(this.targets[p]);

                    // Point lights gathered while drawing this player's tiles are dropped so they
                    // do not carry over into the next player's pass.
                    drawInfo.PointLights.Clear();

                    // BEGIN DRAW 2D, might move to other method
                    Players[p].DrawPlayerHUD(gameTime, graphics, spriteBatch, spriteFont);

                    // Draw 2D END
                }

                // Cleared once after all players, whereas PointLights is cleared after each
                // player.
                drawInfo.UpdatePointLights.Clear();

                // Switches back to the back buffer before the per-player textures are drawn as
                // sprites.
                graphics.SetRenderTarget(0, null);
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);

                int width = graphics.Viewport.Width;
                int height = graphics.Viewport.Height;

                if(this.horizontalSplit)
                { // if we have horizontal then there are 2 players or more, so we half its width.
                    width /= 2;
                }
                // MakeTargets sets verticalSplit for three or four players, which halves each
                // view's height.
                if(this.verticalSplit)
                {
                    height /= 2;
                }

                for (int i = 0; i < targets.Length; i++)
                {
                    Texture2D tex = targets[i].GetTexture();

                    // Targets fill the screen left to right, then top to bottom. Example at 1280
                    // by 720 with four players: width 640 and height 360, so player 1 goes to
                    // (640, 0), player 2 to (0, 360) and player 3 to (640, 360). With three
                    // players the lower-right quarter stays empty.
                    spriteBatch.Draw(tex, new Rectangle(i % 2 * width, i > 1 ? height : 0, width, height), Color.White);
                }

                // Example: 61 draws over 1.02 real seconds give an fps of about 59.8, then both
                // counters restart.
                frames++;
                time += (float)gameTime.ElapsedRealTime.TotalSeconds;
                if (time >= 1)
                {
                    fps = frames / time;
                    time = frames = 0;
                }

                updatesPrDraw = 0;

                // A 2-pixel line down the centre separates the left and right views whenever there
                // are two or more players.
                if (playerCount > 1)
                {
                    spriteBatch.Draw(texture, new Rectangle(graphics.Viewport.Width / 2 - 1, 0, 2, graphics.Viewport.Height), Color.CornflowerBlue);
                }

                spriteBatch.End();
            }
            else
            {
                // Loss screen: a black background with a centered message whose wording differs
                // for one player and for a team.
                graphics.Clear(Color.Black);

                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);
                string text = playerCount == 1 ?
                    "Too bad! Try again. Press Enter or GamePad Start to replay current level." :
                    "Too bad! This is about teamwork! Press Enter or GamePad Start to replay current level.";
                float scale = 1.2f;
                float left = GUIhelper.GetHorisontalCenter(text, spriteFont, game, scale);
                float top = GUIhelper.GetVerticalCenter(text, spriteFont, game, scale);



                spriteBatch.DrawString(spriteFont, text, new Vector2(left, top), Color.CornflowerBlue, 0f, Vector2.Zero, scale, SpriteEffects.None, 0);

                spriteBatch.End();
                // Setting this only after the message has been drawn is what lets Update accept
                // Enter or Start afterwards.
                hasLostAndDrawedIt = true;
            }
        }
        #endregion

        #region Special Methods

        /// <summary>
        /// Get the respawntime of a spawn point.
        /// </summary>
        /// <param name="sNode"></param>
        /// <returns>The respawn time in seconds, -1 if it should not respawn.</returns>
        private float GetRespawnTime(SpawnPointNode sNode)
        {
            // Example: a Health point on difficulty 2 returns 90 seconds, and on difficulty 3 it
            // returns -1. Player and Goal points return 0. Any type without a case, and any pickup
            // on a difficulty outside 1 to 3, falls through to -1.
            switch (sNode.SpawnPointType)
            {
                case SpawnPointNode.SpawnType.Ammunition:
                    if (difficulty == 1)
                        return AMMO_RESPAWN_1;
                    if (difficulty == 2)
                        return AMMO_RESPAWN_2;
                    if (difficulty == 3)
                        return AMMO_RESPAWN_3;
                    break;
                case SpawnPointNode.SpawnType.Health:
                    if (difficulty == 1)
                        return HEALTH_RESPAWN_1;
                    if (difficulty == 2)
                        return HEALTH_RESPAWN_2;
                    if (difficulty == 3)
                        return HEALTH_RESPAWN_3;
                    break;
                case SpawnPointNode.SpawnType.Weapon:
                    if (difficulty == 1)
                        return WEAPON_RESPAWN_1;
                    if (difficulty == 2)
                        return WEAPON_RESPAWN_2;
                    if (difficulty == 3)
                        return WEAPON_RESPAWN_3;
                    break;
                case SpawnPointNode.SpawnType.Player:
                    return 0;
                case SpawnPointNode.SpawnType.Goal:
                    return 0;
            }
            return -1;
        }

        /// <summary>
        /// Throws the supplied item on the floor aroundNode
        /// </summary>
        /// <param name="spawnType">The type of the item you want</param>
        /// <param name="item">The item you want</param>
        /// <param name="aroundNode">The node where you want to throw the object around</param>
        public void ThrowItemOnFloor(SpawnPointNode.SpawnType spawnType, object item, DynamicCircleNode aroundNode)
        {
            // The item is placed just outside the node's collision circle, in the first of 16
            // directions that has no level polygon close by.
            BoundingCircle playerBounds = aroundNode.GetCollisionCircle();
            CollisionRay ray = new CollisionRay(playerBounds.Center, Vector2.UnitX);
            // Example: a node radius of 30 gives minDistance 30 + 70 + 10 = 110, so a direction is
            // taken only if the nearest polygon along it is more than 110 away.
            float minDistance = aroundNode.radius + SPAWNPOINTRADIUS * 2 + 10;

            Vector2 potentialPos = playerBounds.Center;

            // Fallback position, beside the node, if no free direction is found.
            potentialPos.X += 10;
            for (int i = 0; i < 16; i++)
            { // try 16 directions around the circle
                // Directions step by 22.5 degrees starting along +X; the 2D X and Y become world X
                // and Z when the position is set below.
                float radians = (float)((Math.PI * 2) * i / 16.0);
                ray.Direction = new Vector2((float)Math.Cos(radians), (float)Math.Sin(radians));
                if (this.CollisionSimulator.GetClosestPolygonCollisionDistance(ray, (aroundNode.Parent as LevelTileNode).Tile) > minDistance)
                {
                    // With the radius 30 example the item lands 75 from the centre, so its 35
                    // radius ends at 110, still short of the nearest polygon.
                    potentialPos = ray.Position + ray.Direction * (minDistance - SPAWNPOINTRADIUS);
                    break;
                }
            }

            // The name combines the item's ToString and the source node's name.
            SpawnPointNode newSpawnPoint = new SpawnPointNode("thrownSpawnPoint" + item.ToString() + "From" + aroundNode.Name);

            newSpawnPoint.Position = new Vector3(potentialPos.X, 0, potentialPos.Y);
            newSpawnPoint.SpawnPointType = spawnType;
            // Weapon points get the larger radius of 80; grenade points, like all others, get 35.
            newSpawnPoint.radius = (spawnType == SpawnPointNode.SpawnType.Weapon ? SPAWNPOINTWEAPONSRADIUS : SPAWNPOINTRADIUS);
            newSpawnPoint.GiveObject(item);

            switch (spawnType)
            {
                case SpawnPointNode.SpawnType.Ammunition:
                case SpawnPointNode.SpawnType.BigAmmo:
                    // A thrown ammo pickup counts as one clip.
                    newSpawnPoint.ItemIntValue = 1; // Number of clips of ammo
                    break;
                case SpawnPointNode.SpawnType.Weapon:
                case SpawnPointNode.SpawnType.BigWeapon:
                    // Weapon and grenade points keep the weapon type in ItemIntValue.
                    // SetSpawnPointModel reads it to pick the model, so it has to be set before
                    // that call.
                    newSpawnPoint.ItemIntValue = (int)(item as Weapon).Type;
                    break;
                case SpawnPointNode.SpawnType.Player:
                    break;
                case SpawnPointNode.SpawnType.Health:
                    break;
                case SpawnPointNode.SpawnType.Goal:
                    break;
            }

            // The model is loaded first, then the spawn point is added to the thrower's current
            // tile.
            SetSpawnPointModel(newSpawnPoint, drawInfo.GraphicsDevice);


            (aroundNode.Parent as LevelTileNode).AddSpawnPointNode(newSpawnPoint);
        }

        /// <summary>
        /// Gets a random position for a spawnpoint that does not intersect any dynamic node in the node.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="tileNode"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        private bool GetRandomSpawnPointPosition(List<Vector2> list, LevelTileNode tileNode, out Vector2 result)
        {
            // Candidates are drawn at random without replacement, so the caller's list gets
            // shorter with every try. Example: three candidates where the first two overlap a
            // dynamic node return the third and leave the list empty.
            BoundingCircle bCircle = new BoundingCircle(Vector2.Zero, SPAWNPOINTRADIUS);
            Vector2 p = new Vector2(); // We don't use it....
            while (list.Count > 0)
            {
                int i = Util.Random.Next(list.Count);
                result = list[i];
                list.RemoveAt(i);

                bCircle.Center = result;
                // Each candidate is tested as a circle of the standard spawn radius against every
                // dynamic child of the tile.
                bool wasGood = true;
                // Run through all children
                for (int j = 0; j < tileNode.DynamicCount; j++)
                {
                    BoundingCircle otherBounds = tileNode[j].GetCollisionCircle();
                    if (otherBounds.Intersects(bCircle, out p))
                    {
                        // Found one intersecting node.
                        wasGood = false;
                        break;
                    }
                }

                if (wasGood)
                    return true;
            }

            // When every candidate is blocked, or the list was empty, the method returns false
            // with a zero vector.
            result = Vector2.Zero;
            return false;
        }

        /// <summary>
        /// Loads all spawn points in tile node.
        /// </summary>
        /// <param name="tileNode"></param>
        /// <param name="graphics"></param>
        private void MakeSpawnPointsInTile(LevelTileNode tileNode, GraphicsDevice graphics)
        {
            // Initializes each of the tile's spawn points in turn; any zombie cannon made there is
            // added to the tile's dynamic nodes.
            for (int i = 0; i < tileNode.SpawnPoints.Count; i++)
            {
                InitializeSpawnPoint(tileNode.SpawnPoints[i], graphics);
            }
        }

        /// <summary>
        /// Initialize one spawn point and gives it a item if the pseudo random generator choose so
        /// </summary>
        /// <param name="sNode"></param>
        /// <param name="graphics"></param>
        private void InitializeSpawnPoint(SpawnPointNode sNode, GraphicsDevice graphics)
        {
            // Every point starts full with no pending respawn, even when the code below leaves it
            // without an item or a model.
            sNode.RespawnTime = 0;
            sNode.HasObject = true;
            if (sNode.SpawnPointType == SpawnPointNode.SpawnType.Random)
            { // Must decide what it is
                // Random points draw a number from 0 to 99: 0 gives a teleporter, 1 to 10 health,
                // 11 to 15 a goal, 16 to 20 small ammo, and 21 to 99 return early without a model.
                // Example: a draw of 13 makes it a Goal point.
                int random = Util.Random.Next(100);
                if (random < 1) // 1%
                {
                    sNode.SpawnPointType = SpawnPointNode.SpawnType.Teleporter;

                }
                else if (random < 11) // 10%
                {
                    sNode.SpawnPointType = SpawnPointNode.SpawnType.Health;

                }
                else if (random < 16) // 5%
                {
                    sNode.SpawnPointType = SpawnPointNode.SpawnType.Goal;
                }
                else if (random < 21) // 5%
                {
                    sNode.SpawnPointType = SpawnPointNode.SpawnType.Ammunition;
                }
                else // The last 79% get nothing
                {
                    return;
                }
            }
            else if (Util.Random.NextDouble() > sNode.SpawnLikelyhood)
            {
                // A fixed-type point is skipped when the draw is above SpawnLikelyhood, so a
                // likelihood of 0.25 fills it about a quarter of the time.
                return;
            }
            else if(sNode.SpawnPointType == SpawnPointNode.SpawnType.ZombieLauncher)
            {
                // Cannons must pass the likelihood test first. They are not pickups: each becomes
                // a dynamic node on the spawn point's parent tile and is counted in cannonAmount.
                cannonAmount++;
                ZombieCannon zCannon = new ZombieCannon("cannon1", 600, 0, this);
                zCannon.Position = sNode.Position;
                Util.LoadRecursive(zCannon.ChildNodes, content, graphics);
                (sNode.Parent as LevelTileNode).AddDynamicNode(zCannon);
                return;
            }

            // Types without a case here, such as Teleporter, Goal or AmmoBig, keep whatever
            // ItemIntValue they already had.
            switch (sNode.SpawnPointType)
            {
                case SpawnPointNode.SpawnType.Ammunition:
                    sNode.ItemIntValue = AMMO_PER_SPAWN;
                    break;
                case SpawnPointNode.SpawnType.Health:
                    sNode.ItemIntValue = HEALTH_PER_SPAWN;
                    break;
                case SpawnPointNode.SpawnType.Weapon:
                    WeaponType wType;
                    // Beretta, MiniShotgun and Uzi are each chosen with a one-in-three chance.
                    int nextRandom = Util.Random.Next(3);
                    if (nextRandom == 0)
                    {
                        wType = WeaponType.Beretta;
                    }
                    else if (nextRandom == 1)
                    {
                        wType = WeaponType.MiniShotgun;
                    }
                    else
                    {
                        wType = WeaponType.Uzi;
                    }

                    sNode.ItemIntValue = (int)wType;
                    // Weapon points get the larger pickup radius.
                    sNode.radius = SPAWNPOINTWEAPONSRADIUS;
                    break;
            }

            // Types that have no model case, such as Teleporter or Goal, end up with no models.
            SetSpawnPointModel(sNode, graphics);
        }

        /// <summary>
        /// Sets the model of a spawnpoint
        /// </summary>
        /// <param name="spawnPoint"></param>
        /// <param name="graphics"></param>
        private void SetSpawnPointModel(SpawnPointNode spawnPoint, GraphicsDevice graphics)
        {
            // m stays null for types without a case, and then no models are loaded or set.
            ModelNode m = null;
            switch (spawnPoint.SpawnPointType)
            {
                case SpawnPointNode.SpawnType.Ammunition:
                    m = new ModelNode("AmmoModel");
                    m.Asset = @"models\pickups\ammoboxsmall_x";
                    break;

                case SpawnPointNode.SpawnType.BigAmmo:
                    m = new ModelNode("AmmoModelBig");
                    m.Asset = @"models\pickups\ammoboxbig_x";
                    break;

                case SpawnPointNode.SpawnType.Health:
                    m = new ModelNode("HealthModel");
                    m.Asset = @"models\pickups\medpack_x";
                    break;

                // Weapon spawnpoints and grenade spawnpoint
                case SpawnPointNode.SpawnType.BigWeapon:
                case SpawnPointNode.SpawnType.Weapon:

                    // ItemIntValue must already hold a WeaponType here; grenade points use the
                    // same table.
                    WeaponType type = (WeaponType)spawnPoint.ItemIntValue;
                    switch (type)
                    {
                        case WeaponType.M4:
                            m = new ModelNode("M4Model");
                            m.Asset = @"models\weapons\weapon_m4_x";
                            break;

                        case WeaponType.Beretta:
                            m = new ModelNode("ColtModel");
                            m.Asset = @"models\weapons\weapon_colt_x";
                            break;

                        case WeaponType.MiniShotgun:
                            m = new ModelNode("WeaponModel");
                            m.Asset = @"models\weapons\minishotgun_x";
                            break;

                        case WeaponType.Garand:
                            m = new ModelNode("GarandModel");
                            m.Asset = @"models\weapons\rifle_x";
                            break;

                        case WeaponType.Uzi:
                            m = new ModelNode("WeaponModel");
                            m.Asset = @"models\weapons\weapon_uzi_x";
                            break;

                        case WeaponType.Minigun:
                            m = new ModelNode("MinigunModel");
                            m.Asset = @"models\weapons\minigun_x";
                            // Only the minigun model is scaled to half size, tipped 90 degrees
                            // about X and raised 40 units.
                            m.Scale = new Vector3(0.5f);
                            m.Rotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, -MathHelper.PiOver2);
                            m.Position.Y = 40;
                            break;

                        // Any other weapon type falls back to the player model.
                        default:
                            m = new ModelNode("BrokenWeaponModel");
                            m.Asset = @"models\player\player";
                            break;
                    }
                    break;
            }

            if (m != null)
            {
                m.LoadContent(content, graphics);

                // Besides the item itself, every pickup gets three face models, all loaded now and
                // handed to the spawn point together.
                ModelNode happyFace = new ModelNode("HappyFace");
                happyFace.Asset = @"models\powerup_faces\powerup_happyface_x";
                happyFace.LoadContent(content, graphics);

                ModelNode waitingFace = new ModelNode("WaitingFace");
                waitingFace.Asset = @"models\powerup_faces\powerup_waitingface_x";
                waitingFace.LoadContent(content, graphics);

                ModelNode sadFace = new ModelNode("SadFace");
                sadFace.Asset = @"models\powerup_faces\powerup_sadface_x";
                sadFace.LoadContent(content, graphics);

                spawnPoint.SetModels(m, happyFace, waitingFace, sadFace);

            }
        }

        /// <summary>
        /// Item is taken from a spawn point. Give corresponding value of spawn type to player
        /// </summary>
        /// <param name="fromNode">The spawnpoint which holds item</param>
        /// <param name="toPlayer">The player that is to recieve item</param>
        private void GiveFromSpawnPoint(SpawnPointNode fromNode, Player toPlayer)
        {
            // Used when the spawn point generated its own item. Anything the player refuses or
            // cannot take is given back with GiveBackObject, so the point stays full.
            switch (fromNode.SpawnPointType)
            {
                case SpawnPointNode.SpawnType.Ammunition:
                    toPlayer.GiveAmmo(fromNode.ItemIntValue, AmmoType.Light);
                    break;

                case SpawnPointNode.SpawnType.BigAmmo:
                    toPlayer.GiveAmmo(fromNode.ItemIntValue, AmmoType.Heavy);
                    break;

                case SpawnPointNode.SpawnType.Health:
                    // A player who cannot take the health leaves the medpack on the point.
                    if (!toPlayer.TryGiveHealth(fromNode.ItemIntValue))
                    {
                        fromNode.GiveBackObject();
                    }
                    break;

                case SpawnPointNode.SpawnType.BigWeapon:
                case SpawnPointNode.SpawnType.Weapon:
                    WeaponType type = (WeaponType)fromNode.ItemIntValue;
                    // A new weapon of the stored type comes from WeaponFactory only if the player
                    // wants it.
                    if (toPlayer.WantsWeapon(type))
                    {

                        Weapon weapon = WeaponFactory.GetWeapon(type);
                        if (!toPlayer.TryGiveWeapon(weapon))
                        {
                            // When no slot is free, the new weapon replaces the current one and
                            // the old one is dropped next to the player.
                            Weapon returnWeapon = toPlayer.ExchangeWithCurrentWeapon(weapon);

                            // Minigun and Garand are dropped as BigWeapon points and all
                            // other weapons as Weapon points, which also decides between the small
                            // and the large pickup radius.
                            if (returnWeapon.Type == WeaponType.Minigun || returnWeapon.Type == WeaponType.Garand)
                            {
                                ThrowItemOnFloor(SpawnPointNode.SpawnType.BigWeapon, returnWeapon, toPlayer);
                            }
                            else
                            {
                                ThrowItemOnFloor(SpawnPointNode.SpawnType.Weapon, returnWeapon, toPlayer);
                            }
                        }
                    }
                    else
                    {
                        fromNode.GiveBackObject();
                    }
                    break;
                // Types that give the player nothing here, such as Player, Goal or Teleporter,
                // hand the item back.
                default:
                    fromNode.GiveBackObject();
                    break;
            }
        }

        /// <summary>
        /// Like GiveFromSpawnpoint, but with an item already taken off of a spawnpoint
        /// </summary>
        /// <param name="fromNode"></param>
        /// <param name="toPlayer"></param>
        /// <param name="item"></param>
        public void GiveSpecificItem(SpawnPointNode fromNode, Player toPlayer, object item)
        {
            // Used for thrown items. If the player refuses it, the object taken from the point is
            // put back with GiveObject, so the same instance stays on the floor.
            switch (fromNode.SpawnPointType)
            {
                case SpawnPointNode.SpawnType.Ammunition:
                    toPlayer.GiveAmmo(fromNode.ItemIntValue, AmmoType.Light);
                    break;

                case SpawnPointNode.SpawnType.BigAmmo:
                    toPlayer.GiveAmmo(fromNode.ItemIntValue, AmmoType.Heavy);
                    break;

                case SpawnPointNode.SpawnType.BigWeapon:
                case SpawnPointNode.SpawnType.Weapon:
                    // Any item on a weapon or grenade point is expected to be a Weapon.
                    Weapon weapon = item as Weapon;
                    if (toPlayer.WantsWeapon(weapon.Type))
                    {
                        if (!toPlayer.TryGiveWeapon(weapon))
                        {
                            Weapon returnWeapon = toPlayer.ExchangeWithCurrentWeapon(weapon);
                            // Here an exchanged weapon is always dropped as a Weapon point.
                            ThrowItemOnFloor(SpawnPointNode.SpawnType.Weapon, returnWeapon, toPlayer);
                        }
                    }
                    else
                    {
                        fromNode.GiveObject(item);
                    }
                    break;
                default:
                    fromNode.GiveObject(item);
                    break;
            }
        }
        #endregion

        #region OnCollision event

        private void collisionSimulator_OnCollision(ObjectNode a, ObjectNode b)
        {
            // Only a Player as the first argument and a spawn point as the second are handled;
            // every other pair is ignored.
            if (a is Player && b is SpawnPointNode)
            {
                SpawnPointNode node = b as SpawnPointNode;

                object t;
                // The point's respawn time is passed in so the point can schedule its refill. A
                // null object means an item the point generates itself; a non-null one is an item
                // thrown there earlier.
                if (node.TryTakeObject(GetRespawnTime(node), out t))
                {
                    if (t == null)
                    {
                        GiveFromSpawnPoint(node, a as Player);
                    }
                    else
                    {
                        GiveSpecificItem(node, a as Player, t);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Get input.
        /// </summary>
        /// <param name="gameTime">The games time</param>
        public void UpdateInput(GameTime gameTime)
        {
            // Every step, each player's input is read and then applied by DoMovement; this also
            // runs after a loss, because Update calls it first.
            for (int i = 0; i < playerCount; i++)
            {
                // Values 0 and 1 pick a keyboard row of playerControls; 2 and higher pick a
                // gamepad, so 3 means PlayerIndex.Two.
                int playerType = (int)PlayerControllerTypes[i];

                if (playerType < 2)
                {
                    // The columns of playerControls are actions: 0 forward, 1 rotate right, 2
                    // backward, 3 rotate left, 4 fire, 5 reload, 6 change weapon, 7 pick up.
                    for (int j = 0; j < playerControls.GetLength(1); j++)
                    {
                        if (InputState.IsKeyDown(playerControls[playerType, j]))
                        {
                            switch (j)
                            {
                                case 0:
                                    Players[i].MoveForward(gameTime);
                                    break;
                                case 1:
                                    Players[i].RotateRight(gameTime);
                                    break;
                                case 2:
                                    Players[i].MoveBackward(gameTime);
                                    break;
                                case 3:
                                    Players[i].RotateLeft(gameTime);
                                    break;
                                case 4:
                                    // Fire is called for as long as the key is held; singleClick
                                    // is true only on the step the key went down.
                                    bool singleClick = InputState.KeyPressed(playerControls[playerType, j]);
                                    Players[i].Fire(gameTime, drawInfo, singleClick);
                                    break;
                                case 5:
                                    if (InputState.KeyPressed(playerControls[playerType, j]))
                                        Players[i].Reload();
                                    break;
                                case 6:
                                    if (InputState.KeyPressed(playerControls[playerType, j]))
                                        Players[i].ChangeWeapon();
                                    break;
                                case 7:
                                    if (InputState.KeyPressed(playerControls[playerType, j]))
                                    {
                                        Players[i].WantsToPickup = true;
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            // The pick-up flag is cleared on the step its key is released.
                            switch (j)
                            {
                                case 7:
                                    if (InputState.KeyReleased(playerControls[playerType, j]))
                                        Players[i].WantsToPickup = false;
                                    break;
                            }
                        }
                    }
                }

                else
                {
                    PlayerIndex playerIndex = (PlayerIndex)(playerType - 2);

                    if (InputState.IsButtonDown(playerIndex, Buttons.LeftThumbstickUp))
                    {
                        Players[i].MoveForward(gameTime);
                    }

                    if (InputState.IsButtonDown(playerIndex, Buttons.LeftThumbstickDown))
                    {
                        Players[i].MoveBackward(gameTime);
                    }
                    var axisX = GamePad.GetState(playerIndex).ThumbSticks.Left.X;
                    // Sideways stick movement under 0.1 is ignored. The value is negated, so
                    // pushing right passes a negative amount to Rotate.
                    if (Math.Abs(axisX) > 0.1)
                    {
                        Players[i].Rotate(gameTime, -axisX);
                    }

                    // On a gamepad, firing is blocked once the round is lost.
                    if (InputState.IsButtonDown(playerIndex, Buttons.A) && !this.hasLost)
                    {
                        bool singleClick = InputState.ButtonPressed(playerIndex, Buttons.A);
                        Players[i].Fire(gameTime, drawInfo, singleClick);
                    }

                    if (InputState.ButtonPressed(playerIndex, Buttons.X))
                    {
                        Players[i].Reload();
                    }

                    if (InputState.ButtonPressed(playerIndex, Buttons.B))
                    {
                        Players[i].ChangeWeapon();
                    }

                    // Y sets the pick-up flag when pressed and clears it when released, matching
                    // key column 7.
                    if (InputState.ButtonPressed(playerIndex, Buttons.Y))
                    {
                        Players[i].WantsToPickup = true;
                    }
                    else if (InputState.ButtonReleased(playerIndex, Buttons.Y))
                    {
                        Players[i].WantsToPickup = false;
                    }
                }
                
                Players[i].DoMovement(gameTime);
            }
        }

        private void MakeTargets(GraphicsDevice device)
        {

            // Views are split by player count: two players halve the width, three or four halve
            // both. Example at 1280 by 720: one player gets 1280 by 720, two players 640 by 720,
            // three or four 640 by 360.
            Point vSize = new Point(device.Viewport.Width, device.Viewport.Height);


            if (this.cameras.Length > 2)
            {
                vSize.Y = vSize.Y / 2;
                this.verticalSplit = true;
            }
            if (this.cameras.Length > 1)
            {
                this.horizontalSplit = true;
                vSize.X = vSize.X / 2;
            }

            for (int i = 0; i < this.cameras.Length; i++)
            {
                // Cameras must exist before this runs. Each one gets the reduced viewport, plus a
                // matching render target and deferred renderer.
                if (this.cameras[i] != null)
                {
                    Viewport newVpGame = device.Viewport;
                    newVpGame.Width = vSize.X;
                    newVpGame.Height = vSize.Y;

                    this.cameras[i].Viewport = newVpGame;


                    // Each target has one mip level and uses the display mode's format.
                    this.targets[i] = new RenderTarget2D(device, vSize.X, vSize.Y, false, device.DisplayMode.Format, DepthFormat.Depth24);

                    this.renderers[i] = new DeferredRenderer(vSize.X, vSize.Y);
                    this.renderers[i].LoadContent(device, this.content);
                }
                else
                {
                    targets[i] = null;
                }
            }
        }

        private void RunIntroAnimation(GameTime gameTime, ChaseCamera camera)
        {
                // Milliseconds add up across calls. Past 1500 the radar sound plays once; past
                // introAnimationLength the camera passed in gets the wider offset, and the intro
                // ends for every player.
                introAnimationStarted += (float)(gameTime.ElapsedGameTime.Milliseconds);
                if (!playingRadarSound && introAnimationStarted > 1500)
                {
                    AudioManager.PlaySoundEffect("Audio/radarsweep", 2.0f);
                    playingRadarSound = true;
                }
                
                if (introAnimationStarted > introAnimationLength)
                {
                    camera.DesiredPositionOffset = new Vector3(0, 260, 100);
                    this.runIntroAnimation = false;
                }
        }

    }
}
