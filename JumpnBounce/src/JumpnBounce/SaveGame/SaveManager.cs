/*
 * Coordinates storage work through Update, which must be called repeatedly. While no device is
 * known, Update starts the Guide storage selector asynchronously, polls it until it completes, and
 * opens the game's container. Once a device exists, Update loads the saves if none is current.
 * Otherwise it saves once when ShouldSave is set. Load reads the high scores and the save game, or
 * creates new ones, and then hands the values to GlobalSettings. Save writes both files, then
 * either exits the game or shows the "SD_NotFound" GUI.
 */
namespace JumpnBounce.SaveGame
{
    using System;
    using System.IO;
    using DeRail_2D;
    using DeRail_2D.Components.GUI;
    using global::JumpnBounce.Statics;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Storage;

    public class SaveManager
    {
        #region Fields (7) 

        /// <summary>
        /// Set by the constructor to the most recently created manager.
        /// </summary>
        public static SaveManager Instance;
        /// <summary>
        /// Also set by SaveGame's constructor, so it becomes non-null when a save is loaded or
        /// created.
        /// </summary>
        public static SaveGame CurrentSave;
        public static HighScoreSave CurrentHighScores;
        public StorageContainer StorageContainer;
        public StorageDevice StorageDevice;
        /// <summary>
        /// The pending selector operation; null means none has been started.
        /// </summary>
        private IAsyncResult StorageSelection;
        /// <summary>
        /// Set by ResetAndSave and cleared by Update just before Save runs, so each request saves
        /// at most once.
        /// </summary>
        bool ShouldSave;

        #endregion Fields 

        #region Constructors (1) 

        public SaveManager()
        {
            Instance = this;
        }

        #endregion Constructors 

        #region Methods (5) 

        public void Reset()
        {
            // The old container stays open; Update disposes it when a new device's container is
            // opened.
            StorageDevice = null;
            StorageSelection = null;
        }

        public void ResetAndSave()
        {
            Reset();
            // Because StorageDevice is now null, the next Updates run device selection again. Once
            // selection finishes, and after a Load if CurrentSave is still null, a later Update
            // calls Save.
            ShouldSave = true;
        }

        public void Update(GameTime gameTime)
        {
            if (StorageDevice == null)
            {
                try
                {
                    if (StorageSelection == null)
                    {
                        // The selector starts only when no Guide screen is visible; otherwise
                        // Update tries again next frame.
                        if (Guide.IsVisible == false)
                        {
                            StorageSelection = Guide.BeginShowStorageDeviceSelector(null, null);
                        }
                    }
                    else if (StorageSelection != null && StorageSelection.IsCompleted)
                    {
                        // Runs only after IsCompleted, so ending the operation doesn't block the
                        // game loop.
                        StorageDevice = Guide.EndShowStorageDeviceSelector(StorageSelection);

                        if (StorageDevice != null)
                        {
                            if (StorageContainer != null)
                            {
                                // The previous container is disposed before a new one replaces it.
                                StorageContainer.Dispose();
                            }                            
                            StorageContainer = StorageDevice.OpenContainer("Example Games\\Jump n Bounce");
                        }
                        else
                        {
                            // A null device, for example when no device was chosen, clears the
                            // selection so the next Update opens the selector again.
                            StorageSelection = null;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any storage error clears all three fields, so the next Update starts
                    // selection from scratch.
                    StorageContainer = null;
                    StorageDevice = null;
                    StorageSelection = null;
                }
            }
            else if (CurrentSave == null)
            {
                Load();
            }
            else if (this.ShouldSave)
            {
                // The flag is cleared before saving, so a failed save isn't retried every frame.
                ShouldSave = false;
                Save();
            }            
        }

        public void Load()
        {
            if (StorageDevice != null && StorageContainer != null)
            {
                // File.Exists is checked first, so Load runs only on an existing file. A missing
                // file or a failed load falls through to creating a new instance.
                if (!File.Exists(Path.Combine(StorageContainer.Path, "HighScores.sav")) ||
                    !HighScoreSave.Load(Path.Combine(StorageContainer.Path, "HighScores.sav")))
                {
                    // The new instance isn't stored here; only its construction is relied on.
                    new HighScoreSave();
                }

                if (!File.Exists(Path.Combine(StorageContainer.Path, "SaveGame.sav")) ||
                    !SaveGame.Load(Path.Combine(StorageContainer.Path, "SaveGame.sav")))
                {
                    // SaveGame's constructor sets itself as SaveGame.Current and
                    // SaveManager.CurrentSave, which stops Update from calling Load again.
                    new SaveGame();
                }
                // Runs after both saves are in place, whether they were loaded or newly created.
                GlobalSettings.Instance.GetFromSave();
            }
            else
            {
                // Without a container, clearing the selection and device makes the next Update ask
                // for a device again.
                StorageSelection = null;
                StorageDevice = null;
            }
        }

        public void Save()
        {
            bool saveFailed = false;

            // Both files are written only when a container is open and its device is still
            // connected.
            if (StorageContainer != null && StorageContainer.StorageDevice.IsConnected)
            {
                if (!SaveGame.SaveCurrent(Path.Combine(StorageContainer.Path, "SaveGame.sav")))
                {
                    saveFailed = true;
                }
                // The high scores are attempted even if the save game failed, and either failure
                // marks the whole save as failed.
                if (!HighScoreSave.SaveCurrent(Path.Combine(StorageContainer.Path, "HighScores.sav")))
                {
                    saveFailed = true;
                }
            }
            else
            {
                saveFailed = true;
            }

            if (saveFailed)
            {
                // On failure the game keeps running with this GUI shown, and a successful save of
                // both files exits the game.
                GUI.ActivateGUI("SD_NotFound");
            }
            else
            {
                DeRailGame.Instance.Exit();
            }
        }

        #endregion Methods 
    }
}
