// Stand-in: the XNA 3.1 graphics calls that MonoGame 3.8 lacks, handed on to MonoGame's 4.0-style API.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteBlendMode { None, AlphaBlend, Additive }

    public enum SaveStateMode { None, SaveState }

    public enum TextureUsage { None, Linear, Tiled, AutoGenerateMipMap }

    /// <summary>
    /// The 3.1 render states, each setter building MonoGame's state objects from the values set so far.
    /// </summary>
    public class RenderState
    {
        private static readonly ConditionalWeakTable<GraphicsDevice, RenderState> states = new ConditionalWeakTable<GraphicsDevice, RenderState>();
        private readonly GraphicsDevice device;
        private bool alphaBlendEnable, separateAlphaBlendEnabled, depthBufferEnable = true;
        private Blend sourceBlend = Blend.One, destinationBlend = Blend.Zero;
        private BlendFunction alphaBlendOperation = BlendFunction.Add;
        private CullMode cullMode = CullMode.CullCounterClockwiseFace;

        private RenderState(GraphicsDevice device) { this.device = device; }

        internal static RenderState For(GraphicsDevice device) { return states.GetValue(device, d => new RenderState(d)); }

        public bool AlphaBlendEnable { get { return alphaBlendEnable; } set { alphaBlendEnable = value; ApplyBlend(); } }
        public Blend SourceBlend { get { return sourceBlend; } set { sourceBlend = value; ApplyBlend(); } }
        public Blend DestinationBlend { get { return destinationBlend; } set { destinationBlend = value; ApplyBlend(); } }
        public BlendFunction AlphaBlendOperation { get { return alphaBlendOperation; } set { alphaBlendOperation = value; ApplyBlend(); } }
        /// <summary>
        /// With separate alpha blending on, alpha keeps the 3.1 defaults (One, Zero, Add).
        /// </summary>
        public bool SeparateAlphaBlendEnabled { get { return separateAlphaBlendEnabled; } set { separateAlphaBlendEnabled = value; ApplyBlend(); } }
        /// <summary>
        /// Only stored: nothing reaches the device, whereas the XNA 3.1 render state set the point
        /// sprite size.
        /// </summary>
        public float PointSize { get; set; }

        public bool DepthBufferEnable
        {
            get { return depthBufferEnable; }
            set { depthBufferEnable = value; device.DepthStencilState = value ? DepthStencilState.Default : DepthStencilState.None; }
        }

        public CullMode CullMode
        {
            get { return cullMode; }
            set
            {
                cullMode = value;
                device.RasterizerState = value == CullMode.None ? RasterizerState.CullNone
                    : value == CullMode.CullClockwiseFace ? RasterizerState.CullClockwise : RasterizerState.CullCounterClockwise;
            }
        }

        private readonly Dictionary<(Blend, Blend, BlendFunction, bool), BlendState> blendStates = new Dictionary<(Blend, Blend, BlendFunction, bool), BlendState>();

        private void ApplyBlend()
        {
            if (!alphaBlendEnable)
            {
                device.BlendState = BlendState.Opaque;
                return;
            }
            var key = (sourceBlend, destinationBlend, alphaBlendOperation, separateAlphaBlendEnabled);
            BlendState state;
            if (!blendStates.TryGetValue(key, out state))
            {
                state = new BlendState
                {
                    ColorSourceBlend = sourceBlend,
                    ColorDestinationBlend = destinationBlend,
                    ColorBlendFunction = alphaBlendOperation,
                    AlphaSourceBlend = separateAlphaBlendEnabled ? Blend.One : sourceBlend,
                    AlphaDestinationBlend = separateAlphaBlendEnabled ? Blend.Zero : destinationBlend,
                    AlphaBlendFunction = separateAlphaBlendEnabled ? BlendFunction.Add : alphaBlendOperation,
                };
                blendStates[key] = state;
            }
            device.BlendState = state;
        }
    }

    /// <summary>
    /// One vertex stream of the device: 3.1's Vertices[n].
    /// </summary>
    public struct VertexStream
    {
        private readonly GraphicsDevice device;

        internal VertexStream(GraphicsDevice device) { this.device = device; }

        /// <summary>
        /// Binds the buffer; the offset is in bytes.
        /// </summary>
        public void SetSource(VertexBuffer buffer, int offsetInBytes, int stride)
        {
            device.SetVertexBuffer(buffer, offsetInBytes / stride);
        }
    }

    public struct VertexStreamCollection
    {
        private readonly GraphicsDevice device;

        internal VertexStreamCollection(GraphicsDevice device) { this.device = device; }

        /// <summary>
        /// The index is ignored, so every stream binds through SetVertexBuffer as stream 0, whereas
        /// XNA 3.1's Vertices[n] addressed stream n.
        /// </summary>
        public VertexStream this[int index] { get { return new VertexStream(device); } }
    }

    public static class Xna31GraphicsExtensions
    {
        private static readonly ConditionalWeakTable<GraphicsDevice, RenderTarget2D[]> targets = new ConditionalWeakTable<GraphicsDevice, RenderTarget2D[]>();
        private static readonly ConditionalWeakTable<GraphicsDevice, Texture2D> whites = new ConditionalWeakTable<GraphicsDevice, Texture2D>();
        private static readonly ConditionalWeakTable<GraphicsDevice, SpriteBatch> batches = new ConditionalWeakTable<GraphicsDevice, SpriteBatch>();

        extension(GraphicsDevice device)
        {
            public RenderState RenderState { get { return RenderState.For(device); } }

            /// <summary>
            /// MonoGame takes the declaration from the vertex buffer or vertex type: setting it does nothing.
            /// </summary>
            public VertexDeclaration VertexDeclaration { get { return null; } set { } }

            public VertexStreamCollection Vertices { get { return new VertexStreamCollection(device); } }

            /// <summary>
            /// Sets one of the (up to four) render target slots; the device draws to the slots set from 0 up
            /// to the first empty one, or to the back buffer when slot 0 is empty.
            /// </summary>
            public void SetRenderTarget(int index, RenderTarget2D target)
            {
                RenderTarget2D[] slots = targets.GetValue(device, d => new RenderTarget2D[4]);
                slots[index] = target;
                int count = 0;
                while (count < slots.Length && slots[count] != null)
                    count++;
                if (count == 0)
                {
                    device.SetRenderTarget(null);
                    return;
                }
                RenderTargetBinding[] bindings = new RenderTargetBinding[count];
                for (int i = 0; i < count; i++)
                    bindings[i] = new RenderTargetBinding(slots[i]);
                device.SetRenderTargets(bindings);
            }

            /// <summary>
            /// Clears only the given rectangles, by filling them.
            /// </summary>
            public void Clear(ClearOptions options, Color color, float depth, int stencil, Rectangle[] rectangles)
            {
                // The options, depth and stencil are ignored and only colour is drawn, whereas XNA
                // 3.1 cleared each buffer the options named; the sprite batch also leaves its own
                // states set on the device.
                Texture2D white = whites.GetValue(device, d =>
                {
                    Texture2D t = new Texture2D(d, 1, 1);
                    t.SetData(new Color[] { Color.White });
                    return t;
                });
                SpriteBatch batch = batches.GetValue(device, d => new SpriteBatch(d));
                batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
                foreach (Rectangle rectangle in rectangles)
                    batch.Draw(white, rectangle, color);
                batch.End();
            }
        }

        extension(RenderTarget2D target)
        {
            public Texture2D GetTexture() { return target; }
        }

        extension(Texture2D texture)
        {
            // Does nothing, whereas XNA 3.1 built the mip levels here.
            public void GenerateMipMaps(TextureFilter filter) { }

            public void SetData<T>(int level, Rectangle? rect, T[] data, int startIndex, int elementCount, SetDataOptions options) where T : struct
            {
                // The SetDataOptions are dropped; XNA 3.1 used them to discard or keep the
                // existing contents.
                texture.SetData(level, rect, data, startIndex, elementCount);
            }
        }

        extension(Effect effect)
        {
            public void Begin() { }
            public void Begin(SaveStateMode mode) { }
            public void End() { }
        }

        extension(EffectPass pass)
        {
            public void Begin() { pass.Apply(); }
            public void End() { }
        }

        extension(SpriteBatch batch)
        {
            public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
            {
                // The SaveStateMode is ignored: device states are not restored at End, as XNA 3.1
                // did for SaveState.
                batch.Begin(sortMode, blendMode == SpriteBlendMode.None ? BlendState.Opaque
                    : blendMode == SpriteBlendMode.Additive ? BlendState.Additive : BlendState.NonPremultiplied);
            }
        }

        /// <summary>
        /// The first part's buffers stand for the mesh's: MonoGame keeps buffers per part.
        /// </summary>
        extension(ModelMesh mesh)
        {
            public VertexBuffer VertexBuffer { get { return mesh.MeshParts[0].VertexBuffer; } }
            public IndexBuffer IndexBuffer { get { return mesh.MeshParts[0].IndexBuffer; } }
        }

        extension(ModelMeshPart part)
        {
            public int StreamOffset { get { return 0; } }
            public int BaseVertex { get { return part.VertexOffset; } }
            public int VertexStride { get { return part.VertexBuffer.VertexDeclaration.VertexStride; } }
            public VertexDeclaration VertexDeclaration { get { return part.VertexBuffer.VertexDeclaration; } }
        }

    }

    public static class VertexPositionColorExtensions
    {
        extension(VertexPositionColor)
        {
            public static int SizeInBytes { get { return VertexPositionColor.VertexDeclaration.VertexStride; } }
            public static VertexElement[] VertexElements { get { return VertexPositionColor.VertexDeclaration.GetVertexElements(); } }
        }

    }

    public static class VertexPositionColorTextureExtensions
    {
        extension(VertexPositionColorTexture)
        {
            public static int SizeInBytes { get { return VertexPositionColorTexture.VertexDeclaration.VertexStride; } }
            public static VertexElement[] VertexElements { get { return VertexPositionColorTexture.VertexDeclaration.GetVertexElements(); } }
        }

    }

    public static class VertexPositionNormalTextureExtensions
    {
        extension(VertexPositionNormalTexture)
        {
            public static int SizeInBytes { get { return VertexPositionNormalTexture.VertexDeclaration.VertexStride; } }
            public static VertexElement[] VertexElements { get { return VertexPositionNormalTexture.VertexDeclaration.GetVertexElements(); } }
        }

    }

    public static class VertexPositionTextureExtensions
    {
        extension(VertexPositionTexture)
        {
            public static VertexElement[] VertexElements { get { return VertexPositionTexture.VertexDeclaration.GetVertexElements(); } }
        }
    }
}
