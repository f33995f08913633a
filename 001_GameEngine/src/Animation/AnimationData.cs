using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace GameEngine.Animation
{
    public class AnimationData
    {
        #region Public members

        /// <summary>
        /// Whether or not the model has data for skinning.
        /// </summary>
        public bool Skinned
        {
            get;
            set;
        }

        /// <summary>
        /// Key is the track name.
        /// </summary>
        public Dictionary<string, AnimationTrack> Tracks
        {
            get;
            set;
        }

        /// <summary>
        /// We store the bind pose transforms for inverse kinematics.
        /// </summary>
        public Matrix[] BindPoses
        {
            get;
            set;
        }

        /// <summary>
        /// Precalculated inverse bind poses for each bone in their local space (offset from origin).
        /// </summary>
        public Matrix[] InverseBindPoses
        {
            get;
            set;
        }

        /// <summary>
        /// Parent hierarchy for the skeleton.
        /// </summary>
        public int[] SkeletonHierarchy
        {
            get;
            set;
        }

        /// <summary>
        /// Key is bone name.
        /// </summary>
        public Dictionary<String, int> BoneMap
        {
            get;
            set;
        }

        /// <summary>
        /// There may be bones on the mesh that are extra and should not be
        /// included in the skinned bones (FBX files can do this).
        /// So this map determines what transforms are included in the skinning.
        /// Index is the index of the mesh bone, and value is the index in the Skin Transforms.
        /// </summary>
        public int[] ModelBoneToSkinMap
        {
            get;
            set;
        }

        public int[] SkinBoneToModelMap;
        #endregion
        #region Constructor
        public AnimationData()
        {
            Tracks = new Dictionary<string, AnimationTrack>();
            BoneMap = new Dictionary<string, int>();
        }

        #endregion
    }

    #region Track/Keyframe classes

    /// <summary>
    /// A track is an animation lasting a certain duration, with an ordered list of
    /// keyframes that describe bone orientations.
    /// </summary>
    public class AnimationTrack
    {
        public TimeSpan Duration
        {
            get;
            set;
        }

        public List<Keyframe> Keyframes
        {
            get;
            set;
        }

        public AnimationTrack(TimeSpan duration, List<Keyframe> keyframes)
        {
            Duration = duration;
            Keyframes = keyframes;
        }
    }

    /// <summary>
    /// A keyframe stores the bone transforms that apply to a specific bone at a specific time.
    /// </summary>
    public class Keyframe
    {

        public int Bone;

        public TimeSpan Time;

        public Matrix Transform;

        public Keyframe(int bone, TimeSpan time, Matrix transform)
        {
            Bone = bone;
            Time = time;
            Transform = transform;
        }
    }
    #endregion
    #region Readers
    public class AnimationDataReader : ContentTypeReader<AnimationData>
    {
        protected override AnimationData Read(ContentReader input, AnimationData existingInstance)
        {
            AnimationData data = new AnimationData();

            data.Skinned = input.ReadBoolean();
            data.Tracks = input.ReadObject<Dictionary<string, Animation.AnimationTrack>>();

            if (data.Skinned)
            {
                data.BindPoses = input.ReadObject<Matrix[]>();
                data.InverseBindPoses = input.ReadObject<Matrix[]>();
                data.SkeletonHierarchy = input.ReadObject<int[]>();
                data.BoneMap = input.ReadObject<Dictionary<String, int>>();
                data.ModelBoneToSkinMap = input.ReadObject<int[]>();
            }

            return data;
        }
    }
    public class AnimationTrackReader : ContentTypeReader<AnimationTrack>
    {
        protected override AnimationTrack Read(ContentReader input, AnimationTrack existingInstance)
        {
            TimeSpan duration = input.ReadObject<TimeSpan>();
            List<Keyframe> keyFrames = input.ReadObject<List<Keyframe>>();

            return new AnimationTrack(duration, keyFrames);
        }
    }
    public class KeyframeReader : ContentTypeReader<Keyframe>
    {
        protected override Keyframe Read(ContentReader input, Keyframe existingInstance)
        {
            int bone = input.ReadObject<int>();
            TimeSpan time = input.ReadObject<TimeSpan>();
            Matrix transform = input.ReadObject<Matrix>();

            return new Keyframe(bone, time, transform);
        }
    }
    #endregion
}
