/*
 * Runs a pickup that adds one extra life and the configured ExtraBall_Points to the current
 * PuzzleRun's extras score. On collection it also spawns a burst from particle system 1 of
 * PickupPS and restarts the "PickUp_2" sound cue.
 */
namespace JumpnBounce.Objects.Pickups
{
    using DeRail_2D.Components.GameStates;
    using DeRail_2D.Components.Objects;
    using DeRail_2D.Components.Sound;
    using global::JumpnBounce.ParticleSystems;
    using global::JumpnBounce.SaveGame;
    using global::JumpnBounce.Statics;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Sprites;

    public class ExtraBall : Pickup
    {
        #region Constructors (1) 

        public ExtraBall(Vector2 position, Sprite sprite)
            : base (position, sprite, "Idle")
        {
        }

        #endregion Constructors 

        #region Overridden Methods (1) 

        public override void OnPickup()
        {
            PuzzleRun.Current.CurrentExtraLife++;
            PuzzleRun.Current.CurrentExtrasScore += GlobalSettings.Instance.ExtraBall_Points;
            PickupPS.GetSystem(1).Spawn(Position + new Vector2(16, 16));
            // Stopping the cue immediately before playing it makes quick repeated pickups restart
            // the sound instead of layering copies.
            SoundManager.StopCue("PickUp_2", this, AudioStopOptions.Immediate, false);
            SoundManager.PlayCue("PickUp_2", this, false);
            base.OnPickup();
        }

        #endregion Overridden Methods 
    }
}
