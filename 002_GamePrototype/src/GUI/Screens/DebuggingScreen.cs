/*
 * Renders a test scene with deferred shading. LoadContent loads a random hallway tile and turns
 * its polygon walls into meshes with normals. It also creates three G-buffer render targets
 * (color, normal and float depth) plus a light map, and loads the effects, models and camera.
 * Update steers the camera from the keyboard. Draw fills the G-buffer with the walls and the
 * player model, and DrawLights adds an orbiting point light into the light map, then blends it
 * with the color map onto the back buffer. LoadContent must run before the first Draw, since every
 * target, effect and the camera are created there.
 */
using System;
using System.Collections.Generic;
using GameEngine;
using GameEngine.ScreenSystem;
using GameEngine.Cameras;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameEngine.LevelGeneration;
using GameEngine.Helpers;
using GameEngine.Xml;

namespace GamePrototype.GUI.Screens
{
    public class DebuggingScreen : GameScreen
    {
        /// <summary>
        /// Carries the camera and graphics device into the light passes; both are assigned in
        /// LoadContent.
        /// </summary>
        private readonly DrawInfo di = new DrawInfo();

        /// <summary>
        /// One mesh per polygon wall node of the loaded hallway tile, drawn into the G-buffer every
        /// frame.
        /// </summary>
        readonly List<PolygonWallNormals> walls = new List<PolygonWallNormals>();

        DeferredShadingTutorial.QuadRenderer quadRenderer;
        /// <summary>
        /// Assigned in LoadContent; Draw renders through this field rather than through its own
        /// graphics parameter.
        /// </summary>
        GraphicsDevice GraphicsDevice;
        SpriteBatch spriteBatch;

        /// <summary>
        /// These three targets are bound together as multiple render targets, so one geometry pass
        /// writes color, normal and depth at once; depth uses SurfaceFormat.Single to keep a full
        /// float per pixel.
        /// </summary>
        RenderTarget2D colorRT, normalRT, depthRT;
        RenderTarget2D lightRT;   // render target for light map

        // shaders
        Effect finalCombineEffect, gbufferEffect, directionalLightEffect, clearBufferEffect,
            pointLightEffect;

        Model model;
        Model sphere;
        Texture2D rustTexture;

        /// <summary>
        /// Half a texel in texture coordinates, set at the start of each Draw; for a 1280 by 720
        /// back buffer it is (0.5/1280, 0.5/720), about (0.00039, 0.00069).
        /// </summary>
        Vector2 halfPixel;

        /// <summary>
        /// The extra args are accepted but not stored.
        /// </summary>
        public DebuggingScreen(string id, ScreenController controller, Game game, params string[] args)
            : base(id, controller, game)
        {
        }

