using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DeRail_2D.Components.Content;
using DeRail_2D.Components.Content.Textures;
using Sprites;
using System.Xml.Serialization;

namespace DeRail_2D.Components.GUI.Controls
{
	/// <summary>
	/// Controls sort by Order, and a higher Order is drawn later, on top.
	/// </summary>
	public class GUIControl : IComparable<GUIControl>
	{
		/// <summary>
		/// Has the control been initialized?
		/// </summary>
		protected bool Initialized;
		/// <summary>
		/// The SpriteBatch to draw with.
		/// </summary>
		protected SpriteBatch SpriteBatch;
		/// <summary>
		/// The GraphicsDevice that will draw the control.
		/// </summary>
		protected GraphicsDevice GraphicsDevice;
		/// <summary>
		/// View settings
		/// </summary>
		protected DeRailViewPort ViewPort;

		/// <summary>
		/// The GUI object that stores this control.
		/// </summary>
		[XmlIgnore]
		public GUI GUI;
		/// <summary>
		/// The parent of this GUIControl. If it is an FPU, the anchor should be the top left of the viewport, else the top left of the control.
		/// </summary>
		[XmlIgnore]
		public GUIControl Parent;
		/// <summary>
		/// The sprite the control will use.
		/// </summary>
		protected Sprite Sprite;
		/// <summary>
		/// The GUI name of the control.
		/// </summary>
		[XmlAttribute]
		public string Name = "";

		/// <summary>
		/// This is the position of the control (offset from it's anchor).
		/// </summary>
		public Vector2 Position;
		/// <summary>
		/// The previous position of the control.
		/// </summary>
		[XmlIgnore]
		protected Vector2 PreviousPosition = Vector2.One * float.MinValue;
		/// <summary>
		/// Has the control been moved since being updated?
		/// </summary>
		[XmlIgnore]
		public bool Moved { get { return Position != PreviousPosition; } }

		//Bounds
		/// <summary>
		/// The rectangle that outlines the bounds of the control.
		/// </summary>
		private Rectangle bounds;
		/// <summary>
		/// Have we calculated the bounds yet?
		/// </summary>
		private bool calculatedbounds;
		/// <summary>
		/// The draw position the bounds were calculated at.
		/// </summary>
		private Vector2 boundsPosition;
		/// <summary>
		/// Gets the bounds of the control, it is NOT safe to set these values, instead use the set bounds method.
		/// </summary>
		[XmlIgnore]
		public Rectangle Bounds
		{
			get
			{
				Vector2 position = DrawPosition;
				// The cached rectangle is reused only while the draw position is unchanged and
				// Moved is false. PreviousPosition starts at float.MinValue, so Moved holds until
				// the first Update.
				if (!calculatedbounds || this.Moved || boundsPosition != position)
				{
					boundsPosition = position;
					// MakeBounds sets calculatedbounds itself, so an override that skips the base
					// call recomputes on every access.
					bounds = MakeBounds();
				}
				return bounds;
			}
		}
		
		//Draw position
		/// <summary>
		/// The current position the control will be drawn at.
		/// </summary>
		[XmlIgnore]
		private Vector2 drawPosition = Vector2.Zero;
		/// <summary>
		/// The anchor to draw the control relative to.
		/// </summary>
		[XmlAttribute]
		public GUIAnchor Anchor;
		/// <summary>
		/// Have we calculated the draw position yet?
		/// </summary>
		[XmlIgnore]
		private bool calculatedDrawPosition;
		/// <summary>
		/// The parent's bounds (or the safe area) the draw position was calculated in.
		/// </summary>
		private Rectangle anchorArea;
		[XmlIgnore]
		public Vector2 DrawPosition
		{
			get
			{
				// Parent.Bounds depends on the parent's DrawPosition, so positions resolve up the
				// chain to a root anchored in the title-safe area. A root needs GraphicsDevice,
				// which the parameterless constructor leaves unset until Initialize.
				Rectangle area = (Parent != null) ? Parent.Bounds : GraphicsDevice.Viewport.TitleSafeArea;
				// Moved stays true between a position change and the next Update, so until then
				// this is recomputed on every read.
				if (!calculatedDrawPosition || this.Moved || area != anchorArea)
				{
					// Position and Anchor are passed by ref.
					drawPosition = GUIAnchors.CalculatePosition(ref Position, ref Anchor, area);
					anchorArea = area;
					calculatedDrawPosition = true;
				}
				return drawPosition;
			}
		}

