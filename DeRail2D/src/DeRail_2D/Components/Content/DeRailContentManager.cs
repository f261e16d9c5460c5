/*
 * Loads texture definitions and lists of content requirements from XML under the Content folder,
 * and loads or unloads textures so that only what a requirement list names stays in memory. A
 * single instance is created on first access to Instance, and its constructor reads the
 * "BaseRequirements" list, which ProcessRequirements adds to every list it is given.
 * LoadDefinitions must run before ProcessRequirements or AddDefinition can find anything, because
 * both work through the TID and name indexes it fills. ContentRequirement picks a texture either
 * by an ID above zero or by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Content;
using DeRail_2D.Components.Content.Textures;

namespace DeRail_2D.Components.Content
{
    /// <summary>
    /// A single content manager that loads texture definitions and the content required by the game.
    /// </summary>
    public class DeRailContentManager : ContentManager
    {
        private static DeRailContentManager instance;
        public static DeRailContentManager Instance
        {
            get
            {
                // The constructor assigns itself to Instance, so creating the object here is
                // enough to fill the field.
                if( instance == null ) {
                    new DeRailContentManager();
                }
                return instance;
            }
            protected set
            {
                // The setter accepts only the first value and throws on any later assignment,
                // which is what limits construction to one instance.
                if( instance == null ) {
                    instance = value;
                    return;
                }
                throw new Exception( "No more than one DeRailContentManager can exist at one time" );
            }
        }

        /// <summary>
        /// Appended by ProcessRequirements to every list it is given; read once, in the
        /// constructor.
        /// </summary>
        private List<ContentRequirement> BaseRequirements { get; set; }
        private List<DeRailTextureDefinition> TextureDefinitions { get; set; }
        /// <summary>
        /// Only definitions with a TID above zero are indexed here, while the name index holds
        /// every definition.
        /// </summary>
        private Dictionary<int, DeRailTextureDefinition> TextureDefinitionsByTID { get; set; }
        private Dictionary<string, DeRailTextureDefinition> TextureDefinitionsByName { get; set; }

        protected DeRailContentManager()
            : base( DeRailGame.Instance.Services )
        {
            // Registering first means a second construction throws before any file is read.
            Instance = this;
            RootDirectory = "Content\\";
            // Throws if Content/Requirements/BaseRequirements.xml can't be read, because
            // LoadRequirements wraps and rethrows any failure.
            BaseRequirements = LoadRequirements( "BaseRequirements" );
            TextureDefinitions = new List<DeRailTextureDefinition>();
            TextureDefinitionsByTID = new Dictionary<int, DeRailTextureDefinition>();
            TextureDefinitionsByName = new Dictionary<string, DeRailTextureDefinition>();
        }

        /// <summary>
        /// Load the texture definitions and the base texture definitions, and index them by TID and name.
        /// </summary>
        public static void LoadDefinitions()
        {
            XmlSerializer serializer = new XmlSerializer( typeof( List<DeRailTextureDefinition> ) );
            try {
                FileStream stream;
                // The user definition file is optional, and when it is absent only the base
                // definitions are used.
                if( File.Exists( @"Content/TextureDefinitions.xml" ) ) {
                    stream = File.OpenRead( @"Content/TextureDefinitions.xml" );
                    Instance.TextureDefinitions = (List<DeRailTextureDefinition>)serializer.Deserialize( stream );
                    stream.Close();
                }
                else {
                    Instance.TextureDefinitions = new List<DeRailTextureDefinition>();
                }
                stream = File.OpenRead( @"Content/BaseTextureDefinitions.xml" );
                List<DeRailTextureDefinition> baseDefinitions = (List<DeRailTextureDefinition>)serializer.Deserialize( stream );
                stream.Close();
                // A base definition is added only if no loaded definition has the same name, so a
                // user definition replaces the base one of that name. For example, if both files
                // define "Grass", only the user's entry is kept.
                Instance.TextureDefinitions.AddRange( baseDefinitions.FindAll( d => !Instance.TextureDefinitions.Exists( t => t.Name == d.Name ) ) );
            }
            catch( Exception ex ) {
                // Any read or parse failure is rethrown as a plain Exception carrying only the
                // original message.
                throw new Exception( "Could not load definitions: " + ex.Message );
            }

            // The indexes are rebuilt from scratch. Dictionary.Add throws here, outside the try,
            // if two definitions share a name or a TID above zero.
            Instance.TextureDefinitionsByTID.Clear();
            Instance.TextureDefinitionsByName.Clear();
            foreach( DeRailTextureDefinition definition in Instance.TextureDefinitions ) {
                if( definition.TID > 0 ) {
                    Instance.TextureDefinitionsByTID.Add( definition.TID, definition );
                }
                Instance.TextureDefinitionsByName.Add( definition.Name, definition );
            }
        }

        /// <summary>
        /// Save the texture definitions.
        /// </summary>
        public static void SaveDefinitions()
        {
            XmlSerializer serializer = new XmlSerializer( typeof( List<DeRailTextureDefinition> ) );
            try {
                FileStream stream = File.Create( @"Content/TextureDefinitions.xml" );
                // The whole merged list is written, so base definitions merged in by
                // LoadDefinitions are saved into this file too.
                serializer.Serialize( stream, Instance.TextureDefinitions );
                stream.Close();
            }
            catch( Exception ex ) {
                throw new Exception( "Could not save definitions: " + ex.Message );
            }
        }

        /// <summary>
        /// Add a texture definition. Throws if it has no name or already exists.
        /// </summary>
        /// <param name="texdef"></param>
        public static void AddDefinition( DeRailTextureDefinition texdef )
        {
            // All checks run before anything is stored, so a rejected definition leaves the list
            // and both indexes unchanged. A TID of zero or below is never checked for duplicates,
            // since such definitions stay out of the TID index.
            if( texdef.TID > 0 && Instance.TextureDefinitionsByTID.ContainsKey( texdef.TID ) ) {
                throw new Exception( string.Format( "Cannot add DeRailTextureDefinition. Already exists (TID = \"{0}\")", texdef.TID ) );
            }
            if( texdef.Name == "" ) {
                throw new Exception( "Cannot add DeRailTextureDefinition. Name not specified" );
            }
            if( Instance.TextureDefinitionsByName.ContainsKey( texdef.Name ) ) {
                throw new Exception( string.Format( "Cannot add DeRailTextureDefinition. Already exists (Name = \"{0}\")", texdef.Name ) );
            }
            if( Instance.TextureDefinitions.Contains( texdef ) ) {
                throw new Exception( "Cannot add DeRailTextureDefinition. Already exists" );
            }

            // The list and both indexes are updated together, following the same membership rule
            // as LoadDefinitions.
            Instance.TextureDefinitions.Add( texdef );
            if( texdef.TID > 0 ) {
                Instance.TextureDefinitionsByTID.Add( texdef.TID, texdef );
            }
            Instance.TextureDefinitionsByName.Add( texdef.Name, texdef );
        }

        /// <summary>
        /// Load every required texture that isn't loaded yet and unload loaded textures that are no longer required.
        /// </summary>
        /// <param name="requirements"></param>
        public static void ProcessRequirements( List<ContentRequirement> requirements )
        {
            // The base requirements are appended to the caller's own list, so that list grows by
            // them on each call.
            requirements.AddRange( Instance.BaseRequirements );

            // First pass: mark every loaded texture that no requirement names. Because this is
            // decided before anything loads, textures loaded below are never unloaded in the same
            // call.
            List<DeRailTexture> loadedTextures = DeRailTexture.GetLoadedTextures();
            List<int> unneeded = new List<int>();
            bool required;
            foreach( DeRailTexture texture in loadedTextures ) {
                required = false;
                foreach( ContentRequirement requirement in requirements ) {
                    // An ID above zero matches by TID, and otherwise the name must match. For
                    // example, a requirement with ID -1 and Name "Sky" keeps a loaded texture
                    // named "Sky" whatever its TID.
                    if( requirement.Type == ContentRequirementType.Texture && ( requirement.ID > 0 ? requirement.ID == texture.TID : requirement.Name == texture.Name ) ) {
                        required = true;
                        break;
                    }
                }
                if( !required ) {
                    unneeded.Add( texture.TID );
                }
            }

            // Second pass: load each required texture that isn't present yet, through the index
            // that matches how the requirement names it.
            foreach( ContentRequirement requirement in requirements ) {
                switch( requirement.Type ) {
                    case ContentRequirementType.Texture:
                        if( requirement.ID > 0 ) {
                            if( !DeRailTexture.TextureExists( requirement.ID ) ) {
                                if( Instance.TextureDefinitionsByTID.ContainsKey( requirement.ID ) ) {
                                    Instance.TextureDefinitionsByTID[requirement.ID].Load( DeRailGame.Instance );
                                }
                                else {
                                    // A missing definition throws before the unload pass, so no
                                    // texture is unloaded in that call.
                                    throw new Exception( "Could not load required texture. Definition not found." );
                                }
                            }
                        }
                        else if( requirement.Name != "" ) {
                            if( !DeRailTexture.TextureExists( requirement.Name ) ) {
                                if( Instance.TextureDefinitionsByName.ContainsKey( requirement.Name ) ) {
                                    Instance.TextureDefinitionsByName[requirement.Name].Load( DeRailGame.Instance );
                                }
                                else {
                                    throw new Exception( "Could not load required texture. Definition not found." );
                                }
                            }
                        }
                        else {
                            // A texture requirement with an ID of zero or below and an empty name
                            // can't select anything.
                            throw new Exception( "Invalid texture requirement" );
                        }
                        break;
                    case ContentRequirementType.NONE:
                        break;
                }
            }

            // Unloading runs only after every required texture has loaded without error.
            foreach( int tid in unneeded ) {
                DeRailTexture.UnloadTexture( tid );
            }
        }

        /// <summary>
        /// Calls Load on every definition, whether or not any requirement names it, without
        /// checking what is already loaded.
        /// </summary>
        public static void LoadAllTextures()
        {
            foreach( DeRailTextureDefinition definition in Instance.TextureDefinitions ) {
                definition.Load( DeRailGame.Instance );
            }
        }

        public static void LoadAll()
        {
            LoadAllTextures();
        }

        /// <summary>
        /// Save a list of requirements under the given name.
        /// </summary>
        /// <param name="requirements"></param>
        /// <param name="name"></param>
        /// <returns>True on success</returns>
        public static bool SaveRequirements( List<ContentRequirement> requirements, string name )
        {
            // Requirement lists are stored in Content/Requirements, one file per name. Unlike
            // LoadRequirements, any failure returns false instead of throwing.
            string path = @"Content/Requirements/" + name + ".xml";
            try {
                XmlSerializer serializer = new XmlSerializer( typeof( List<ContentRequirement> ) );
                FileStream stream = File.Create( path );
                serializer.Serialize( stream, requirements );
                stream.Close();
                return true;
            }
            catch( Exception ) {
                return false;
            }
        }

        /// <summary>
        /// Load the list of requirements saved under the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static List<ContentRequirement> LoadRequirements( string name )
        {
            // Uses the same path rule as SaveRequirements, so a list saved under a name loads back
            // under that name. Failures are rethrown with the original message.
            string path = @"Content/Requirements/" + name + ".xml";
            List<ContentRequirement> requirements = new List<ContentRequirement>();
            try {
                XmlSerializer serializer = new XmlSerializer( typeof( List<ContentRequirement> ) );
                FileStream stream = File.OpenRead( path );
                requirements = (List<ContentRequirement>)serializer.Deserialize( stream );
                stream.Close();
            }
            catch( Exception ex ) {
                throw new Exception( "Could not load requirements. Exception: " + ex.Message );
            }
            return requirements;
        }

        public override T Load<T>( string assetName )
        {
            // Goes through ReadAsset instead of the base Load, which keeps loaded assets by name,
            // so every call reads the asset again instead of returning one already loaded.
            return ReadAsset<T>( assetName, null );
        }

        public override void Unload()
        {
            // Textures tracked by DeRailTexture are released before the base manager disposes its
            // own assets.
            DeRailTexture.UnloadAll();
            base.Unload();
        }
    }

    /// <summary>
    /// A piece of content that must be loaded, given by type and either name or ID.
    /// </summary>
    public struct ContentRequirement
    {
        /// <summary>
        /// ProcessRequirements acts only on Texture requirements and skips NONE.
        /// </summary>
        public ContentRequirementType Type;
        public string Name;
        /// <summary>
        /// When above zero, the ID takes precedence over Name.
        /// </summary>
        public int ID;

        public ContentRequirement( ContentRequirementType type, string name, int id )
        {
            Type = type;
            Name = name;
            ID = id;
        }

        /// <summary>
        /// ID -1 makes ProcessRequirements select the texture by name.
        /// </summary>
        public ContentRequirement( ContentRequirementType type, string name )
            : this( type, name, -1 )
        {
        }

        /// <summary>
        /// With an empty name the ID must be above zero, or ProcessRequirements throws.
        /// </summary>
        public ContentRequirement( ContentRequirementType type, int id )
            : this( type, "", id )
        {
        }
    }
}
