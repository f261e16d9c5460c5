/*
 * A labelled button whose click action, disabled overlay and colours can be set from XML. The
 * action is stored as a name and the overlay as a sprite ID, and each is turned into a delegate or
 * a sprite when set. While the button has focus, pressing A runs the action. Each Draw picks the
 * Disabled, Focus or Inactive animation from its state, places the caption over the sprite and
 * draws the overlay on disabled buttons.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DeRail_2D.Components.GUI;
using Microsoft.Xna.Framework.Input;
using System.Xml.Serialization;
using Sprites;
using DeRailInput;

namespace DeRail_2D.Components.GUI.Controls
{
    /// <summary>
    /// A button that, when clicked, runs its OnClick delegate
    /// </summary>
    public class GUIButton : GUILabel
    {
        [XmlIgnore]
        public GUIDelegate OnClick;
        [XmlAttribute("OnClick")]
        public string OnClickName
        {
            get {
                if( OnClick != null ) {
                    return GUIDelegateManager.GetName( OnClick );
                }
                return "";
            }
            // An empty value leaves OnClick as it was. A value starting with "goto:" becomes a
            // delegate that activates the GUI named by the rest, so "goto:Options" calls
            // GUI.ActivateGUI("Options"). Any other value is looked up in GUIDelegateManager.
            set {
                if( !String.IsNullOrEmpty( value ) ) {
                    if( value.StartsWith( "goto:" ) ) {
                        OnClick = ( GUIControl c ) =>
                        {
                            GUI.ActivateGUI( value.Substring( 5 ) );
                        };
                    }
                    else {
                        OnClick = GUIDelegateManager.Get( value );
                    }
                }
            }
        }

        public Color FocusColor = Color.White;
        
        public Color DisabledColor = Color.Gray;
        [XmlIgnore]
        public Sprite DisabledOverlay;
        [XmlAttribute("DisabledOverlay")]
        public int DisabledOverlayID 
        {
            // Returns -1 when no overlay is set. The setter ignores values of zero or below and
            // leaves the overlay unchanged.
            get {
                if( DisabledOverlay != null )
                {
                    return DisabledOverlay.SID;
                }
                return -1;
            }
            set {
                if( value > 0 ) {
                    DisabledOverlay = DeRailGame.Instance.SpriteManager.GetSprite( value );
                }
            }
        }

        public Vector2 DisabledOverlayOffset = Vector2.Zero;

        /// <summary>
        /// For XML serialization
        /// </summary>
        public GUIButton()
        {
            // Buttons take focus by default. Setting CanHaveFocus to false disables a button, and
            // Draw shows it with the Disabled animation and colour.
            CanHaveFocus = true;
        }

        /// <summary>
        /// Create a new button using a SpriteID
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="position"></param>
        /// <param name="name"></param>
        /// <param name="spriteID"></param>
        /// <param name="caption"></param>
        /// <param name="font"></param>
        public GUIButton( GUI parent, Vector2 position, string name, int spriteID, string caption, SpriteFont font )
            :this( parent, position, name, spriteID > 0 ? DeRailGame.Instance.SpriteManager.GetSprite( spriteID ) : null, caption, font )
        {
        }

        public override void Initialize() {
            base.Initialize();
        }

        /// <summary>
        /// Create a new button using a sprite
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="position"></param>
        /// <param name="name"></param>
        /// <param name="sprite"></param>
        /// <param name="caption"></param>
        /// <param name="font"></param>
        public GUIButton( GUI parent, Vector2 position, string name, Sprite sprite, string caption, SpriteFont font )
            :base( parent, position, name, sprite, caption, font )
        {
            Seed = 0;
            Animation = "Inactive";
            CanHaveFocus = true;
        }

        /// <summary>
        /// Fires OnClick on an A press. This override doesn't call the base, and a button without
        /// an action ignores the press.
        /// </summary>
        public override void UpdateFocus( GameTime gameTime )
        {
            if (InputHelper.Instance.IsButtonPressed(Buttons.A))
            {
                if( OnClick != null ) {
                    OnClick( this );
                }
            }
        }

        /// <summary>
        /// Draws the button
        /// </summary>
        /// <returns></returns>
        public override bool Draw()
        {
            // Disabled wins over focus, so a button that can't have focus is drawn disabled even
            // if it still holds focus.
            if( !CanHaveFocus ) {
                Animation = "Disabled";
            }
            else if( HasFocus ) {
                Animation = "Focus";
            }
            else {
                Animation = "Inactive";
            }

            if( base.Draw() ) {
								// Without a font only the sprite is drawn, and this still counts
								// as drawn.
								if( Font == null ) return true;
                Vector2 location = DrawPosition;
                if( Sprite != null ) {
                    // The text starts at the sprite's top-left corner. With CenteredText, a 100x40
                    // sprite and a caption measuring 60x20 put the caption at (20, 10) from that
                    // corner, and TextOffset is added after that. With no sprite, the text sits at
                    // DrawPosition and TextOffset is not applied.
                    location = DrawPosition - Sprite.Offset;
                    if( CenteredText ) {
                        location += ( Sprite.SpriteSize * .5f ) - ( Font.MeasureString( Caption ) * .5f );
                    }

                    location = location + TextOffset;
                }
                // The caption uses DisabledColor when disabled, FocusColor when focused and the
                // label's Color otherwise.
                SpriteBatch.DrawString( Font, Caption, location, CanHaveFocus 
                    ? ( HasFocus ? FocusColor : Color ) 
                    : DisabledColor );
                // The overlay is drawn after the caption so it lies over it, offset from
                // DrawPosition by DisabledOverlayOffset.
                if( !CanHaveFocus && DisabledOverlay != null && GraphicsDevice != null ) {
                    DisabledOverlay.Draw( DrawPosition + DisabledOverlayOffset, "Inactive", false, Seed, ViewPort.View, SpriteBatch );
                }
                return true;
            }
            return false;
        }
    }
}
