using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DeRail_2D.Components.GUI.Controls;
using System.Xml.Serialization;
using DeRail_2D.Components.Sound;
using DeRailInput;

namespace DeRail_2D.Components.GUI
{

    /// <summary>
    /// This class allows for creation of graphical user interfaces
    /// </summary>
    public class GUI
    {
        /// <summary>
        /// Registries shared by every GUI. Names are unique across all of them, and UsedTypes
        /// collects the types needed to serialize them.
        /// </summary>
        private static Dictionary<string, GUI> GUIsByName = new Dictionary<string, GUI>();
        private static List<GUI> GUIs = new List<GUI>();
        private static List<Type> UsedTypes = new List<Type>();

        [XmlIgnore]
        public static GUI Current = null;
        
        private SpriteBatch SpriteBatch;
        private GraphicsDevice GraphicsDevice;

        [XmlIgnore]
        public bool Initialized;

        [XmlAttribute]
        public string Name = "";

        public List<GUIControl> Controls = new List<GUIControl>();
        private Dictionary<string, GUIControl> ControlsByName = new Dictionary<string, GUIControl>();

        private List<GUIControl> FocusList = new List<GUIControl>();

        /// <summary>
        /// Index into FocusList. It can point past the end after controls leave the list, and then
        /// InFocus is null.
        /// </summary>
        private int FocusIndex;
        [XmlIgnore]
        public bool CanChangeFocus = true;
        /// <summary>
        /// Get the control that has focus. May return null.
        /// </summary>
        [XmlIgnore]
        public GUIControl InFocus
        {
            get
            {
                if( FocusList.Count > FocusIndex ) {
                    return FocusList[FocusIndex];
                }
                else {
                    return null;
                }
            }
        }
        [XmlAttribute("InFocus")]
        public string InFocusName = "";

        public Color BackgroundColor = Color.Transparent;

        [XmlIgnore]
        public GUIGUIDelegate OnActivate;
        /// <summary>
        /// The handler is stored by its registered name. A handler not registered with
        /// GUIDelegateManager is written as an empty string, and an unknown name reads back as
        /// null.
        /// </summary>
        [XmlAttribute("OnActivate")]
        public string OnActivateString
        {
            get
            {
                if( OnActivate != null ) {
                    return GUIDelegateManager.GUIGetName( OnActivate );
                }
                return "";
            }
            set
            {
                OnActivate = GUIDelegateManager.GUIGet( value );
            }
        }

        [XmlAttribute]
        public string ToggleFocusCue = "";

        /// <summary>
        /// Get the list of types this class requires to deserialize itself
        /// </summary>
        /// <returns></returns>
        public static List<Type> GetTypes()
        {
            return UsedTypes;
        }

        /// <summary>
        /// Get the list of GUI objects stored in this class.
        /// </summary>
        /// <returns></returns>
        public static List<GUI> GetGUIs()
        {
            return GUIs;
        }
        
        /// <summary>
        /// Activate the GUI of the given name. The GUI must have been loaded or created already.
        /// </summary>
        /// <param name="GUIName"></param>
        public static void ActivateGUI( string GUIName )
        {
            // An unknown name is ignored and Current is left as it was.
            if (GUIsByName.ContainsKey(GUIName))
            {
                Current = GUIsByName[GUIName];
                InputHelper.Instance.Refresh();
                // Focus is restored from the saved name before OnActivate runs, so the handler
                // sees the restored focus.
                if( !string.IsNullOrEmpty( Current.InFocusName ) ) {
                    Current.SetFocus( Current.InFocusName );
                }
                if( Current.OnActivate != null ) {
                    Current.OnActivate( Current );
                }
            }
        }

        /// <summary>
        /// Return true if the given GUI exists.
        /// </summary>
        /// <param name="GUIName"></param>
        /// <returns></returns>
        public static bool GUIExists( string GUIName )
        {
            return GUIsByName.ContainsKey( GUIName );
        }

        /// <summary>
        /// Add the given GUI to the list of GUIs stored by this class.
        /// </summary>
        /// <param name="gui"></param>
        public static bool AddGUI( GUI gui )
        {
            // The first GUI registered under a name wins; later ones are rejected.
            if( GUIExists( gui.Name ) ) {
                return false;
            }
            else {
                GUIsByName.Add( gui.Name, gui );
                GUIs.Add( gui );
                if( !UsedTypes.Contains( gui.GetType() ) ) {
                    UsedTypes.Add( gui.GetType() );
                }
                return true;
            }
        }


        /// <summary>
        /// Add the given GUI to the GUIs stored by this class and set it as the current GUI.
        /// </summary>
        /// <param name="gui"></param>
        public static void ActivateGUI( GUI gui )
        {
            // If another GUI already holds this name, AddGUI fails and that other GUI is the one
            // activated.
            AddGUI( gui );
            ActivateGUI( gui.Name );
        }

