/*
 * A spawn point that hands out items and tracks when it may do so again. TryTakeObject either
 * gives away a single object stored by GiveObject, or marks the generic slot taken and starts a
 * respawn countdown. After the stored object is taken, the point removes itself from its tile on
 * the next Update. Update also spins the point around Y, shows one of four child models according
 * to availability and remaining time, and counts RespawnTime down until the slot refills.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using System.ComponentModel;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GameEngine.Helpers;

namespace GameEngine.Xml
{
    public class SpawnPointNode : DynamicCircleNode
    {
        /// <summary>
        /// True while the generic slot can be taken; Browsable(false) keeps it out of the property
        /// grid.
        /// </summary>
        [Browsable(false)]
        public bool HasObject = true;

        /// <summary>
        /// Indicates what type of object spawns on this point
        /// </summary>
        public enum SpawnType
        {
            Random,
            Player,
            Health,
            Ammunition,
            BigAmmo,
            Weapon,
            BigWeapon,
            Zombie,
            ZombieLauncher,
            ZombieLauncherInvisible,
            BigZombie,
            Goal,
            Teleporter
        }

        /// <summary>
        /// Spawn type of this spawn point, i.e. what kind of item spawns on it
        /// </summary>
        private SpawnType spawnPointType;
        [Category("SpawnPoint"), TypeConverter(typeof(SpawnType)), DisplayName("Spawnpoint Type")]
        public SpawnType SpawnPointType
        {
            get { return spawnPointType; }
            set
            {
                if (spawnPointType == value)
                    return;
                spawnPointType = value;
            }
        }

        /// <summary>
        /// Likelyhood this spawn point will have a spawn at game start. Set [0, 1] or greater for max
        /// </summary>
        private float spawnLikelyhood;
        [Category("SpawnPoint"), DisplayName("Likelyhood of spawn (0 to 1)")]
        public float SpawnLikelyhood
        {
            get { return spawnLikelyhood; }
            set
            {
                if (spawnLikelyhood == value)
                    return;
                // Out-of-range values are clamped, so 1.5 is stored as 1 and -0.2 as 0.
                spawnLikelyhood = MathHelper.Clamp(value, 0, 1);
            }
        }

        /// <summary>
        /// Don't do these as XNA object or nodes. Tempted to just create them in code instead of the editor...
        /// </summary>
        [Browsable(false)]
        public ModelNode[] Models { get; set; }

        [Browsable(false)]
        public float RespawnTime { get; set; }

        public int ItemIntValue { get; set; }

        private float turnSpeed = MathHelper.Pi / 2f; // 1 whole turn every 4 seconds or so

        /// <summary>
        /// A specific object given by GiveObject; it takes priority over the generic slot in
        /// TryTakeObject.
        /// </summary>
        private object oneItem;
        /// <summary>
        /// Set once the specific object has been taken; the next Update then removes this node from
        /// its parent tile.
        /// </summary>
        private bool expended;

        public SpawnPointNode(string name)
            : base(name)
        {
            PassThrough = true;
            RespawnTime = -1; // never
            ItemIntValue = 1;
            SpawnLikelyhood = 1.0f;
        }

        /// <summary>
        /// Index 0 shows while an item is available, and indexes 1 to 3 show while waiting, chosen
        /// by remaining respawn time. Update reads all four, so none may be null.
        /// </summary>
        public void SetModels(ModelNode modelNode, ModelNode ready, ModelNode waiting, ModelNode longtime)
        {
            if (Models == null)
            {
                Models = new ModelNode[4];
            }
            foreach (ModelNode previous in Models)
            {
                ChildNodes.Remove(previous);
            }

            Models[0] = modelNode;
            Models[1] = ready;
            Models[2] = waiting;
            Models[3] = longtime;

            for (int i = 0; i < Models.Length; i++)
            {
                // Removing before adding keeps a model that is already a child, or that is passed
                // twice, from being added again.
                ChildNodes.Remove(Models[i]);
                ChildNodes.Add(Models[i]);
            }
        }

        public override void PopulateXml(XmlElement element, XmlDocument document)
        {
            base.PopulateXml(element, document);

            element.SetAttribute("SpawnpointType", SpawnPointType.ToString());
            // Invariant culture keeps the decimal point as "." whatever the machine's locale,
            // matching the parse in SetFromXml.
            element.SetAttribute("SpawnLikelyhood", SpawnLikelyhood.ToString(CultureInfo.InvariantCulture));
        }

        public override void SetFromXml(XmlElement element)
        {
            base.SetFromXml(element);

            // Missing attributes leave the current values, and Enum.Parse throws on a name that is
            // not a SpawnType member.
            if (element.HasAttribute("SpawnpointType"))
                SpawnPointType = (SpawnType)Enum.Parse(typeof(SpawnType), element.Attributes["SpawnpointType"].Value);
            if (element.HasAttribute("SpawnLikelyhood"))
                SpawnLikelyhood = (float)Convert.ToDouble(element.Attributes["SpawnLikelyhood"].Value, CultureInfo.InvariantCulture);
        }

        public bool TryTakeObject(float timeToNextSpawn, out object specificObject)
        {
            specificObject = null;
            if (oneItem == null)
            {
                if (HasObject)
                {
                    RespawnTime = timeToNextSpawn;
                    // A delay of 0 leaves the slot available, so it can be taken again at once. A
                    // negative delay empties it for good, because Update stops counting once
                    // RespawnTime is below zero.
                    if (timeToNextSpawn != 0)
                    {
                        HasObject = false;
                    }
                    // The caller gets true but no object, and decides what to spawn itself.
                    return true;
                }
            }
            else
            {
                specificObject = oneItem;
                timeToNextSpawn = -1;
                HasObject = false;
                oneItem = null;

                expended = true;

                return true;
            }

            return false;
        }

        public void GiveBackObject()
        {
            // With RespawnTime 0 and HasObject true, Update subtracts the frame time, the value
            // goes negative, and the countdown stops with the slot still full.
            RespawnTime = 0;
            HasObject = true;
        }

        public void GiveObject(object specificObject)
        {
            oneItem = specificObject;
            expended = false;
            GiveBackObject();
        }

        public override void Update(GameTime dt, DrawInfo drawInfo)
        {
            base.Update(dt, drawInfo);

            // Removal happens one frame after the object was taken, and the rest of this Update
            // still runs.
            if (expended)
            {
                (Parent as LevelTileNode).RemoveSpawnPointNode(this);
            }

            if (Models != null)
            {
                Rotation *= Quaternion.CreateFromAxisAngle(Vector3.UnitY, Util.ElapsedSeconds(dt) * turnSpeed);

                if (HasObject)
                {
                    Models[0].IsVisible = true;
                    for (int i = 1; i < 4; i++)
                        Models[i].IsVisible = false;
                }
                else
                {
                    int visibleIndex = -1;
                    // Example: RespawnTime 25 shows model 2 and 5 shows model 1, while a time of 0
                    // or below shows none of the four.
                    if (RespawnTime >= 40f)
                    {
                        visibleIndex = 3;
                    }
                    else if (RespawnTime >= 10f)
                    {
                        visibleIndex = 2;
                    }
                    else if (RespawnTime > 0)
                    {
                        visibleIndex = 1;
                    }

                    for (int i = 0; i < 4; i++)
                    {
                        if (i == visibleIndex)
                            Models[i].IsVisible = true;
                        else
                            Models[i].IsVisible = false;
                    }
                }
            }

            if (RespawnTime < 0) return;

            RespawnTime -= Util.ElapsedSeconds(dt);
            // The slot refills on the frame the countdown crosses zero; for example, 0.01 minus a
            // 0.016 s frame gives -0.006. Later Updates then return early above.
            if (RespawnTime < 0)
            {
                HasObject = true;
            }
        }
    }
}