		/// <summary>
		/// Only a control with CanHaveFocus set gets UpdateFocus calls.
		/// </summary>
		[XmlAttribute]
		public bool CanHaveFocus;
		/// <summary>
		/// The order the control should be drawn in. 'A' in 'A.CompareTo(B)', i.e. if A is greater than B then A.Order - B.Order 
		/// should be greater than 0. Order sets the priority for drawing the controls, Higher Order values mean controls should be drawn
		/// later, on top of other controls. This is also the case for FPU objects.
		/// </summary>
		[XmlAttribute]
		public int Order;
		/// <summary>
		/// Should not be set to a value higher than the number of sprites in the animation.
		/// The seed value of the control. Should seldom need to be changed, this allows the
		/// system to have a certain number of frames elapse before displaying the animation.
		/// Very useful for randomizing simple animations.
		/// </summary>
		[XmlAttribute]
		public byte Seed;
		/// <summary>
		/// The ID of the Sprite, kept until the sprite can be loaded.
		/// </summary>
		private int spriteID = -1;
		/// <summary>
		/// The ID of the Sprite.
		/// </summary>
		[XmlAttribute]
		public int SpriteID
		{
			get
			{
				// Once a sprite is loaded, its SID wins over the stored value.
				if (Sprite != null)
				{
					return Sprite.SID;
				}
				return spriteID;
			}
			set
			{
				spriteID = value;
				// Values of zero or less are only stored. A sprite already set is kept, and the
				// getter still reports its SID.
				if (value > 0)
				{
					Sprite = DeRailGame.Instance.SpriteManager.GetSprite(value);
				}
			}
		}

		/// <summary>
		/// Gets whether or not the control has focus
		/// </summary>
		[XmlIgnore]
		public bool HasFocus
		{
			get
			{
				// False for a control not yet attached to a GUI.
				return ((this.GUI != null) && (this.GUI.InFocus == this));
			}
		}

		[XmlAttribute("OnUpdate")]
		public string OnUpdateString
		{
			get
			{
				if (OnUpdate != null)
				{
					return GUIDelegateManager.GetName(OnUpdate);
				}
				return "";
			}
			set
			{
				// Null or empty leaves the delegate unchanged. The getter gives "" when none is
				// set, so an unset handler survives a save and load.
				if (!String.IsNullOrEmpty(value))
				{
					OnUpdate = GUIDelegateManager.Get(value);
				}
			}
		}

		[XmlAttribute("OnUpdateFocus")]
		public string OnUpdateFocusString
		{
			get
			{
				if (OnUpdateFocus != null)
				{
					return GUIDelegateManager.GetName(OnUpdateFocus);
				}
				return "";
			}
			set
			{
				if (!String.IsNullOrEmpty(value))
				{
					OnUpdateFocus = GUIDelegateManager.Get(value);
				}
			}
		}

		/// <summary>
		/// Gets or sets the animation.
		/// </summary>
		[XmlAttribute]
		public string Animation = "Inactive";
		/// <summary>
		/// Visible
		/// </summary>
		[XmlAttribute]
		public bool Visible = true;

		[XmlIgnore]
		public GUIDelegate OnUpdate;
		[XmlIgnore]
		public GUIDelegate OnUpdateFocus;

		public GUIControl()
		{
			ViewPort = DeRailGame.Instance.ViewPort;
		}

		/// <summary>
		/// A sprite ID of zero or less means no sprite.
		/// </summary>
		public GUIControl(GUI parent, Vector2 position, string name, int spriteid, string animation)
			: this(parent, position, name, spriteid > 0 ? DeRailGame.Instance.SpriteManager.GetSprite(spriteid) : null, animation)
		{
			ViewPort = DeRailGame.Instance.ViewPort;
		}

		public GUIControl(GUI parent, Vector2 position, string name, Sprite sprite, string animation)
		{
			ViewPort = DeRailGame.Instance.ViewPort;
			this.Position = position;
			if (DeRailGame.Instance != null)
			{
				this.SpriteBatch = DeRailGame.Instance.SpriteBatch;
				this.GraphicsDevice = DeRailGame.Instance.GraphicsDevice;
			}
			this.Name = name;
			this.Sprite = sprite;
			this.Animation = animation;
			this.GUI = parent;
		}

		public virtual void Initialize()
		{
			// Controls made by the parameterless constructor get their batch and device here.
			if (this.SpriteBatch == null || this.GraphicsDevice == null)
			{
				if (DeRailGame.Instance != null)
				{
					this.SpriteBatch = DeRailGame.Instance.SpriteBatch;
					this.GraphicsDevice = DeRailGame.Instance.GraphicsDevice;
				}
			}
			// SpriteID reads the stored value while Sprite is null, so an ID that gave no sprite
			// earlier is tried again here.
			if (SpriteID > 0 && Sprite == null)
			{
				Sprite = DeRailGame.Instance.SpriteManager.GetSprite(this.SpriteID);
			}
			this.Initialized = true;
		}

		public virtual void Update(GameTime gameTime)
		{
			// Update and Draw both initialize on first use.
			if (!this.Initialized)
			{
				this.Initialize();
			}
			if (OnUpdate != null)
			{
				OnUpdate(this);
			}
			if (this.CanHaveFocus && this.HasFocus)
			{
				this.UpdateFocus(gameTime);
			}
			// This is set last, so Moved is still true during this frame's OnUpdate and focus
			// handlers.
			this.PreviousPosition = this.Position;
		}

