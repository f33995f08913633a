/*
 * A debug screen that fires three particle emitters (trace, fragment and blood) at the origin and
 * shows four copies of a sandstone model through an orbiting camera. Update reads keys to zoom or
 * orbit the camera and to trigger the emitters, then advances the emitters and the camera. Draw
 * rebuilds pointList from the emitters' active particles, draws the textured quad only while any
 * particle is active, then draws the models and a text label. LoadContent must run before Update
 * or Draw, because it creates the camera, the model, the effect and the quad they use.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameEngine.Helpers;
using GameEngine.Cameras;
using GamePrototype.GameLogic;
using Model = Microsoft.Xna.Framework.Graphics.Model;

namespace GamePrototype.GUI.Screens
{
    public class QuatazaDebugFraHelvede : GameEngine.ScreenSystem.GameScreen
    {
        /// <summary>
        /// Passed to each emitter's constructor. It also sizes pointList at three times this value,
        /// so SetupPoints needs the three emitters' active counts to add up to at most 300.
        /// </summary>
        private const int PARTICLE_COUNT = 100;
        private const int PARTICLE_SIZE = 5;
        private OrthoOrbitCamera camera;
        private Model sandstone;
        private BasicEffect basicEffect;
        private VertexDeclaration vertexDeclaration;
        private VertexPositionColor[] pointList;
        private VertexBuffer vertexBuffer;
        /// <summary>
        /// Number of leading pointList entries filled by the last SetupPoints call. It is reset to
        /// zero on every call.
        /// </summary>
        private int activeCount;
        private TraceEmitter traceEmitter;
        private FragmentEmitter fragmentEmitter;
        private BloodEmitter bloodEmitter;
        private Quad q;
        private Color traceColor = Color.White;
        private Color bloodColor = Color.Red;
        private Color fragmentColor = Color.Yellow;

        /// <summary>
        /// The emitters are built here, before any content exists. Of the three, only bloodEmitter
        /// later gets content loaded, in LoadContent.
        /// </summary>
        public QuatazaDebugFraHelvede(string id, GameEngine.ScreenSystem.ScreenController controller, Microsoft.Xna.Framework.Game game) : base (id, controller, game)
        {
            traceEmitter = new TraceEmitter(PARTICLE_COUNT);
            fragmentEmitter = new FragmentEmitter(PARTICLE_COUNT);
            bloodEmitter = new BloodEmitter(PARTICLE_COUNT);

        }

        /// <summary>
        /// The back buffer is resized and applied before the camera is built, so the camera takes
        /// the viewport read after ApplyChanges.
        /// </summary>
        public override void LoadContent(GraphicsDeviceManager graphics)
        {
            graphics.PreferredBackBufferWidth = 1024;
            graphics.PreferredBackBufferHeight = 768;
            graphics.ApplyChanges();

            sandstone = content.Load<Model>("models/Sandstone/sandstone");
            // Field of view PI/4 (45 degrees), eye at (600, 300, 600) looking at the origin with Y
            // up, near plane 1 and far plane 100000.
            camera = new OrthoOrbitCamera((float)Math.PI / 4.0f, new Vector3(600, 300, 600), Vector3.Zero, Vector3.Up, graphics.GraphicsDevice.Viewport, 1.0f, 100000f, CameraMode.Perspective);
            InitPointDrawer(graphics.GraphicsDevice);
            bloodEmitter.Load(content, graphics.GraphicsDevice);
        }

        public override void Initialize(GraphicsDevice graphics)
        {
            
        }

        /// <summary>
        /// pointList is filled once here and copied into vertexBuffer. Later SetupPoints calls from
        /// Draw refresh only the array, not the buffer.
        /// </summary>
        private void InitPointDrawer(GraphicsDevice graphics)
        {
            vertexDeclaration = new VertexDeclaration(VertexPositionColor.VertexElements);
            basicEffect = new BasicEffect(graphics);
            basicEffect.Texture = content.Load<Texture2D>(@"enginefx\trace");
            basicEffect.TextureEnabled = true;
            pointList = new VertexPositionColor[PARTICLE_COUNT * 3];
            q = Quad.GenerateXZ(graphics,100,0, Vector2.Zero, Vector2.Zero, Vector4.One);
            SetupPoints();
            vertexBuffer = new VertexBuffer(graphics, typeof(VertexPositionColor), pointList.Length, BufferUsage.None);
            vertexBuffer.SetData(pointList);
        }
        /// <summary>
        /// Held keys act on every frame, so holding Q zooms by 10 and holding D orbits by 0.04 each
        /// Update.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            float delta = 10;
            float rotationDelta = 0.04f;
            
            if (Keyboard.GetState().IsKeyDown(Keys.Escape))
                Game.Exit();

            if (Keyboard.GetState().IsKeyDown(Keys.Q))
                camera.Zoom(delta);

            if (Keyboard.GetState().IsKeyDown(Keys.E))
                camera.Zoom(-delta);

            if (Keyboard.GetState().IsKeyDown(Keys.D))
                camera.Orbit(rotationDelta, 0);

            if (Keyboard.GetState().IsKeyDown(Keys.A))
                camera.Orbit(-rotationDelta, 0);

            if (Keyboard.GetState().IsKeyDown(Keys.S))
                camera.Orbit(0, rotationDelta);

            if (Keyboard.GetState().IsKeyDown(Keys.W))
                camera.Orbit(0, -rotationDelta);

            // T uses KeyPressed, so a trace fires once per press. F below uses IsKeyDown, so it
            // spawns 5 fragments on every frame the key is held.
            if (GameEngine.ScreenSystem.InputState.KeyPressed(Keys.T))
            {
                CollisionRay r = new CollisionRay(new Vector2(0, 0), new Vector2(0, 1), true);
                float height = 70;
                traceEmitter.Trace(r, height, 20);
            }

            if (GameEngine.ScreenSystem.InputState.IsKeyDown(Keys.F)) 
            {
                int count = 5;
                float height = 70;
                Vector2 impact = new Vector2(0,0);
                Vector2 fromDirection = new Vector2(-5,-5); 
                Vector2 impactNormal = new Vector2(0,1);

                fragmentEmitter.DoFragments(impact, impactNormal, fromDirection, height, count);
            }

            // Blood, like T, fires once per press. Its DoFragments takes no impact normal.
            if (GameEngine.ScreenSystem.InputState.KeyPressed(Keys.B))
            {
                int count = 5;
                float height = 70;
                Vector2 impact = new Vector2(0, 0);
                Vector2 fromDirection = new Vector2(-5, -5);
                Vector2 impactNormal = new Vector2(0, 1);

                bloodEmitter.DoFragments(impact, fromDirection, height, count);
            }

            // The emitters are advanced after the spawn calls, and the camera is updated last.
            traceEmitter.Update(gameTime);
            fragmentEmitter.Update(gameTime);
            bloodEmitter.Update(gameTime);
            camera.UpdateCamera(gameTime);
        }

        public override void Draw(GameTime gameTime, GraphicsDevice graphics, SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            graphics.Clear(Color.Black);
            // Rebuilding the points here keeps activeCount current for the check below.
            SetupPoints();
            // Culling is turned off so the flat quad stays visible from either side as the camera
            // orbits.
            graphics.RenderState.CullMode = CullMode.None;
            
            if (activeCount > 0)
            {
                basicEffect.World = Matrix.CreateScale(10);
                basicEffect.Projection = camera.Projection;
                basicEffect.View = camera.View;
                q.Draw(graphics, basicEffect);
            }
            
           
            DrawBoxes();
            // SaveState restores the device state after End, so sprite drawing does not change the
            // 3D render state for the next frame.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);
            spriteBatch.DrawString(spriteFont, "HEJ!", new Vector2(20, 20), Color.Red);
            spriteBatch.End();
        }
        /// <summary>
        /// Every effect on each mesh is cast to BasicEffect by the foreach. A model carrying any
        /// other effect type throws InvalidCastException.
        /// </summary>
        private void DrawModel(Model m, Matrix world, Matrix view, Matrix projection)
        {
            foreach (ModelMesh mesh in m.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.World = world;
                    effect.View = view;
                    effect.Projection = projection;
                    effect.EnableDefaultLighting();
                }
                mesh.Draw();
            }
        }
        /// <summary>
        /// The translation is applied before the scale, so offsets and model are both scaled. For
        /// example, (-1000, -1000, 0) becomes (-100, -100, 0), which places the four copies at the
        /// corners (±100, ±100) of the XY plane.
        /// </summary>
        private void DrawBoxes()
        {
            float scaling = 0.1f;
            float min = -1000;
            float max = 1000;

            DrawModel(sandstone, Matrix.CreateTranslation(new Vector3(min, min, 0)) * Matrix.CreateScale(scaling), camera.View, camera.Projection);
            DrawModel(sandstone, Matrix.CreateTranslation(new Vector3(max, min, 0)) * Matrix.CreateScale(scaling), camera.View, camera.Projection);
            DrawModel(sandstone, Matrix.CreateTranslation(new Vector3(min, max, 0)) * Matrix.CreateScale(scaling), camera.View, camera.Projection);
            DrawModel(sandstone, Matrix.CreateTranslation(new Vector3(max, max, 0)) * Matrix.CreateScale(scaling), camera.View, camera.Projection);
        }
        /// <summary>
        /// Packs the particles into pointList with trace first, then fragment, then blood. For
        /// example, 4 trace, 2 fragment and 3 blood particles fill indices 0–3 white, 4–5 yellow
        /// and 6–8 red, leaving activeCount at 9.
        /// </summary>
        private void SetupPoints() 
        {
            activeCount = 0;
            // The loop starts from activeCount, which was just set to zero, so trace particles
            // start at index 0.
            for (int i = activeCount; i < traceEmitter.ActiveParticles.Count; i++)
            {
                pointList[i] = new VertexPositionColor(traceEmitter.ActiveParticles[i].Position, traceColor);
                activeCount++;
            }

            for (int i = 0; i < fragmentEmitter.ActiveParticles.Count; i++)
            {
                pointList[activeCount] = new VertexPositionColor(fragmentEmitter.ActiveParticles[i].Position, fragmentColor);
                activeCount++;
            }

            for (int i = 0; i < bloodEmitter.ActiveParticles.Count; i++)
            {
                pointList[activeCount] = new VertexPositionColor(bloodEmitter.ActiveParticles[i].Position, bloodColor);
                activeCount++;
            }
        }
    }
}
