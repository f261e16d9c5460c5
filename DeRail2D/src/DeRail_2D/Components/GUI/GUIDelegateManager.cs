/*
 * Keeps two global, two-way registries between names and delegates: one for GUIDelegate and one
 * for GUIGUIDelegate, each a name-to-delegate dictionary paired with a reverse delegate-to-name
 * dictionary. Entries are only ever added, never removed, and live in static fields shared by the
 * whole program.
 */
using System.Collections.Generic;

namespace DeRail_2D.Components.GUI
{
    public class GUIDelegateManager
    {
        #region Variables
        static Dictionary<string, GUIDelegate> Delegates = new Dictionary<string, GUIDelegate>();
        static Dictionary<GUIDelegate, string> Keys = new Dictionary<GUIDelegate, string>();
        static Dictionary<string, GUIGUIDelegate> GUIDelegates = new Dictionary<string, GUIGUIDelegate>();
        static Dictionary<GUIGUIDelegate, string> GUIKeys = new Dictionary<GUIGUIDelegate, string>();
        #endregion
        #region Functions
        public static bool Add(string name, GUIDelegate guidelegate)
        {
            if (guidelegate == null) return false;
            // A repeated name is refused rather than overwritten; the first registration wins.
            if (Delegates.ContainsKey(name)) return false;
            Delegates.Add(name, guidelegate);
            // TryAdd keeps the first name when one delegate is registered under several names, so
            // GetName returns that first name; delegates with the same target and method count as
            // the same key.
            Keys.TryAdd(guidelegate, name);
            return true;
        }

        public static GUIDelegate Get(string name)
        {
            // Null or empty names yield null without a dictionary lookup.
            if (string.IsNullOrEmpty(name))
                return null;
            if (Delegates.ContainsKey(name))
                return Delegates[name];
            return null;
        }

        public static string GetName(GUIDelegate guidelegate)
        {
            if (guidelegate == null)
                return "";
            if (Keys.ContainsKey(guidelegate))
                return Keys[guidelegate];
            return "";
        }

        public static bool GUIAdd(string name, GUIGUIDelegate guidelegate)
        {
            if (guidelegate == null) return false;
            if (GUIDelegates.ContainsKey(name)) return false;
            GUIDelegates.Add(name, guidelegate);
            GUIKeys.TryAdd(guidelegate, name);
            return true;
        }

        public static GUIGUIDelegate GUIGet(string name)
        {
            if (GUIDelegates.ContainsKey(name))
                return GUIDelegates[name];
            return null;
        }

        public static string GUIGetName(GUIGUIDelegate guidelegate)
        {
            if (guidelegate == null)
                return "";
            if (GUIKeys.ContainsKey(guidelegate))
                return GUIKeys[guidelegate];
            return "";
        }
        #endregion
  
    }
}
