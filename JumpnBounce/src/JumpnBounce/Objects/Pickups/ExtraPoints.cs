/*
 * A pickup worth a set number of points. Collecting it adds that value to the current run's extras
 * score, spawns a particle burst and restarts the pickup sound.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DeRail_2D;
using DeRail_2D.Components;
using Sprites;
using DeRail_2D.Components.Update;
using DeRail_2D.Components.Draw;
using DeRail_2D.Components.Physics;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.Sound;
using DeRail_2D.Components.GameStates;
using JumpnBounce.SaveGame;
using JumpnBounce.ParticleSystems;
using JumpnBounce.Interfaces;
namespace JumpnBounce.Objects.Pickups
{
	public class ExtraPoints: Pickup
	{
        private int Value = 100;

		public ExtraPoints(Vector2 position, int value, Sprite sprite)
			: base(position, sprite, "Idle")
        {
            Value = value;
		}

        public override void OnPickup()
        {
            PuzzleRun.Current.CurrentExtrasScore += Value;
            // The particle system is looked up by the point value itself, and GetSystem returns
            // null when no system was created with that id. The (16,16) offset is the centre of
            // the 32x32 pickup bounds.
            PickupPS.GetSystem(Value).Spawn(Position + new Vector2(16, 16));
            SoundManager.StopCue("PickUp_1", this, Microsoft.Xna.Framework.Audio.AudioStopOptions.AsAuthored, false);
            SoundManager.PlayCue("PickUp_1", this);
            base.OnPickup();
        }
	}
}
