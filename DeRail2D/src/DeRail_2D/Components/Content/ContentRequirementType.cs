/*
 * Lists the kinds of content an item may require, with NONE for none.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace DeRail_2D.Components.Content
{
    public enum ContentRequirementType
    {
        NONE,
        Texture,
        Model
    }
}
