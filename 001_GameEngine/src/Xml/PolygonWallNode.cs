/*
 * Editor-visible polygon node that extrudes its outline into vertical walls of a given height with
 * a tessellated cap on top, each with its own texture, offset, size and colour. Property setters
 * mark the node dirty, and ResolveDirty rebuilds all GPU resources by unloading and reloading with
 * the content manager and device saved by the last LoadContent call. Settings round-trip through
 * XML attributes, with default values left out. Draw hands the wall and top geometry to the
 * frame's draw list once geometry exists.
 */
using System;
using System.ComponentModel;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using GameEngine.Helpers;
using GameEngine.Designer;
using System.Xml;

namespace GameEngine.Xml
{
	public class PolygonWallNode : PolygonNode, INodeLoadable, INodeRenderable, INodeUpdateable
	{
		// wall appearance settings
		private Vector4 topColor = Vector4.One;
		private Vector2 topTextureOffset = Vector2.Zero;
		private Vector2 topTextureSize = Vector2.Zero;
		private Vector4 wallColor = Vector4.One;
		private Vector2 wallTextureOffset = Vector2.Zero;
		private Vector2 wallTextureSize = Vector2.Zero;
		private string wallTextureAsset = "";
		private string topTextureAsset = "";
		[DisplayName("Texture")]
		[TypeConverter(typeof(TextureChooser))]
		[Category("Wall")]
		public string WallTexture
		{
			get { return wallTextureAsset; }
			set
			{
				// Each setter below follows the same pattern: equal values return early so no
				// rebuild is triggered, and real changes call Dirty so ResolveDirty regenerates
				// the geometry and textures.
				if (wallTextureAsset == value) return; // don't mark dirty if nothing changed.

				wallTextureAsset = value;
				Dirty();
			}
		}
		[DisplayName("Texture")]
		[Category("Top")]
		[TypeConverter(typeof(TextureChooser))]
		public string TopTexture
		{
			get { return topTextureAsset; }
			set
			{
				if (topTextureAsset == value) return; // don't mark dirty if nothing changed.

				topTextureAsset = value;
				Dirty();
			}
		}
		[Category("Top")]
		[DisplayName("Texture Offset")]
		public Vector2 TopTextureOffset
		{
			get { return topTextureOffset; }
			set
			{
				if (topTextureOffset == value) return; // don't mark dirty if nothing changed.
				topTextureOffset = value;
				Dirty();
			}
		}
		[DisplayName("Texture Size")]
		[Category("Top")]
		public Vector2 TopTextureSize
		{
			get { return topTextureSize; }
			set
			{
				if (topTextureSize == value) return; // don't mark dirty if nothing changed.

				topTextureSize = value;
				Dirty();
			}
		}
		[DisplayName("Color")]
		[Category("Top")]
		public Vector4 TopColor
		{
			get { return topColor; }
			set
			{
				if (topColor == value) return; // don't mark dirty if nothing changed.
				topColor = value;
				Dirty();
			}
		}
		[DisplayName("Texture Offset")]
		[Category("Wall")]
		public Vector2 WallTextureOffset
		{
			get { return wallTextureOffset; }
			set
			{
				if (wallTextureOffset == value) return; // don't mark dirty if nothing changed.
				wallTextureOffset = value;
				Dirty();
			}
		}
		[Category("Wall")]
		[DisplayName("Texture Size")]
		public Vector2 WallTextureSize
		{
			get { return wallTextureSize; }
			set
			{
				if (wallTextureSize == value) return; // don't mark dirty if nothing changed.
				wallTextureSize = value;
				Dirty();
			}
		}
		[DisplayName("Color")]
		[Category("Wall")]
		public Vector4 WallColor
		{
			get { return wallColor; }
			set
			{
				if (wallColor == value) return; // don't mark dirty if nothing changed.
				wallColor = value;
				Dirty();
			}
		}
		/// <summary>
		/// Draw records reused every frame; LoadContent fills in geometry and texture, and Draw
		/// sets only the world matrix.
		/// </summary>
		private GeometryDrawInfo topGdi = new GeometryDrawInfo();
		private GeometryDrawInfo wallGdi = new GeometryDrawInfo();
		/// <summary>
		/// True when the named texture loaded; false means the texture field holds a 1x1 colour
		/// texture that this node created and must dispose.
		/// </summary>
		bool wallHasTexture;
		bool topHasTexture;
		public PolygonWallNormals wall;
		public TesselatedPolygonNormals top;
		Effect fxGBuffer;
		public Texture2D topTexture;
		public Texture2D wallTexture;
		[Category("Renderable")]
		public bool IsVisible
		{
			get { return isVisible; }
			set { isVisible = value; }
		}
		private bool isVisible = true;
		private int height = 1;
		[Category("PolygonWall")]
		public int Height
		{
			get { return height; }
			set
			{
				if (height == value) return; // don't mark dirty if nothing changed.
				height = value;
				Dirty();
			}
		}
		public PolygonWallNode(string name)
			: base(name)
		{
		}
		public override void PopulateXml(XmlElement element, XmlDocument document)
		{
			// Defaults are skipped on write, and SetFromXml leaves fields untouched when an
			// attribute is absent, so missing values come back as the defaults.
			if (!String.IsNullOrEmpty(TopTexture)) element.SetAttribute("TopTexture", TopTexture);
			if (TopTextureOffset != Vector2.Zero) XmlHelper.SetAttribute(element, "TopTextureOffset", TopTextureOffset);
			if (TopTextureSize != Vector2.Zero) XmlHelper.SetAttribute(element, "TopTextureSize", TopTextureSize);
			if (TopColor != Vector4.One) XmlHelper.SetAttribute(element, "TopColor", TopColor);

			if (!String.IsNullOrEmpty(WallTexture)) element.SetAttribute("WallTexture", WallTexture);
			if (WallTextureOffset != Vector2.Zero) XmlHelper.SetAttribute(element, "WallTextureOffset", WallTextureOffset);
			if (WallTextureSize != Vector2.Zero) XmlHelper.SetAttribute(element, "WallTextureSize", WallTextureSize);
			if (WallColor != Vector4.One) XmlHelper.SetAttribute(element, "WallColor", WallColor);

			if (Height != 1) element.SetAttribute("Height", Height.ToString());

			base.PopulateXml(element, document);
		}
		public override void SetFromXml(XmlElement element)
		{
			// Height must be an integer string; Int32.Parse throws on anything else. Each
			// assignment goes through its setter and calls Dirty if the value changed.
			if (element.HasAttribute("Height")) Height = Int32.Parse(element.Attributes["Height"].Value);
			
			if (element.HasAttribute("TopTexture")) TopTexture = element.Attributes["TopTexture"].Value;
			if (element.HasAttribute("TopTextureOffset")) TopTextureOffset = XmlHelper.ParseVector2(element.Attributes["TopTextureOffset"]);
			if (element.HasAttribute("TopTextureSize")) TopTextureSize = XmlHelper.ParseVector2(element.Attributes["TopTextureSize"]);
			if (element.HasAttribute("TopColor")) TopColor = XmlHelper.ParseVector4(element.Attributes["TopColor"]);

			if (element.HasAttribute("WallTexture")) WallTexture = element.Attributes["WallTexture"].Value;
			if (element.HasAttribute("WallTextureOffset")) WallTextureOffset = XmlHelper.ParseVector2(element.Attributes["WallTextureOffset"]);
			if (element.HasAttribute("WallTextureSize")) WallTextureSize = XmlHelper.ParseVector2(element.Attributes["WallTextureSize"]);
			if (element.HasAttribute("WallColor")) WallColor = XmlHelper.ParseVector4(element.Attributes["WallColor"]);


			base.SetFromXml(element);
		}