        /// <summary>
        /// Remove the given GUI from the list of active GUIs. The GUI must have been loaded or created already.
        /// </summary>
        /// <param name="GUIName"></param>
        public static void DeactivateGUI( string GUIName )
        {
            if (GUIExists(GUIName) && Current == GUIsByName[GUIName] )
            {
                Current = null;
            }
        }

        /// <summary>
        /// Remove the given GUI from the list of active GUIs.
        /// </summary>
        /// <param name="gui"></param>
        public static void DeactivateGUI( GUI gui )
        {
            if( Current == gui ) {
                Current = null;
            }
        }

        /// <summary>
        /// Deactivate the current GUI. 
        /// </summary>
        public static void DeactivateCurrent()
        {
            Current = null;
        }

        /// <summary>
        /// Instanciates the basic parts of this GUI: sprite batch and graphics device
        /// </summary>
        public GUI() 
        {
            // Requires DeRailGame.Instance to be set up. The XML serializer also calls this
            // constructor when it reads GUIs.
            SpriteBatch = DeRailGame.Instance.SpriteBatch;
            GraphicsDevice = DeRailGame.Instance.GraphicsDevice;
        }
        
        /// <summary>
        /// Creates a GUI with the given name
        /// </summary>
        /// <param name="name"></param>
        public GUI( string name ) :this()
        {
            Name = name;
        }


        /// <summary>
        /// Get controls from this GUI and prepare them for drawing
        /// </summary>
        public virtual void Initialize() 
        {
            // Can be called again because each step skips work already done. When two controls
            // share a name, only the first is reachable by name.
            foreach (GUIControl c in Controls)
            {
                if( c.GUI != this ) {
                    c.GUI = this;
                }
                if( !ControlsByName.ContainsKey( c.Name ) ) {
                    ControlsByName.Add( c.Name, c );
                }
                if( c.CanHaveFocus && !FocusList.Contains( c ) && c.Visible ) {
                    FocusList.Add( c );
                }
            }

            //Initialize based on a local list to allow other classes to dynamically add controls
            List<GUIControl> listCopy = new List<GUIControl>();
            listCopy.AddRange( Controls );
            foreach( GUIControl c in listCopy ) {
                c.Initialize();
            }

            // Sort uses the controls' own ordering, which sets the order focus moves through.
            FocusList.Sort();
            // The saved focus name is applied only if it names a control in the focus list;
            // otherwise FocusIndex is left unchanged.
            if( !string.IsNullOrEmpty( InFocusName ) && ControlsByName.ContainsKey( InFocusName )
                && FocusList.Contains( ControlsByName[InFocusName] ) ) {
                FocusIndex = FocusList.IndexOf( ControlsByName[InFocusName] );
            }
            Initialized = true;
        }

        /// <summary>
        /// Add a GUIControl to the list of active controls for this gui. Useful for dynamically creating controls.
        /// </summary>
        /// <param name="control"></param>
        /// <returns>True on success</returns>
        public bool AddControl( GUIControl control ) 
        {
            //Make sure another control doesn't have the same name
            if (ControlsByName.ContainsKey(control.Name))
            {
                return false;
            }

            //Setup the new control, since it won't have had all these steps done yet
            control.GUI = this;
            Controls.Add( control );
            ControlsByName.Add( control.Name, control );
            if( control.CanHaveFocus && control.Visible ) {
                FocusList.Add( control );
                FocusList.Sort();
            }
						// Registers the control's type so the serializer can write it.
						if( !UsedTypes.Contains( control.GetType() ) ) {
							UsedTypes.Add( control.GetType() );
						}

            //We don't need to alert other controls, since it has no name data to be refered to before this call

            if( Initialized ) {
								control.Initialize();
            }
            return true;
        }

        /// <summary>
        /// Remove the given control from the fui. Useful for dynamically deleting controls.
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public bool RemoveControl( GUIControl control )
        {
            //Make sure this control exists
            if (!ControlsByName.ContainsKey(control.Name))
            {
                return false;
            }

            // FocusIndex is not adjusted. Focus lands on whichever control now sits at that index,
            // or on nothing if the index is past the end.
            Controls.Remove( control );
            ControlsByName.Remove( control.Name );
            if( control.CanHaveFocus && FocusList.Contains( control ) ) {
                FocusList.Remove( control );
                FocusList.Sort();
            }
            return true;
        }

        /// <summary>
        /// Remove the control of the given name from the GUI. Useful for dynamically deleting controls. Returns false on failure
        /// </summary>
        /// <param name="controlname"></param>
        /// <returns></returns>
        public bool RemoveControl( string controlname )
        {
            //Ensure the control exists, and get it if it does
            if (!ControlsByName.ContainsKey(controlname))
            {
                return false;
            }
            GUIControl control = ControlsByName[controlname];

            return RemoveControl(control);
        }

