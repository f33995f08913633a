using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using GameEngine.Helpers;
using Microsoft.Xna.Framework;
using XmlHelper = GameEngine.Xml.XmlHelper;

namespace GameEngine.Xml
{
    /// <summary>
    /// A node that can live in an XNO or in the scene node.
    /// Contains all the generic properties such as position, scaling and rotation.
    /// </summary>
    public class ObjectNode : SceneNode, INodeUpdateable
    {
        /// <summary>
        /// Position in respect to the parent
        /// </summary>
        public Vector3 Position;
        /// <summary>
        /// World that can be supplied by the user. Otherwise its generated from the scaling, rotation and position
        /// </summary>
        public Matrix World;
        /// <summary>
        /// Set to true when a World is supplied (in other words the positioning data will be ignored)
        /// </summary>
        public bool FreezeWorld;
        /// <summary>
        /// Scale relative to the parent
        /// </summary>
        public Vector3 Scale = Vector3.One;
        /// <summary>
        /// Rotation releative to the parent
        /// </summary>
        public Quaternion Rotation = Quaternion.Identity;
        /// <summary>
        /// The collision box for this node. Will be automatically transformed depending on the nodes world.
        /// </summary>
        protected OrientedBoundingBox orientedBoundingBox = new OrientedBoundingBox();
        public bool isActive = true;

        /// <summary>
        /// All nodes that are also part of updating. Does not need to be part of the scene-tree.
        /// </summary>
        private List<INodeUpdateable> updateNodes = new List<INodeUpdateable>();
            
        
        public ObjectNode(string name)
            : base(name)
        {
        }

        /// <summary>
        /// The position in respect to the parent
        /// </summary>
        [Category("Object")]
        public virtual Vector3 InitialPosition
        {
            get { return Position; }
            set { Position = value; }
        }

        /// <summary>
        /// The scale in respect to the parent
        /// </summary>
        [Category("Object")]
        public virtual Vector3 InitialScale
        {
            get { return Scale; }
            set { Scale = value; }
        }

        /// <summary>
        /// The rotation in respect to the parent
        /// </summary>
        [Category("Object")]
        public virtual Quaternion InitialRotation
        {
            get { return Rotation; }
            set { Rotation = value; }
        }

        /// <summary>
        /// The collision box for this node.
        /// </summary>
        [Browsable(false)]
        public virtual OrientedBoundingBox OrientedBoundingBox
        {
            get
            {
                UpdateBoundingBox();
                return orientedBoundingBox;
            }
            set { orientedBoundingBox = value; }
        }

        [Browsable(false)]
        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }

        /// <summary>
        /// Called when the node is being updated from the world.
        /// Updates the World unless it is frozen.
        /// </summary>
        /// <param name="dt">Time elapsed since last call to Update</param>
        public virtual void Update(GameTime dt, DrawInfo drawInfo)
        {
            if (!this.FreezeWorld)
            {
                World = Matrix.CreateScale(Scale) * Matrix.CreateFromQuaternion(Rotation) * Matrix.CreateTranslation(Position);
                
                ObjectNode p = Parent as ObjectNode;
                if (p != null)
                    World *= p.World;
            }
        }

        public virtual void UpdateBoundingBox()
        {
            Vector3 translation;
            Quaternion rotation;
            Vector3 scale;
            World.Decompose(out scale, out rotation, out translation);
            orientedBoundingBox.Rotation = Matrix.Identity;
            orientedBoundingBox.Center = translation;
            orientedBoundingBox.Extent = MaxAAExtent();
        }

        #region Xml Reflection
        public override void PopulateXml(XmlElement element, XmlDocument document)
        {
            base.PopulateXml(element, document);

            if (this.Position != Vector3.Zero)
                XmlHelper.SetAttribute(element, "Position", this.Position);

            if (this.Scale != Vector3.One)
                XmlHelper.SetAttribute(element, "Scale", this.Scale);

            if (this.Rotation != Quaternion.Identity)
                XmlHelper.SetAttribute(element, "Rotation", this.Rotation);
        }