        public override void LoadContent(GraphicsDeviceManager graphics)
        {
            // The tileset is loaded first so the hallway tile below is picked from it.
            StatusScreen.LoadTileset(content);
            List<SceneNode> roomNodes = TilesetManager.LoadRandomTile(TileType.Hallway);

            foreach (var node in roomNodes)
            {
                // Only polygon wall nodes produce geometry here; any other node in the tile is
                // skipped.
                if (node is PolygonWallNode)
                {
                    (node as PolygonWallNode).Dirty();
                    (node as PolygonWallNode).ResolveDirty();
                    // Generate reads Points and Height after the Dirty and ResolveDirty calls
                    // above have run on the node, with zero offsets and an all-ones color.
                    walls.Add(PolygonWallNormals.Generate(graphics.GraphicsDevice, (node as PolygonWallNode).Points, (node as PolygonWallNode).Height, Vector2.Zero, Vector2.Zero, Vector4.One));
                }
            }

            GraphicsDevice = graphics.GraphicsDevice;
            // Every render target below is sized to the back buffer as it is at load time.
            int backBufferWidth = GraphicsDevice.PresentationParameters.BackBufferWidth;
            int backBufferHeight = GraphicsDevice.PresentationParameters.BackBufferHeight;

            colorRT = new RenderTarget2D(
                GraphicsDevice, backBufferWidth, backBufferHeight, false, SurfaceFormat.Color, DepthFormat.Depth24);
            normalRT = new RenderTarget2D(
                GraphicsDevice, backBufferWidth, backBufferHeight, false, SurfaceFormat.Color, DepthFormat.Depth24);
            depthRT = new RenderTarget2D(
                GraphicsDevice, backBufferWidth, backBufferHeight, false, SurfaceFormat.Single, DepthFormat.Depth24);

            clearBufferEffect = content.Load<Effect>(EngineFX.ClearGBuffer);

            // Draws a screen quad; every caller in this class passes corners (-1,-1) and (1,1).
            // The clear, directional light and final combine passes all use it.
            quadRenderer = new DeferredShadingTutorial.QuadRenderer();
            quadRenderer.LoadContent(GraphicsDevice);

            pointLightEffect = content.Load<Effect>(EngineFX.PointLight);
            gbufferEffect = content.Load<Effect>(EngineFX.RenderGBuffer);

            model = content.Load<Model>(@"models\player\player");

            spriteBatch = new SpriteBatch(GraphicsDevice);

            rustTexture = content.Load<Texture2D>("models/elevator/rust_texture_jpg");

            // The camera starts at (0,100,100) aimed at the origin with Up as its up vector, over
            // a 1 to 10000 range in perspective mode; Update then moves Target and Position from
            // here.
            di.Camera = new OrthoOrbitCamera(
                (float)Math.PI / 2f,
                new Vector3(0, 100, 100),
                Vector3.Zero,
                Vector3.Up,
                GraphicsDevice.Viewport,
                1.0f, 10000.0f,
                CameraMode.Perspective);

            // Lets DrawDirectionalLight reach the device through di.
            di.GraphicsDevice = GraphicsDevice;

            directionalLightEffect = content.Load<Effect>(EngineFX.DirectionalLight);

            lightRT = new RenderTarget2D(
                GraphicsDevice, backBufferWidth, backBufferHeight, false, SurfaceFormat.Color, DepthFormat.Depth24);

            finalCombineEffect = content.Load<Effect>(EngineFX.CombineFinal);

            // Used as the point light volume; DrawPointLight scales it by the light radius and
            // moves it to the light position.
            sphere = content.Load<Model>(@"enginefx\sphere");
        }

        /// <summary>
        /// Each held key moves a camera coordinate at 500 units per second; a 1/60 s frame moves it
        /// about 8.33 units. Arrows move Target and WASD move Position on X and Z, and opposite
        /// keys held together cancel out.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (InputState.KeyboardState.IsKeyDown(Keys.Left))
            {
                di.Camera.Target.X -= 500 * Util.ElapsedSeconds(gameTime);
            }
            if (InputState.KeyboardState.IsKeyDown(Keys.Right))
            {
                di.Camera.Target.X += 500 * Util.ElapsedSeconds(gameTime);
            }
            if (InputState.KeyboardState.IsKeyDown(Keys.Up))
            {
                di.Camera.Target.Z -= 500 * Util.ElapsedSeconds(gameTime);
            }
            if (InputState.KeyboardState.IsKeyDown(Keys.Down))
            {
                di.Camera.Target.Z += 500 * Util.ElapsedSeconds(gameTime);
            }
            if (InputState.KeyboardState.IsKeyDown(Keys.A))
            {
                di.Camera.Position.X -= 500 * Util.ElapsedSeconds(gameTime);
            }
            if (InputState.KeyboardState.IsKeyDown(Keys.D))
            {
                di.Camera.Position.X += 500 * Util.ElapsedSeconds(gameTime);
            }
            if (InputState.KeyboardState.IsKeyDown(Keys.W))
            {
                di.Camera.Position.Z -= 500 * Util.ElapsedSeconds(gameTime);
            }
            if (InputState.KeyboardState.IsKeyDown(Keys.S))
            {
                di.Camera.Position.Z += 500 * Util.ElapsedSeconds(gameTime);
            }

