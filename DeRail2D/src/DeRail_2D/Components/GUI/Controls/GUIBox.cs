using System.Collections.Generic;
using Sprites;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DeRail_2D.Components.GUI;
using System.Xml.Serialization;

namespace DeRail_2D.Components.GUI.Controls
{
    /// <summary>
    /// A texture that holds child controls and adds them to its GUI when initialized.
    /// </summary>
    public class GUIBox : GUITexture
    {
        /// <summary>
        /// Serialized as child elements, and each is registered in the GUI under its Name when the
        /// box initializes.
        /// </summary>
        public List<GUIControl> Controls = new List<GUIControl>();

        /// <summary>
        /// For XML serialization
        /// </summary>
        public GUIBox()
        {
        }

        public override void Initialize()
        {
            base.Initialize();

            foreach ( GUIControl control in Controls )
            {
                // This runs on every Initialize, so children always point back to this box.
                control.Parent = this;
                // a GUI saved after it was shown holds its own copy of the child: that copy is the one it draws
                if ( !GUI.AddControl( control ) )
                {
                    GUI.GetControl( control.Name ).Parent = this;
                }
            }
        }
    }
}
