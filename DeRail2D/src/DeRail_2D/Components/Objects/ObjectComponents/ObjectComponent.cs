/*
 * Base for behaviour attached to a DeRailObject: it keeps the owner and name given to the
 * constructor, both settable only by subclasses, and offers empty virtual Update and Draw hooks
 * for subclasses to fill.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using DeRail_2D.Components;
using DeRail_2D.Components.Draw;
using DeRail_2D.Components.Update;

namespace DeRail_2D.Components.Objects.ObjectComponents
{
    /// <summary>
    /// A class to extend the functionality of an object in a contained manner
    /// </summary>
    public class ObjectComponent
    {
        public string Name
        {
            get;
            protected set;
        }

        public DeRailObject Owner
        {
            get;
            protected set;
        }

        public ObjectComponent(DeRailObject owner, string name)
        {
            Owner = owner;
            Name = name;
        }
        
        public virtual void Update(GameTime gameTime)
        {

        }

        public virtual void Draw(GameTime gameTime)
        {
            
        }
    }
}
