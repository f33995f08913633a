/*
 * Renders a scene in deferred steps. LoadContent builds the render targets and effects, and it
 * must run before anything else. BeginRender stores the frame's DrawInfo, binds colorRT, normalRT
 * and depthRT as three simultaneous targets, clears them and sets the camera on fxGBuffer.
 * EndRender then unbinds those targets and, depending on TargetEndResult, either adds each visible
 * point light into lightRT and blends it with colorRT onto finalTarget, or copies one buffer
 * there. The GraphicsDevice property reads the stored DrawInfo, so per frame BeginRender must come
 * before EndRender.
 */
#region Using Statements
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using GameEngine;
#endregion
namespace GamePrototype
{
    public class DeferredRenderer : IDisposable
    {
        /// <summary>
        /// Selects what EndRender writes to finalTarget: the lit image or a single buffer for
        /// debugging.
        /// </summary>
        public enum TargetOutput
        {
            Color,
            Normal,
            Light,
            Combined
        };

        #region Variables

        DrawInfo drawInfo;

        /// <summary>
        /// Half a texel in texture coordinates, which the effects use to line up texel centres with
        /// pixels.
        /// </summary>
        Vector2 halfPixel;

        public RenderTarget2D debugTarget;
        /// <summary>
        /// Forwards to the combine effect's parameter, so it works only after LoadContent.
        /// </summary>
        public float Ambient
        {
            set { fxCombine.Parameters["ambientLight"].SetValue(value); }
            get { return fxCombine.Parameters["ambientLight"].GetValueSingle(); }
        }
        public RenderTarget2D colorRT, normalRT, depthRT, lightRT, ssaoRT;
        public Effect fxCombine, fxGBuffer, fxDirLight, fxPointLight, fxClearBuffer, fxSSAO;

        private Model modelSphere;
        private DeferredShadingTutorial.QuadRenderer quadRenderer;
        private Texture2D white;
        private Texture2D randomNormal;
        private SpriteBatch sb;
        Color bgColor = Color.TransparentBlack;


        private int backBufferWidth;
        private int backBufferHeight;
        #endregion


        public void SetBGColor(Color v)
        {
            fxClearBuffer.Parameters["bgColor"].SetValue(v.ToVector4());
        }
        /// <summary>
        /// Combined gives the finished frame. Light shows only the summed light buffer. Color and
        /// Normal show a scene buffer as is.
        /// </summary>
        public TargetOutput TargetEndResult = TargetOutput.Combined;

        public DeferredRenderer(int backBufferWidth, int backBufferHeight)
        {
            this.backBufferHeight = backBufferHeight;
            this.backBufferWidth = backBufferWidth;
        }

        /// <summary>
        /// En éste caso usamos el LoadContent del renderer.
        /// </summary>
        #region LoadingContent
        public void LoadContent(GraphicsDevice GraphicsDevice, ContentManager Content)
        {
            // For an 800-pixel-wide buffer: 0.5 / 800 = 0.000625.
            halfPixel.X = 0.5f / (float)backBufferWidth;
            halfPixel.Y = 0.5f / (float)backBufferHeight;

            colorRT = new RenderTarget2D(GraphicsDevice, backBufferWidth, backBufferHeight, false, SurfaceFormat.Color, DepthFormat.Depth24);
            normalRT = new RenderTarget2D(GraphicsDevice, backBufferWidth, backBufferHeight, false, SurfaceFormat.Color, DepthFormat.Depth24);
            lightRT = new RenderTarget2D(GraphicsDevice, backBufferWidth, backBufferHeight, false, SurfaceFormat.Color, DepthFormat.Depth24);


            // The depth target holds one 32-bit float channel, unlike the 8-bit-per-channel colour
            // targets.
            depthRT = new RenderTarget2D(GraphicsDevice, backBufferWidth, backBufferHeight, false, SurfaceFormat.Single, DepthFormat.Depth24);
            ssaoRT = new RenderTarget2D(GraphicsDevice, backBufferWidth, backBufferHeight, false, SurfaceFormat.Color, DepthFormat.Depth24);

            fxClearBuffer = Content.Load<Effect>(EngineFX.ClearGBuffer);
            fxPointLight = Content.Load<Effect>(EngineFX.PointLight);
            fxDirLight = Content.Load<Effect>(EngineFX.DirectionalLight);

            // The sphere mesh is the volume drawn for each point light, so that only pixels it
            // covers are shaded.
            modelSphere = Content.Load<Model>(EngineFX.PointLightSphere);

            fxGBuffer = Content.Load<Effect>(EngineFX.RenderGBuffer);
            fxCombine = Content.Load<Effect>(EngineFX.CombineFinal);
            fxCombine.Parameters["ambientLight"].SetValue(0f);
            quadRenderer = new DeferredShadingTutorial.QuadRenderer();
            quadRenderer.LoadContent(GraphicsDevice);

            // A 1x1 white texture made in code rather than loaded.
            white = new Texture2D(GraphicsDevice, 1, 1);
            white.SetData(new Color[] { Color.White });
            randomNormal = Content.Load<Texture2D>(@"enginefx\randomnormal");
            sb = new SpriteBatch(GraphicsDevice);



        }
        #endregion