		public virtual void UpdateFocus(GameTime gameTime)
		{
			if (OnUpdateFocus != null)
			{
				OnUpdateFocus(this);
			}
		}

		public virtual bool Draw()
		{
			if (!this.Initialized)
			{
				this.Initialize();
			}
			// Returns false only when hidden. A visible control with nothing to draw still returns
			// true, and subclasses draw only on true.
			if (!this.Visible)
			{
				return false;
			}
			if (Sprite != null && GraphicsDevice != null)
			{
				// Drawing also needs GraphicsDevice.
				Sprite.Draw(this.DrawPosition, Animation, false, Seed, ViewPort.View, SpriteBatch);
			}
			return true;
		}

		public int CompareTo(GUIControl other)
		{
			// A null other throws.
			return this.Order.CompareTo(other.Order);
		}

		protected virtual Rectangle MakeBounds()
		{
			Rectangle rect = new Rectangle();
			// For example, a control drawn at (100, 50) with offset (16, 16) and size 32 by 32
			// gives (84, 34, 32, 32).
			if (this.Sprite != null)
			{
				rect.X = (int)(this.DrawPosition.X - this.Sprite.Offset.X);
				rect.Y = (int)(this.DrawPosition.Y - this.Sprite.Offset.Y);
				rect.Width = (int)this.Sprite.SpriteSize.X;
				rect.Height = (int)this.Sprite.SpriteSize.Y;
			}
			else
			{
				// Without a sprite, the bounds are an empty rectangle at the draw position.
				rect.X = (int)this.DrawPosition.X;
				rect.Y = (int)this.DrawPosition.Y;
			}
			calculatedbounds = true;
			return rect;
		}
	}

	public class GUITexture : GUIControl
	{
		/// <summary>
		/// The texture this GUITexture will draw when it does draw. If the string is empty then it will not draw.
		/// </summary>
		[XmlAttribute("Texture")]
		public string TextureName = "";
		/// <summary>
		/// The content manager loads it.
		/// </summary>
		[XmlIgnore]
		public Texture2D Texture;
		/// <summary>
		/// Should this GUITexture always fill the entire safe area.
		/// </summary>
		[XmlAttribute]
		public bool AlignToSafeArea;

		public GUITexture()
			: base()
		{
			// Controls made this way start without focus.
			this.CanHaveFocus = false;
		}

		public GUITexture(GUI parent, Vector2 position, string name, string texture)
			: base(parent, position, name, -1, "")
		{
			// Takes the texture from DeRailTexture's store. Initialize later reloads it from
			// content by name.
			DeRailTexture tex = DeRailTexture.GetDeRailTexture(texture);
			this.TextureName = texture;
			this.Texture = tex.Texture;
		}

		public GUITexture(GUI parent, Vector2 position, string name, DeRailTexture texture)
			: base(parent, position, name, -1, "")
		{
			this.Texture = texture.Texture;
			this.TextureName = texture.Name;
		}

		public GUITexture(GUI parent, Vector2 position, string name, int sprite_id, string animation)
			: base(parent, position, name, sprite_id, animation)
		{
		}

		public override void Initialize()
		{
			base.Initialize();
			if (!string.IsNullOrEmpty(this.TextureName))
			{
				try
				{
					// Names are relative to the GUI folder under the content root. A failed load
					// leaves Texture null, so nothing is drawn, and this replaces any texture
					// given to the constructor.
					this.Texture = DeRailGame.Instance.Content.Load<Texture2D>(@"GUI\" + this.TextureName);
				}
				catch (Exception)
				{
					this.Texture = null;
				}
			}
		}

		public override bool Draw()
		{
			if (base.Draw())
			{
				if (Texture != null)
				{
					if (AlignToSafeArea)
					{
						// The texture is stretched over the whole title-safe area, ignoring
						// Position.
						SpriteBatch.Draw(Texture, this.GraphicsDevice.Viewport.TitleSafeArea, Color.White);
					}
					else
					{
						SpriteBatch.Draw(Texture, DrawPosition, Color.White);
					}
				}
				return true;
			}
			return false;
		}

		protected override Rectangle MakeBounds()
		{
			if (this.Texture == null)
			{
				return base.MakeBounds();
			}
			if (AlignToSafeArea)
			{
				// The whole safe area becomes the bounds that children anchor to.
				return this.GraphicsDevice.Viewport.TitleSafeArea;
			}
			Rectangle rect = new Rectangle((int)this.DrawPosition.X, (int)this.DrawPosition.Y, this.Texture.Width, this.Texture.Height);
			// The texture rectangle is joined with the sprite bounds. Without a sprite, a control
			// drawn at (10, 10) with a 64 by 32 texture gives (10, 10, 64, 32).
			return Rectangle.Union(base.MakeBounds(), rect);
		}
	}
}
