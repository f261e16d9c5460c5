/*
 * Holds a texture's name, content path and optional numeric id, and Load turns that into a
 * DeRailTexture by loading a Texture2D through DeRailContentManager.Instance. An id of -1 means
 * none was given.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace DeRail_2D.Components.Content.Textures
{
    public class DeRailTextureDefinition
    {
        public string TexturePath { get; set; }
        public string Name { get; set; }
        public int TID { get; set; }
        public DeRailTextureDefinition()
        {
            Name = "";
            TexturePath = "";
            // -1 marks that no id is set; Load then picks the DeRailTexture constructor without an
            // id.
            TID = -1;
        }
        public DeRailTextureDefinition(int tid, string name, string texturepath)
        {
            Name = name;
            TexturePath = texturepath;
            TID = tid;
        }
        public DeRailTextureDefinition(string name, string texturepath)
            : this(-1, name, texturepath)
        {
        }
        /// <summary>
        /// Both Name and TexturePath must be non-empty before anything is loaded. Any failure in
        /// loading or construction is rethrown as a plain Exception carrying only the original
        /// message.
        /// </summary>
        public void Load(DeRailGame game)
        {
            if (Name == "")
                throw new Exception("Cannot load texture. Texture name not defined");
            if (TexturePath == "")
                throw new Exception("Cannot load texture. Path not specified");
            try
            {
                if (TID != -1)
                    new DeRailTexture(TID, Name, DeRailContentManager.Instance.Load<Texture2D>(TexturePath));
                else
                    new DeRailTexture(Name, DeRailContentManager.Instance.Load<Texture2D>(TexturePath));
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Cannot load texture. Exception occured: {0}", e.Message));
            }
        }
    }
}