        /// <summary>
        /// Get a specific control by name. May return null.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public GUIControl GetControl( string name )
        {
            if( ControlsByName.ContainsKey( name ) ) {
                return ControlsByName[name];
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// Attempts to initialize, updates controls, and then updates contents
        /// </summary>
        /// <param name="gameTime"></param>
        public virtual void Update( GameTime gameTime )
        {
			// While the system guide overlay is shown, the GUI neither initializes nor updates its
			// controls.
			if (Guide.IsVisible)
			{
				return;
			}

            if( !Initialized ) {
                Initialize();
            }

            //First change focus if needed, as it's the first on to effect the rest
            if( CanChangeFocus ) {
                // Up or Left steps back and Down or Right steps forward, both wrapping: with three
                // controls, Up at index 0 goes to 2 and Down at 2 goes to 0.
                if (InputHelper.Instance.IsUpPressed() ||
										InputHelper.Instance.IsLeftPressed()) 
                {
                    //move to the previous control
                    if( FocusIndex > 0 ) {
                        FocusIndex--;
                    }
                    else {
                        // With an empty focus list the index stays 0 and InFocus is null.
                        FocusIndex = FocusList.Count > 0 ? FocusList.Count - 1 : 0;
                    }
                    if( InFocus != null ) {
                        InFocusName = InFocus.Name;
                    }

                    if( !string.IsNullOrEmpty( ToggleFocusCue ) ) {
                        SoundManager.PlayCue( ToggleFocusCue, this, false );
                    }
                }
                else if (InputHelper.Instance.IsDownPressed()
										|| InputHelper.Instance.IsRightPressed())
                {
                    //move to the next control
                    if( FocusIndex < FocusList.Count - 1 ) {
                        FocusIndex++;
                    }
                    else {
                        FocusIndex = 0;
                    }
                    if( InFocus != null ) {
                        InFocusName = InFocus.Name;
                    }

                    if( !string.IsNullOrEmpty( ToggleFocusCue ) ) {
                        SoundManager.PlayCue( ToggleFocusCue, this, false );
                    }
                }
            }
            // Controls can change visibility or focusability at any time, so the focus list is
            // resynced every frame.
            bool focusListDirty = false;
            foreach( GUIControl c in Controls ) {
                if( c.CanHaveFocus && c.Visible ) {
                    if( !FocusList.Contains( c ) ) {
                        FocusList.Add( c );
                        focusListDirty = true;
                    }
                }
                else {
                    if( FocusList.Contains( c ) ) {
                        FocusList.Remove( c );
                        focusListDirty = true;
                    }
                }
                // If the focused control has just become ineligible, focus jumps to the first
                // control in the list, or clears when the list is empty.
                if( InFocus == c ) {
                    if( !c.CanHaveFocus || !c.Visible ) {
                        if( FocusList.Count > 0 ) {
                            SetFocus( FocusList[0] );
                        }
                        else {
                            FocusIndex = 0;
                            InFocusName = "";
                        }
                    }
                }

                c.Update( gameTime );
            }

            // Sorting shifts indexes, so focus is looked up again by name to stay on the same
            // control.
            if( focusListDirty ) {
                FocusList.Sort();
                SetFocus( InFocusName );
            }
        }

        /// <summary>
        /// Sets a given control as being in focus.
        /// </summary>
        /// <param name="control"></param>
        public void SetFocus( GUIControl control )
        {
            // An eligible control missing from the list is added first. An ineligible control that
            // is not listed leaves focus unchanged.
            if( control.CanHaveFocus && control.Visible && !FocusList.Contains( control ) ) {
                FocusList.Add( control );
                FocusList.Sort();
            }
            if( FocusList.Contains( control ) ) {
                FocusIndex = FocusList.IndexOf( control );
                InFocusName = control.Name;
            }
        }

        /// <summary>
        /// Sets a control with the given name as being in focus. The control must exist and able to have focus.
        /// </summary>
        /// <param name="name"></param>
        public void SetFocus( string name )
        {
            if( !ControlsByName.ContainsKey( name ) ) {
                return;
            }
            SetFocus( ControlsByName[name] );
        }

        /// <summary>
        /// Draws the background and then each control in the GUI
        /// </summary>
        /// <param name="gameTime"></param>
        public virtual void Draw( GameTime gameTime )
        {
            // Transparent means the screen behind the GUI is not cleared.
            if( BackgroundColor != Color.Transparent ) {
                GraphicsDevice.Clear( BackgroundColor );
            }

            // Deferred mode draws in call order, so controls later in Controls appear on top.
            // Colors are treated as non-premultiplied alpha.
            SpriteBatch.Begin( SpriteSortMode.Deferred, BlendState.NonPremultiplied );

            //Draw controls from bottom to top
            foreach (GUIControl c in Controls)
            {
                c.Draw();
            }

            SpriteBatch.End();
        }
    }
}
