using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameEngine.Animation
{
    
    /// <summary>
    /// Defines a model that is static in world matrix unless it is altered
    /// via the use of an indexer. This can be used to manipulate individual
    /// bone transformations without altering others within the model. It may
    /// also save you from having to dig through the original Model tags
    /// for NodeTransforms and TransforMatrices since this handles the handling
    /// of translations at the cost of memory.
    /// </summary>
    public class StaticModelManipulator
    {
        /// <summary>
        /// The original model.
        /// </summary>
        public Model Model;
        /// <summary>
        /// World matrices of bones in the original model.
        /// </summary>
        private Matrix[] worldTransforms;
        /// <summary>
        /// Current matrices of bones.
        /// </summary>
        private Matrix[] currentTransforms;
        /// <summary>
        /// Flags current matrices with unverified world transforms.
        /// </summary>
        private bool[] Dirty;

        /// <summary>
        /// Manipulates the matrix located by index in the condition this is made.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Matrix this[int index]
        {
            get
            {
                return currentTransforms[index];
            }
            set
            {
                currentTransforms[index] = value;
                DirtyRecursively(index);
            }
        }

        /// <summary>
        /// Manipulates the matrix of the bone with the corresponding name.
        /// </summary>
        /// <param name="name">Name of the bone.</param>
        /// <returns></returns>
        public Matrix this[string name]
        {
            get
            {
                int index = Model.Bones[name].Index;

                return currentTransforms[index];
            }
            set
            {
                int index = Model.Bones[name].Index;

                currentTransforms[index] = value;
                DirtyRecursively(index);
            }
        }

        /// <summary>
        /// Flags the bone and all of its descendants as dirty.
        /// </summary>
        /// <param name="index"></param>
        private void DirtyRecursively(int index)
        {
            Dirty[index] = true;

            for (int i = 0; i < Model.Bones[index].Children.Count; ++i)
                DirtyRecursively(Model.Bones[index].Children[i].Index);
        }

        /// <summary>
        /// Unless you'll be changing the model or instructed otherwise,
        /// append "Displacement" to all bone names.
        /// This keeps one bone dependent on changes of other bones and just
        /// that bone alone for controlling the bone's world transformation.
        /// This also helps to avoid the non-existent bone translation of
        /// the .X file. So, if a model has a bone called TurretBarrel in
        /// the original file, name it TurretBarrelDisplacement. The parenting
        /// tag for TurretBarrel would be TurretBaseDisplacement, also.
        /// BE SURE ALL PARENTING BONE NAMES REFLECT THEIR CHILDREN'S NEW NAME!
        /// EX: The bone in the model tag is TurretBase.
        /// Original: TurretBase (model tag) -> TurretBase (tag for TurretBarrel).
        /// New: TurretBaseDisplacement (TurretBarrel).
        /// </summary>
        /// <param name="model"></param>
        public StaticModelManipulator(Model model)
        {
            this.Model = model;
            Dirty = new bool[model.Bones.Count];
            worldTransforms = new Matrix[model.Bones.Count];
            currentTransforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(worldTransforms);
            model.CopyBoneTransformsTo(currentTransforms);
        }
        
        /// <summary>
        /// Apply changes to any dirty matrices in the world transforms array.
        /// </summary>
        public void ResolveDirty()
        {
            for (int i = 0; i < worldTransforms.Length; ++i)
                if (Dirty[i])
                {
                    if (Model.Bones[i].Parent == null)
                        worldTransforms[i] = currentTransforms[i];
                    else
                        worldTransforms[i] =
                            currentTransforms[i] *
                            worldTransforms[Model.Bones[i].Parent.Index];
                    Dirty[i] = false;
                }
        }

        public Matrix GetWorldTransformation(int index)
        {
            if (Dirty[index])
                ResolveDirty();
            return worldTransforms[index];
        }
    }
}
