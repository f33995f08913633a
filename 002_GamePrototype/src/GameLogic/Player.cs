/*
 * A player character in the level scene: it moves, turns, shoots, carries weapons, and draws its
 * own HUD (heads-up display). Calls to Move, MoveForward and MoveBackward add up in an
 * acceleration value, and DoMovement applies it and resets it once per frame. Fire casts a ray
 * through the collision simulator and hands damage to what it hits. The two weapon slots share one
 * pool of light and heavy ammo, and UpdateVisibleWeapon keeps the attached weapon models in step
 * with the current slot. DrawPlayerHUD draws the weapons, health, pickup prompt, damage flash and
 * a minimap, which MoveToOtherNode marks for a lazy rebuild.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using GameEngine;
using GameEngine.Helpers;
using GameEngine.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GamePrototype.GameLogic
{
    /// <summary>
    /// A circular dynamic node driven by one player's controls. It keeps a child model whose tilt
    /// and dish bone follow its speed and the goal node, and a second set of child models for the
    /// held weapon.
    /// </summary>
    public class Player : DynamicCircleNode
    {
        /// <summary>
        /// Tints passed to SpriteBatch when drawing HUD pieces; the alpha of 64 on the last four
        /// makes those icons and outlines faint.
        /// </summary>
        private readonly Color HUD_HEALTH_COLOR = Color.Red;
        private readonly Color HUD_HEALTH_OUTLINE_COLOR = Color.Red;
        private readonly Color HUD_AMMO_COLOR = Color.CornflowerBlue;
        private readonly Color HUD_AMMO_RELOAD_COLOR = Color.Red;
        private readonly Color HUD_SEC_AMMO_COLOR = new Color(185, 185, 185, 64);
        private readonly Color HUD_SEC_AMMO_EMPTY_COLOR = new Color(235, 235, 235, 64);
        private readonly Color HUD_AMMO_OUTLINE = new Color(230, 230, 230, 64);
        private readonly Color HUD_AMMO_ALMOST_OUTLINE = new Color(255, 255, 255, 64);

        /// <summary>
        /// Health starts here, and TryGiveHealth caps it here; at this value the health bar fill is
        /// 1.5 * 100 = 150 pixels, which equals HUD_HEALTHBAR_WIDTH.
        /// </summary>
        private const int STARTING_HEALTH = 100;
        /// <summary>
        /// Speeds are in world units per second; the acceleration and deceleration factors are
        /// units per second squared. At about 60 frames per second, one frame of input adds roughly
        /// 20 to the speed, so full speed is reached in about 15 frames.
        /// </summary>
        private const float PLAYER_MAX_SPEED = 300f;
        private const float PLAYER_ACCELERATION_FACTOR = 1200;
        private const float PLAYER_DEACCELERATION_FACTOR = 1200;
        private const float PLAYER_TURNING_SPEED = MathHelper.Pi;
        private const int MAX_WEAPONS = 2;


        /// <summary>
        /// The starting ammo for each type, and the number of ammo icons drawn per row; GiveAmmo
        /// can raise the real counts above these values.
        /// </summary>
        private const int MAX_LIGHT_AMMO = 15;
        private const int MAX_HEAVY_AMMO = 10;

        /// <summary>
        /// Pixel margins and sizes for the HUD layout, measured from the viewport edges.
        /// </summary>
        private const int HUD_TOP_SPACING = 10;
        private const int HUD_LEFT_SPACING = 10;
        private const int HUD_BOTTOM_SPACING = 10;
        private const int HUD_RIGHT_SPACING = 10;
        private const int HUD_WEAPON_AMMO_SPACING = 3;
        private const float HUD_SECONDARY_WEAPON_SCALE = 0.6f;
        private const int HUD_HEAVY_AMMO_SIZE = 15;
        private const int HUD_LIGHT_AMMO_SIZE = 10;
        private const int HUD_HEALTHBAR_WIDTH = 150;
        private const int HUD_HEALTHBAR_HEIGHT = 30;
        private const int HUD_HEALTHHEART_SIZE = 30;

        /// <summary>
        /// Fixed at MAX_WEAPONS slots by the constructor; a null entry is an empty slot.
        /// </summary>
        public Weapon[] Weapons { get; set; }
        /// <summary>
        /// The weapon in the selected slot, or null when that slot is empty; assigning to it has no
        /// effect.
        /// </summary>
        public Weapon CurrentWeapon
        {
            get
            {
                if (Weapons[currentWeaponIndex] == null)
                    return null;
                else
                    return Weapons[currentWeaponIndex];
            }
            private set { }
        }

        /// <summary>
        /// Index into Weapons of the selected slot; ChangeWeapon, TryGiveWeapon and
        /// ExchangeWithCurrentWeapon move it.
        /// </summary>
        int currentWeaponIndex;
        int currentHealth;
        public bool ShowPickupMessage { get; set; }
        public WeaponType PickupType { get; set; }
        Texture2D texture;
        Texture2D damageTexture;
        ContentManager content;
        List<ObjectNode> hits;

        /// <summary>
        /// Read-only view of health; it can drop below zero, because TakeDamage does not clamp it.
        /// </summary>
        public int CurrentHealth { get { return currentHealth; } private set { } }

        private float currentSpeed;
        /// <summary>
        /// Reserve ammo, indexed by (int)AmmoType; index Light and index Heavy are the only two
        /// entries.
        /// </summary>
        private int[] ammoStats;

        /// <summary>
        /// One model per WeaponType, indexed by the enum's integer value; null until
        /// InitializeWeaponModels runs.
        /// </summary>
        private ModelNode[] weaponModels;


        private GameWrapper gameWrapper;
        /// <summary>
        /// Point light added to the frame's light list on each successful shot; Fire moves it to
        /// just in front of the player before adding it.
        /// </summary>
        private MuzzleFlashLight muzzleFlash = new MuzzleFlashLight()
                    {
                        Color = new Color(255, 255, 127),
                        LightIntensity = 5f,
                        LightRadius = 500f,
                    };


        /// <summary>
        /// Extra transform for the dish bone: a tilt of 1.5 * 45 = 67.5 degrees about X, then a
        /// shift of (0, -5, 5).
        /// </summary>
        private Matrix parabolFix = Matrix.CreateRotationX(MathHelper.PiOver4 * 1.5f) * Matrix.CreateTranslation(new Vector3(0, -5, 5));
        /// <summary>
        /// A quarter turn about the up axis, used as the player model's starting rotation.
        /// </summary>
        private Quaternion baseRotation = Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.PiOver2);


        ModelNode playerModel;
        Texture2D heavyAmmo;
        Texture2D lightAmmo;
        Texture2D healthHeart;
        Texture2D healthBar;
        Texture2D endTile;
        Texture2D cornTile;
        Texture2D hwTile;
        Texture2D tintTile;
        Texture2D crossTile;
        /// <summary>
        /// Pixel data for each minimap tile type, read once in the constructor so PaintMinimap can
        /// copy it without touching the textures again.
        /// </summary>
        private Dictionary<GameEngine.LevelGeneration.TileType, Color[]> tileData;
        private GameEngine.LevelGeneration.LevelTile currentTile;
        /// <summary>
        /// Each distinct tile the player has entered; PaintMinimap draws only these, so the map
        /// reveals the level as it is explored.
        /// </summary>
        List<GameEngine.LevelGeneration.LevelTile> visitedTiles = new List<GameEngine.LevelGeneration.LevelTile>();
        
        /// <summary>
        /// Set when the player enters a tile; DrawMinimap then rebuilds the texture once and clears
        /// the flag.
        /// </summary>
        bool minimapUnclean = false;
        /// <summary>
        /// Diagonal in pixels of the last minimap texture; DrawMinimap uses it to place the map. It
        /// stays 0 until the first rebuild.
        /// </summary>
        private int minimapDiagonalSize;
        Texture2D miniMap;

        /// <summary>
        /// Number of frames the red damage overlay is still to be drawn; DrawDamage shows it once
        /// per frame and takes one off each time.
        /// </summary>
        private int damageTaken;

        /// <summary>
        /// Key bindings with one row per keyboard controller type; DrawPickupMessage shows column 7
        /// as the swap key.
        /// </summary>
        private Keys[,] controls;
        private int playerNumber;
        public Vector3 Direction;
        /// <summary>
        /// Counter that SkipEmptyWeapon uses to stop automatic weapon switching from looping.
        /// </summary>
        private int emptyWeaponsSkipped;
        /// <summary>
        /// Successful shots since the last tracer was drawn.
        /// </summary>
        private int traceCount;
        /// <summary>
        /// Speed change gathered from this frame's input calls; DoMovement adds it to currentSpeed
        /// and sets it back to zero.
        /// </summary>
        private float acceleration;

        public bool WantsToPickup { get; set; }
        public float TurningMultiplier { get; set; }




        /// <summary>
        /// Starts the player at full health and full light and heavy ammo, with both weapon slots
        /// empty, so CurrentWeapon is null until TryGiveWeapon fills one.
        /// </summary>
        public Player(string id, GameWrapper gameWrapper, ContentManager content, GraphicsDevice graphics, Keys[,] controls, int playerNumber)
            : base(id)
        {

            this.gameWrapper = gameWrapper;
            this.content = content;
            this.controls = controls;
            this.playerNumber = playerNumber;


            currentHealth = STARTING_HEALTH;

            radius = 25;
            // A 1x1 white texture, stretched and tinted to draw the health bar fill; it also
            // stands as the minimap until the first repaint.
            texture = new Texture2D(graphics, 1, 1, false, SurfaceFormat.Color);
            texture.SetData(new[] {Color.White});
            damageTexture = content.Load<Texture2D>("HUD/damage");
            healthHeart = content.Load<Texture2D>("HUD/healthheart");
            healthBar = content.Load<Texture2D>("HUD/healthbar");

            miniMap = texture;

            endTile = content.Load<Texture2D>(@"HUD\Minimap\End");
            cornTile = content.Load<Texture2D>(@"HUD\Minimap\Corner");
            hwTile = content.Load<Texture2D>(@"HUD\Minimap\Hallway");
            tintTile = content.Load<Texture2D>(@"HUD\Minimap\Tintersection");
            crossTile = content.Load<Texture2D>(@"HUD\Minimap\Crossing");

            tileData = new Dictionary<GameEngine.LevelGeneration.TileType, Color[]>();


            // One buffer, sized from the End tile, is reused to read every tile texture, so all
            // tile textures are expected to be that size. Each read is cloned before it is stored,
            // because the next GetData overwrites the buffer.
            Color[] temp = new Color[endTile.Height * endTile.Width];
            endTile.GetData<Color>(temp);
            tileData.Add(GameEngine.LevelGeneration.TileType.End, (Color[])temp.Clone());
            
            cornTile.GetData<Color>(temp);
            tileData.Add(GameEngine.LevelGeneration.TileType.Corner, (Color[])temp.Clone());
            hwTile.GetData<Color>(temp);
            tileData.Add(GameEngine.LevelGeneration.TileType.Hallway, (Color[])temp.Clone());
            tintTile.GetData<Color>(temp);
            tileData.Add(GameEngine.LevelGeneration.TileType.Tintersection, (Color[])temp.Clone());
            crossTile.GetData<Color>(temp);
            tileData.Add(GameEngine.LevelGeneration.TileType.Crossing, (Color[])temp.Clone());



            // The visible body; weapon models and the dish bone are driven through it, so it must
            // be loaded before InitializeWeaponModels runs.
            playerModel = new ModelNode("PlayerModel_" + id)
                {
                    Asset = "models\\New_Monkey_sigway\\MonkeyHighPoly",
                    Rotation = baseRotation,
                    Scale = new Vector3(0.5f, 0.5f, 0.5f),
                    Position = new Vector3(0, 10, 0)
                };
            playerModel.LoadContent(content, graphics);
            ChildNodes.Add(playerModel);


            Weapons = new Weapon[MAX_WEAPONS];
            ammoStats = new int[2];

            heavyAmmo = content.Load<Texture2D>(@"HUD\Weapons\heavyammo");
            lightAmmo = content.Load<Texture2D>(@"HUD\Weapons\lightammo");

            ammoStats[(int)AmmoType.Light] = MAX_LIGHT_AMMO;
            ammoStats[(int)AmmoType.Heavy] = MAX_HEAVY_AMMO;
        }

        /// <summary>
        /// Any ammo type other than Light is counted as heavy.
        /// </summary>
        public int GetAmmoCount(AmmoType ammo)
        {
            if (ammo == AmmoType.Light)
                return ammoStats[(int)AmmoType.Light];
            else
                return ammoStats[(int)AmmoType.Heavy];
        }

        /// <summary>
        /// Takes one round from the reserve with no lower bound; any non-Light type takes from
        /// heavy.
        /// </summary>
        public void DecreaseAmmoCount(AmmoType ammo)
        {
            if (ammo == AmmoType.Light)
                ammoStats[(int)AmmoType.Light]--;
            else
                ammoStats[(int)AmmoType.Heavy]--;
        }

        /// <summary>
        /// Builds one hidden model per WeaponType value and attaches it to the player model, then
        /// shows the model for the current slot. Because that last step reads the current weapon's
        /// Type, the current slot must hold a weapon before this is called.
        /// </summary>
        public void InitializeWeaponModels(ContentManager content, GraphicsDevice graphics)
        {
            var enumValues = Enum.GetValues(typeof(WeaponType));
            var eLength = enumValues.Length;
            weaponModels = new ModelNode[eLength];

            ModelNode temp = new ModelNode("M4Model");
            temp.Asset = @"models\weapons\weapon_m4_x";
            temp.LoadContent(content, graphics);
            temp.Position = new Vector3(-42, 95, 14);
            temp.Scale = new Vector3(1.8f);
            temp.Rotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, MathHelper.ToRadians(76.5f));
            weaponModels[(int)WeaponType.M4] = temp;

            temp = new ModelNode("ColtModel");
            temp.Asset = @"models\weapons\weapon_colt_x";
            temp.LoadContent(content, graphics);
            temp.Position = new Vector3(-41, 94, 42);
            temp.Scale = new Vector3(1);
            weaponModels[(int)WeaponType.Beretta] = temp;

            temp = new ModelNode("WeaponModel");
            temp.Asset = @"models\weapons\minishotgun_x";
            temp.LoadContent(content, graphics);
            temp.Position = new Vector3(-41, 95, 28);
            temp.Rotation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, -MathHelper.PiOver2) *
                            Quaternion.CreateFromAxisAngle(Vector3.UnitZ, -(MathHelper.Pi / 2 - MathHelper.ToRadians(22.5f)));
            temp.Scale = new Vector3(1.3f);
            weaponModels[(int)WeaponType.MiniShotgun] = temp;

            temp = new ModelNode("GarandModel");
            temp.Asset = @"models\weapons\rifle_x";
            temp.LoadContent(content, graphics);
            temp.Position = new Vector3(-41, 98, 12);
            temp.Rotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, MathHelper.PiOver2) * 
                Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.Pi);
            temp.Scale = new Vector3(1.3f);
            weaponModels[(int)WeaponType.Garand] = temp;

            temp = new ModelNode("WeaponModel");
            temp.Asset = @"models\weapons\weapon_uzi_x";
            temp.LoadContent(content, graphics);
            temp.Position = new Vector3(-42, 88, 42);
            temp.Rotation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.Pi);
            temp.Scale = new Vector3(1.3f);
            weaponModels[(int)WeaponType.Uzi] = temp;

            temp = new ModelNode("WeaponModel");
            temp.Asset = @"models\weapons\minigun_x";
            temp.LoadContent(content, graphics);
            temp.Position = new Vector3(0, 35, 48);
            weaponModels[(int)WeaponType.Minigun] = temp;

            // Any WeaponType that has no model above gets the player asset as a placeholder, so
            // every index can be shown or hidden safely. Every model starts hidden.
            for (int i = 0; i < eLength; i++)
            {
                if (weaponModels[i] == null)
                {
                    temp = new ModelNode("BrokenWeaponModel");
                    temp.Asset = @"models\player\player";
                    temp.Position = new Vector3(-42, 71, 42);
                    temp.LoadContent(content, graphics);
                    weaponModels[i] = temp;
                }
                weaponModels[i].IsVisible = false;
                playerModel.ChildNodes.Add(weaponModels[i]);
            }

            UpdateVisibleWeapon();
        }

        /// <summary>
        /// Before InitializeWeaponModels it does nothing. After that it hides every weapon model
        /// and shows the one for the current weapon's type. If that weapon has an empty clip, is
        /// not reloading, and has no reserve ammo of its type, it switches to another weapon.
        /// </summary>
        private void UpdateVisibleWeapon()
        {
            if (weaponModels == null)
                return;

            for (int i = 0; i < weaponModels.Length; i++)
            {
                weaponModels[i].IsVisible = false;
            }

            WeaponType type = Weapons[currentWeaponIndex].Type;
            weaponModels[(int)type].IsVisible = true;

            // This also runs after ChangeWeapon, which calls back into this method, so switching
            // can chain; SkipEmptyWeapon limits how far.
            if (CurrentWeapon.AmmoInClip == 0 && !CurrentWeapon.IsReloading)
            {
                if (CurrentWeapon.AmmoType == AmmoType.Light)
                {
                    if (ammoStats[(int)AmmoType.Light] == 0)
                        SkipEmptyWeapon();
                }
                else
                {
                    if (ammoStats[(int)AmmoType.Heavy] == 0)
                        SkipEmptyWeapon();
                }
            }
        }

        /// <summary>
        /// Sets Direction from the stick input and speeds up; DoMovement later resets Direction
        /// from Rotation, so in practice this call mainly adds acceleration.
        /// </summary>
        public void Move(GameTime dt, Vector2 movement)
        {
            movement.Normalize();
            Direction = new Vector3(movement.X, 0, movement.Y);

            MoveForward(dt);
            
        }

        public void MoveForward(GameTime gameTime)
        {
            // Adds 1200 * elapsed seconds, which is about 20 at 60 frames per second; repeated
            // calls in one frame add up.
            acceleration += gameTime.ElapsedSeconds() * PLAYER_ACCELERATION_FACTOR;
        }

        public void RotateRight(GameTime gameTime)
        {
            // Negative angle about up at pi radians per second, the opposite turn from RotateLeft.
            Rotation *= Quaternion.CreateFromAxisAngle(Vector3.Up, -PLAYER_TURNING_SPEED * gameTime.ElapsedSeconds());
        }

        public void Rotate(GameTime gameTime, float turnAmount)
        {
            // turnAmount scales the turn rate: 1 gives pi radians per second, and a negative value
            // turns the other way.
            Rotation *= Quaternion.CreateFromAxisAngle(Vector3.Up, PLAYER_TURNING_SPEED * gameTime.ElapsedSeconds() * turnAmount);
        }

        public void MoveBackward(GameTime gameTime)
        {
            acceleration -= gameTime.ElapsedSeconds() * PLAYER_ACCELERATION_FACTOR;
        }

        /// <summary>
        /// Applies this frame's acceleration to the speed, or slows down when there was none. The
        /// speed is clamped to plus or minus 300 before the player moves along the heading taken
        /// from Rotation.
        /// </summary>
        public void DoMovement(GameTime gameTime)
        {
            Direction = Vector3.Normalize(Vector3.Transform(Vector3.UnitX, Rotation));
            if (acceleration != 0)
                currentSpeed += acceleration;
            else if (currentSpeed != 0)
            {
                float deAcceleration = PLAYER_DEACCELERATION_FACTOR * gameTime.ElapsedSeconds();
                // Moves the speed toward zero by at most 1200 * dt without passing it. At 60
                // frames per second a speed of 12 loses min(20, 12) = 12 and stops at exactly 0.
                currentSpeed += currentSpeed > 0 ? Math.Max(-deAcceleration, -currentSpeed) : Math.Min(deAcceleration, -currentSpeed);
            }

            currentSpeed = MathHelper.Clamp(currentSpeed, -PLAYER_MAX_SPEED, PLAYER_MAX_SPEED);
            Position += Direction * currentSpeed * gameTime.ElapsedSeconds();
            // Reset so that acceleration applies only in frames that had input.
            acceleration = 0;
        }

        /// <summary>
        /// Velocity in units per second; it is not scaled by frame time.
        /// </summary>
        public Vector3 GetProjectedMovement()
        {
            return Direction * currentSpeed;
        }

        public void RotateLeft(GameTime gameTime)
        {
            Rotation *= Quaternion.CreateFromAxisAngle(Vector3.Up, PLAYER_TURNING_SPEED * gameTime.ElapsedSeconds());
        }

        /// <summary>
        /// A shot happens only when the weapon's TryFire agrees. The ray comes from the player's
        /// pose and is tested against the current tile, and the player is taken out of the hits.
        /// Damage goes to at most Penetration hits, in the order ShootRay returns them.
        /// </summary>
        public void Fire(GameTime gameTime, DrawInfo di, bool justTriggered)
        {
            if (CurrentWeapon != null && Weapons[currentWeaponIndex].TryFire(this, justTriggered))
            {
                GameStatistics.PlayerStats[playerNumber].BulletsFired++;
                CollisionRay ray = CollisionRay.CreateFromModelInfo(Position, Rotation);
                Vector2 hitNormal = Vector2.Zero;

                // Requires the parent node to be a LevelTileNode. hits and shootRayResultDistances
                // are parallel lists, with the same index for the same object.
                hits = gameWrapper.CollisionSimulator.ShootRay(ray, (Parent as LevelTileNode).Tile, out hitNormal);
                // The ray start is moved to world XZ, so fragment, blood and tracer positions are
                // in world space.
                ray.Position = new Vector2(WorldPosition.X, WorldPosition.Z);
                muzzleFlash.LightPosition = WorldPosition + new Vector3(ray.Direction.X, 2, ray.Direction.Y) * 30;
                di.UpdatePointLights.Add(muzzleFlash);

                // The player's own distance entry is removed before the player is removed from
                // hits, so the two lists stay aligned by index.
                int ownHitIndex = hits.IndexOf(this);
                if (ownHitIndex > -1)
                    gameWrapper.CollisionSimulator.shootRayResultDistances.RemoveAt(ownHitIndex);
                
                hits.Remove(this);

                traceCount++;

                if (hits.Count > 0)
                {
                    // Impact fragments are spawned only when the first hit is not an enemy and a
                    // surface normal came back. They are placed using the distance of the last
                    // entry in hits.
                    if (!(hits[0] is Enemy) && hitNormal != Vector2.Zero)
                        gameWrapper.fragments.DoFragments(ray.Position + ray.Direction * gameWrapper.CollisionSimulator.shootRayResultDistances[hits.Count - 1],
                            -hitNormal, ray.Direction, 50, 15);

                    int damage = CurrentWeapon.Damage;

                    // For example, with Penetration 2 and three objects on the ray, only the first
                    // two take damage and count as hits.
                    for (int i = 0; i < hits.Count && i < CurrentWeapon.Penetration; i++)
                    {
                        // Tested before the general Enemy branch, so the cannon gets the true flag
                        // and fragments instead of blood.
                        if (hits[i] is ZombieCannon)
                        {
                            (hits[i] as Enemy).TakeDamage(damage, playerNumber, true, ray.Direction);
                            gameWrapper.fragments.DoFragments(ray.Position + ray.Direction * gameWrapper.CollisionSimulator.shootRayResultDistances[i],
                                -hitNormal, ray.Direction, 50, 15);
                        }
                        else if (hits[i] is Enemy)
                        {
                            (hits[i] as Enemy).TakeDamage(damage, playerNumber, false, ray.Direction);
                            gameWrapper.blood.DoFragments(ray.Position + ray.Direction * gameWrapper.CollisionSimulator.shootRayResultDistances[i],
                                ray.Direction, 10, 50);
                        }
                        else if (hits[i] is Player)
                        {
                            (hits[i] as Player).TakeDamage(damage / 4, Vector2.Negate(ray.Direction));
                            gameWrapper.blood.DoFragments(ray.Position + ray.Direction * gameWrapper.CollisionSimulator.shootRayResultDistances[i],
                                ray.Direction, 10, 50);
                        }
                        // Counted for every object within Penetration, whatever its type.
                        GameStatistics.PlayerStats[playerNumber].BulletsHit++;
                    }

                    // The tracer is drawn when the counter is exactly 5 on a shot that hit
                    // something, and it is aimed to the first hit's distance.
                    if (traceCount == 5)
                    {
                        gameWrapper.tracer.Trace(ray, 70, gameWrapper.CollisionSimulator.shootRayResultDistances[0]);
                        traceCount = 0;
                    }
                }
            }
        }

        public override void Update(GameTime gameTime , DrawInfo di)
        {
            // The weapon updates first, so a reload or cooldown moves forward before this frame's
            // movement and drawing.
            UpdateWeapons(gameTime);

            //	Point at the cannon with the parabol
            if (gameWrapper.goalNode != null)
            {
                Vector2 direction = new Vector2(gameWrapper.goalNode.WorldPosition.X - WorldPosition.X, gameWrapper.goalNode.WorldPosition.Z - WorldPosition.Z);
                direction.Normalize();
                float yaw = (float)Math.Atan2(direction.Y, direction.X);

                // Multiplying by the conjugate of the player's rotation undoes the body's turn, so
                // the dish faces the goal in world terms whichever way the player faces.
                Matrix bm = Matrix.CreateFromQuaternion(Quaternion.Conjugate(Rotation) * Quaternion.CreateFromYawPitchRoll(-yaw, 0, 0));

                playerModel.StaticManipulator["Parabol"] = parabolFix * bm * playerModel.Model.Bones["Parabol"].Transform;
                playerModel.StaticManipulator["Parabol_Connector"] = bm * playerModel.Model.Bones["Parabol_Connector"].Transform;
            }

            // The body leans in proportion to speed: at 300 the pitch is 45/2 = 22.5 degrees, and
            // at -150 it is -11.25 degrees.
            playerModel.Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.PiOver2, (currentSpeed / PLAYER_MAX_SPEED) * MathHelper.PiOver4 / 2, 0);
            base.Update(gameTime, di);
        }

        public void Reload()
        {
            if (CurrentWeapon != null)
                CurrentWeapon.Reload(this);
        }

        void UpdateWeapons(GameTime gameTime)
        {
            if (CurrentWeapon != null)
                CurrentWeapon.Update(gameTime, this);
        }

        /// <summary>
        /// damageTaken adds half the damage as frames of red overlay: 10 damage gives 5 frames.
        /// Health is not clamped here.
        /// </summary>
        public void TakeDamage(int damage, Vector2 fromDirection)
        {
            currentHealth -= damage;
            damageTaken += damage / 2;
        }

        /// <summary>
        /// Changes from a weapon with no ammunition left, trying each slot once, so that it stops
        /// when no weapon has any ammunition.
        /// </summary>
        private void SkipEmptyWeapon()
        {
            // With two slots, the first call counts 1 and switches. If the next weapon is empty
            // too, the nested call from UpdateVisibleWeapon counts 2, does not switch, and resets
            // the counter, so the chain stops after one pass.
            if (++emptyWeaponsSkipped < MAX_WEAPONS)
                ChangeWeapon();
            emptyWeaponsSkipped = 0;
        }

        /// <summary>
        /// Cancels any reload, then steps through the slots from the next one onward and stops at
        /// the first that holds a weapon. With only one weapon it comes back to the same slot. With
        /// an empty current slot it only refreshes the models.
        /// </summary>
        public void ChangeWeapon()
        {
            if (CurrentWeapon != null)
            {
                CurrentWeapon.AbortReload();
                for (int i = 0; i < MAX_WEAPONS; i++)
                {
                    currentWeaponIndex = ++currentWeaponIndex % MAX_WEAPONS;
                    if (Weapons[currentWeaponIndex] != null) break;
                }
            }
            UpdateVisibleWeapon();
        }

        /// <summary>
        /// Decides whether a weapon lying on the ground should be taken now. Where it is only
        /// offered, it sets ShowPickupMessage and PickupType so the HUD can prompt; WantsToPickup
        /// means the player asked to swap.
        /// </summary>
        public bool WantsWeapon(WeaponType type)
        {
            int emptyWeaponSlotCount = 0;

            for (int i = 0; i < MAX_WEAPONS; i++)
            {
                // Empty slots are counted only up to the first slot holding this type, because the
                // loop returns there.
                if (Weapons[i] == null)
                {
                    emptyWeaponSlotCount++;
                }
                else if (Weapons[i].Type == type)
                {
                    // Same type as the weapon in hand: it is taken only on request, which lets the
                    // swap refill it. Same type in the other slot: it is refused with no prompt.
                    if (i == currentWeaponIndex)
                    {
                        if (WantsToPickup)
                            return true;

                        ShowPickupMessage = true;
                        PickupType = type;
                        return false;
                    }
                    else
                        return false;
                }
            }

            if (emptyWeaponSlotCount > 0)
            {
                // A small weapon is only offered even when a slot is free; TryGiveWeapon refuses a
                // second small weapon.
                if (WeaponFactory.IsSmallWeapon(type))
                {
                    if (WantsToPickup)
                        return true;

                    ShowPickupMessage = true;
                    PickupType = type;
                    return false;
                }
                else
                    return true;
            }
            else
            {
                // Both slots are full, so taking the weapon means exchanging one, which happens
                // only on request.
                if (WantsToPickup)
                    return true;

                ShowPickupMessage = true;
                PickupType = type;
                return false;
            }
        }

        /// <summary>
        /// True when any slot holds a weapon that WeaponFactory calls small.
        /// </summary>
        private bool HasSmallWeapon()
        {
            for (int i = 0; i < MAX_WEAPONS; i++)
            {
                if (Weapons[i] != null && WeaponFactory.IsSmallWeapon(Weapons[i].Type))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// At most one small weapon can be carried. The new weapon goes into the first empty slot
        /// and becomes current. It returns false when the slots are full or a small weapon is
        /// already held.
        /// </summary>
        public bool TryGiveWeapon(Weapon weapon)
        {
            if (WeaponFactory.IsSmallWeapon(weapon.Type) && HasSmallWeapon())
                return false;

            for (int i = 0; i < MAX_WEAPONS; i++)
            {
                if (Weapons[i] == null)
                {
                    Weapons[i] = weapon;
                    currentWeaponIndex = i;
                    UpdateVisibleWeapon();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Puts the new weapon in the first slot holding the same size class, small or not, and
        /// hands back the weapon it replaced. Every slot must be filled, because each slot's Type
        /// is read. If no slot matches, slot 0 is used.
        /// </summary>
        public Weapon ExchangeWithCurrentWeapon(Weapon weapon)
        {
            int swappableIndex = 0;

            if (WeaponFactory.IsSmallWeapon(weapon.Type))
            {
                for (int i = 0; i < MAX_WEAPONS; i++)
                {
                    if (WeaponFactory.IsSmallWeapon(Weapons[i].Type))
                    {
                        swappableIndex = i;
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < MAX_WEAPONS; i++)
                {
                    if (!WeaponFactory.IsSmallWeapon(Weapons[i].Type))
                    {
                        swappableIndex = i;
                        break;
                    }
                }
            }

            Weapon returned = Weapons[swappableIndex];
            Weapons[swappableIndex] = weapon;

            // With two full slots, ChangeWeapon steps to the other slot, which is the one just
            // swapped, so the new weapon ends up in hand.
            if (swappableIndex != currentWeaponIndex)
                ChangeWeapon();

            UpdateVisibleWeapon();

            // Cleared so that holding the pickup input does not trigger another swap at once.
            WantsToPickup = false;

            return returned;
        }

        /// <summary>
        /// No upper cap; the HUD still draws only the first 15 light or 10 heavy icons.
        /// </summary>
        public void GiveAmmo(int count, AmmoType type)
        {
            if (type == AmmoType.Light)
                ammoStats[(int)AmmoType.Light] += count;

            else
                ammoStats[(int)AmmoType.Heavy] += count;
        }

        /// <summary>
        /// Only works when the player is below full health, and caps the result: 90 + 25 becomes
        /// 100 and returns true; at 100 it returns false and changes nothing.
        /// </summary>
        internal bool TryGiveHealth(int healthAmount)
        {
            if (currentHealth < STARTING_HEALTH)
            {
                currentHealth += healthAmount;
                if (currentHealth > STARTING_HEALTH)
                    currentHealth = STARTING_HEALTH;
                return true;
            }

            return false;
        }

        public void DrawPlayerHUD(GameTime gameTime, GraphicsDevice graphics, SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            // Everything is drawn in one deferred batch, so later calls draw on top. The damage
            // flash covers weapons, health and the prompt, and the minimap is drawn last.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);

            DrawWeapons(graphics, spriteBatch);

            DrawHealth(graphics, spriteBatch);

            DrawPickupMessage(graphics, spriteBatch, spriteFont);

            DrawDamage(graphics, spriteBatch);

            DrawMinimap(graphics, spriteBatch);

            spriteBatch.End();
        }

        private void DrawDamage(GraphicsDevice graphics, SpriteBatch spriteBatch)
        {
            if (damageTaken > 0)
            {
                // The overlay is 24 to 35 pixels larger than the viewport and starts at -24, and
                // it gets a random flip each frame, so the edges flicker while damageTaken lasts.
                int w = graphics.Viewport.Width + Util.Random.Next(12) + 24;
                int h = graphics.Viewport.Height + Util.Random.Next(12) + 24;
                SpriteEffects se = SpriteEffects.None;
                int rand = Util.Random.Next(3);
                if (rand == 1)
                    se = SpriteEffects.FlipHorizontally;
                else if (rand == 2)
                    se = SpriteEffects.FlipVertically;
                double dbl = Util.Random.NextDouble();
                Rectangle rect = new Rectangle(-24, -24, w, h);
                spriteBatch.Draw(damageTexture, rect, null, Color.Red, 0, Vector2.Zero, se, 0);
                damageTaken--;
            }
        }

        /// <summary>
        /// Draws the swap prompt and the offered weapon's icon centred on screen, then clears the
        /// flag, so WantsWeapon must set it again every frame for the prompt to stay up.
        /// </summary>
        private void DrawPickupMessage(GraphicsDevice graphics, SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            if (ShowPickupMessage)
            {
                const float SCALE = 1.6f;
                const float SECOND_SCALE = 0.6f;

                Color TEXT_COLOR = Color.White;
                Color TEXTURE_COLOR = Color.White;

                Texture2D weapon = WeaponFactory.WhiteTextures[PickupType];

                StringBuilder sb = new StringBuilder();
                sb.Append("Press ");
                GamePrototype.GUI.ControllerType ct = gameWrapper.PlayerControllerTypes[playerNumber];
                // Controller types below 2 use keyboard rows in controls and show that row's key;
                // any other type is a gamepad and shows the Y button.
                if ((int)ct < 2)
                    sb.Append(controls[(int)ct, 7].ToString());
                else
                    sb.Append(Buttons.Y.ToString());
                sb.Append(" to swap with ");

                float msgWidth = spriteFont.MeasureString(sb).X * SCALE;
                // The combined width is the text scaled by 1.6 plus the icon scaled by 0.6, and it
                // is centred horizontally; the icon is drawn right after the text.
                float weaponWidth = msgWidth + weapon.Width * SECOND_SCALE;
                float xMsg = graphics.Viewport.Width / 2 - weaponWidth / 2f;
                float yMsg = graphics.Viewport.Height / 2 - weapon.Height * SECOND_SCALE / 2f;


                spriteBatch.DrawString(spriteFont, sb,
                    new Vector2(xMsg, yMsg),
                    TEXT_COLOR, 0, Vector2.Zero,
                    SCALE, SpriteEffects.None, 0);

                spriteBatch.Draw(
                    weapon,
                    new Rectangle((int)(xMsg + msgWidth), (int)(yMsg - weapon.Height * SECOND_SCALE / 2), (int)(weapon.Width * SECOND_SCALE), (int)(weapon.Height * SECOND_SCALE)),
                    TEXTURE_COLOR
                    );

                ShowPickupMessage = false;
            }
        }

        private void DrawHealth(GraphicsDevice graphics, SpriteBatch spriteBatch)
        {
            //Draw Circle
            spriteBatch.Draw(healthHeart,
                new Vector2(graphics.Viewport.Width - HUD_RIGHT_SPACING - HUD_HEALTHBAR_WIDTH - 5 - HUD_HEALTHHEART_SIZE, graphics.Viewport.Height - HUD_BOTTOM_SPACING - HUD_HEALTHHEART_SIZE),
                Color.White);

            //Draw bar

            float scale = 1.5f;
            // The fill width is 1.5 pixels per health point, so 60 health draws 90 of the 150
            // pixels. The outline is drawn after it, on top.
            spriteBatch.Draw(texture,
                new Rectangle(graphics.Viewport.Width - HUD_RIGHT_SPACING - HUD_HEALTHBAR_WIDTH, graphics.Viewport.Height - HUD_BOTTOM_SPACING - HUD_HEALTHBAR_HEIGHT, (int)(scale * currentHealth), HUD_HEALTHBAR_HEIGHT),
                HUD_HEALTH_COLOR);

            //Draw outline
            spriteBatch.Draw(healthBar,
                new Vector2(graphics.Viewport.Width - HUD_RIGHT_SPACING - HUD_HEALTHBAR_WIDTH, graphics.Viewport.Height - HUD_BOTTOM_SPACING - HUD_HEALTHBAR_HEIGHT),
                HUD_HEALTH_OUTLINE_COLOR);
        }

        /// <summary>
        /// Draws the current weapon's dark outline, with a bright copy cropped to show the clip or,
        /// while reloading, the reload progress. Above it go two rows of reserve ammo icons, and
        /// above those a smaller icon for the other slot's weapon.
        /// </summary>
        private void DrawWeapons(GraphicsDevice graphics, SpriteBatch spriteBatch)
        {
            if (CurrentWeapon != null)
            {
                int texWidth = WeaponFactory.WhiteTextures[CurrentWeapon.Type].Width;
                // Pixels of icon per round: a 120-pixel icon with a 30-round clip gives 4, so 15
                // rounds show 60 pixels.
                float widthRatio = (float)texWidth / CurrentWeapon.ClipSize;

                spriteBatch.Draw(
                    WeaponFactory.BlackTextures[CurrentWeapon.Type],
                    new Vector2(HUD_LEFT_SPACING, graphics.Viewport.Height - WeaponFactory.BlackTextures[CurrentWeapon.Type].Height - HUD_BOTTOM_SPACING),
                    Color.White
                    );

                if (!CurrentWeapon.IsReloading)
                    spriteBatch.Draw(
                    WeaponFactory.WhiteTextures[CurrentWeapon.Type],
                    new Vector2(HUD_LEFT_SPACING, graphics.Viewport.Height - WeaponFactory.BlackTextures[CurrentWeapon.Type].Height - HUD_BOTTOM_SPACING),
                    new Rectangle?(new Rectangle(0, 0, (int)(widthRatio * CurrentWeapon.AmmoInClip), WeaponFactory.WhiteTextures[CurrentWeapon.Type].Height)),
                    HUD_AMMO_COLOR
                    );
                else
                    spriteBatch.Draw(
                        WeaponFactory.WhiteTextures[CurrentWeapon.Type],
                        new Vector2(HUD_LEFT_SPACING, graphics.Viewport.Height - WeaponFactory.BlackTextures[CurrentWeapon.Type].Height - HUD_BOTTOM_SPACING),
                        new Rectangle?(new Rectangle(0, 0, (int)(WeaponFactory.WhiteTextures[CurrentWeapon.Type].Width * CurrentWeapon.GetReloadProgress()), WeaponFactory.WhiteTextures[CurrentWeapon.Type].Height)),
                        HUD_AMMO_RELOAD_COLOR
                        );

                if (CurrentWeapon != null)
                {
                    bool isLightAmmo = CurrentWeapon.AmmoType == AmmoType.Light;
                    // Icons for the held weapon's ammo type are bright; the other type's icons are
                    // faint.
                    Color lightColor = isLightAmmo ? Color.White : HUD_AMMO_ALMOST_OUTLINE;
                    Color heavyColor = !isLightAmmo ? Color.White : HUD_AMMO_ALMOST_OUTLINE;

                    float xBullet = HUD_LEFT_SPACING;
                    float xAmmo = HUD_LEFT_SPACING;

                    // The held weapon's ammo row sits just above the weapon icon, and the other
                    // row sits one row higher.
                    float yBullet = isLightAmmo ? graphics.Viewport.Height - HUD_BOTTOM_SPACING - WeaponFactory.BlackTextures[CurrentWeapon.Type].Height - 2 * HUD_WEAPON_AMMO_SPACING - HUD_HEAVY_AMMO_SIZE - HUD_BOTTOM_SPACING : graphics.Viewport.Height - HUD_BOTTOM_SPACING - WeaponFactory.BlackTextures[CurrentWeapon.Type].Height - HUD_WEAPON_AMMO_SPACING - HUD_HEAVY_AMMO_SIZE;
                    float yAmmo = isLightAmmo ? graphics.Viewport.Height - HUD_BOTTOM_SPACING - WeaponFactory.BlackTextures[CurrentWeapon.Type].Height - HUD_WEAPON_AMMO_SPACING - HUD_LIGHT_AMMO_SIZE : graphics.Viewport.Height - HUD_BOTTOM_SPACING - WeaponFactory.BlackTextures[CurrentWeapon.Type].Height - 2 * HUD_WEAPON_AMMO_SPACING - HUD_HEAVY_AMMO_SIZE - HUD_BOTTOM_SPACING;

                    for (int i = 0; i < MAX_LIGHT_AMMO; i++)
                    {
                        // A round still in reserve is drawn in the row colour. An empty place
                        // shows a faint outline only in the active row and is transparent in the
                        // other.
                        spriteBatch.Draw(lightAmmo,
                            new Vector2(xAmmo, yAmmo),
                            i < ammoStats[(int)AmmoType.Light] ? lightColor : isLightAmmo ? HUD_AMMO_OUTLINE : Color.TransparentWhite);
                        xAmmo += HUD_LIGHT_AMMO_SIZE + 5;
                    }

                    for (int i = 0; i < MAX_HEAVY_AMMO; i++)
                    {
                        spriteBatch.Draw(heavyAmmo,
                            new Vector2(xBullet, yBullet),
                            i < ammoStats[(int)AmmoType.Heavy] ? heavyColor : !isLightAmmo ? HUD_AMMO_OUTLINE : Color.TransparentWhite);
                        xBullet += (HUD_HEAVY_AMMO_SIZE + 5);
                    }
                }

                float yOffset = 34;

                Weapon secondaryWeapon = TryGetSecondaryWeapon();
                if (secondaryWeapon != null)
                {
                    Texture2D black2 = WeaponFactory.BlackTextures[secondaryWeapon.Type];
                    Texture2D white2 = WeaponFactory.WhiteTextures[secondaryWeapon.Type];
                    float widthRatio2 = (float)white2.Width / secondaryWeapon.ClipSize;

                    // The secondary icon sits 34 pixels plus its scaled height above the primary
                    // icon.
                    int yPos2 = graphics.Viewport.Height - WeaponFactory.BlackTextures[CurrentWeapon.Type].Height - (int)yOffset - (int)(black2.Height * HUD_SECONDARY_WEAPON_SCALE) - HUD_BOTTOM_SPACING;

                    // A full-width faint copy first, then a part cropped to the clip fraction on
                    // top. Both are drawn at 0.6 scale, so the crop is measured in texture pixels
                    // before scaling.
                    spriteBatch.Draw(
                        white2,
                        new Rectangle(
                               HUD_LEFT_SPACING,
                               yPos2,
                               (int)(white2.Width * HUD_SECONDARY_WEAPON_SCALE),
                               (int)(black2.Height * HUD_SECONDARY_WEAPON_SCALE)
                            ),
                        HUD_SEC_AMMO_EMPTY_COLOR);

                    spriteBatch.Draw(
                        white2,
                        new Vector2(HUD_LEFT_SPACING, yPos2),
                        new Rectangle?(new Rectangle(0, 0, (int)(widthRatio2 * secondaryWeapon.AmmoInClip), black2.Height)),
                        HUD_SEC_AMMO_COLOR,
                        0,
                        Vector2.Zero,
                        HUD_SECONDARY_WEAPON_SCALE,
                        SpriteEffects.None,
                        0 
                        );
                }
            }
        }

        /// <summary>
        /// The other slot: slot 0 unless slot 0 is current, then slot 1, which ties this to two
        /// slots.
        /// </summary>
        private Weapon TryGetSecondaryWeapon()
        {
            if (Weapons[currentWeaponIndex != 0 ? 0 : 1] != null)
                return Weapons[currentWeaponIndex != 0 ? 0 : 1];
            else
                return null;
        }

        /// <summary>
        /// Rebuilds the texture if a new tile was entered, then draws it at 3x scale and rotated
        /// about its centre so the player's heading points up.
        /// </summary>
        private void DrawMinimap(GraphicsDevice graphics, SpriteBatch spriteBatch)
        {
            if (minimapUnclean)
                PaintMinimap(graphics);

            float mapSize = 3f;
            int mapWidth = (int)(mapSize * minimapDiagonalSize);
            // The centre is placed one full scaled diagonal in from the top and right edges, twice
            // the most the rotated image can reach, so it stays inside those edges at any angle.
            Vector2 tpos = new Vector2(graphics.Viewport.Width - (10 + mapWidth), 10+mapWidth);
            Vector2 origin = new Vector2(miniMap.Width / 2, miniMap.Height / 2);
            float rotationy =  (float)-Math.Atan2(Direction.Z, Direction.X) - MathHelper.PiOver2;
            spriteBatch.Draw(miniMap, 
                tpos, 
                null, 
                Color.White, 
                rotationy, 
                origin, 
                mapSize, 
                SpriteEffects.None, 
                0);
        }

        /// <summary>
        /// Runs when the player crosses into another tile node; it records the tile and marks the
        /// minimap for a rebuild on its next draw.
        /// </summary>
        protected override void MoveToOtherNode(LevelTileNode node)
        {
            currentTile = node.Tile;
            if (!visitedTiles.Contains(node.Tile))
            {
                visitedTiles.Add(node.Tile);
            }
            minimapUnclean = true;
            base.MoveToOtherNode(node);
        }

        /// <summary>
        /// Builds a new texture covering the bounding box of the visited tiles. Each tile's cached
        /// image is turned to match its rotation and copied into place, with a blue square marking
        /// the current tile. The old texture is then replaced.
        /// </summary>
        private void PaintMinimap(GraphicsDevice graphics)
        {
            if (visitedTiles.Count == 0)
            {
                return;
            }

            int leftX, topY, rightX, bottomY;
            leftX = rightX = visitedTiles[0].X;
            topY = bottomY = visitedTiles[0].Y;

            foreach (var tile in visitedTiles)
            {
                leftX = leftX > tile.X ? tile.X : leftX;
                rightX = rightX < tile.X ? tile.X : rightX;
                topY = topY > tile.Y ? tile.Y : topY;
                bottomY = bottomY < tile.Y ? tile.Y : bottomY;
            }

            int height = bottomY - topY + 1;
            int width = rightX - leftX + 1;
            int tileSize = endTile.Height;
            int textureCountWidth = 2;
            int textureCountHeight = 2;

            //Determine how many tiles we have in each direction
            while (textureCountWidth < width)
            {
                textureCountWidth *= 2;
            }
            while (textureCountHeight < height)
            {
                textureCountHeight *= 2;
            }

            //Construct our new texture for the minimap

            Texture2D miniMapTexture = new Texture2D(
                graphics,
                textureCountWidth * tileSize,
                textureCountHeight * tileSize, true,
                SurfaceFormat.Color);

            Color[] miniMapData = new Color[textureCountWidth * tileSize * textureCountHeight * tileSize];
            for (int i = 0; i < textureCountWidth * tileSize * textureCountHeight * tileSize; i++)
            {
                miniMapData[i] = Color.White;
            }

            // The marker is half a tile wide and is inset a quarter tile, so it sits in the
            // centre.
            int centerCircleSize = tileSize / 2;
            int centerCircleOffset = centerCircleSize / 2;


            Color[] centralCircle = new Color[centerCircleSize * centerCircleSize];
            for (int i = 0; i < centerCircleSize * centerCircleSize; i++)
            {
                centralCircle[i] = Color.Blue;
            }


            Color[] temp = new Color[tileSize * tileSize];

            Color[,] tileMatrix = new Color[tileSize, tileSize];

            //For every tile we have, set the corresponding color array.
            foreach (var tile in visitedTiles)
            {
                temp = (Color[])tileData[tile.TileType].Clone();

                // Up needs no turn; Right, Down and anything else get one, two and three clockwise
                // quarter turns.
                if (tile.Rotation != GameEngine.LevelGeneration.Rotation.Up)
                {
                    //Copy original to 2d array
                    for (int i = 0; i < tileSize; i++)
                    {
                        for (int j = 0; j < tileSize; j++)
                        {
                            tileMatrix[i, j] = temp[i * tileSize + j];
                        }
                    }

                    //Rotate 
                    int rotationAmount;
                    if (tile.Rotation == GameEngine.LevelGeneration.Rotation.Right)
                        rotationAmount = 1;
                    else if (tile.Rotation == GameEngine.LevelGeneration.Rotation.Down)
                        rotationAmount = 2;
                    else
                        rotationAmount = 3;

                    for (int i = 0; i < rotationAmount; i++)
                        tileMatrix = RotateMatrix(tileMatrix, tileSize);

                    //Copy back to 1d temp
                    for (int i = 0; i < tileSize; i++)
                    {
                        for (int j = 0; j < tileSize; j++)
                        {
                            temp[i * tileSize + j] = tileMatrix[i, j];
                        }
                    }                    
                }

                // This works out to tile.X - leftX. With leftX 2, rightX 4 and width 3, a tile at
                // X 3 lands in column 1.
                int xTexCoord = ((width-1)-(rightX - tile.X)) * tileSize;
                int yTexCoord = (tile.Y - topY) * tileSize;

                //Update our minimap texture
                miniMapTexture.SetData<Color>(0, new Rectangle(xTexCoord, yTexCoord, tileSize, tileSize), temp, 0, temp.Length, SetDataOptions.None);

                //If this is the players current tile, draw a small circle in it's center.
                if (tile == currentTile)
                    miniMapTexture.SetData<Color>(0, new Rectangle(xTexCoord + centerCircleOffset, yTexCoord + centerCircleOffset, centerCircleSize, centerCircleSize), centralCircle, 0, centralCircle.Length, SetDataOptions.None);

            }
            // A 4x2-tile map with 32-pixel tiles is 128x64, which gives a diagonal of 143 pixels.
            minimapDiagonalSize = (int)Math.Sqrt(miniMapTexture.Width * miniMapTexture.Width + miniMapTexture.Height * miniMapTexture.Height);

            // The 1x1 fill texture is still used by the health bar, so only earlier minimap
            // textures are disposed.
            if (miniMap != texture)
                miniMap.Dispose();
            miniMap = miniMapTexture;
            minimapUnclean = false;
        }

        /// <summary>
        /// Returns a new n by n array turned a quarter turn clockwise: each element (i, j) takes
        /// the input at (n-1-j, i), so the new top-left comes from the old bottom-left.
        /// </summary>
        private Color[,] RotateMatrix(Color[,] matrix, int n)
        {
            Color[,] ret = new Color[n, n];

            for (int i = 0; i < n; ++i)
            {
                for (int j = 0; j < n; ++j)
                {
                    ret[i, j] = matrix[n - j - 1, i];
                }
            }

            return ret;
        }
    }
}
