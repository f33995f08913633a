/*
 * Drives one zombie bear enemy: a thrown projectile that lands and turns into a walker, a timed
 * melee swing that hurts a player, a spinning death fling, and a size factor that scales its
 * strength. Each frame, Update runs in order: projectile flight or cooldown and range check, then
 * the swing animation, then death handling, then growth, then the base enemy update. TryDealDamage
 * only arms a swing. UpdateAttackAnimation later calls DealDamage at the hit keyframe, which
 * checks range again. SetSuper, Grow and SetSize share superFactor, which sets tint, scale,
 * radius, reach, speed and damage together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using GameEngine;
using GameEngine.Helpers;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using GameEngine.Animation;
using GameEngine.Xml;
using GameEngine.ScreenSystem;

namespace GamePrototype.GameLogic
{
    public class ZombieBear : Enemy
    {
        public static string[] SuperSounds = { "Audio/Arnies/Arni1of2", "Audio/Arnies/Arni2of2", "Audio/Arnies/ArniARRGE1", "Audio/Arnies/ArniARRGE2"
                                             , "Audio/Arnies/ArniMonkey"};
        // Sounds to play when attacking
        public String[] AttackSounds = { "Audio/Ambient/bear4", "Audio/Ambient/bear3", "Audio/Ambient/bear1" };
        // Time before the next attack in the case of hitting the player.
        private const int COOL_DOWN_TIME = 350;
        // Zombie reach
        private const int ATTACK_REACH = 43;
        // Zombie radius
        private const float ZOMBIE_RADIUS = 33f;
        // Sound to play when the zombie die
        private const string ZOMBIE_DEAD_SOUND = "Audio/zombiedead";
        // The time the spin death animation takes
        private const int DEATH_ANIMATION_LENGTH = 4000;
        // The damage the zombie deal on attack
        private float damage;
        // Reference to the CollisionSimulator
        CollisionSimulator collisionSimulator;
        // The Model = 3D Model of the zombie
        public ModelNode Model { get; set; }
        // Used for starting a timer for the ammount of time the death animation lasts
        float animationStarted;
        // Indicates if the animation is done
        bool animationDone;
        // The Spin death furnction start a spin around whatever axis. The spinning is saved in this rotation.
        Quaternion spinDeathRotation;
        // The spindeath simulaes a explotion where the zombie is hit. This direction is the direction of the explotion
        Vector3 spinDeathDirection;
        // The zombies range i.e how close it need to get before it will attempt attack.
        private int reach = ATTACK_REACH;
        // Indicates if the zombie can attack or if its cooling down
        private bool canAttack = true;
        // Time when the last attack occured.
        private float lastAttack;
        // The target of the zombie attack
        private Player attackTarget;

        /// <summary>
        /// True from the moment TryDealDamage arms a swing until UpdateAttackAnimation passes the
        /// last keyframe.
        /// </summary>
        private bool isAttacking = false;
        /// <summary>
        /// Index into KeyFrames and Rotations. During interpolation it stays at 0 to 2, because
        /// reaching the last keyframe ends the swing first.
        /// </summary>
        private int attackFrame = 0;
        // Factor for how strong the zombie is
        public float superFactor = 1f;
        // Set true when the attack has been delt
        private bool damageDealt = false;
        /// <summary>
        /// Swing keyframe times in seconds, measured from the start of the swing. The whole swing
        /// lasts 0.2 s.
        /// </summary>
        public float[] KeyFrames = { 0f, 0.05f, 0.15f, 0.2f };
        /// <summary>
        /// Spine rotation for each keyframe. The yaw goes -22.5° for the wind-up, then +45° for the
        /// strike, then back to identity.
        /// </summary>
        public Quaternion[] Rotations = { Quaternion.Identity, Quaternion.CreateFromYawPitchRoll(-22.5f * MathHelper.Pi / 180f, 0, 0),
                                          Quaternion.CreateFromYawPitchRoll(45 * MathHelper.Pi / 180f, 0, 0), Quaternion.Identity};
        // | Frame |  Name  |
        //    0    | Idle   |
        //    1    | Attack | wind up
        //    2    | Attack | hit
        //    cool..
        //    3    |  Idle  |
        // The frame after which the damage is dealt
        private int dmgDealingFrame = 2;
        /// <summary>
        /// Seconds since the swing started. It is reset to 0 when the swing ends.
        /// </summary>
        private float attackTime = 0f;
        private GameWrapper gameWrapper;
        // Indicates if this is an projectile.
        public bool IsProjectile;
        // Flying speed for the projectile
        public float FlyingSpeed = 300f;

        /// <summary>
        /// Base hitpoints and move speed go to Enemy. The model is added as a child node and offset
        /// 4 units along X.
        /// </summary>
        public ZombieBear(String id, float damage, int hitpoints, float moveSpeed, CollisionSimulator collisionSimulator,ContentManager content, GameWrapper wrapper) : base(id, hitpoints, moveSpeed)
        {
            this.damage = damage;
            this.collisionSimulator = collisionSimulator;
            this.gameWrapper = wrapper;
            // Loads the death sound up front so it can be played from Update.
            AudioManager.LoadSoundEffect(content, ZOMBIE_DEAD_SOUND);
            
            Model = new ModelNode("ZombieModel");
            Model.Asset = "models\\zombiebear\\deadbear";
            Model.AnimationFactor = 2;
            Model.Position.X += 4;
            radius = ZOMBIE_RADIUS;
            this.ChildNodes.Add(Model);
        }

        /// <summary>
        /// Resolves a swing at most once. If the zombie is dead or has already dealt damage, it
        /// only sets the flag. Otherwise it repeats the reach-circle test against the stored
        /// attackTarget, so a player who stepped out since the swing was armed takes no damage. A
        /// hit sets canAttack false and restarts the cooldown. A miss leaves canAttack true, so a
        /// new swing can start at once.
        /// </summary>
        public void DealDamage()
        {
            if (Dead || damageDealt)
            {
                damageDealt = true;
                return;
            }
            damageDealt = true;
            var me = new Vector2(this.WorldPosition.X, this.WorldPosition.Z);
            var other = new Vector2(attackTarget.WorldPosition.X, attackTarget.WorldPosition.Z);
            var c1 = new BoundingCircle(me, reach);
            var c2 = new BoundingCircle(other, attackTarget.radius);
            Vector2 nada = Vector2.Zero;
            if (c2.Intersects(c1, out nada) )
            {
                GameStatistics.CommonStats.DamageFromZombies += (int)damage;
                attackTarget.TakeDamage((int)damage, Vector2.Zero);
                // Exact float equality works here because Grow clamps superFactor with Math.Min to
                // exactly 1.5f.
                if (this.superFactor == 1.5f)
                {
                    AudioManager.PlaySoundEffect(SuperSounds[Util.Random.Next(SuperSounds.Length)], 1.5f, (float)Util.Random.NextDouble() * -0.25f);
                }
                else
                {
                    // Pitch offset is random in [superFactor - 1.5, superFactor - 0.5). For
                    // superFactor 1 that is [-0.5, 0.5).
                    AudioManager.PlaySoundEffect(AttackSounds[Util.Random.Next(AttackSounds.Length)], 1, (float)Util.Random.NextDouble() - 1.5f + this.superFactor);
                }

                // Blood sprays from the zombie toward the target.
                gameWrapper.blood.DoFragments(me, Vector2.Normalize(other - me), 10, 50);
                canAttack = false;
                lastAttack = 0f;
            }
            
        }

        /// <summary>
        /// Keeps attackTime moving and works out the current frame by scanning every keyframe at or
        /// before attackTime. Damage fires on the first update after frame 2 is reached. On that
        /// update the scan starts at i = 0 while attackFrame is still 2, which meets the condition.
        /// Later updates hit the damageDealt guard. Example: steps at 0.15 and then 0.166 set frame
        /// 2, then deal damage.
        /// </summary>
        public void UpdateAttackAnimation(GameTime time)
        {
            attackTime += Util.ElapsedSeconds(time);

            // If one large time step jumps past 0.2 s, the hit frame is never scanned. DealDamage
            // is called here so the swing still resolves.
            if (attackTime >= KeyFrames[KeyFrames.Length - 1])
            {
                isAttacking = false;
                attackFrame = 0;
                attackTime = 0f;
                if (!damageDealt)
                {
                    DealDamage();
                }
                damageDealt = false;
                return;
            }
            for (int i = 0; i < KeyFrames.Length; i++)
            {
                if (KeyFrames[i] <= attackTime)
                {
                    if (dmgDealingFrame == attackFrame && attackFrame != i)
                    {
                        DealDamage();
                    }
                    attackFrame = i;
                }
            }
            // Interpolates between the current keyframe and the next one. At 0.1 s, frame 1 gives
            // (0.1 - 0.05) / 0.1 = 0.5 of the way from -22.5° to +45°.
            var timeBetweenFrames = KeyFrames[attackFrame + 1] - KeyFrames[attackFrame];
            var currentTime = attackTime - KeyFrames[attackFrame];
            var lerpRot = Quaternion.Slerp(Rotations[attackFrame], Rotations[attackFrame + 1], currentTime / timeBetweenFrames);
            // Adds to a list that Update clears each frame, so only this swing's spine rotation
            // applies.
            Model.AnimationPlayer.BoneManipulators.Add(new BoneManipulator("Bip01_Spine1", Matrix.CreateFromQuaternion(lerpRot)));
        }

        public override void Update(GameTime gameTime, DrawInfo di)
        {
            if (IsProjectile)
            {
                // The projectile flies flat at height 50 and 300 units per second. It is also
                // rotated 90° about X so it flies on its side.
                moveDirection.Y = 0;
                this.Rotation = Quaternion.CreateFromAxisAngle(Vector3.Up, this.targetDirection + MathHelper.PiOver2) * 
                                Quaternion.CreateFromAxisAngle(Vector3.UnitX, (float)(Math.PI / 2));
                this.Position += this.moveDirection * Util.ElapsedSeconds(gameTime) * FlyingSpeed;
                this.Position.Y = 50;
                // On collision it lands at Y = 0, stands upright, re-enables AI, heads for its
                // target's position and starts growing.
                if( RecentCollision)
                {
                    AudioManager.PlaySoundEffect("Audio/whack", 1.5f, (float)Util.Random.NextDouble() - 0.5f);
                    this.Rotation = Quaternion.CreateFromAxisAngle(Vector3.Up, this.targetDirection + MathHelper.PiOver2);
                    this.Position.Y = 0;
                    this.IsProjectile = false;
                    this.DisableTic = false;
                    this.SetNextWaypoint(this.CurrentTarget.Position);
                    this.currentDirection = targetDirection;
                    this.IsGrowing = true;
                }
            }
            else
            {

                // Calcualte if the zombie can attack
                if (!canAttack)
                {
                    // lastAttack is counted in milliseconds here, so the 350 ms cooldown does not
                    // depend on the frame rate.
                    lastAttack += Util.ElapsedMillis(gameTime);
                    if (lastAttack > COOL_DOWN_TIME)
                    {
                        canAttack = true;
                    }
                }
                else
                {
                    // Get 2d vector of own position
                    var me = new Vector2(this.WorldPosition.X, this.WorldPosition.Z);
                    // Get 2d vector of target position
                    var other = new Vector2(this.CurrentTarget.WorldPosition.X, this.CurrentTarget.WorldPosition.Z);
                    // Calcualte own bounding circle
                    var c1 = new BoundingCircle(me, this.reach);
                    // Calcualte targets circle
                    var c2 = new BoundingCircle(other, this.CurrentTarget.radius);
                    // The overlap depth that Intersects returns is not used. Only the yes/no
                    // result matters.
                    Vector2 nada = Vector2.Zero;
                    // Check for collisions
                    if (c2.Intersects(c1, out nada))
                    {
                        // If this zombie has collided with its target, try damage the target.
                        TryDealDamage(this.CurrentTarget);
                    }
                }

                // Cleared every frame so that old spine rotations never pile up.
                Model.AnimationPlayer.BoneManipulators.Clear();
                if (isAttacking)
                {
                    UpdateAttackAnimation(gameTime);
                }
                // The kill is detected once, when hitpoints first reach zero. Dead then sends
                // later frames to the spin branch.
                if (hitpoints <= 0 && !Dead)
                {
                    Dead = true;
                    Model.AnimationPlayer.Pause = true;
                    Weapon w;
                    int s;
                    // Only a fully grown zombie can drop a weapon. First there is a 50% roll. Then
                    // s in 0–9 picks Minigun for 8–9 (20%), Garand for 4–7 (40%) and M4 for 0–3
                    // (40%).
                    if (superFactor == 1.5)
                    {
                        if (Util.Random.Next(100) >= 50) // 50% chance to droopweapon
                        {
                            s = Util.Random.Next(10);
                            //20% chance to minigun
                            if (s >= 8)
                            {
                                w = WeaponFactory.GetWeapon(WeaponType.Minigun);
                            }
                            // 40/40 to garand or m4
                            else if (s >= 4)
                            {
                                w = WeaponFactory.GetWeapon(WeaponType.Garand);
                            }
                            else
                            {
                                w = WeaponFactory.GetWeapon(WeaponType.M4);
                            }
                            gameWrapper.ThrowItemOnFloor(SpawnPointNode.SpawnType.Weapon, w, this);
                        }
                    }
                    else if (superFactor > 1)
                    {
                        // A zombie grown above 1 but below 1.5 drops big ammo instead.
                        gameWrapper.ThrowItemOnFloor(SpawnPointNode.SpawnType.BigAmmo, "BigAmmo", this);
                    }
                    // Generate new movement values for death
                    var factor =  this.GenerateValues();
                    animationDone = false;
                    animationStarted = 0f;
                    // The random factor from the spin also sets the death pitch: (factor - 0.5) *
                    // 1.5 - 0.25, which falls in [-1.0, 0.5).
                    AudioManager.PlaySoundEffect(ZOMBIE_DEAD_SOUND, 0.4f, (factor - 0.5f) * 1.5f - 0.25f);
                    // Lets other bodies pass through the corpse while it spins away.
                    this.PassThrough = true;
                }
                else if (Dead && !animationDone)
                {
                    animationStarted += Util.ElapsedMillis(gameTime);

                    // The spin and the drift are added once per update and are not scaled by
                    // elapsed time. So how far the body travels depends on how many frames fit
                    // into the 4000 ms.
                    this.Model.Rotation *= spinDeathRotation;
                    this.Model.Position += spinDeathDirection;
                    if (animationStarted > DEATH_ANIMATION_LENGTH)
                    {
                        animationDone = true;
                        // Puts the model back to its offset and upright pose, so a despawned
                        // zombie can be reused, then hands it to the enemy controller.
                        Model.Position = new Vector3(4, 0, 0);
                        Model.Rotation = Quaternion.Identity;
                        gameWrapper.enemyController.DespawnEnemy(this);
                    }
                }
            }

            
            if (IsGrowing)
            {
                Grow(gameTime);
            }
            // The base update runs only while the node is attached to a parent.
            if(this.Parent != null)
            {
                base.Update(gameTime, di);     
            }
        }

        /// <summary>
        /// Picks the random death fling. factor is in [0, 1). The drift length becomes 10 to 35 per
        /// update, and the spin angle becomes 0.05 to 0.3 radians per update. direction.Z is 0, so
        /// Y works out to |2·X| before normalising. The factor is returned so the death sound's
        /// pitch can follow the same roll.
        /// </summary>
        public float GenerateValues()
        {
            //death spin
            float factor = (float)Util.Random.NextDouble();

            Vector3 direction = new Vector3((float)Util.Random.NextDouble() -0.5f, (float)Util.Random.NextDouble() -0.5f,0);
            Vector3 spin = new Vector3((float)Util.Random.NextDouble() - 0.5f, (float)Util.Random.NextDouble() - 0.5f, (float)Util.Random.NextDouble() - 0.5f);

            //a bit more movement in y than x and z
            direction.Y = Math.Abs(direction.X+direction.Z+direction.X+direction.Z);
            // Normalize is skipped for a zero vector.
            if (direction != Vector3.Zero)
            {
                direction.Normalize();
            }
            if (spin != Vector3.Zero)
            {
                spin.Normalize();
            }
            //factor should be different for each zombie
            direction *= 10f + factor * 25;
            spin *= 0.05f + factor/4;
            spinDeathDirection = direction;
            spinDeathRotation = Quaternion.CreateFromYawPitchRoll(spin.Y, spin.X, spin.Z);
            return factor;
        }
        /// <summary>
        /// Returns the zombie to normal size and alive state for reuse. SetSize(1) gives white
        /// tint, base radius, reach 43, and base speed and damage.
        /// </summary>
        public override void Reset()
        {
            if(Model.AnimationPlayer != null)
            {
                Model.AnimationPlayer.Pause = false;
            }
            Model.Rotation = Quaternion.Identity;
            Dead = false;
            Position.Y = 0;
            superFactor = 1;
            this.IsGrowing = false;
            this.SetSize(this.superFactor);
            base.Reset();
        }

        /// <summary>
        /// Changes a loaded model in place. It zeroes the X and Z translation of bone 0 in the
        /// "TwoSteps" clip, so the walk stays in place and keeps its vertical bob. It also sets
        /// fixed specular intensities on the eye, axe and body meshes. The tag must hold an
        /// "AnimationData" entry.
        /// </summary>
        public static void FixZombieModel(Model model)
        {
            var animationData = model.Tag as Dictionary<String, object>;
            var data = animationData["AnimationData"] as AnimationData;

            foreach (var track in data.Tracks["TwoSteps"].Keyframes)
            {
                if (track.Bone == 0)
                {
                    var keyFrame = track.Transform;
                    keyFrame.Translation = new Vector3(0, keyFrame.Translation.Y, 0);
                    track.Transform = keyFrame;
                }
            }
            model.Meshes["mesh_Eye_Left01"].Effects[0].Parameters["specularIntensity"].SetValue(1f);
            model.Meshes["mesh_Eye_Right"].Effects[0].Parameters["specularIntensity"].SetValue(1f);
            model.Meshes["mesh_Axe_Head"].Effects[0].Parameters["specularIntensity"].SetValue(1f);
            model.Meshes["mesh_SkinnedMesh_Zbear"].Effects[0].Parameters["specularIntensity"].SetValue(.3f);
        }
        /// <summary>
        /// The target is always recorded. A swing starts only if none is running and the cooldown
        /// has passed.
        /// </summary>
        public void TryDealDamage(Player target)
        {
            this.attackTarget = target;
            if (!isAttacking && canAttack)
            {
                this.isAttacking = true;
            }
        }


        /// <summary>
        /// Base hitpoints come from the difficulty table. difficulty is 1-based, hence the -1. The
        /// growth rate is chosen so hitpoints reach base × 1.5 just as superFactor reaches 1.5.
        /// Example: base 100, factor 1 gives hp 100 and (150 - 100) × 0.1 / 0.5 = 10 per second,
        /// which adds 50 over the 5 seconds of growth.
        /// </summary>
        public void SetSuper(float superFactor)
        {
            this.superFactor = superFactor;
            this.SetSize(superFactor);
            this.hitpoints = (int)(this.gameWrapper.enemyController.HITPOINTS[gameWrapper.enemyController.difficulty - 1] * superFactor);
            this.hpToAddWhileGrowingPrSec = (this.gameWrapper.enemyController.HITPOINTS[gameWrapper.enemyController.difficulty - 1] * 1.5f - this.hitpoints);
            hpToAddWhileGrowingPrSec *= this.growPrSecond / (1.5f - superFactor);
        }

        public bool IsGrowing;
        private float growPrSecond = 0.1f;
        private float hpToAddWhileGrowingPrSec;
        /// <summary>
        /// Raises superFactor by 0.1 per second up to 1.5 and adds hitpoints at the rate SetSuper
        /// computed. It then reapplies every size-based stat.
        /// </summary>
        private void Grow(GameTime gt)
        {
            this.superFactor = Math.Min(this.superFactor + this.growPrSecond * Util.ElapsedSeconds(gt), 1.5f);
            if(this.superFactor == 1.5f)
            {
                this.IsGrowing = false;
            }
            this.hitpoints += this.hpToAddWhileGrowingPrSec * Util.ElapsedSeconds(gt);
            this.SetSize(superFactor);
        }

        /// <summary>
        /// Tint is white at factor 1. Above 1 it darkens toward (0.2, 0.125, 0.05) at 1.5. Below 1
        /// the blue channel drops, reaching (1, 1, 0) at 0.4. Reach is truncated, so at 1.5 it is
        /// (int)64.5 = 64 and the radius is 49.5.
        /// </summary>
        private void SetSize(float superFactor)
        {
            if (superFactor >= 1)
            {
                var tintVector = Vector3.One - new Vector3(0.2f, 0.125f, 0.05f);
                tintVector *= ((superFactor - 1f) * 2);
                this.Model.tintColor = new Vector4(Vector3.One - tintVector, 1);
            }
            else
            {

                var fullColorPart = new Vector3(1, 1, 0);
                fullColorPart += (Vector3.One - fullColorPart) * (superFactor - 0.4f) * 1.6666666f;
                this.Model.tintColor = new Vector4(fullColorPart, 1);
            }
            this.Model.Scale = new Vector3(superFactor);
            this.radius = ZOMBIE_RADIUS * superFactor;
            this.reach = (int)(ATTACK_REACH * superFactor);
            this.moveSpeed = gameWrapper.enemyController.GetMovementSpeed(gameWrapper.enemyController.difficulty) * superFactor;
            this.damage = gameWrapper.enemyController.DAMAGE[gameWrapper.enemyController.difficulty - 1] * superFactor;
        }
    }
}
