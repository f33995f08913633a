/*
 * Content type writers that serialize the pipeline's XML and animation types into compiled
 * content. Each one names its runtime reader as an assembly-qualified type name string. The order
 * of the writes in each Write must match the reads in that reader, field by field. WriteObject
 * sends nested values such as track dictionaries, keyframe lists and matrices through their own
 * registered writers.
 */
using System.Xml;
using GameEngine.Animation;
using GameEngine.Helpers;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace ContentPipeline
{
    /// <summary>
    /// Writes a whole XML document as one string, read by GameEngine.Xml.XmlLevelReader.
    /// </summary>
    [ContentTypeWriter]
    public class XmlDocumentWriter : ContentTypeWriter<XmlDocument>
    {
        protected override void Write(ContentWriter output, XmlDocument value)
        {
            // The whole document is written as one string, its OuterXml.
            output.Write(value.OuterXml);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            // The runtime reader is found by this string when content is loaded, so renaming the
            // reader type or its assembly needs this text changed as well.
            return "GameEngine.Xml.XmlLevelReader, GameEngine";
        }
    }

    /// <summary>
    /// Writes the tilesets document and the tile documents, read by GameEngine.Xml.TilesetReader.
    /// </summary>
    [ContentTypeWriter]
    public class TilesetWrapperWriter : ContentTypeWriter<TilesetWrapper>
    {
        protected override void Write(ContentWriter output, TilesetWrapper value)
        {
            // Three objects in a fixed order. The document goes through XmlDocumentWriter, and the
            // two dictionaries go through the pipeline's dictionary and list writers.
            output.WriteObject(value.Tilesets);
            output.WriteObject(value.Tiles);
            output.WriteObject(value.SpecialTiles);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "GameEngine.Xml.TilesetReader, GameEngine";
        }
    }

    [ContentTypeWriter]
    public class AnimationDataWriter : ContentTypeWriter<AnimationData>
    {
        protected override void Write(ContentWriter output, AnimationData value)
        {
            // Skinned comes first because it decides whether the five skinning fields follow, so
            // the reader has to read it first.
            output.Write(value.Skinned);
            output.WriteObject(value.Tracks);
            // Unskinned data writes only Skinned and Tracks.
            if (value.Skinned)
            {
                output.WriteObject(value.BindPoses);
                output.WriteObject(value.InverseBindPoses);
                output.WriteObject(value.SkeletonHierarchy);
                output.WriteObject(value.BoneMap);
                output.WriteObject(value.ModelBoneToSkinMap);
            }
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "GameEngine.Animation.AnimationDataReader, GameEngine";
        }
    }

    [ContentTypeWriter]
    public class AnimationTrackWriter : ContentTypeWriter<AnimationTrack>
    {
        protected override void Write(ContentWriter output, AnimationTrack value)
        {
            // Duration comes before Keyframes, and each keyframe in the list goes through
            // KeyframeWriter.
            output.WriteObject(value.Duration);
            output.WriteObject(value.Keyframes);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "GameEngine.Animation.AnimationTrackReader, GameEngine";
        }
    }

    [ContentTypeWriter]
    public class KeyframeWriter : ContentTypeWriter<Keyframe>
    {
        protected override void Write(ContentWriter output, Keyframe value)
        {
            // Bone, Time, then Transform, the order the keyframe reader must follow.
            output.WriteObject(value.Bone);
            output.WriteObject(value.Time);
            output.WriteObject(value.Transform);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "GameEngine.Animation.KeyframeReader, GameEngine";
        }
    }
}