        #region Dispose
        /// <summary>
        /// white is set to null after it is freed, so a second Dispose call skips it.
        /// </summary>
        public void Dispose()
        {
            if (white != null)
            {
                white.Dispose();
                white = null;
            }

            Util.NullDispose<RenderTarget2D>(ref colorRT);
            Util.NullDispose<RenderTarget2D>(ref normalRT);
            Util.NullDispose<RenderTarget2D>(ref lightRT);
            Util.NullDispose<RenderTarget2D>(ref depthRT);
            Util.NullDispose<RenderTarget2D>(ref ssaoRT);
            Util.NullDispose<SpriteBatch>(ref sb);

        }
        #endregion

        public void BeginRender(DrawInfo di)
        {
            drawInfo = di;
            // The buffers must be bound before ClearGBuffer, because the clear is a full-screen
            // draw through fxClearBuffer, and its bgColor comes from SetBGColor.
            SetGBuffer();

            ClearGBuffer();
            // Depth testing stays on while the scene is drawn into the buffers. It is turned off
            // again in EndRender for the screen-space passes.
            GraphicsDevice.RenderState.DepthBufferEnable = true;
            GraphicsDevice.RenderState.CullMode = CullMode.None;
            GraphicsDevice.RenderState.AlphaBlendEnable = false;

            fxGBuffer.CurrentTechnique = fxGBuffer.Techniques[0];
            fxGBuffer.Parameters["View"].SetValue(di.Camera.View);
            fxGBuffer.Parameters["Projection"].SetValue(di.Camera.Projection);
        }


