/*
 * Plays scripted cutscenes loaded from XML. DoLoad reads Content/Cinematics/<Name>.xml into
 * SerializedCinematicObject records and registers one CinematicObject per record. Once per update,
 * each object runs its own semicolon-separated script: moving, switching animation, waiting,
 * toggling visibility, and driving sounds and the GUI. DoActivate publishes the state as
 * CurrentCinematic, which the scripts use as the owner of their sound cues. The Start button or an
 * end command hands control to the highscore table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using DeRail_2D;
using DeRail_2D.Components;
using DeRail_2D.Components.Objects;
using DeRail_2D.Components.GameStates;
using DeRail_2D.Components.Update;
using System.Xml.Serialization;
using System.IO;
using JumpnBounce.GUI_Stuff;
using DeRail_2D.Components.Sound;
using DeRail_2D.Components.GUI;
using JumpnBounce.DrawManagers;
using DeRailInput;



namespace JumpnBounce.GameStates
{
	/// <summary>
	/// XML shape of one cutscene actor. Script holds commands such as goto:200/400/50, separated by
	/// semicolons.
	/// </summary>
	[XmlRootAttribute("CinematicObject")]
	public class SerializedCinematicObject
	{
		public int SpriteID = -1;
		public string Animation = "";
		public Vector2 Position = Vector2.Zero;
        public string Script = "";
	}

	public class CinematicObject : AnimatedObject
	{
        /// <summary>
        /// Holds one script entry per element. currentCommand indexes the entry being run and only
        /// ever moves forward.
        /// </summary>
        public List<string> Commands;
        public bool Visible = true;
        public float Timer;
        public bool TimerEnabled;
        int currentCommand;

        public CinematicObject(SerializedCinematicObject serialized)
            : base(serialized.Position, DeRailGame.Instance.SpriteManager.GetSprite(serialized.SpriteID), serialized.Animation)
        {
            seed = 0;
            Commands = new List<string>();
            Commands.AddRange(serialized.Script.Split(';'));
            Sprite.GetAnimation(Animation).Start();
        }

        public CinematicObject(Vector2 position, Sprites.Sprite sprite, string animation, string script)
            : base(position, sprite, animation)
        {
            seed = 0;
            Commands = new List<string>();
            Commands.AddRange(script.Split(';'));
            Sprite.GetAnimation(Animation).Start();
        }

        /// <summary>
        /// Relies on the current state having managers named SortedDrawManager and
        /// BasicUpdateManager, which the Cinematic constructor adds.
        /// </summary>
        public override void Register(ObjectManager objectmanager)
        {
            base.Register(objectmanager);
            ObjectManager.SubscribeToDraw(this, GameState.Current.GetDrawManager("SortedDrawManager"));
            ObjectManager.SubscribeToUpdate(this, GameState.Current.GetUpdateManager("BasicUpdateManager"));
        }

        public override void UpdateLogic(GameTime gameTime)
        {
            string command = "";

            // Past the last entry, or on an empty entry such as the one a trailing ';' produces,
            // the method returns without advancing, so the script stays parked there.
            if (currentCommand < Commands.Count)
                command = Commands[currentCommand];
            if (command == "") return;
            command = command.Trim();

            //  Figure out the command and parameter(s)
            float deltaT = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if(TimerEnabled) Timer += deltaT;
            //  goto:200/400/50
            String[] detail = command.Split(':');
            command = detail[0];
            String[] values;
            if (detail.Length > 1)
                values = detail[1].Split('/');
            else values = null;
            if (command == "goto")
            {
                Vector2 goal = new Vector2(int.Parse(values[0]), int.Parse(values[1]));
                // Speed is in units per second and is parsed with en-US formatting, so '12.5'
                // reads the same under any machine culture.
                float speed = float.Parse(values[2], new System.Globalization.CultureInfo("en-US").NumberFormat);
                if (Position != goal)
                {
                    Vector2 direction = goal - Position;
                    // Moves at most speed*deltaT per frame; a shorter remainder is applied whole,
                    // landing exactly on the goal. Example: from (0,0) to (100,0) at speed 50 with
                    // 0.5 s frames, it steps 25 per frame and arrives on the fourth. It advances
                    // on the fifth update, once Position equals the goal.
                    if (direction.Length() > speed * deltaT)
                    {
                        direction.Normalize();
                        direction *= speed * deltaT;
                        
                    }
                    Position += direction;
                }
                else
                    currentCommand++;
            }
            else if (command == "animation")
            {
                Animation = values[0];
                Sprite.GetAnimation(Animation).Start();
                currentCommand++;
            }
            else if (command == "wait")
            {
                // On the first frame of a wait the timer is reset, and nothing has been added yet,
                // because the timer only runs while enabled. wait:1.5 completes on the first
                // update where Timer is at least 1.5. It then clears TimerEnabled so the next wait
                // starts fresh.
                if (!TimerEnabled)
                {
                    TimerEnabled = true;
                    Timer = 0;
                }
                float time = float.Parse(values[0], new System.Globalization.CultureInfo("en-US").NumberFormat);
                if (Timer >= time)
                {
                    TimerEnabled = false;
                    currentCommand++;
                }
            }
            else if (command == "playcue")
            {
                SoundManager.PlayCue(values[0], Cinematic.CurrentCinematic);
                currentCommand++;
            }
            else if (command == "stopcue")
            {
                SoundManager.StopCue(values[0], Cinematic.CurrentCinematic, Microsoft.Xna.Framework.Audio.AudioStopOptions.AsAuthored, false);
                currentCommand++;
            }
            else if (command == "stopallcues")
            {
                SoundManager.StopMine(Cinematic.CurrentCinematic, Microsoft.Xna.Framework.Audio.AudioStopOptions.AsAuthored);
                currentCommand++;
            }
            else if (command == "visible")
            {
                // Only the exact text 'true' shows the actor; any other value hides it.
                if (values[0] == "true")
                    Visible = true;
                else
                    Visible = false;
                currentCommand++;
            }
            else if (command == "gui")
            {
                GUI.ActivateGUI(values[0]);
                currentCommand++;
            }
            else if (command == "end")
            {
                // Stops every cue owned by the current cinematic before opening the highscore
                // table. Unlike the Start-button skip, it leaves the current state set.
                SoundManager.StopMine(Cinematic.CurrentCinematic, Microsoft.Xna.Framework.Audio.AudioStopOptions.AsAuthored);
                GUIFactory.StartHighscoreTable(this);
                currentCommand++;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            //  Only draw while visible
            if (Visible)
                base.Draw(gameTime);
        }
	}

    public class Cinematic : DeRail_2D.Components.GameStates.GameState
    {
        public static Cinematic CurrentCinematic;
        static RenderTarget2D RenderTarget;
        static Texture2D Texture;

        List<SerializedCinematicObject> SerializedObjects;

        public Cinematic(string name)
            : base(DeRailGame.Instance, name, false)
        {
            AddDrawManager(new SortedDrawManager(Game));
            AddUpdateManager(new BasicUpdateManager(Game));
        }

        protected override void DoLoad()
        {
            ObjectManager.ObjectTree = new OctTree(new Vector4(0, 1280, 720, 0));

            // The stream is opened outside the try, so a missing file surfaces as the unwrapped
            // I/O exception. Deserialization errors are rethrown with the cinematic's name, and
            // the finally block closes the stream either way.
            FileStream serializestream = File.OpenRead("Content/Cinematics/" + Name + ".xml");
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<SerializedCinematicObject>),
                                new Type[] {typeof(SerializedCinematicObject)});
                SerializedObjects = (List<SerializedCinematicObject>)serializer.Deserialize(serializestream);
            }
            catch (Exception e)
            {
                throw new Exception("Could not load the cinematic " + Name + ": " + e.Message, e);
            }
            finally
            {
                serializestream.Close();
            }

            foreach (SerializedCinematicObject so in SerializedObjects)
                ObjectManager.RegisterObject(new CinematicObject(so));

            base.DoLoad();
        }

        protected override void PostUpdateLogic(GameTime gameTime)
        {
            // Start skips the cutscene: its cues are stopped, the current state is cleared and the
            // highscore table opens.
            if (InputHelper.Instance.IsButtonPressed(Buttons.Start))
            {
                SoundManager.StopMine(this, Microsoft.Xna.Framework.Audio.AudioStopOptions.AsAuthored);
                GameState.Current = null;
                GUIFactory.StartHighscoreTable(this);
            }
            base.PostUpdateLogic(gameTime);
        }

        protected override void DoActivate()
        {
            Game.ViewPort.Position = Vector2.Zero;
            CurrentCinematic = this;
            base.DoActivate();
        }

        protected override void PreDrawLogic(GameTime gameTime)
        {
            // When a render target is set, the whole cinematic is drawn into it, and PostDrawLogic
            // copies the result to the back buffer.
            if (RenderTarget != null)
                GraphicsDevice.SetRenderTarget(RenderTarget);
            
            base.PreDrawLogic(gameTime);
        }

        protected override void PostDrawLogic(GameTime gameTime)
        {
            if (RenderTarget != null)
            {
                GraphicsDevice.SetRenderTarget(null);
                Texture = RenderTarget;
                GraphicsDevice.Clear(Color.Black);
                SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                // Stretches the offscreen image onto the safe area when DownScale is on, and
                // otherwise onto the viewport's view rectangle.
                SpriteBatch.Draw(Texture, JumpnBounce.DownScale ? Game.SafeArea1280p : Game.ViewPort.View, Color.White);
                SpriteBatch.End();
            }

            base.PostDrawLogic(gameTime);
        }
    }
}
