/*
 * A scene object with a collision circle on the XZ plane whose collision responses are gathered
 * into an offset and applied in one step. Each resolve call adds to resolveOffset and returns the
 * shifted circle, so later tests in the same pass see the corrected spot. CommitCollision then
 * moves Position by the total. Each Update records LastPosition, runs the base update, hands the
 * node to a neighbouring tile if it has left its own, and clears RecentCollision.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameEngine.Helpers;
using GameEngine;

namespace GameEngine.Xml
{
    public class DynamicCircleNode : ObjectNode
    {
        public Vector2 LastMovement
        {
            get
            {
                // Movement since LastPosition was recorded, including any collision offset not yet
                // committed, flattened to XZ.
                Vector3 movement = Position + new Vector3(resolveOffset.X, 0, resolveOffset.Y) - LastPosition;
                return new Vector2(movement.X, movement.Z);
            }
            private set { }
        }

        public float radius;
        /// <summary>
        /// Pending collision correction in XZ; CommitCollision adds it to Position and resets it to
        /// zero.
        /// </summary>
        public Vector2 resolveOffset;
        public Vector3 LastPosition;
        /// <summary>
        /// Set by CommitCollision and cleared at the end of Update, so it stays true from a commit
        /// through the next Update's base update and tile check.
        /// </summary>
        public bool RecentCollision;
        public Vector2 oldResolve;
        public bool PassThrough { get; set; }

        public DynamicCircleNode(string name) : base(name)
        {
            radius = 10f;
            resolveOffset = Vector2.Zero;
            LastMovement = Vector2.Zero;
            LastPosition = Vector3.Zero;
            PassThrough = false;
        }

        public BoundingCircle GetCollisionCircle()
        {
            // The center includes the pending resolveOffset, so the circle sits where the node
            // will be once the collision is committed.
            return new BoundingCircle(new Vector2(Position.X, Position.Z) + resolveOffset, radius);
        }

        public Vector2 ResolveOffset
        {
            get { return resolveOffset; }
            set { resolveOffset = value; }
        }

        public BoundingCircle ResolveCircleCollision(Vector2 resolve)
        {
            resolveOffset += resolve;
            return GetCollisionCircle();
        }
        public BoundingCircle ResolveWallCollision(Vector2 resolve)
        {
            resolveOffset += resolve;
            return GetCollisionCircle();
        }

        public void CommitCollision()
        {
            if (resolveOffset != Vector2.Zero)
            {
                Position += new Vector3(resolveOffset.X, 0, resolveOffset.Y);

                // oldResolve keeps the last applied correction after resolveOffset is cleared.
                oldResolve = resolveOffset;

                resolveOffset = Vector2.Zero;

                RecentCollision = true;
            }
        }

        /// <summary>
        /// Handles moving a DynamicNode between 2 LevelTileNodes
        /// </summary>
        protected virtual void MoveToOtherNode(LevelTileNode node)
        {
            ((LevelTileNode) Parent).RemoveDynamicNode(this);
            node.AddDynamicNode(this);
        }

        /// <summary>
        /// Checks if the DynamicNode has moved outside the parent LevelTileNode
        /// </summary>
        public void CheckTileChange()
        {
            // nothing to do if there is no tileset
            if (TilesetManager.CurrentTileset == null) return;
            // store half the TileSize, for easier comparisons
            float halfTileSize = TilesetManager.CurrentTileset.TileSize / 2f;
            // typecast to speed up future calls
            var node = Parent as LevelTileNode;
            // check leftwards
            if (Position.X < -halfTileSize)
            {
                if (node.Tile.TileLeft != null && !node.Tile.TileLeft.SceneNode.IsEmpty)
                {
                    MoveToOtherNode(node.Tile.TileLeft.SceneNode);
                    // Position is relative to the tile centre, so with TileSize 100 a node at X =
                    // -55 crosses into the left tile and lands at X = 45. LastPosition shifts by
                    // the same amount so that LastMovement stays continuous.
                    Position.X += TilesetManager.CurrentTileset.TileSize;
                    LastPosition.X += TilesetManager.CurrentTileset.TileSize;
                }
                else
                {
                    // With no usable neighbour, the node is put back at the centre of its current
                    // tile.
                    Position = Vector3.Zero;
                }
            }
            // check rightwards
            if (Position.X > halfTileSize)
            {
                // Each axis is tested on its own, so leaving through a corner can cause both an X
                // and a Z tile change in one call.
                if (node.Tile.TileRight != null && !node.Tile.TileRight.SceneNode.IsEmpty)
                {
                    MoveToOtherNode(node.Tile.TileRight.SceneNode);
                    Position.X -= TilesetManager.CurrentTileset.TileSize;
                    LastPosition.X -= TilesetManager.CurrentTileset.TileSize;
                } else {
                    Position = Vector3.Zero;
                }
            }
            // check "up" (towards camera)
            if (Position.Z < -halfTileSize)
            {
                if (node.Tile.TileAbove != null && !node.Tile.TileAbove.SceneNode.IsEmpty)
                {
                    MoveToOtherNode(node.Tile.TileAbove.SceneNode);
                    Position.Z += TilesetManager.CurrentTileset.TileSize;
                    LastPosition.Z += TilesetManager.CurrentTileset.TileSize;
                }
                else
                {
                    Position = Vector3.Zero;
                }
            }
            // check "down" (away from camera)
            if (Position.Z > halfTileSize)
            {
                if (node.Tile.TileBelow != null && !node.Tile.TileBelow.SceneNode.IsEmpty)
                {
                    MoveToOtherNode(node.Tile.TileBelow.SceneNode);
                    Position.Z -= TilesetManager.CurrentTileset.TileSize;
                    LastPosition.Z -= TilesetManager.CurrentTileset.TileSize;
                }
                else
                {
                    Position = Vector3.Zero;
                }
            }
        }

        public override void Update(GameTime dt, DrawInfo drawInfo)
        {
            LastPosition = Position;
            base.Update(dt, drawInfo);
            CheckTileChange();
            RecentCollision = false;
        }
    }
}