        /// <summary>
        /// Éste es el método correcto que se llama al renderizar el escenario.
        /// </summary>
        /// <param name="finalTarget"></param>
        public void EndRender(RenderTarget2D finalTarget)
        {
            // The buffers must be unbound before their GetTexture results are read as shader
            // inputs below.
            ResolveGBuffer();
            
            GraphicsDevice.RenderState.DepthBufferEnable = false;

            if (TargetEndResult == TargetOutput.Combined || TargetEndResult == TargetOutput.Light)
            {
                // Préparamos el target de luz.
                GraphicsDevice.SetRenderTarget(0, lightRT);
                // The light buffer starts at zero, and One/One additive blending sums every
                // light's output. A pixel reached by lights giving 0.3 and 0.4 ends at 0.7.
                GraphicsDevice.Clear(Color.TransparentBlack);
                GraphicsDevice.RenderState.AlphaBlendEnable = true;
                GraphicsDevice.RenderState.AlphaBlendOperation = BlendFunction.Add;
                GraphicsDevice.RenderState.SourceBlend = Blend.One;
                GraphicsDevice.RenderState.DestinationBlend = Blend.One;
                GraphicsDevice.RenderState.SeparateAlphaBlendEnabled = false;
                //PointLight




                BoundingFrustum bf = drawInfo.Camera.Frustrum;
                // A light is skipped when the sphere of its radius lies wholly outside the camera
                // frustum. The second list is culled and drawn in the same way.
                for (int i = 0; i < drawInfo.PointLights.Count; i++)
                {
                    BoundingSphere bs = new BoundingSphere(drawInfo.PointLights[i].LightPosition, drawInfo.PointLights[i].LightRadius);
                    if (bf.Intersects(bs))
                    {
                        DrawPointLight(drawInfo.PointLights[i].LightPosition, drawInfo.PointLights[i].Color, drawInfo.PointLights[i].LightRadius, drawInfo.PointLights[i].LightIntensity);
                    }
                }
                // Flicker
                for (int i = 0; i < drawInfo.UpdatePointLights.Count; i++)
                {
                    BoundingSphere bs = new BoundingSphere(drawInfo.UpdatePointLights[i].LightPosition, drawInfo.UpdatePointLights[i].LightRadius);
                    if (bf.Intersects(bs))
                    {
                        DrawPointLight(drawInfo.UpdatePointLights[i].LightPosition, drawInfo.UpdatePointLights[i].Color, drawInfo.UpdatePointLights[i].LightRadius, drawInfo.UpdatePointLights[i].LightIntensity);
                    }
                }

                

                GraphicsDevice.RenderState.AlphaBlendEnable = false;

                // Blending is turned off so that the final image replaces finalTarget's contents
                // instead of adding to them.
                GraphicsDevice.SetRenderTarget(0, finalTarget);

                if (TargetEndResult == TargetOutput.Combined)
                {
                    fxCombine.Parameters["colorMap"].SetValue(colorRT.GetTexture());
                    fxCombine.Parameters["lightMap"].SetValue(lightRT.GetTexture());

                    fxCombine.Parameters["halfPixel"].SetValue(halfPixel);
                    fxCombine.Begin();
                    fxCombine.Techniques[0].Passes[0].Begin();
                    // The quad runs from (-1,-1) to (1,1) and covers the whole target. The combine
                    // effect reads colorRT and lightRT per pixel.
                    quadRenderer.Render(GraphicsDevice, Vector2.One * -1, Vector2.One);
                    fxCombine.Techniques[0].Passes[0].End();
                    fxCombine.End();
                }
                else
                {
                    Texture2D result = lightRT.GetTexture();
                    // SpriteBlendMode.None copies the buffer as is, alpha included.
                    sb.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);
                    sb.Draw(result, new Rectangle(0, 0, result.Width, result.Height), Color.White);
                    sb.End();
                }
            }
            else
            {
                GraphicsDevice.SetRenderTarget(0, finalTarget);
                Texture2D result = null;
                // Only Color and Normal reach this switch, because Combined and Light go to the
                // branch above, so result is always set here.
                switch (TargetEndResult)
                {
                    case TargetOutput.Color:
                        result = colorRT.GetTexture();
                        break;
                    case TargetOutput.Normal:
                        result = normalRT.GetTexture();
                        break;
                }
                sb.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate,SaveStateMode.None);
                sb.Draw(result, new Rectangle(0, 0, result.Width, result.Height), Color.White);
                sb.End();
            }

        }

        public void ResolveGBuffer()
        {
            // Clearing all three slots ends the multiple-target binding and leaves slot 0 on the
            // device's default target.
            GraphicsDevice.SetRenderTarget(0, null);
            GraphicsDevice.SetRenderTarget(1, null);
            GraphicsDevice.SetRenderTarget(2, null);
        }
        private void ClearGBuffer()
        {
            fxClearBuffer.Begin();
            fxClearBuffer.Techniques[0].Passes[0].Begin();
            quadRenderer.Render(GraphicsDevice, Vector2.One * -1, Vector2.One);
            fxClearBuffer.Techniques[0].Passes[0].End();
            fxClearBuffer.End();
        }

        private void SetGBuffer()
        {
            // Slot order must match the outputs of fxGBuffer and fxClearBuffer: colour, normal,
            // then depth.
            GraphicsDevice.SetRenderTarget(0, colorRT);
            GraphicsDevice.SetRenderTarget(1, normalRT);
            GraphicsDevice.SetRenderTarget(2, depthRT);
        }
        private void SSAO()
        {
            GraphicsDevice.SetRenderTarget(0, ssaoRT);
            fxSSAO.Parameters["randomTexture"].SetValue(randomNormal);
            fxSSAO.Parameters["normalMap"].SetValue(normalRT.GetTexture());
            fxSSAO.Parameters["depthMap"].SetValue(depthRT.GetTexture());
            fxSSAO.Parameters["halfPixel"].SetValue(halfPixel);
            fxSSAO.Begin();
            fxSSAO.Techniques[0].Passes[0].Begin();
            quadRenderer.Render(GraphicsDevice, Vector2.One * -1, Vector2.One);
            fxSSAO.Techniques[0].Passes[0].End();
            fxSSAO.End();
        }
        private void DrawPointLightSphere(Vector3 lightPosition, Color color, float lightRadius, float lightIntensity)
        {
            Matrix World = Matrix.CreateScale(lightRadius * 0.01f) * Matrix.CreateTranslation(lightPosition);
            fxGBuffer.Parameters["World"].SetValue(World);
            
            fxGBuffer.Begin();
            fxGBuffer.Techniques[0].Passes[0].Begin();
            foreach (ModelMesh mesh in modelSphere.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    GraphicsDevice.VertexDeclaration = meshPart.VertexDeclaration;
                    GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, meshPart.StreamOffset, meshPart.VertexStride);
                    GraphicsDevice.Indices = mesh.IndexBuffer;
                    GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                        meshPart.BaseVertex, 0, meshPart.NumVertices,
                        meshPart.StartIndex, meshPart.PrimitiveCount);
                }
            }
            fxGBuffer.Techniques[0].Passes[0].End();
            fxGBuffer.End();            
        }

        private void DrawPointLight(Vector3 lightPosition, Color color, float lightRadius, float lightIntensity)
        {
            

            // The scene textures are set again for every light, after ResolveGBuffer has unbound
            // them.
            fxPointLight.Parameters["colorMap"].SetValue(colorRT.GetTexture());
            fxPointLight.Parameters["normalMap"].SetValue(normalRT.GetTexture());
            fxPointLight.Parameters["depthMap"].SetValue(depthRT.GetTexture());


            // The mesh is scaled by a fixed multiple of lightRadius and centred on the light, so
            // its size follows the radius.
            Matrix World = Matrix.CreateScale(lightRadius * 0.02f) * Matrix.CreateTranslation(lightPosition);
            fxPointLight.Parameters["World"].SetValue(World);
            fxPointLight.Parameters["View"].SetValue(drawInfo.Camera.View);
            fxPointLight.Parameters["Projection"].SetValue(drawInfo.Camera.Projection);
            fxPointLight.Parameters["lightPosition"].SetValue(lightPosition);
            fxPointLight.Parameters["Color"].SetValue(color.ToVector3());
            fxPointLight.Parameters["lightRadius"].SetValue(lightRadius);
            fxPointLight.Parameters["lightIntensity"].SetValue(lightIntensity);
            fxPointLight.Parameters["cameraPosition"].SetValue(drawInfo.Camera.Position);
            // The inverse of view times projection maps screen position plus stored depth back to
            // world space.
            fxPointLight.Parameters["InvertViewProjection"].SetValue(Matrix.Invert(drawInfo.Camera.View * drawInfo.Camera.Projection));
            fxPointLight.Parameters["halfPixel"].SetValue(halfPixel);

            float distanceToLightCenter = Vector3.Distance(drawInfo.Camera.Position, lightPosition);
            // When the camera is inside the light's sphere, for example 3 units from a light of
            // radius 5, the front faces lie behind it. In that case clockwise (front) faces are
            // culled and the inner back faces are drawn, so the light still covers the screen.
            // Outside the sphere only front faces are drawn, so each pixel is lit once.
            if (distanceToLightCenter < lightRadius)
                GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;
            else
                GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

            fxPointLight.Begin();
            fxPointLight.Techniques[0].Passes[0].Begin();
            foreach (ModelMesh mesh in modelSphere.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    GraphicsDevice.VertexDeclaration = meshPart.VertexDeclaration;
                    GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, meshPart.StreamOffset, meshPart.VertexStride);
                    GraphicsDevice.Indices = mesh.IndexBuffer;
                    GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                        meshPart.BaseVertex, 0, meshPart.NumVertices,
                        meshPart.StartIndex, meshPart.PrimitiveCount);
                }
            }
            fxPointLight.Techniques[0].Passes[0].End();
            fxPointLight.End();
            // The default XNA cull mode is restored for whatever draws next.
            GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;


        }

        /// <summary>
        /// Propiedad abreviada para acceder al GraphicsDevice.
        /// </summary>
        GraphicsDevice GraphicsDevice
        {
            // Valid only after BeginRender has stored a DrawInfo. This is why LoadContent takes
            // the device as a parameter instead.
            get { return drawInfo.GraphicsDevice; }
        }
    }
}
