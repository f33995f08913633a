/*
 * Stationary cannon enemy that launches ZombieBear enemies at players in its level tile. Update
 * counts down a cooldown in seconds. Once hitpoints reach zero it plays a squash-and-spin
 * animation, then hides the model and throws a weapon or BigAmmo pickup onto the floor. While
 * alive it calls TryFiring, which finds the nearest player in the same tile and checks line of
 * sight with a ray, then Fire launches an unused bear from the enemy controller. Every alive frame
 * it also aims at the target's predicted position and bobs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameEngine;
using GameEngine.ScreenSystem;
using GameEngine.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GamePrototype.GameLogic
{
    public class ZombieCannon : Enemy
    {


               /// <summary>
               /// Seconds left before the next shot; reset to FiringInterval when a target is
               /// picked, after each shot, and when no bear is free.
               /// </summary>
               float coolDown = 0;
        public float FiringInterval = 3;
        /// <summary>
        /// Used as the speed for lead-time prediction in Update and, halved, as the launched bear's
        /// FlyingSpeed.
        /// </summary>
        public float FiringVelocity = 1000;
        public float TurningSpeed = MathHelper.Pi;
        private GameWrapper game;
        private ModelNode Model;
        /// <summary>
        /// Death animation clock in seconds, running from 2 down to 0 after death.
        /// </summary>
        private float deathAnim = 2f;

        #region Constructor
        public ZombieCannon(string id, int hitpoint, float moveSpeed, GameWrapper game)
            : base(id, hitpoint, moveSpeed)
        {
            this.game = game;
            // Overrides the speed passed to the base constructor with 0, so the moveSpeed argument
            // has no effect here.
            this.moveSpeed = 0f;
            // Radius is 60; Fire offsets the bear by this plus the bear's radius so the bear
            // starts outside the cannon.
            radius = 50 * 1.2f;

            //Build the Model node.
            Model = new ModelNode("ZombieModel");
            Model.Asset = @"models\Cannon\Cannon";
            Model.AnimationFactor = 2.0;
            Model.Scale = new Vector3(0.15f);

            //Initialize the starting direction.
            SetNextWaypoint(Position + Vector3.UnitX);
            currentDirection = targetDirection;

            ChildNodes.Add(Model);
        }
        #endregion


        public override void Update(GameTime gameTime, DrawInfo di)
        {
            base.Update(gameTime, di);

            if (coolDown > 0)
                coolDown = Math.Max(0, coolDown - Util.ElapsedSeconds(gameTime));
            // The Dead check makes the death sound and flag changes happen once, on the first
            // frame that hitpoints are 0 or below.
            if (Dead == false && hitpoints <= 0)
            {
                Dead = true;
                PassThrough = true;

                AudioManager.PlaySoundEffect("Audio/teleport_activate", 1.0f, (float)(Util.Random.NextDouble() - 0.5f) * 0.1f);
            }

            if (Dead && deathAnim > 0)
            {
                deathAnim -= Util.ElapsedSeconds(gameTime);
                // X and Z stay full size until deathAnim drops under 0.5, while Y reaches its 0.25
                // floor at 1.05. At 2 the scale is (1, 1.2, 1)×0.15, at 0.5 it is (1, 0.25,
                // 1)×0.15, and at 0.25 it is (0.5, 0.25, 0.5)×0.15.
                Model.Scale = new Vector3(MathHelper.Clamp(deathAnim * 2, 0.01f, 1), Math.Max(deathAnim - .8f, .25f), MathHelper.Clamp(deathAnim * 2, 0.01f, 1)) * 0.15f;
                // The angle grows with the square of the elapsed time: two full turns after 1
                // second and eight after 2.
                Model.Rotation = Quaternion.CreateFromAxisAngle(Vector3.Up,(2f-deathAnim) * (2f-deathAnim)  * MathHelper.TwoPi * 2);
            }
            else if (deathAnim <= 0 && Model.IsVisible)
            {
                // Hiding the model also ends this branch, so the drop happens once.
                Model.IsVisible = false;


                // Half the time a weapon drops: wepr 8–9 gives a Minigun, 4–7 a Garand and 0–3 an
                // M4, or 10%, 20% and 20% overall. Otherwise a BigAmmo pickup drops.
                if (Util.Random.Next(100) >= 50)
                {
                    int wepr = Util.Random.Next(10);
                    Weapon wep;
                    if (wepr >= 8)
                        wep = WeaponFactory.GetWeapon(WeaponType.Minigun);
                    else if (wepr >= 4)
                        wep = WeaponFactory.GetWeapon(WeaponType.Garand);
                    else
                        wep = WeaponFactory.GetWeapon(WeaponType.M4);

                    game.ThrowItemOnFloor(SpawnPointNode.SpawnType.Weapon, wep, this);
                }
                else
                {
                    game.ThrowItemOnFloor(SpawnPointNode.SpawnType.BigAmmo, "BigAmmo", this);
                }
            }

            if (!Dead)
            {
                TryFiring();

                if (target != null)
                {
                    float dist = Vector3.Distance(target.Position, Position);
                    // Lead time is distance over FiringVelocity: a target 500 units away gives t =
                    // 0.5, so the waypoint is its position plus half of GetProjectedMovement.
                    float t = dist / FiringVelocity;

                    SetNextWaypoint(target.GetProjectedMovement() * t + target.Position);
                }

                // Bobs between 10 and 30 on Y with a period of π seconds, overwriting any Y set by
                // base.Update.
                Position.Y = 20 + (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 2) * 10;
            }
        }
        Player target = null;
        List<Player> potentialTargets = new List<Player>();
        /// <summary>
        /// Needs Parent to be a LevelTileNode; otherwise ltn is null and the calls throw. The
        /// current target is kept until it leaves the tile, then the nearest player in the tile is
        /// chosen, with a tie keeping the earlier player in game.Players. Every pick resets
        /// coolDown, so a new target gets a full interval before the first shot.
        /// </summary>
        protected void AquireTarget()
        {
            LevelTileNode ltn = Parent as LevelTileNode;

            if (target != null && !ltn.ContainsDynamic(target))
            {
                target = null;
            }
            if (target == null)
            {
                foreach (Player p in game.Players)
                {
                    if (ltn.ContainsDynamic(p))
                    {
                        if (target != null)
                        {
                            if ((target.Position - Position).LengthSquared() <= (p.Position - Position).LengthSquared())
                                continue;
                        }
                        target = p;
                        coolDown = FiringInterval;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false at once for a player outside this tile. Otherwise it casts a 2D ray in the
        /// XZ plane from the cannon toward the player, and the player counts as visible when it is
        /// among the nodes ShootRay returns.
        /// </summary>
        protected bool CanSeePlayer(Player p)
        {
            LevelTileNode ltn = Parent as LevelTileNode;

            if (!ltn.ContainsDynamic(p))
                return false;

            Vector2 sourcepoint = Util.ToVector2XZ(Position);
            GameEngine.Helpers.CollisionRay collision = new GameEngine.Helpers.CollisionRay(sourcepoint, Util.ToVector2XZ(p.Position) - sourcepoint);

            Vector2 hitNormal = new Vector2(Single.MaxValue);
            List<ObjectNode> nodes = game.CollisionSimulator.ShootRay(collision, ltn.Tile, out hitNormal);
            return (nodes.Contains(p));
        }

        /// <summary>
        /// Order matters: the second cooldown check catches a reset made by AquireTarget. A failed
        /// line-of-sight check leaves coolDown at 0, so the check repeats next frame.
        /// </summary>
        protected void TryFiring()
        {
            if (coolDown > 0)
                return;

            AquireTarget();

            if (coolDown > 0)
                return;

            if (target == null)
                return;

            if (!CanSeePlayer(target))
                return;

            Fire();
        }

        protected void Fire()
        {
            LevelTileNode ltn = Parent as LevelTileNode;
            // The launch sound plays even when no bear is free.
            AudioManager.PlaySoundEffect("Audio/floomp", 2f, (float)(Util.Random.NextDouble() - .5f));
            ZombieBear bear = game.enemyController.GetNextUnusedEnemy() as ZombieBear;
            // With no unused bear the shot is skipped, but the full interval still applies.
            if (bear == null)
            {
                coolDown = FiringInterval;
                return;
            }
            bear.Position = Position + moveDirection * (radius + bear.radius);
            // The bear is placed radius plus bear radius along moveDirection, then dropped to
            // ground level at Y = 0.
            bear.Position.Y = 0;
            bear.LastPosition = bear.Position;
            bear.IsInUse = true;
            ltn.AddDynamicNode(bear);
            ltn.SpawnCount -= 1;
            // difficulty is 1-based, so difficulty 1 reads HITPOINTS[0].
            bear.hitpoints = game.enemyController.HITPOINTS[game.enemyController.difficulty-1];
            bear.CurrentTarget = target;
            bear.SetNextWaypoint(bear.CurrentTarget.Position);
            bear.TicCounter = Util.Random.Next(20);
            bear.IsProjectile = true;
            bear.SetSuper(0.4f);
            bear.DisableTic = true;
            bear.FlyingSpeed = FiringVelocity / 2;
            bear.TicCounter = 0;

            // Normalizing a zero vector would give NaN components, so in that case the bear keeps
            // its own moveDirection.
            if (moveDirection != Vector3.Zero)
            {
                bear.moveDirection = Vector3.Normalize(moveDirection);
            }

            coolDown = FiringInterval;
        }
    }
}
