/*
 * Snapshots the GUIs that GUI currently knows and the name of the current one, and restores them
 * later. Instanciate adds every stored GUI back and initializes them only after all are added. It
 * then activates the saved name, which stays empty if no GUI was current at construction.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics ;

using DeRail_2D.Components;
using DeRail_2D.Components.GUI.Controls;

namespace DeRail_2D.Components.GUI
{
    public delegate void GUIGUIDelegate(GUI gui);
    public delegate void GUIDelegate(GUIControl control);

    public class GUILibrary
    {
        public List<GUI> GUIs = new List<GUI>();
        public string Active = "";

        public GUILibrary()
        {
            GUIs.AddRange(GUI.GetGUIs());
            if (GUI.Current != null)
            {
                Active = GUI.Current.Name;
            }
        }

        public void Instanciate()
        {
            foreach(GUI gui in GUIs)
            {
                GUI.AddGUI(gui);
            }
            foreach(GUI gui in GUIs)
            {
                gui.Initialize();
            }
            GUI.ActivateGUI(Active);
        }
    }
}
