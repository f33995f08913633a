/*
 * Enemy that moves on the XZ plane toward a waypoint. SetNextWaypoint stores the waypoint and its
 * heading. Each Update then turns the facing by at most rotationSpeed times the elapsed seconds,
 * and steps up to moveSpeed times the elapsed seconds along moveDirection, landing exactly on the
 * waypoint when it is closer than one step. TakeDamage lowers hitpoints and, once they reach zero
 * or less, credits a kill to the given player's statistics.
 */
using System;
using Microsoft.Xna.Framework;
using GameEngine.Xml;
using GameEngine;

namespace GamePrototype.GameLogic
{
    public class Enemy : DynamicCircleNode
    {
        public Player CurrentTarget { get; set; }
        protected Vector3 nextWaypoint = Vector3.Zero;
        public float hitpoints;
        public Vector3 moveDirection = Vector3.UnitZ;
        protected float moveSpeed = 300;
        protected Vector2 lastHitInDirection;
        /// <summary>
        /// Pi radians per second, so a 0.02 s frame turns the facing by at most about 0.063 rad.
        /// </summary>
        protected float rotationSpeed = MathHelper.PiOver2 * 2;
        public bool Dead;
        protected float targetDirection;
        public float currentDirection;
        public bool IsInUse { get; set; }

        /// <summary>
        /// Number of tics after escaping the enemy will follow the player
        /// </summary>
        public int TicCounter { get; set; }

        /// <summary>
        /// When set, Update still runs the base update but skips turning and moving.
        /// </summary>
        public bool DisableTic;

        public Enemy(string id, int hitpoints, float moveSpeed)
            : base(id)
        {
            this.hitpoints = hitpoints;
            this.moveSpeed = moveSpeed;
            CurrentTarget = null;
            TicCounter = 0;
        }

        public void SetNextWaypoint(Vector3 target)
        {
            nextWaypoint = target;
            UpdateTargetDirection();

        }

        private void UpdateTargetDirection()
        {
            // The heading is Atan2(-Z, X), so a waypoint toward +X gives 0 and one toward -Z gives
            // Pi/2. A waypoint on the current position keeps the old heading.
            Vector3 waypointDirection = nextWaypoint - Position;
            if (waypointDirection != Vector3.Zero)
            {
                targetDirection =
                       MathHelper.WrapAngle((float)Math.Atan2(-waypointDirection.Z, waypointDirection.X));
            }
        }

        public Vector2 Position2D
        {
            get { return new Vector2(Position.X, Position.Z); }
            set { Position.X = value.X; Position.Z = value.Y; }
        }

        public override void Update(GameTime gameTime, DrawInfo di)
        {
            float delta = gameTime.ElapsedSeconds();

            if (Dead)
                return;

            base.Update(gameTime, di);

            if (!DisableTic)
            {
                //Update direction and rotation
                if (targetDirection != currentDirection)
                {
                    float maxRotationAmount = rotationSpeed * delta;

                    //Update target direction if the target moved
                    UpdateTargetDirection();

                    // Wrapping keeps the difference in -Pi..Pi, so the turn always takes the
                    // shorter way round.
                    float difference = MathHelper.WrapAngle(targetDirection - currentDirection);

                    //Check if angle to reach is more than possible rotation
                    if (Math.Abs(difference) > maxRotationAmount)
                    {
                        // For a partial turn, moveDirection and Rotation are rotated by the same
                        // step about the Y axis, and currentDirection advances by that step,
                        // wrapped.
                        float fix = Math.Sign(difference) * maxRotationAmount;

                        //For slow objects, rotate on their position
                        Quaternion newRotation = Quaternion.CreateFromAxisAngle(new Vector3(0, 1, 0), fix);
                        moveDirection = Vector3.Transform(moveDirection, newRotation);
                        Rotation = Quaternion.Concatenate(Rotation, newRotation);
                        currentDirection = MathHelper.WrapAngle(currentDirection + fix);
                    }
                    else
                    {
                        // The remaining angle fits within this frame's turn, so the facing snaps
                        // straight at the waypoint. The model rotation adds a quarter turn to the
                        // heading.
                        moveDirection = nextWaypoint - Position;
                        if (moveDirection != Vector3.Zero)
                        {
                            Rotation = Quaternion.CreateFromAxisAngle(new Vector3(0, 1, 0),
                                (float)Math.Atan2(-moveDirection.Z, moveDirection.X) + MathHelper.PiOver2);

                            moveDirection.Normalize();
                            currentDirection = targetDirection;
                        }
                        else
                        {
                            // The enemy is already on the waypoint. currentDirection is left
                            // unchanged, so this branch runs again next frame while the two
                            // directions differ.
                            moveDirection = Vector3.UnitX;
                        }
                    }
                }

                //Update Position
                if (nextWaypoint != Position)
                {
                    Vector3 distance = nextWaypoint - Position;
                    float maxMoveDistance = moveSpeed * delta;

                    // Squared lengths avoid a square root. With moveSpeed 300 and a 0.02 s frame
                    // the step is 6, so a waypoint 4 away is reached exactly instead of overshot.
                    if (distance.LengthSquared() > maxMoveDistance * maxMoveDistance)
                    {
                        Position += moveDirection*maxMoveDistance;
                    }
                    else
                    {
                        Position += distance;
                    }
                }
            }
        }

        public virtual void Reset()
        {
            Dead = false;
            // Hitpoints are not restored here.
            this.PassThrough = false;
        }

        public void TakeDamage(int damage, int fromPlayerNumber, bool isZombieCannon, Vector2 fromDirection)
        {           
            //Take damage
            hitpoints -= damage;
            // This method does not set Dead. It only records the hit and counts the kill.
            lastHitInDirection = fromDirection;

            //Die if necessary
            if (hitpoints <= 0)
            {
                // Cannon kills are checked first, so a super zombie killed by the cannon is
                // counted as a cannon kill.
                if (isZombieCannon)
                {
                    // Zombie killed with Cannon
                    GameStatistics.PlayerStats[fromPlayerNumber].ZombieCannonKills += 1;
                }
                else if ( (this as ZombieBear).superFactor >= 1.45f )
                {
                    // Superzombie killed
                    GameStatistics.PlayerStats[fromPlayerNumber].SuperZombieKills += 1;
                }
                else
                { 
                     // Zombie normally killed
                     GameStatistics.PlayerStats[fromPlayerNumber].ZombieKills += 1;
                }
            }
        }
    }
}
