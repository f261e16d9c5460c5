/*
 * Saves and loads the set of GUIs as one XML file, Content/GUI.xml, through a GUILibrary object.
 * XmlSerializer must know every concrete GUI and control type when it is built, so SupportedTypes
 * collects them. SetupDefaultTypes adds the built-in types and AddSupportedTypes adds any others.
 * Errors in either direction are written to the console, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using DeRail_2D.Components.GUI;
using DeRail_2D.Components.GUI.Controls;
using DeRail_2D.Components;

namespace DeRail_2D.Components.GUI
{
    public class Serializer
    {
        protected static List<Type> SupportedTypes = new List<Type>();

        public static void SaveGUILibrary()
        {
            // Takes in the GUI and control types registered by GUI so far, so the derived types in
            // use can be written.
            AddSupportedTypes( GUI.GetTypes() );
            XmlSerializer serializer = new XmlSerializer( typeof( GUILibrary ), SupportedTypes.ToArray() );
            FileStream stream = null;
          
            GUILibrary data = new GUILibrary();

            try
            {
                stream = File.Create( @"Content/GUI.xml" );
                serializer.Serialize( stream, data );
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                if( stream != null ) {
                    stream.Close();
                }
            }
        }

        public static void LoadGUILibrary()
        {
            // Only types registered before this call can be read, so a file holding any other
            // control type fails to load.
            XmlSerializer serializer = new XmlSerializer( typeof( GUILibrary ), SupportedTypes.ToArray() );
            FileStream stream = null;

            GUILibrary data = null;
         
            try
            {
                stream = File.OpenRead( @"Content/GUI.xml" );
                data = serializer.Deserialize( stream ) as GUILibrary;
                // A failed read, or a result that isn't a GUILibrary, ends up in the catch before
                // Instanciate runs, so no GUI is created.
                data.Instanciate();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                if( stream != null ) {
                    stream.Close();
                }
            }
        }

        public static void AddSupportedTypes( Type type )
        {
            if( !SupportedTypes.Contains( type ) ) {
                SupportedTypes.Add( type );
            }
        }

        public static void AddSupportedTypes( List<Type> types )
        {
            foreach( Type t in types ) { 
                if( !SupportedTypes.Contains( t ) ) {
                    SupportedTypes.Add( t );
                }
            }
        }

        /// <summary>
        /// Registers the built-in GUI and control types and must run before LoadGUILibrary reads a
        /// file that uses them.
        /// </summary>
        public static void SetupDefaultTypes()
        {
            SupportedTypes.Add( typeof( GUI ) );
            SupportedTypes.Add( typeof( GUIControl ) );
            SupportedTypes.Add( typeof( GUIButton ) );
            SupportedTypes.Add( typeof( GUITexture ) );
            SupportedTypes.Add( typeof( GUILabel ) );

            SupportedTypes.Add( typeof( GUIBox ) );
        }
    }
}
