/*
 * Scene node that loads a model asset, keeps its bounding boxes in step with its world transform,
 * and drives its animation. LoadContent reads the model's Tag dictionary to create either an
 * AnimationPlayer or a StaticModelManipulator and to take the model-space bounding box. Update
 * recomputes the oriented box when needed, culls an axis-aligned box against every camera and
 * advances the animation only when the node is visible. Draw then queues the node on
 * DrawInfo.Models using the box built in Update, so Update must run first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using GameEngine.Animation;
using GameEngine.LevelGeneration;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GameEngine.Xml
{
    public class ModelNode : ObjectNode, INodeLoadable, INodeRenderable, INodeUpdateable
    {
        private bool isVisible = true;
        /// <summary>
        /// Shared by all instances; this class only adds to it, once per Update in which a node's
        /// animation advanced.
        /// </summary>
        public static List<ModelNode> UpdatedAnimationBears = new List<ModelNode>();
        [Browsable(false)]
        public bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; }
        }
        private bool hasAnimation = false;
        private Microsoft.Xna.Framework.Graphics.Model model;
        private string asset;
        private BoundingBox aabb;
        private Vector3 maxAAExtent;
        public Vector4 tintColor = Vector4.One;

        public string Asset { get { return asset; } set { asset = value; } }

        public bool HasAnimation 
        {
            get { return hasAnimation; }
        }

        public double AnimationFactor { get; set; }

        [Browsable(false)]
        public string RunningAnimation { get { return AnimationPlayer.RunningAnimation; } }

        public AnimationPlayer AnimationPlayer;
        public StaticModelManipulator StaticManipulator;

        [Browsable(false)]
        public Model Model { get { return model; } }

        public ModelNode(string name)
            : base(name) 
        {
            AnimationFactor = 1.0;
        }

        public override void PopulateXml(XmlElement element, XmlDocument document)
        {
            base.PopulateXml(element, document);
            if (!String.IsNullOrEmpty(asset))
                element.SetAttribute("Asset", asset);
        }

        public override void SetFromXml(XmlElement element)
        {
            base.SetFromXml(element);
            if (element.HasAttribute("Asset"))
                asset = element.Attributes["Asset"].Value;
        }

        private Vector3 bboxOffset = Vector3.One;
        private Vector3 initialExtent = Vector3.One;

        public virtual void LoadContent(ContentManager manager, GraphicsDevice graphicsDevice)
        {
            // If loading fails, the method returns before any animation or bounding-box setup,
            // leaving bboxOffset and initialExtent at Vector3.One.
            if (!Util.TryLoad(manager, asset, out model))
                return;

            Dictionary<string, object> tag = model.Tag as Dictionary<string, object>;
            if (tag == null)
                return;

            // The direct cast throws InvalidCastException if the AnimationData entry holds another
            // type; animation is only set up when at least one track exists.
            if (tag.ContainsKey("AnimationData") && ((AnimationData)tag["AnimationData"]).Tracks.Count > 0)
            {
                AnimationPlayer = new AnimationPlayer(tag["AnimationData"] as AnimationData, model);
                hasAnimation = true;
                // A model with exactly one track starts that track at once, looping.
                if (AnimationPlayer.Data.Tracks.Count == 1)
                    StartAnimation(AnimationPlayer.Data.Tracks.Keys.First(), true);
            }
            else
                StaticManipulator = new StaticModelManipulator(model);

            if (tag.ContainsKey("BoundingBox"))
            {
                aabb = (BoundingBox)tag["BoundingBox"];
                // With Min (-1,0,-2) and Max (1,4,2), initialExtent is (1,2,2) and bboxOffset
                // (0,2,0), the box centre relative to the model origin.
                initialExtent = 0.5f * (Vector3.Subtract(aabb.Max, aabb.Min));
                bboxOffset = aabb.Min + initialExtent;
                UpdateBoundingBox();
            }
            foreach (var mesh in model.Meshes)
            {
                foreach (var effect in mesh.Effects)
                {
                    if (hasAnimation)
                    {
                        // The Skinned technique is chosen only when the data is skinned and the
                        // mesh's parent bone's parent maps to -1 in ModelBoneToSkinMap; otherwise
                        // Technique1 is used. Models without animation keep the effect's current
                        // technique.
                        if (AnimationPlayer.Data.Skinned &&AnimationPlayer.Data.ModelBoneToSkinMap[mesh.ParentBone.Parent.Index] == -1)
                            effect.CurrentTechnique = effect.Techniques["Skinned"];
                        else
                            effect.CurrentTechnique = effect.Techniques["Technique1"];
                    }
                }
            }
        }

        public override void UpdateBoundingBox()
        {
            Vector3 scale;
            Vector3 position;
            Quaternion orientation;
            // World is split into scale, rotation and translation so the model-space box can be
            // rebuilt: with bboxOffset (0,2,0), scale 2, no rotation and position (5,0,0), the
            // centre becomes (5,4,0) and the extent doubles.
            World.Decompose(out scale, out orientation, out position);
            orientedBoundingBox.Rotation = Matrix.CreateFromQuaternion(orientation);
            orientedBoundingBox.Center = position + Vector3.Transform(bboxOffset * scale, orientedBoundingBox.Rotation);
            orientedBoundingBox.Extent = initialExtent * scale;
            // Cached half-size of the axis-aligned box that encloses the rotated box; Update uses
            // it for culling.
            maxAAExtent = orientedBoundingBox.MaxAAExtent();
        }

        public virtual void UnloadContent()
        {
            // AnimationPlayer and hasAnimation are left as they are.
            StaticManipulator = null;
            model = null;
        }

        public void StartAnimation(string name, bool loop)
        {
            if (hasAnimation)
                AnimationPlayer.StartAnimation(name, loop);
        }

        BoundingBox bb;
        bool hitsFrustrum;

        public override void Update(GameTime dt, DrawInfo drawInfo)
        {
            // The oriented box is recomputed when the caller asks for it or when the cached extent
            // has become NaN.
            if (drawInfo.UpdateOBBs || float.IsNaN(maxAAExtent.X))
                UpdateBoundingBox();
            base.Update(dt, drawInfo);
            // The culling box is centred on WorldPosition rather than the oriented box centre, so
            // bboxOffset does not move it.
            bb = new BoundingBox(-maxAAExtent + WorldPosition, maxAAExtent + WorldPosition);
            hitsFrustrum = false;

            // cull against frustrum
            if (drawInfo.AllCameras != null && isVisible)
            {
                for (int i = 0; i < drawInfo.AllCameras.Length; i++)
                {
                    if (drawInfo.AllCameras[i].Frustrum.Intersects(bb))
                    {
                        hitsFrustrum = true;
                        break;
                    }
                }
            }

            if (hasAnimation && isVisible)
            {
                // When no camera list is given, nothing is culled and the animation always
                // advances.
                if (drawInfo.AllCameras == null || hitsFrustrum)
                {
                    //
                    // Update animation only if it's visible
                    // Add it to the list the first time it needs to be updated
                    // This way we keep track of it so that we can reset the world transforms later
                    //
                    if (!FreezeWorld)
                    {
                        UpdatedAnimationBears.Add(this);
                        // Update Animation
                        TimeSpan animationTime = TimeSpan.FromTicks((long)(dt.ElapsedGameTime.Ticks * AnimationFactor));
                        AnimationPlayer.Update(animationTime, true);
                    }
                }
            }
        }

        public void Draw(GameTime dt, DrawInfo di)
        {
            // Uses the box from the last Update; before any Update it is the default empty box at
            // the origin.
            if (!isVisible || !di.Camera.Frustrum.Intersects(bb))
                return;
            di.Models.Add(this);
        }


        public override void MinAndMaxPoint(out Vector3 minPoint, out Vector3 maxPoint)
        {
            // Unlike the culling box, these points are centred on the oriented box centre, so they
            // include bboxOffset.
            Vector3 maxExtent = orientedBoundingBox.MaxAAExtent();
            minPoint = orientedBoundingBox.Center - maxExtent;
            maxPoint = orientedBoundingBox.Center + maxExtent;
        }

        public void ConfigureEffect(ModelMesh mesh, int part)
        {

            // Only the third part of the first mesh gets the tint, and its effect must expose a
            // tintColor parameter.
            if (mesh == Model.Meshes[0] && part == 2)
            {
                mesh.MeshParts[part].Effect.Parameters["tintColor"].SetValue(tintColor);
            }
        }
        /// <summary>
        /// Fits Comparison&lt;ModelNode&gt;, so List.Sort can group nodes that share an asset;
        /// string.Compare orders null assets first.
        /// </summary>
        public static int SortByAsset(ModelNode m1, ModelNode m2)
        {
            return string.Compare(m1.Asset, m2.asset);
        }
    }
}
