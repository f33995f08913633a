/*
 * Turns keyframed animation tracks into per-bone matrices for a model, whether it is skinned or
 * not. The constructor sizes the matrix arrays and fills in any missing bone maps on the shared
 * AnimationData. StartAnimation then picks a track, and Update drives each frame. Update writes
 * the keyframes reached so far into the local BoneTransforms. Then, only when something changed or
 * manipulators exist, it composes WorldTransforms down the hierarchy and, for skinned data,
 * SkinTransforms, letting BoneManipulators replace or post-multiply a bone's local matrix along
 * the way.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameEngine.Animation
{
    /// <summary>
    /// The animation player is in charge of decoding bone position
    /// matrices from an animation clip.
    /// </summary>
    public class AnimationPlayer
    {
        AnimationTrack currentTrack;
        TimeSpan currentTimeValue;
        /// <summary>
        /// Index of the next keyframe not yet applied, so each update reads only the keyframes
        /// newly reached.
        /// </summary>
        int currentKeyframe;
        Model model;
        /// <summary>
        /// Starts true so the first Update composes world matrices from the rest pose even before
        /// any keyframe is read.
        /// </summary>
        bool dirty = true;

        public bool Ended { get; private set; }
        public bool Looping { get; private set; }

        public List<BoneManipulator> BoneManipulators { get; set; }
        public bool Pause { get; set; }

        public AnimationData Data { get; private set; }
        public string RunningAnimation { get; set; }

        public Matrix[] BoneTransforms;
        public Matrix[] WorldTransforms;
        public Matrix[] SkinTransforms;

        /// <summary>
        /// Constructs a new animation player.
        /// </summary>
        public AnimationPlayer(AnimationData data, Model model)
        {
            Data = data;
            if (!data.Skinned)
            {
                BoneTransforms = new Matrix[model.Bones.Count];
                WorldTransforms = new Matrix[model.Bones.Count];

                if (data.ModelBoneToSkinMap == null)
                {
                    // With no map, every bone is marked -1, so UpdateWorldTransforms follows the
                    // model's own parent links for all of them.
                    data.ModelBoneToSkinMap = new int[model.Bones.Count];
                    for (int i = 0; i < model.Bones.Count; i++)
                    {
                        data.ModelBoneToSkinMap[i] = -1;
                    }
                }
            }
            else
            {
                int boneIndex = 0;
                int parent = -1;
                // Walks model bones in order and appends each one whose skin index differs from
                // the last one appended; for example [-1, 0, 0, 1, 2] yields [1, 3, 4].
                // ModelBoneToSkinMap must already be set here, and both maps stay on the shared
                // data for reuse.
                if (data.SkinBoneToModelMap == null)
                {
                    data.SkinBoneToModelMap = new int[data.BindPoses.Length];
                    for (int i = 0; i < model.Bones.Count; i++)
                    {
                        if (data.ModelBoneToSkinMap[i] > -1 && parent != data.ModelBoneToSkinMap[i])
                        {
                            data.SkinBoneToModelMap[boneIndex++] = i;
                            parent = data.ModelBoneToSkinMap[i];
                        }
                    }
                }

                //Skinned
                BoneTransforms = new Matrix[model.Bones.Count];
                WorldTransforms = new Matrix[model.Bones.Count];
                SkinTransforms = new Matrix[data.BindPoses.Length];
            }

            this.model = model;
            BoneManipulators = new List<BoneManipulator>();
           
            ResetPose();
        }

        /// <summary>
        /// Restores each bone's rest matrix: the bind pose for skin bones and the model's own
        /// transform otherwise. This keeps bones with no keyframe yet from holding matrices left
        /// over from an earlier position.
        /// </summary>
        private void ResetPose()
        {
            for (int i = 0; i < model.Bones.Count; i++)
            {
                        
                if (Data.Skinned && Data.ModelBoneToSkinMap[i] > -1)
                {
                    BoneTransforms[i] = Data.BindPoses[Data.ModelBoneToSkinMap[i]];
                }
                else
                {
                    BoneTransforms[i] = model.Bones[i].Transform;
                }
                
            }
        }


        public void Update(TimeSpan time, bool relativeToCurrentTime)
        {
            // When manipulators are present, a paused player still recomputes, advancing zero time
            // so the track holds still.
            if (BoneManipulators.Count == 0 && Pause)
            {
                return;
            }
            UpdateBoneTransforms(Pause ? TimeSpan.Zero : time, relativeToCurrentTime);

            if(dirty || BoneManipulators.Count > 0)
            {
                UpdateWorldTransforms();
                if(Data.Skinned)
                    UpdateSkinTransforms();
                // Manipulators may change or go before the next update, so that one recomputes too.
                dirty = BoneManipulators.Count > 0;
            }
        }


        public void StartAnimation(string name, bool loop)
        {
            Looping = loop;
            Ended = false;
            currentTrack = Data.Tracks[name];
            currentTimeValue = TimeSpan.Zero;
            currentKeyframe = 0;
            RunningAnimation = name;
            ResetPose();
        }
        

        /// <summary>
        /// Leaves Ended untouched; UpdateBoneTransforms sets it right after calling this when a
        /// non-looping track runs out.
        /// </summary>
        public void Reset()
        {
            RunningAnimation = null;
            currentTrack = null;
            currentTimeValue = TimeSpan.Zero;
            currentKeyframe = 0;
            ResetPose();
        }

        /// <summary>
        /// Advances the current animation position.
        /// </summary>
        public void UpdateBoneTransforms(TimeSpan time, bool relativeToCurrentTime)
        {
            if (currentTrack == null)
                return;

            // Update the animation position.
            
            if (relativeToCurrentTime)
            {
                time += currentTimeValue;

                // Example: with duration 2 s, current 1.5 s and delta 0.8 s, the sum is 2.3 s,
                // which a looping track wraps to 0.3 s.
                if (Looping)
                {
                    // If we reached the end, loop back to the start.
                    while (time >= currentTrack.Duration)
                        time -= currentTrack.Duration;
                }
                else
                {
                    if (time >= currentTrack.Duration)
                    {
                        Reset();
                        Ended = true;
                        return;
                    }
                }
             }

            // An absolute position must lie in [0, Duration); the end itself is rejected.
            if ((time < TimeSpan.Zero) || (time >= currentTrack.Duration))
            {
                throw new ArgumentOutOfRangeException("time");
            }

            // If the position moved backwards, reset the keyframe index.
            if (time < currentTimeValue)
            {
                // Keyframes hold whole bone matrices, so going back replays from the first
                // keyframe over the rest pose, as after the 0.3 s wrap above.
                currentKeyframe = 0;
                ResetPose();
            }

            currentTimeValue = time;

            // Read keyframe matrices.
            IList<Keyframe> keyframes = currentTrack.Keyframes;

            // Keyframes must be sorted by time; a later keyframe for the same bone overwrites an
            // earlier one.
            while (currentKeyframe < keyframes.Count)
            {
                Keyframe keyframe = keyframes[currentKeyframe];

                // Stop when we've read up to the current time position.
                if (keyframe.Time > currentTimeValue)
                    break;

                // Use this keyframe.
                dirty = true;
                if (Data.Skinned)
                    BoneTransforms[Data.SkinBoneToModelMap[keyframe.Bone]] = keyframe.Transform;
                else
                    BoneTransforms[keyframe.Bone] = keyframe.Transform;

                currentKeyframe++;
            }
        }


        /// <summary>
        /// Update Model Transforms
        /// </summary>
        public void UpdateWorldTransforms()
        {
            // A single pass in index order multiplies each bone's local matrix, after
            // manipulators, by its parent's world matrix, local first in XNA's row-vector order.
            // It relies on every parent having a lower index, so the parent's world matrix is
            // already current.
            for (int bone = 0; bone < WorldTransforms.Length; bone++)
            {
                int skinIndex = Data.ModelBoneToSkinMap[bone];
                if (skinIndex == -1)
                {
                    if (model.Bones[bone].Parent == null)
                        WorldTransforms[bone] = GetBoneTransformationWithManipulation(bone);
                    else
                        WorldTransforms[bone] = GetBoneTransformationWithManipulation(bone) * WorldTransforms[model.Bones[bone].Parent.Index];
                }
                else
                {
                    // Skin index 0 is the skeleton root; other skin bones take their parent from
                    // SkeletonHierarchy, mapped back to a model bone.
                    if (skinIndex == 0)
                    {
                        WorldTransforms[bone] = GetBoneTransformationWithManipulation(bone);
                    }
                    else
                    {
                        int skinParent = Data.SkeletonHierarchy[skinIndex];
                        WorldTransforms[bone] = GetBoneTransformationWithManipulation(bone) * WorldTransforms[Data.SkinBoneToModelMap[skinParent]];
                    }
                }
            }
        }

        /// <summary>
        /// Look up the Bone Transformation and then check all if it has been 
        /// overriden by BoneManipulators
        /// </summary>
        private Matrix GetBoneTransformationWithManipulation(int boneIndex)
        {
            Matrix boneTransformation = BoneTransforms[boneIndex];
            // Each manipulator's bone name is resolved again for every bone, through BoneMap and
            // the skin map when skinned. Matches apply in list order, so a Replace discards
            // earlier multiplications and any later matches multiply onto it.
            for (int i = 0; i < BoneManipulators.Count; i++)
            {
                int manipulated = Data.Skinned ? Data.SkinBoneToModelMap[Data.BoneMap[BoneManipulators[i].BoneName]] : model.Bones[BoneManipulators[i].BoneName].Index;
                if (manipulated == boneIndex)
                {
                    if (BoneManipulators[i].Replace)
                    {
                        boneTransformation = BoneManipulators[i].Transform;
                    }
                    else
                    {
                        boneTransformation *= BoneManipulators[i].Transform;
                    }
                }
            }
            return boneTransformation;
        }


        public void UpdateSkinTransforms()
        {
            for (int i = 0; i < SkinTransforms.Length; i++)
            {
                // Inverse bind pose times world matrix carries a vertex from bind space to the
                // bone's current pose; the array is indexed by skin bone.
                SkinTransforms[i] = Data.InverseBindPoses[i] * WorldTransforms[Data.SkinBoneToModelMap[i]];
            }
        }
    }
}
