using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using GameEngine;
using GameEngine.Xml;
using GameEngine.Helpers;
using GameEngine.LevelGeneration;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GamePrototype.GameLogic
{
	/// <summary>
	/// Controller for the zombie amount, spawning.
	/// </summary>
	public class ZombieController
	{
        public int[] HITPOINTS = { 150, 225, 225 };
        public int[] DAMAGE = { 6, 10, 15 };
        private int[] MIN_SPEED = { 200, 220, 250 };
        private int[] MAX_SPEED = { 250, 310, 330 };

		public int difficulty = 0;

		private List<LevelTileNode> spawnTiles = new List<LevelTileNode>();

		//Initial amount of zombies per interesting tile
		private int initialEnemiesPerTile = 10;

		//Max amount of zombies at the same time
		private int maxEnemies = 100;

		//Amount of tics between spawns
		private int ticsBetweenSpawns = 20;

        //Time in seconds of a tic
        private float ticTime = 0.1f;

		//Manhattan distance threshold to consider tiles interesting (they are neighbouring)
		private int INTERESTDISTANCE = 2;

		private Enemy[] enemyPool;
		private Player[] players;
		private SceneNode[] lastPlayerParent;
		private CollisionSimulator collisionSimulator;
		private LevelTile[,] levelTiles;
		private Point levelOffset;

		private ContentManager content;
		private GraphicsDevice graphics;
        private LevelTileNode startTile;

		private List<LevelTileNode> newlyAddedTiles = new List<LevelTileNode>();

		// The amount of enemies spawned at the moment NOTE this does not work with the enemypoolsize
		private int spawnedEnemies;

        // Counter to tic of next enemy spawn;
        private int toNextSpawn;

		//Last counter for tic interval
		private float sinceLastTic;

		public ZombieController(int difficulty, Player[] players, CollisionSimulator collisionSimulator,
			LevelTile[,] levelTiles, Point levelOffset, ContentManager content, GraphicsDevice graphics,
			GameWrapper wrapper)
		{
			this.difficulty = difficulty;
			this.players = players;
			this.collisionSimulator = collisionSimulator;
			this.levelTiles = levelTiles;
			this.levelOffset = levelOffset;
			this.content = content;
			this.graphics = graphics;

			//Load enemy pool
			enemyPool = new Enemy[maxEnemies];
			for (int i = 0; i < maxEnemies; i++)
			{
				ZombieBear e = new ZombieBear("zomb" + i, DAMAGE[difficulty-1], HITPOINTS[difficulty-1],
                    GetMovementSpeed(difficulty), collisionSimulator, content, wrapper);
				Util.LoadRecursive(e.ChildNodes, content, graphics);
				
				e.Model.StartAnimation("TwoSteps", true);
				enemyPool[i] = e;
			}
		}

		public void Initialize()
		{
			//Set initial spawncounters
			for (int i = 0; i < levelTiles.GetLength(0); i++)
			{
				for (int j = 0; j < levelTiles.GetLength(1); j++)
				{
					if (levelTiles[i, j] != null)
					{
						levelTiles[i, j].SceneNode.SpawnCount = initialEnemiesPerTile;
					}
				}
			}

			//Save the player parents for change comparison
			lastPlayerParent = new SceneNode[players.Length];
			for (int i = 0; i < players.Length; i++)
			{
				lastPlayerParent[i] = players[i].Parent;

                LevelTileNode tile = players[i].Parent as LevelTileNode;
				AddInterestTiles(new Point(tile.Tile.X + levelOffset.X, tile.Tile.Y + levelOffset.Y));
                startTile = tile;
			}

			//Fill with initial zombie amount
			int initialAmount = initialEnemiesPerTile * spawnTiles.Count;
			for (int i = 0; i < initialAmount; i++)
			{
				SpawnEnemyInRandomTile();
			}

            //initialize tics to next spawn
            toNextSpawn = ticsBetweenSpawns;
		}

		public void Update(GameTime gameTime)
		{
			sinceLastTic += gameTime.ElapsedSeconds();
			if (sinceLastTic > ticTime)
			{
				DoTic();
				sinceLastTic = 0;
			}
		}

		private void DoTic()
		{
			CheckPlayerNodeChange();

            //Spawn enemies
            --toNextSpawn;
            if (toNextSpawn <= 0 && spawnedEnemies < maxEnemies)
            {
                toNextSpawn = ticsBetweenSpawns;
                SpawnEnemyInRandomTile();
            }

			for (int i = enemyPool.Length - 1; i >= 0; i--)
			{
				Enemy enemy = enemyPool[i];

				if (enemy.IsInUse && !enemy.Dead && !enemy.DisableTic)
				{
					enemy.TicCounter += 1;

					if (enemy.CurrentTarget.Parent == enemy.Parent)
					{
						enemy.SetNextWaypoint(enemy.CurrentTarget.Position);

						//Reset tic counter
						enemy.TicCounter = 0;
					}
					// If following target not in same tile, set new destination
					else if (enemy.TicCounter >= 20)
					{
						//Reset tic counter
						enemy.TicCounter = 0;

						//Use a structure similar to the nav-mesh, use some angles to determine an obstacle free
						//end position and check for a collision in the direction of the next waypooint
                        float currentLength = 0;

                        // Initialize collision ray, infinite length
                        CollisionRay r = new CollisionRay(new Vector2(enemy.Position.X, enemy.Position.Z), Vector2.UnitX);
                        Vector2 bestWaypoint = Vector2.Zero;

                        // Collision detection, four collision tests in random directions
                        for (int j = 0; j < 4; j++)
                        {
                            //Set random angle for the ray and and compute its length
                            float angle = (float)(Util.Random.NextDouble() * Math.PI * 2.0);
                            r.SetAngleFromXAxis(angle);
                            float l = collisionSimulator.GetClosestPolygonCollisionDistance(r, (enemy.Parent as LevelTileNode).Tile);

                            //If the free distance is longer than the best so far
                            if (l > currentLength)
                            {
                                //Save as current best angle
                                bestWaypoint = r.Position + r.Direction * l;
                                currentLength = l;
                            }
                        }

						//Set the next waypoint towards the new target
						enemy.SetNextWaypoint(new Vector3(bestWaypoint.X, 0, bestWaypoint.Y));
					}
				}
			}
		}

		private bool IsCloseToPlayer(LevelTileNode tileNode)
		{
			for (int i = 0; i < players.Length; i++)
			{
				LevelTileNode pTileNode = players[i].Parent as LevelTileNode;
				if (Math.Abs(tileNode.Tile.X - pTileNode.Tile.X) <= INTERESTDISTANCE &&
					Math.Abs(tileNode.Tile.Y - pTileNode.Tile.Y) <= INTERESTDISTANCE)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Adds the current and neighbouring nodes to the list of spawn candidates, if they are not empty
		/// </summary>
		/// <param name="startCoords"></param>
		/// <returns></returns>
		public int AddInterestTiles(Point startCoords)
		{
			int wstart = Math.Max(startCoords.X - INTERESTDISTANCE, 0);
			int wend = Math.Min(startCoords.X + INTERESTDISTANCE, levelTiles.GetLength(0) - 1);
			int hstart = Math.Max(startCoords.Y - INTERESTDISTANCE, 0);
			int hend = Math.Min(startCoords.Y + INTERESTDISTANCE, levelTiles.GetLength(1) - 1);
			int num = 0;

			for (int x = wstart; x <= wend;++x)
			{
				for (int y = hstart; y <= hend;++y)
				{
					//Do nothing for an empty tile
					LevelTile tile = levelTiles[x, y];
					if (tile == null)
						continue;

					LevelTileNode node = tile.SceneNode;

					//Add only nodes not already in spawning list and start node
					if (!node.IsEmpty && !spawnTiles.Contains(node) && !this.ContainsPlayer(node) && node != startTile)
					{
						spawnTiles.Add(node);
						newlyAddedTiles.Add(node);
						num++;
					}
				}
			}
			return num;
		}

		/// <summary>
		/// Removes all tiles from the current spawn list that are not interesting anymore
		/// </summary>
		/// <returns> The amount of zombies removed</returns>
		public int RemoveUninterstingTiles()
		{
			int num = 0;
			for (int i = spawnTiles.Count - 1; i >= 0; i--)
			{
				//Test if player has left the tile
				if (!IsCloseToPlayer(spawnTiles[i]))
				{
					//Remove all dynnodes in the tile
					for (int j = spawnTiles[i].DynamicCount - 1; j >= 0; j--)
					{
						if (spawnTiles[i][j] is Enemy)
						{
							DespawnEnemy((Enemy)spawnTiles[i][j]);
							num++;
						}
					}

					spawnTiles[i].SpawnCount = initialEnemiesPerTile;
					spawnTiles.RemoveAt(i);
				}
			}

			//Remove tiles containing players (for spawning)
			for (int i = 0; i < players.Length; i++)
			{
				spawnTiles.Remove(players[i].Parent as LevelTileNode);
			}

			return num;
		}

		private bool ContainsPlayer(LevelTileNode node)
		{
			for (int j = 0; j < node.DynamicCount; j++)
			{
				if (node[j] is Player)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Checks and handles any player node change
		/// </summary>
		private void CheckPlayerNodeChange()
		{
			bool change = false;

			for (int i = 0; i < players.Length; i++)
			{
				if (players[i].Parent != lastPlayerParent[i])
				{
					lastPlayerParent[i] = players[i].Parent;
					change = true;
				}	
			}

            //Spawn enemies in new tiles (do not spawn over the complete map at level change)
			if (change)
            {
                //Flush enemies from previous rooms
                int flushed = RemoveUninterstingTiles();

                //Respawn at least one enemy for the sake of change
                if (flushed > 0) flushed++;
                for (int i = 0; i < flushed; i++)
                    SpawnEnemyInRandomTile();

				newlyAddedTiles.Clear();
				int addedNum = 0;
				//Add new interesting tiles
				for (int i = 0; i < players.Length; i++)
				{
					LevelTileNode tile = players[i].Parent as LevelTileNode;
					addedNum += AddInterestTiles(new Point(tile.Tile.X + levelOffset.X, tile.Tile.Y + levelOffset.Y));
				}

                //Calculate new zombie amount
                int newAmount = addedNum * initialEnemiesPerTile;

				for (int i = 0; i < newAmount; i++)
				{
					SpawnEnemyInTile(newlyAddedTiles[Util.Random.Next(newlyAddedTiles.Count)]);
				}
            }
		}

		public Enemy GetNextUnusedEnemy()
		{
			for (int i = 0; i < enemyPool.Length; i++)
			{
				if (!(enemyPool[i].IsInUse))
				{
					return enemyPool[i];
				}				
			}

			return null;
		}

		public void SpawnEnemyInRandomTile()
		{
			//No tile to spawn in
			if (spawnTiles.Count == 0)
				return;

			SpawnEnemyInTile(spawnTiles[Util.Random.Next(spawnTiles.Count)]);
		}

		public void SpawnEnemyInTile(LevelTileNode tileNode)
		{
			//No spawn points left in room
			if (tileNode.SpawnCount <= 0)
				return;

			Enemy enemy = GetNextUnusedEnemy();

			//No enemy object left in pool
			if (enemy == null)
				return;

        	//Get next spawn point (superpoints get higher priority)
            SpawnPointNode availablePoint = tileNode.GetAvailableSpawnPoint(SpawnPointNode.SpawnType.BigZombie);
            SpawnPointNode spawnPoint = availablePoint !=null ? availablePoint : tileNode.GetAvailableSpawnPoint(SpawnPointNode.SpawnType.Zombie);

			if (spawnPoint == null) return;

			//Set enemy infos
			enemy.IsInUse = true;

            //Add enemy to tile
            tileNode.AddDynamicNode(enemy);

            //Decrease spawncounter of tile;
            tileNode.SpawnCount -= 1;

			//Set enemy hitpoints and other details
			enemy.hitpoints = HITPOINTS[difficulty-1];
			enemy.CurrentTarget = players[Util.Random.Next(players.Length)];
			enemy.SetNextWaypoint(enemy.CurrentTarget.Position);
			enemy.TicCounter = Util.Random.Next(20);
			enemy.LastPosition = enemy.Position = spawnPoint.Position;
            
            if (availablePoint != null)
            {
				((ZombieBear)enemy).SetSuper(1.5f);
			}

			//Increment spawncounter
			spawnedEnemies++;

			// Zombie has been spawned, increase counter in game statistics
			GameStatistics.CommonStats.ZombieTotals += 1;
		}

		public void DespawnEnemy(Enemy enemy)
		{
			enemy.IsInUse = false;
			((LevelTileNode)enemy.Parent).RemoveDynamicNode(enemy);
			enemy.Parent = null;
			spawnedEnemies--;
			enemy.Reset();
		}


		public float GetMovementSpeed(int difficulty)
		{
			return Util.Random.Next(MIN_SPEED[difficulty-1], MAX_SPEED[difficulty-1]);
		}
	}
}
