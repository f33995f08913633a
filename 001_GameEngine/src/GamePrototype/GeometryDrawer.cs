/*
 * Renders the frame's queued scene content in two phases. First, the GeometryDrawInfo entries in
 * di.Gdis are sorted by texture and drawn with one shared gbuffer effect, which gets a new texture
 * only when it changes. Then the ModelNode entries in di.Models are sorted by asset. Each node is
 * appended to a List<ModelNode> kept in the Tag of every mesh of its model, and each model is
 * drawn once its run of nodes ends. Load must run before Draw so the effect and vertex declaration
 * exist, and Draw empties both queues, so callers refill them every frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameEngine;
using GameEngine.Helpers;
using GameEngine.Xml;
using Microsoft.Xna.Framework.Content;

namespace GamePrototype
{
    public class GeometryDrawer
    {
        /// <summary>
        /// Effect shared by all plain geometry, loaded from EngineFX.RenderGBuffer in Load; Draw
        /// fails if Load was not called first.
        /// </summary>
        Effect gbuffer;
        VertexDeclaration declaration;

        public GeometryDrawer()
        {
        }

        public void Load(ContentManager content, GraphicsDevice device)
        {
            declaration = new VertexDeclaration(VertexPositionNormalTexture.VertexElements);
            gbuffer = content.Load<Effect>(EngineFX.RenderGBuffer);
        }

        public void Draw(DrawInfo di)
        {
            // Sorting makes items with the same texture adjacent, so the change check below
            // uploads each texture once per run instead of once per item.
            di.Gdis.Sort(GeometryDrawInfo.TextureComparison);
            Texture2D currentTexture = null;
            gbuffer.Parameters["Projection"].SetValue(di.Camera.Projection);
            gbuffer.Parameters["View"].SetValue(di.Camera.View);
            di.GraphicsDevice.VertexDeclaration = declaration;
            // SaveStateMode.None means device state changed while the effect is active is not
            // restored when it ends.
            gbuffer.Begin(SaveStateMode.None);
            foreach(GeometryDrawInfo gdi in di.Gdis)
            {
                // Reference comparison: for a sorted order A, A, B the texture parameter is set
                // twice, not three times.
                if(currentTexture != gdi.texture)
                {
                    currentTexture = gdi.texture;
                    gbuffer.Parameters["Texture"].SetValue(currentTexture);

                }
                gbuffer.Parameters["World"].SetValue(gdi.world);

                // Only the first pass of the current technique is used; parameters set before
                // Begin apply to this item.
                gbuffer.CurrentTechnique.Passes[0].Begin();
                // Stream 0 is bound per item with the VertexPositionNormalTexture stride, matching
                // the declaration set before the loop.
                di.GraphicsDevice.Vertices[0].SetSource(gdi.geometry.buffer, 0, VertexPositionNormalTexture.SizeInBytes);
                di.GraphicsDevice.Indices = gdi.geometry.indices;
                gdi.geometry.Draw(di.GraphicsDevice);
                gbuffer.CurrentTechnique.Passes[0].End();
            }
            gbuffer.End();

            //Sort by model and draw all nodes per mesh
            Model currentModel = null;
            // Grouping nodes that share a model asset lets each model's meshes be drawn once for
            // all of its instances.
            di.Models.Sort(ModelNode.SortByAsset);
            foreach(ModelNode node in di.Models)
            {
                // A different model means the previous group is complete, so it is drawn, and its
                // Tag lists emptied, before switching.
                if (currentModel != node.Model)
                {
                    if (currentModel != null)
                    {
                        DrawModel(currentModel, di);
                    }

                    currentModel = node.Model;
                    // Tag lists are created only the first time a mesh is seen; afterwards
                    // DrawModel clears and reuses them.
                    for(int k = 0; k < currentModel.Meshes.Count; k++)
                    {
                        if (currentModel.Meshes[k].Tag == null)
                            currentModel.Meshes[k].Tag = new System.Collections.Generic.List<ModelNode>();
                    }
                }
                // Every mesh of the model gets the node, so each mesh is drawn once per node
                // queued for it.
                for (int i = 0; i < currentModel.Meshes.Count; i++)
                {
                    ModelMesh mesh = currentModel.Meshes[i];
                    System.Collections.Generic.List<ModelNode> list = mesh.Tag as System.Collections.Generic.List<ModelNode>;
                    list.Add(node);
                }
            }
            // The last group has no following model to trigger its drawing, so it is drawn here.
            if (currentModel != null)
            {
                DrawModel(currentModel, di);
            }
            // Emptying the queues means nothing queued for this frame is drawn again next frame.
            di.Gdis.Clear();
            di.Models.Clear();
        }

        /// <summary>
        /// For each mesh that has queued nodes, binds the index buffer once, then per mesh part
        /// begins its effect, sets the vertex declaration and stream, and issues one indexed draw
        /// per node with that node's world matrix and settings.
        /// </summary>
        void DrawModel(Model m, DrawInfo di)
        {
            for (int i = 0; i < m.Meshes.Count; i++)
            {
                ModelMesh mesh = m.Meshes[i];
                System.Collections.Generic.List<ModelNode> list = mesh.Tag as System.Collections.Generic.List<ModelNode>;
                if (list.Count > 0)
                {
                    di.GraphicsDevice.Indices = mesh.IndexBuffer;
                    for (int j = 0; j < mesh.MeshParts.Count; j++)
                    {
                        mesh.MeshParts[j].Effect.Begin(SaveStateMode.None);
                        di.GraphicsDevice.VertexDeclaration = mesh.MeshParts[j].VertexDeclaration;
                        di.GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, mesh.MeshParts[j].StreamOffset, mesh.MeshParts[j].VertexStride);
                        foreach (ModelNode node in list)
                        {
                            Matrix world;
                            // Unanimated nodes use the static manipulator's transform for the
                            // mesh's parent bone. Skinned meshes whose parent's parent bone maps
                            // to -1 in the skin map use node.World alone, since their bones arrive
                            // through "Bones" below. Every other animated case uses the animated
                            // world transform of the parent bone's parent.
                            if (!node.HasAnimation)
                            {
                                world = node.StaticManipulator.GetWorldTransformation(mesh.ParentBone.Index) * node.World;
                            }
                            else if (node.AnimationPlayer.Data.Skinned &&
                                node.AnimationPlayer.Data.ModelBoneToSkinMap[mesh.ParentBone.Parent.Index] == -1)
                            {
                                world = node.World;
                            }
                            else
                            {
                                world = node.AnimationPlayer.WorldTransforms[mesh.ParentBone.Parent.Index] * node.World;
                            }
                            mesh.MeshParts[j].Effect.Parameters["Projection"].SetValue(di.Camera.Projection);
                            mesh.MeshParts[j].Effect.Parameters["View"].SetValue(di.Camera.View);
                            mesh.MeshParts[j].Effect.Parameters["World"].SetValue(world);
                            // Runs after camera and world are set, so the node's own configuration
                            // can override them for this part.
                            node.ConfigureEffect(mesh, j);
                            //Do special setting of bones if model is animated and this mesh is not supported by the minimal skeleton tree
                            if (node.HasAnimation &&
                                node.AnimationPlayer.Data.Skinned &&
                                node.AnimationPlayer.Data.ModelBoneToSkinMap[mesh.ParentBone.Parent.Index] == -1)
                            {
                                //The world transforms in the animationplayer have not been updated to new parameters sent to node's effects since it would result in animationplayer updates
                                //in two places causing overhead. After sending parameters here to the effects, set the bone transforms in here
                                mesh.MeshParts[j].Effect.Parameters["Bones"].SetValue(node.AnimationPlayer.SkinTransforms);
                            }
                            // As with the gbuffer path, only the first pass of the technique is
                            // drawn.
                            mesh.MeshParts[j].Effect.CurrentTechnique.Passes[0].Begin();
                            di.GraphicsDevice.DrawIndexedPrimitives(
                              PrimitiveType.TriangleList,
                              mesh.MeshParts[j].BaseVertex, 0,
                              mesh.MeshParts[j].NumVertices,
                              mesh.MeshParts[j].StartIndex,
                              mesh.MeshParts[j].PrimitiveCount);

                            mesh.MeshParts[j].Effect.CurrentTechnique.Passes[0].End();
                        }
                        mesh.MeshParts[j].Effect.End();
                    }
                }
                // Clears the list even when it was already empty, so each Draw starts with empty
                // mesh groups.
                list.Clear();
            }
        }
    }
}