		public override void ResolveDirty()
		{
			// Unload runs first so the old geometry and fallback textures are disposed before
			// LoadContent replaces the references.
			UnloadContent();
			// Reuses the content manager and device from the last LoadContent call; if none was
			// stored, LoadContent returns early and the node stays without geometry.
			LoadContent(this.content, this.device);
			
			base.ResolveDirty();
		}

		private Microsoft.Xna.Framework.Content.ContentManager content;
		private GraphicsDevice device;

		public void LoadContent(Microsoft.Xna.Framework.Content.ContentManager content, GraphicsDevice graphicsDevice)
		{
			// Device and content are stored before the null check so a later ResolveDirty can
			// retry with them.
			this.device = graphicsDevice;
			this.content = content;

			if (content == null) return;

			Util.Load(content, EngineFX.RenderGBuffer, out fxGBuffer);

			wallHasTexture = Util.TryLoad(content, WallTexture, out wallTexture);
			topHasTexture = Util.TryLoad(content, TopTexture, out topTexture);


			// With no texture loaded, a single pixel in the wall colour stands in, so the surface
			// still renders in that colour.
			if (!wallHasTexture)
			{
				wallTexture = new Texture2D(graphicsDevice, 1, 1);
				wallTexture.SetData(new Color[] { new Color(wallColor) });
			}

			if (!topHasTexture)
			{
				topTexture = new Texture2D(graphicsDevice, 1, 1);
				topTexture.SetData(new Color[] { new Color(topColor) });
			}

			// Walls are built with WallColor, while the top is raised by Height and built with
			// white, so its colour comes only from its texture or the 1x1 fallback.
			wall = PolygonWallNormals.Generate(device, this.Points, this.Height, this.WallTextureOffset, this.WallTextureSize, this.WallColor);
			top = TesselatedPolygonNormals.Generate(device, this.Points, new Vector3(0, Height, 0), this.TopTextureOffset, this.TopTextureSize, Vector4.One);

			topGdi.geometry = top;
			topGdi.texture = topTexture;
			topGdi.textureAsset = this.TopTexture;

			wallGdi.geometry = wall;
			wallGdi.texture = wallTexture;
			wallGdi.textureAsset = this.WallTexture;
		}

		public void UnloadContent()
		{
			// Geometry is always disposed, but textures only when this node created them as
			// fallbacks; loaded textures are left to the content manager.
			Util.NullDispose(ref this.wall);
			Util.NullDispose(ref this.top);

			if (!this.wallHasTexture) Util.NullDispose(ref this.wallTexture);
			if (!this.topHasTexture) Util.NullDispose(ref this.topTexture);
		}

		public void Draw(GameTime dt, DrawInfo drawInfo)
		{
			// Geometry is null until LoadContent has run with a content manager, so nothing is
			// queued before then; both records then share the node's world matrix.
			if (wall != null)
			{
				wallGdi.world = this.World;
				topGdi.world = this.World;
				drawInfo.Gdis.Add(wallGdi);
				drawInfo.Gdis.Add(topGdi);
			}
		}
	}

}
