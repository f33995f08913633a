/*
 * Processes a model in the content pipeline. Before the base ModelProcessor runs, it walks the
 * imported node tree once. The walk collects every mesh position in absolute space and every
 * animation, and checks whether any geometry carries skin weights. After base.Process builds the
 * model, the processor stores a bounding box in a dictionary Tag, plus AnimationData when there
 * are animations. ConvertMaterial replaces each material with an EffectMaterialContent that
 * GameMaterialProcessor builds through the GLSL effect importer and processor, unless ModelEffect
 * is empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using GameEngine.Animation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

namespace ContentPipeline
{
    /// <summary>
    /// A model whose Tag is the Dictionary&lt;string, object&gt; that ModelNode reads: "BoundingBox" (all vertices, in model space)
    /// and, for a model with animations, "AnimationData". Mesh parts get the game's model effect.
    /// </summary>
    [ContentProcessor(DisplayName = "Game Model Processor")]
    public class GameModelProcessor : ModelProcessor
    {
        private const string DefaultModelEffect = "../../stubs/Effects/Model.glfx";

        /// <summary>
        /// The model effect (.glfx, built with GlslEffectImporter/GlslEffectProcessor), relative to the content project folder.
        /// Empty keeps MonoGame's default material (DefaultEffect).
        /// </summary>
        [DefaultValue(DefaultModelEffect)]
        public string ModelEffect { get; set; } = DefaultModelEffect;

        public override ModelContent Process(NodeContent input, ContentProcessorContext context)
        {
            List<Vector3> points = new List<Vector3>();
            Dictionary<string, AnimationContent> animations = new Dictionary<string, AnimationContent>();
            bool weights = false;
            // The walk reads the node tree as imported, before base.Process runs.
            Walk(input, node =>
            {
                // Animations from every node go into one dictionary keyed by name. A later node
                // with the same animation name replaces the earlier one.
                foreach (var animation in node.Animations)
                    animations[animation.Key] = animation.Value;
                MeshContent mesh = node as MeshContent;
                if (mesh == null)
                    return;
                // Each position is transformed by the mesh's AbsoluteTransform, so the box covers
                // the mesh where it sits in the whole model, not in the mesh's local frame.
                foreach (Vector3 p in mesh.Positions)
                    points.Add(Vector3.Transform(p, mesh.AbsoluteTransform));
                // The flag becomes true when any geometry of any mesh has the first weights
                // channel, and the |= keeps it true for the meshes that follow.
                weights |= mesh.Geometry.Any(g => g.Vertices.Channels.Contains(VertexChannelNames.Weights(0)));
            });
            // FindSkeleton can still give null. BuildAnimationData treats null as unskinned and
            // uses model bone indices.
            BoneContent skeleton = weights ? MeshHelper.FindSkeleton(input) : null;

            ModelContent model = base.Process(input, context);

            Dictionary<string, object> tag = new Dictionary<string, object>();
            // With no mesh points, the box is the default BoundingBox, with both corners at the
            // origin.
            tag["BoundingBox"] = points.Count > 0 ? BoundingBox.CreateFromPoints(points) : new BoundingBox();
            if (animations.Count > 0)
                tag["AnimationData"] = BuildAnimationData(model, skeleton, animations, context);
            model.Tag = tag;
            return model;
        }

        /// <summary>
        /// Depth first, with each parent visited before its children.
        /// </summary>
        private static void Walk(NodeContent node, Action<NodeContent> action)
        {
            action(node);
            foreach (NodeContent child in node.Children)
                Walk(child, action);
        }

        /// <summary>
        /// Tracks keyed by animation name; keyframes sorted by time, with skin bone indices when skinned
        /// (AnimationPlayer maps them through SkinBoneToModelMap), otherwise model bone indices.
        /// </summary>
        private static AnimationData BuildAnimationData(ModelContent model, BoneContent skeleton, Dictionary<string, AnimationContent> animations, ContentProcessorContext context)
        {
            AnimationData data = new AnimationData();
            data.Skinned = skeleton != null;
            Dictionary<string, int> boneIndices = new Dictionary<string, int>();
            if (data.Skinned)
            {
                // FlattenSkeleton lists the bones depth first from the root, so the list position
                // of a bone is its skin bone index, and every array below is indexed the same way.
                IList<BoneContent> bones = MeshHelper.FlattenSkeleton(skeleton);
                // BindPoses hold each bone's local Transform. InverseBindPoses invert each bone's
                // absolute transform, which maps model space into that bone's space.
                data.BindPoses = bones.Select(b => b.Transform).ToArray();
                data.InverseBindPoses = bones.Select(b => Matrix.Invert(b.AbsoluteTransform)).ToArray();
                // Gives the parent's position in the flattened list. The root's parent is not a
                // BoneContent in the list, so IndexOf gives -1.
                data.SkeletonHierarchy = bones.Select(b => bones.IndexOf(b.Parent as BoneContent)).ToArray();
                for (int i = 0; i < bones.Count; i++)
                    data.BoneMap[bones[i].Name] = i;
                // For each model bone, this gives its skin index by name, or -1 when the bone has
                // no name or is not in the skeleton.
                data.ModelBoneToSkinMap = model.Bones.Select(b => b.Name != null && data.BoneMap.TryGetValue(b.Name, out int s) ? s : -1).ToArray();
                // Animation channels are then resolved to skin indices, not model bone indices.
                boneIndices = data.BoneMap;
            }
            else
            {
                // Unskinned models map channels to model bone indices by name. Unnamed bones
                // cannot be matched, so they are left out.
                foreach (ModelBoneContent bone in model.Bones)
                    if (bone.Name != null)
                        boneIndices[bone.Name] = bone.Index;
            }

            foreach (var animation in animations)
            {
                List<Keyframe> keyframes = new List<Keyframe>();
                foreach (var channel in animation.Value.Channels)
                {
                    // A channel that names no known bone is logged and skipped, so the rest of the
                    // track is still built.
                    if (!boneIndices.TryGetValue(channel.Key, out int bone))
                    {
                        context.Logger.LogWarning(null, null, "Animation {0}: no bone {1}", animation.Key, channel.Key);
                        continue;
                    }
                    foreach (AnimationKeyframe keyframe in channel.Value)
                        keyframes.Add(new Keyframe(bone, keyframe.Time, keyframe.Transform));
                }
                // A zero duration would make a looping AnimationPlayer spin forever.
                TimeSpan duration = animation.Value.Duration > TimeSpan.Zero ? animation.Value.Duration : TimeSpan.FromSeconds(1);
                // Keyframes from all channels are merged into one list sorted by time. OrderBy is
                // stable, so keyframes with equal times keep their channel order.
                data.Tracks[animation.Key] = new AnimationTrack(duration, keyframes.OrderBy(k => k.Time).ToList());
            }
            return data;
        }

        protected override MaterialContent ConvertMaterial(MaterialContent material, ContentProcessorContext context)
        {
            // A null or empty ModelEffect falls back to the base conversion.
            if (string.IsNullOrEmpty(ModelEffect))
                return base.ConvertMaterial(material, context);
            EffectMaterialContent effectMaterial = new EffectMaterialContent();
            effectMaterial.Effect = new ExternalReference<EffectContent>(Path.Combine(context.ProjectDirectory, ModelEffect));
            // context.Convert runs GameMaterialProcessor on the new material, so its effect is
            // built by the BuildEffect override below.
            return context.Convert<MaterialContent, MaterialContent>(effectMaterial, new GameMaterialProcessor());
        }
    }

    /// <summary>
    /// Builds a material's effect with the GLSL effect importer and processor (stubs/EffectPipeline),
    /// as the asset Effects/NAME: without a name it would land beside a path relative to the content folder.
    /// </summary>
    [ContentProcessor(DisplayName = "Game Material Processor")]
    public class GameMaterialProcessor : MaterialProcessor
    {
        protected override ExternalReference<CompiledEffectContent> BuildEffect(ExternalReference<EffectContent> effect, ContentProcessorContext context)
        {
            // The asset name drops the folder and the extension, so Model.glfx becomes
            // Effects/Model.
            return context.BuildAsset<EffectContent, CompiledEffectContent>(effect, "GlslEffectProcessor", null, "GlslEffectImporter",
                "Effects/" + Path.GetFileNameWithoutExtension(effect.Filename));
        }
    }
}
