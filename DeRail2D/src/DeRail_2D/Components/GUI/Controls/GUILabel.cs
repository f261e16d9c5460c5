/*
 * A GUI control that draws a text caption in a SpriteFont, optionally over a sprite, and widens
 * its bounds to cover the text. The font is kept as a SpriteFont but exposed to XML through
 * FontName. Draw and MakeBounds work out the same text position.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DeRail_2D.Components.Content;
using DeRail_2D.Components.GUI;

namespace DeRail_2D.Components.GUI.Controls {
	public class GUILabel : GUIControl {
		protected SpriteFont Font;

		[XmlAttribute]
		public String FontName {
			get {
				return FontProvider.GetName(Font);
			}
			set {
				Font = FontProvider.Get(value);
			}
		}

		[XmlAttribute]
		public string Caption = "noCaption";

		public Vector2 TextOffset = Vector2.Zero;

		[XmlAttribute]
		public bool CenteredText = true;

		public Color Color = Color.Black;

		public GUILabel() {
			CanHaveFocus = false;
		}

		public GUILabel(GUI parent, Vector2 position, string name, int spriteID, string caption, SpriteFont font) 
			: this(parent, position, name, spriteID>0?DeRailGame.Instance.SpriteManager.GetSprite(spriteID):null, caption, font) {
		}
		public GUILabel(GUI parent, Vector2 position, string name, Sprites.Sprite sprite, string caption, SpriteFont font)
			: base(parent, position, name, sprite, "Idle") {
			Seed = 0;
			Caption = caption;
			this.Font = font;
			this.CanHaveFocus = false;
		}

		public override void Initialize() {
			base.Initialize();
		}

		
		public override bool Draw() {
			if (base.Draw()) { 
				// With no font the label still counts as drawn; only the sprite from base.Draw
				// appears.
				if(Font == null) {
					return true;
				}
				Vector2 pos = DrawPosition + TextOffset;
				if (Sprite != null) 
				{
					pos -= Sprite.Offset;
					if (CenteredText) {
						// Example: a 100x40 sprite with 60x20 text shifts by
						// (50,20)-(30,10)=(20,10), which centres the text on the sprite.
						pos += Sprite.SpriteSize * 0.5f - Font.MeasureString(Caption) * 0.5f;
					}
				}
				else if (CenteredText) {
					// Without a sprite, centring puts the middle of the text at DrawPosition +
					// TextOffset.
					pos -= Font.MeasureString(Caption) * 0.5f;
				}
				SpriteBatch.DrawString(Font, Caption, pos, Color);
				return true;
			}
			return false;
		}

		protected override Rectangle MakeBounds() {
			if (Font != null) {
				Vector2 textsize = Font.MeasureString(Caption);
				Vector2 truepos = DrawPosition + TextOffset - (CenteredText ? textsize * 0.5f : Vector2.Zero);
				if (Sprite != null) {
					// This is Draw's position formula rearranged, so the bounds match the drawn
					// text; change both together.
					truepos -= Sprite.Offset - (CenteredText ? Sprite.SpriteSize * 0.5f : Vector2.Zero);
				}
				Rectangle textrect = new Rectangle((int)truepos.X, (int)truepos.Y, (int)textsize.X, (int)textsize.Y);
				return Rectangle.Union(base.MakeBounds(), textrect);
			}
			else {
				return base.MakeBounds();
			}
			
		}
	}
}