            // Runs after all key changes, so the View and Projection that Draw reads come from
            // this frame's values.
            di.Camera.UpdateCamera(gameTime);
        }

        /// <summary>
        /// Frame order: bind and clear the G-buffer, draw walls and model into it, unbind it so its
        /// textures can be read, then run the light and combine passes onto the back buffer.
        /// </summary>
        public override void Draw(GameTime gameTime, GraphicsDevice graphics, SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            // Set gbuffer
            halfPixel.X = 0.5f / GraphicsDevice.PresentationParameters.BackBufferWidth;
            // Recomputed every frame before any light pass reads halfPixel.
            halfPixel.Y = 0.5f / GraphicsDevice.PresentationParameters.BackBufferHeight;
            // Binds color, normal and depth targets so the clears and the geometry pass below
            // write to all three.
            SetGBuffer();
            GraphicsDevice.Clear(Color.Gray);   // clear the backbuffer to gray
            ClearGBuffer(); // clear the gbuffer to render far far away

            // fix render states (spritebatch screwed with this)
            GraphicsDevice.RenderState.DepthBufferEnable = true;
            // Depth testing on, counter-clockwise faces culled and blending off for the geometry
            // pass; DrawPointLight restores this same cull mode when it finishes.
            GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            GraphicsDevice.RenderState.AlphaBlendEnable = false;
            
            gbufferEffect.Parameters["View"].SetValue(di.Camera.View);
            gbufferEffect.Parameters["Projection"].SetValue(di.Camera.Projection);
            gbufferEffect.Parameters["Texture"].SetValue(rustTexture);
            // Walls and model all share the identity world and the rust texture.
            gbufferEffect.Parameters["World"].SetValue(Matrix.Identity);
            gbufferEffect.Begin();
            gbufferEffect.CurrentTechnique.Passes[0].Begin();
            foreach (PolygonWallNormals wall in walls)
            {
                // Each wall binds its own buffers before drawing under the already begun pass.
                wall.SetSource(GraphicsDevice);
                wall.Draw(GraphicsDevice);
            }
            // The model is drawn part by part under gbufferEffect instead of its own effects, so
            // it also gets the rust texture and writes all three targets.
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    // Declaration, stream and indices are set per part; BaseVertex and StartIndex
                    // then locate the part inside the mesh's shared buffers.
                    GraphicsDevice.VertexDeclaration = meshPart.VertexDeclaration;
                    GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, meshPart.StreamOffset, meshPart.VertexStride);
                    GraphicsDevice.Indices = mesh.IndexBuffer;
                    GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                        meshPart.BaseVertex, 0, meshPart.NumVertices,
                        meshPart.StartIndex, meshPart.PrimitiveCount);
                }
            }
            gbufferEffect.CurrentTechnique.Passes[0].End();
            gbufferEffect.End();
            // Unbinding must come before any GetTexture call on these targets in the light passes.
            ResolveGBuffer();
            // With the G-buffer unbound, this clears the back buffer.
            GraphicsDevice.Clear(Color.Black);
            // Draw lights
            DrawLights(gameTime, di);
        }

        /// <summary>
        /// Lights the scene by rasterizing a sphere around the light so only covered pixels are
        /// shaded, reading color, normal and depth from the G-buffer.
        /// </summary>
        private void DrawPointLight(DrawInfo di, Vector3 lightPosition, Color color, float lightRadius, float lightIntensity)
        {
            // set the G-Buffer parameters
            pointLightEffect.Parameters["colorMap"].SetValue(colorRT.GetTexture());
            pointLightEffect.Parameters["normalMap"].SetValue(normalRT.GetTexture());
            pointLightEffect.Parameters["depthMap"].SetValue(depthRT.GetTexture());
            // compute the light world matrix
            Matrix sphereWorldMatrix =
                Matrix.CreateScale(lightRadius) *
                Matrix.CreateTranslation(lightPosition);

            // The sphere is scaled by lightRadius and then moved to lightPosition; with radius 100
            // a vertex at (1,0,0) ends 100 units from the light center.
            pointLightEffect.Parameters["World"].SetValue(sphereWorldMatrix);
            pointLightEffect.Parameters["View"].SetValue(di.Camera.View);
            pointLightEffect.Parameters["Projection"].SetValue(di.Camera.Projection);
            // set the light parameters
            pointLightEffect.Parameters["lightPosition"].SetValue(lightPosition);
            pointLightEffect.Parameters["Color"].SetValue(color.ToVector3());
            pointLightEffect.Parameters["lightRadius"].SetValue(lightRadius);
            pointLightEffect.Parameters["lightIntensity"].SetValue(lightIntensity);
            // parameters for specular computations
            pointLightEffect.Parameters["cameraPosition"].SetValue(di.Camera.Position);
            pointLightEffect.Parameters["InvertViewProjection"].SetValue(
                Matrix.Invert(di.Camera.View * di.Camera.Projection));
            // size of a halfpixel, for texture reading
            pointLightEffect.Parameters["halfPixel"].SetValue(halfPixel);

            // calculate the distance between the camera and light center
            float cameraToCenter = Vector3.Distance(
                di.Camera.Position, lightPosition);

            // if we are inside the light volume, draw the sphere's inside face
            // otherwise draw the sphere's outside face
            if (cameraToCenter < lightRadius)
            {
                // The camera is within the sphere, so clockwise faces are culled and the remaining
                // faces still cover the lit pixels. In the orbit DrawLights uses, the light at
                // (50,10,0) is about 143.5 units from the starting camera (0,100,100), more than
                // the radius of 100, so the else branch runs.
                GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;
            }
            else
            {
                GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            }
            pointLightEffect.Begin();
            pointLightEffect.Techniques[0].Passes[0].Begin();

            foreach (ModelMesh mesh in sphere.Meshes)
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

            pointLightEffect.Techniques[0].Passes[0].End();
            pointLightEffect.End();
            // Restores the cull mode the geometry pass expects.
            GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        }

        /// <summary>
        /// Accumulates lights into lightRT, then combines it with the color map onto the back
        /// buffer. The one point light circles the origin at radius 50 and height 10, once every
        /// 2π, about 6.28 seconds, in white with radius 100 and intensity 4.
        /// </summary>
        private void DrawLights(GameTime gameTime, DrawInfo di)
        {
            // draw lights to mix with the gbuffer
            // basically draw a single screenwide quad for a directional light,
            // or a bunch of spheres for each point light, in additive blending

            // set the lightmap as the render target
            GraphicsDevice.RenderState.DepthBufferEnable = false;
            // Depth testing is off so light geometry is drawn regardless of the depth buffer.
            GraphicsDevice.SetRenderTarget(0, lightRT);
            // clear it to restart rendering on it
            GraphicsDevice.Clear(Color.TransparentBlack);
            // activate additive light blending
            GraphicsDevice.RenderState.AlphaBlendEnable = true;
            // One plus One blending sums each light's output into the light map; two lights giving
            // 0.3 and 0.4 on a pixel leave 0.7.
            GraphicsDevice.RenderState.AlphaBlendOperation = BlendFunction.Add;
            GraphicsDevice.RenderState.SourceBlend = Blend.One;
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            // With separate alpha off, alpha is summed by the same One plus One rule as color.
            GraphicsDevice.RenderState.SeparateAlphaBlendEnabled = false;

            // draw the lights over the gbuffer
            DrawPointLight(di, new Vector3((float)(50 * Math.Sin(gameTime.TotalGameTime.TotalSeconds)), 10, (float)(50 * Math.Cos(gameTime.TotalGameTime.TotalSeconds))), Color.White, 100, 4);

            // blending off
            GraphicsDevice.RenderState.AlphaBlendEnable = false;

            // combine the information from the lightmap and the gbuffer
            // using shaders, and write the result to the backbuffer
            GraphicsDevice.SetRenderTarget(0, null);
            // lightRT was unbound just above, so both maps can now be read as textures for the
            // combine.
            finalCombineEffect.Parameters["colorMap"].SetValue(
                colorRT.GetTexture());
            finalCombineEffect.Parameters["lightMap"].SetValue(
                lightRT.GetTexture());
            finalCombineEffect.Parameters["halfPixel"].SetValue(halfPixel);
            finalCombineEffect.Begin();
            finalCombineEffect.Techniques[0].Passes[0].Begin(); 
            // Covers the whole screen, writing the combined result to every back buffer pixel.
            quadRenderer.Render(
                GraphicsDevice,
                Vector2.One * -1, Vector2.One);

            finalCombineEffect.Techniques[0].Passes[0].End();
            finalCombineEffect.End();
        }

        /// <summary>
        /// Full-screen light pass using the G-buffer and a light direction; it needs the same
        /// additive state and lightRT binding that DrawLights sets up.
        /// </summary>
        private void DrawDirectionalLight(Vector3 lightDirection, Color color, DrawInfo di)
        {
            // set the G-Buffer parameters
            directionalLightEffect.Parameters["colorMap"].SetValue(
                colorRT.GetTexture());
            directionalLightEffect.Parameters["normalMap"].SetValue(
                normalRT.GetTexture());
            directionalLightEffect.Parameters["depthMap"].SetValue(
                depthRT.GetTexture());
            // set the light parameters
            directionalLightEffect.Parameters["lightDirection"].SetValue(
                lightDirection);
            directionalLightEffect.Parameters["Color"].SetValue(
                color.ToVector3());
            // parameters for specular computations
            directionalLightEffect.Parameters["cameraPosition"].SetValue(di.Camera.Position);    
            directionalLightEffect.Parameters["InvertViewProjection"].SetValue(
                Matrix.Invert(di.Camera.View * di.Camera.Projection));
            // size of a halfpixel, for texture reading
            directionalLightEffect.Parameters["halfPixel"].SetValue(halfPixel);
            // draw the quad with these parameters

            directionalLightEffect.Begin();
            directionalLightEffect.Techniques[0].Passes[0].Begin();
            // Draws through di.GraphicsDevice, the same device assigned in LoadContent.
            quadRenderer.Render(
                di.GraphicsDevice,
                Vector2.One * -1, Vector2.One);
            
            directionalLightEffect.Techniques[0].Passes[0].End();
            directionalLightEffect.End();
        }

        /// <summary>
        /// No setup here; everything is created in LoadContent.
        /// </summary>
        public override void Initialize(GraphicsDevice graphics)
        {

        }

        /// <summary>
        /// Slot 0 receives color, slot 1 normals, slot 2 depth.
        /// </summary>
        private void SetGBuffer()
        {
            GraphicsDevice.SetRenderTarget(0, colorRT);
            GraphicsDevice.SetRenderTarget(1, normalRT);
            GraphicsDevice.SetRenderTarget(2, depthRT);
        }

        /// <summary>
        /// Clearing slot 0 returns rendering to the back buffer; slots 1 and 2 are emptied so the
        /// targets can be read.
        /// </summary>
        private void ResolveGBuffer()
        {
            GraphicsDevice.SetRenderTarget(0, null);
            GraphicsDevice.SetRenderTarget(1, null);
            GraphicsDevice.SetRenderTarget(2, null);
        }

        /// <summary>
        /// Runs a full-screen quad with its own effect, so each bound target can get its own clear
        /// value instead of the single color GraphicsDevice.Clear writes to all.
        /// </summary>
        private void ClearGBuffer()
        {
            clearBufferEffect.Begin();
            clearBufferEffect.Techniques[0].Passes[0].Begin();
            quadRenderer.Render(GraphicsDevice, Vector2.One * -1, Vector2.One);
            clearBufferEffect.Techniques[0].Passes[0].End();
            clearBufferEffect.End();
        }
    }
}