        public override void SetFromXml(XmlElement element)
        {
            base.SetFromXml(element);

            if (element.HasAttribute("Position"))
                this.Position = XmlHelper.ParseVector3(element.Attributes["Position"]);

            if (element.HasAttribute("Scale"))
                this.Scale = XmlHelper.ParseVector3(element.Attributes["Scale"]);

            if (element.HasAttribute("Rotation"))
                this.Rotation = XmlHelper.ParseQuaternion(element.Attributes["Rotation"]);
        }
        #endregion

        #region INodeUpdateable Members

        [Browsable(false)]
        public ICollection<INodeUpdateable> UpdateNodes
        {
            get { return updateNodes; }
        }

        #endregion

        /// <summary>
        /// Property for getting the World Vector3 position for this and child nodes
        /// This vector specifies the vector that will bring a Vector3 from local object space to world space.
        /// Can be set to update the Position of this node to make sure the result gives the same Vector3.
        /// </summary>
        [Browsable(false)]
        public Vector3 WorldPosition
        {
            get
            {
                return World.Translation;
            }
            set
            {
                Vector3 newPosition = value;
                ObjectNode parent = Parent as ObjectNode;
                if (parent != null)
                {
                    Vector3 parentTrans;
                    Vector3 parentScale;
                    Quaternion parentRot;
                    parent.World.Decompose(out parentScale, out parentRot, out parentTrans);
                    // Relative position calculations
                    Vector3 relPos = Vector3.Transform(
                        newPosition - parentTrans, // first step to get relaltive position
                        Matrix.Transpose(Matrix.CreateFromQuaternion(parentRot))); // inverse rotation
                    relPos /= parentScale; // inverse scale
                    newPosition = relPos;
                }
                Position = newPosition;
                World.Translation = value;
            }
        }

        /// <summary>
        /// Calculates the biggest possible bounding box to contain all points in this node,
        /// as if EVERY point whas translated to (0,0,0)
        /// </summary>
        public virtual Vector3 MaxAAExtent()
        {
            Vector3 minP;
            Vector3 maxP;
            MinAndMaxPoint(out minP, out maxP);
            Vector3 extent;

            extent.X = System.Math.Max(
                   System.Math.Abs(World.Translation.X - maxP.X),
                   System.Math.Abs(World.Translation.X - minP.X));
            extent.Y = System.Math.Max(
                System.Math.Abs(World.Translation.Y - maxP.Y),
                System.Math.Abs(World.Translation.Y - minP.Y));
            extent.Z = System.Math.Max(
                System.Math.Abs(World.Translation.Z - maxP.Z),
                System.Math.Abs(World.Translation.Z - minP.Z));

            return extent;
        }

        public virtual void MinAndMaxPoint(out Vector3 minPoint, out Vector3 maxPoint)
        {
            minPoint = maxPoint = World.Translation;
            Vector3 tmpMinPoint;
            Vector3 tmpMaxPoint;
            bool foundVerts = false;
            foreach (SceneNode node in ChildNodes)
            {
                ObjectNode oNode = node as ObjectNode;
                if (oNode != null)
                {
                    oNode.MinAndMaxPoint(out tmpMinPoint, out tmpMaxPoint);
                    minPoint.X = System.Math.Min(tmpMinPoint.X, minPoint.X);
                    minPoint.Y = System.Math.Min(tmpMinPoint.Y, minPoint.Y);
                    minPoint.Z = System.Math.Min(tmpMinPoint.Z, minPoint.Z);
                    maxPoint.X = System.Math.Max(tmpMaxPoint.X, maxPoint.X);
                    maxPoint.Y = System.Math.Max(tmpMaxPoint.Y, maxPoint.Y);
                    maxPoint.Z = System.Math.Max(tmpMaxPoint.Z, maxPoint.Z);
                    foundVerts = true;
                }
            }
            if (!foundVerts)
            {
                minPoint.X -= 5.0f;
                minPoint.Y -= 5.0f;
                minPoint.Z -= 5.0f;

                maxPoint.X += 5.0f;
                maxPoint.Y += 5.0f;
                maxPoint.Z += 5.0f;
            }
        }
    }
}
