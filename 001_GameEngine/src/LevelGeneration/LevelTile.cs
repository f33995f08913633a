/*
 * A grid cell for level generation that works out its tile shape and rotation from which of its
 * four sides are open edges. Setting any edge property recalculates TileType and Rotation at once.
 * Setting edges one at a time therefore passes through intermediate shapes, and shapes with a
 * random rotation roll it again on each set. Neighbour links and the point-of-interest flag are
 * plain state. RandomizeTile then picks a scene node that matches the final TileType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameEngine.Xml;

namespace GameEngine.LevelGeneration
{
    public class LevelTile 
    {
        private LevelTileNode sceneNode;

		private Rotation rotation;
		private TileType tileType;
        private SpecialTileNodeType specialType;
		
        private EdgeState topEdge;
		private EdgeState rightEdge;
		private EdgeState bottomEdge;
		private EdgeState leftEdge;
		
		private LevelTile tileAbove;
		private LevelTile tileRight;
		private LevelTile tileBelow;
		private LevelTile tileLeft;
		
		private bool isPointOfInterest;
		
		public SpecialTileNodeType SpecialType
		{
			get { return this.specialType; }
			set { this.specialType = value; }
		}
		public LevelTileNode SceneNode
		{
			get { return this.sceneNode; }
			set { this.sceneNode = value; }
		}
		
		public Rotation Rotation { get { return this.rotation; } }
		public TileType TileType { get { return this.tileType; } }
		
		public EdgeState TopEdge
		{
			get { return this.topEdge; }
			set
			{
				this.topEdge = value;
				this.UpdateTypeAndRotation();
			}
		}
		
		public EdgeState RightEdge
		{
			get { return this.rightEdge; }
			set
			{
				this.rightEdge = value;
				this.UpdateTypeAndRotation();
			}
		}
		
		public EdgeState BottomEdge
		{
			get { return this.bottomEdge; }
			set
			{ 
				this.bottomEdge = value;
				this.UpdateTypeAndRotation();
			}
		}
		
		public EdgeState LeftEdge
		{
			get { return this.leftEdge; }
			set
			{
				this.leftEdge = value;
				this.UpdateTypeAndRotation();
			}
		}
		
		public LevelTile TileAbove
		{
			get { return this.tileAbove; }
			set { this.tileAbove = value; }
		}
		
		public LevelTile TileRight
		{
			get { return this.tileRight; }
			set { this.tileRight = value; }
		}
		
		public LevelTile TileBelow
		{
			get { return this.tileBelow; }
			set { this.tileBelow = value; }
		}
		
		public LevelTile TileLeft
		{
			get { return this.tileLeft; }
			set { this.tileLeft = value; }
		}
		
		public bool IsPointOfInterest
		{
			get { return this.isPointOfInterest; }
			set { this.isPointOfInterest = value; }
		}
		
		/// <summary>
		/// Grid coordinates, fixed at construction.
		/// </summary>
		public int X { get; private set; }
		public int Y { get; private set; }
		
		/// <summary>
		/// Starts with no open edges. TileType is not assigned here, so it keeps the enum's default
		/// until an edge is opened.
		/// </summary>
		public LevelTile(int x, int y)
		{
			this.rotation = Rotation.Up;
			this.topEdge = EdgeState.None;
			this.rightEdge = EdgeState.None;
			this.bottomEdge = EdgeState.None;
			this.leftEdge = EdgeState.None;
			
			this.X = x;
			this.Y = y;

            this.specialType = SpecialTileNodeType.None;
		}

		/// <summary>
		/// Only EdgeState.Edge counts as open. With zero open edges no case matches, and type and
		/// rotation keep their previous values.
		/// </summary>
		public void UpdateTypeAndRotation()
		{
			// Get the number of edges in this tile
			int edgeCount = 0;
			edgeCount += (this.topEdge == EdgeState.Edge) ? 1 : 0;
			edgeCount += (this.rightEdge == EdgeState.Edge) ? 1 : 0;
			edgeCount += (this.bottomEdge == EdgeState.Edge) ? 1 : 0;
			edgeCount += (this.leftEdge == EdgeState.Edge) ? 1 : 0;
			
			switch (edgeCount)
			{
				// Set type as a crossing and give it a random rotation
				case 4:
					this.tileType = TileType.Crossing;
					// Next(4) picks 0 to 3, and Enum.Parse turns the numeric string into the
					// Rotation with that underlying value; for example, 2 gives 180.
					this.rotation = (Rotation)Enum.Parse(typeof(Rotation), (Util.Random.Next(4) * 90).ToString());
					break;
				// Check which type of T section and rotate to that position
				case 3:
					this.tileType = TileType.Tintersection;
					// The rotation follows the one closed side: left closed gives Left, top gives
					// Up, right gives Right and bottom gives Down.
					if (this.topEdge == EdgeState.Edge && this.rightEdge == EdgeState.Edge && this.bottomEdge == EdgeState.Edge)
						this.rotation = Rotation.Left;
					else if (this.rightEdge == EdgeState.Edge && this.bottomEdge == EdgeState.Edge && this.leftEdge == EdgeState.Edge)
							this.rotation = Rotation.Up;
					else if (this.bottomEdge == EdgeState.Edge && this.leftEdge == EdgeState.Edge && this.topEdge == EdgeState.Edge)
							this.rotation = Rotation.Right;
					else
						this.rotation = Rotation.Down;
					break;
				case 2:
					// Set type as hallway or corner
					if (this.topEdge == this.bottomEdge)
					{
						this.tileType = TileType.Hallway;
                        // Each straight pair gets one of two rotations at random, so identical
                        // hallways vary in look.
                        if (this.topEdge == EdgeState.Edge)
                        {
                            // 90 or 270 degree rotation
                            this.rotation = (Util.Random.Next(2) == 1) ? Rotation.Right : Rotation.Left;
                        }
                        else
                        {
                            this.rotation = (Util.Random.Next(2) == 1) ? Rotation.Up : Rotation.Down;
                        }


					}
					else
					{
						this.tileType = TileType.Corner;
						// Open top+right gives Down, right+bottom gives Left, bottom+left gives
						// Up, and the remaining left+top gives Right.
						if (this.topEdge == EdgeState.Edge && this.rightEdge == EdgeState.Edge)
							this.rotation = Rotation.Down;
						else if (this.rightEdge == EdgeState.Edge && this.bottomEdge == EdgeState.Edge)
							this.rotation = Rotation.Left;
						else if (this.bottomEdge == EdgeState.Edge && this.leftEdge == EdgeState.Edge)
							this.rotation = Rotation.Up;
						else
							this.rotation = Rotation.Right;
					}
					break;
				case 1:
					this.tileType = TileType.End;
					// The single open side decides the rotation: top gives Right, right gives
					// Down, bottom gives Left, left gives Up.
					if (this.topEdge == EdgeState.Edge)
						this.rotation = Rotation.Right;
					else if (this.rightEdge == EdgeState.Edge)
						this.rotation = Rotation.Down;
					else if (this.bottomEdge == EdgeState.Edge)
						this.rotation = Rotation.Left;
					else
						this.rotation = Rotation.Up;
					break;
			}
		}

        /// <summary>
        /// Randomizes this tiles scene node.
        /// </summary>
        /// <param name="availableNodes">
        /// NOTE:
        /// Pass in a clone of the NodeList, to avoid inconsistencies in the tileset.
        /// </param>
        public void RandomizeTile(Dictionary<LevelTileNode, TileType> availableNodes)
        {
            // Collects every node whose mapped type equals this tile's type; availableNodes is
            // only read.
            List<LevelTileNode> possibleNodes = new List<LevelTileNode>();
            foreach (KeyValuePair<LevelTileNode, TileType> kpv in availableNodes)
            {
                if (kpv.Value == this.TileType)
                {
                    possibleNodes.Add(kpv.Key);
                }
            }

            // If nothing matches, sceneNode keeps its previous value, which is null unless it was
            // set before.
            if (possibleNodes.Count > 0)
            {
                // Next(n) returns 0 to n-1, so any matching node can be picked and the index is
                // always valid.
                sceneNode = possibleNodes[Util.Random.Next(possibleNodes.Count)];
            }
        }
    }
}
