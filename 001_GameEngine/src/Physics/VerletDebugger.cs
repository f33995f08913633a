/*
 * Draws the visible links of a VerletSystem as white lines, one vertex pair per link, taken from
 * the current positions of its two particles. The set of visible links is fixed when the debugger
 * is built, so links added to the system later are not drawn. Initialize must run before Draw to
 * create the effect and the buffers sized to that set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace GameEngine.Physics
{
    public class VerletDebugger
    {
        private BasicEffect basicEffect;
        private VerletSystem system;

        private VertexBuffer vertexBuffer;
        private VertexDeclaration vertexDeclaration;
        private VertexPositionColor[] vertices;

        private List<VerletConstraint> visibleConstraints;

        public VerletDebugger(VerletSystem system)
        {
            this.system = system;
            visibleConstraints = new List<VerletConstraint>();

            foreach (VerletConstraint vc in system.Constraints)
            {
                if (vc.Visible)
                {
                    visibleConstraints.Add(vc);
                }
            }
        }
        public void Initialize(GraphicsDevice graphics)
        {
            basicEffect = new BasicEffect(graphics);

            vertexDeclaration = new VertexDeclaration(VertexPositionColor.VertexElements);
            vertexBuffer = new VertexBuffer(graphics, typeof(VertexPositionColor), visibleConstraints.Count * 2, BufferUsage.WriteOnly);
            vertices = new VertexPositionColor[visibleConstraints.Count * 2];

            SetVertices();
        }

        private void SetVertices()
        {
            for (int i = 0; i < visibleConstraints.Count; i++)
            {
                // Slots 2i and 2i+1 hold the two ends of link i, matching the line list that Draw
                // issues. An id missing from the system throws from the dictionary lookup.
                vertices[i * 2] = new VertexPositionColor(system.Verlets[visibleConstraints[i].A].Position, Color.White);
                vertices[i * 2 + 1] = new VertexPositionColor(system.Verlets[visibleConstraints[i].B].Position, Color.White);
                vertexBuffer.SetData(vertices);
            }
        }

        public void Draw(GraphicsDevice graphics, Matrix view, Matrix projection)
        {
            // Positions are copied again every frame so the lines follow the simulation.
            SetVertices();

            Matrix worldMatrix = Matrix.CreateTranslation(Vector3.Zero);
            graphics.VertexDeclaration = vertexDeclaration;
            graphics.Vertices[0].SetSource(vertexBuffer, 0, VertexPositionColor.SizeInBytes);

            basicEffect.Parameters["World"].SetValue(worldMatrix);
            basicEffect.Parameters["View"].SetValue(view);
            basicEffect.Parameters["Projection"].SetValue(projection);
            basicEffect.Parameters["DiffuseColor"].SetValue(Vector3.One);

            basicEffect.Begin();

            foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                // One line per visible link, so the primitive count equals the link count.
                graphics.DrawPrimitives(PrimitiveType.LineList, 0, visibleConstraints.Count);
                pass.End();
            }
            basicEffect.End();
        }


    }
}
