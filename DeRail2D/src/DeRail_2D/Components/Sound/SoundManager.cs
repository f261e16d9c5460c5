/*
 * Wraps an XACT audio engine, sound bank and wave bank behind static methods that forward to the
 * last constructed instance. Each cue it starts is tracked in three indexes: a flat list, lists
 * keyed by cue name, and lists keyed by owner object. Until an instance exists, the static calls
 * return false or do nothing. Update runs once per frame as a game component. It pumps the engine,
 * restarts stopped looped cues, and disposes and unregisters stopped one-shot cues. Stopping
 * clears Looped, so the next Update removes the sound instead of restarting it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;

namespace DeRail_2D.Components.Sound {
	public class SoundManager : GameComponent {
		/// <summary>
		/// Set by the constructor; every public static method goes through it.
		/// </summary>
		static SoundManager Instance;

		private AudioEngine AudioEngine;
		private WaveBank WaveBank;
		private SoundBank SoundBank;
		/// <summary>
		/// Scratch fields reused by pPlayCue for the cue and record being created.
		/// </summary>
		private Cue TempCue;
		private DeRailSound TempSound;
		private List<DeRailSound> Playing = new List<DeRailSound>();
		private Dictionary<string, List<DeRailSound>> PlayingByName = new Dictionary<string, List<DeRailSound>>();//Also serves as master registry for the different types of cues
		/// <summary>
		/// Owner keys use the objects' own equality; an entry is deleted once its list is empty.
		/// </summary>
		private Dictionary<Object, List<DeRailSound>> PlayingByOwner = new Dictionary<object, List<DeRailSound>>();
		/// <summary>
		/// Filled during the scan and emptied afterwards, so Playing is not changed while it is
		/// being iterated.
		/// </summary>
		private List<DeRailSound> RemoveQueue = new List<DeRailSound>();

		public SoundManager(Game game, string audioengine, string soundbank, string wavebank)
			:base(game) {
			// The sound and wave banks both take this engine, so it must be created first; files
			// are read as Content\Sound\<name>.xgs, .xsb and .xwb.
			AudioEngine = new AudioEngine("Content\\Sound\\" + audioengine + ".xgs");
			SoundBank = new SoundBank(AudioEngine, "Content\\Sound\\" + soundbank + ".xsb");
			WaveBank = new WaveBank(AudioEngine, "Content\\Sound\\" + wavebank + ".xwb");
			Instance = this;

			// Registering with the game is what makes Update run every frame.
			game.Components.Add(this);
		}

		public override void Update(GameTime gameTime) {
			AudioEngine.Update();
			//Check for finished cues
			if (Playing.Count > 0) {
				for (int c = 0; c < Playing.Count; c++) {
					if (Playing[c].Cue.IsStopped) {
						// A stopped looped cue is disposed and replaced by a new cue of the same
						// name, then played; the DeRailSound record stays in all three indexes.
						if (Playing[c].Looped) {
							Playing[c].Cue.Dispose();
							Playing[c].Cue = SoundBank.GetCue(Playing[c].Name);
							Playing[c].Cue.Play();
						}
						else {
							RemoveQueue.Add(Playing[c]);
						}
					}
				}
				// Empty name and owner lists are deleted here, so a ContainsKey hit elsewhere
				// means at least one sound is tracked.
				for (int c = 0; c < RemoveQueue.Count; c++) {
					RemoveQueue[c].Cue.Dispose();
					Playing.Remove(RemoveQueue[c]);
					PlayingByName[RemoveQueue[c].Name].Remove(RemoveQueue[c]);
					if (PlayingByName[RemoveQueue[c].Name].Count == 0) {
						PlayingByName.Remove(RemoveQueue[c].Name);
					}
					PlayingByOwner[RemoveQueue[c].Owner].Remove(RemoveQueue[c]);
					if (PlayingByOwner[RemoveQueue[c].Owner].Count == 0) {
						PlayingByOwner.Remove(RemoveQueue[c].Owner);
					}
				}
				RemoveQueue.Clear();
			}
		}
		
		/// <summary>
		/// A name missing from the sound bank makes GetCue throw ArgumentException, which is
		/// reported as false; the probe cue is disposed either way.
		/// </summary>
		protected bool pExists(string name) {
			try {
				using (Cue cue = SoundBank.GetCue(name)) {
					return (cue != null);
				}
			}
			catch (ArgumentException) {
				return false;
			}
		}

		/// <summary>
		/// Returns false only when GetCue gives null; otherwise the cue plays and its record goes
		/// into all three indexes.
		/// </summary>
		protected bool pPlayCue(string name, object owner, bool looped, bool pausable) {
			TempCue = SoundBank.GetCue(name);
			if (TempCue != null) {
				TempCue.Play();
				
				//Create record
				TempSound = new DeRailSound(TempCue, owner, looped, pausable);

				if (!PlayingByName.ContainsKey(name)) {
					PlayingByName.Add(name, new List<DeRailSound>(10));
				}
				if (!PlayingByOwner.ContainsKey(owner)) {
					PlayingByOwner.Add(owner, new List<DeRailSound>());
				}

				Playing.Add(TempSound);
				PlayingByName[name].Add(TempSound);
				PlayingByOwner[owner].Add(TempSound);

				return true;
			}
			return false;
		}

		/// <summary>
		/// If needstoown is false, any instance of the name counts; if true, an instance must have
		/// this exact owner.
		/// </summary>
		protected bool pIsPlaying(string name, object owner, bool needstoown) {
			if (PlayingByName.ContainsKey(name)) {
				if (needstoown) {
					for (int c = 0; c < PlayingByName[name].Count; c++) {
						if (PlayingByName[name][c].Owner == owner) {
							return true;
						}
					}
					return false;
				}
				return true;
			}
			return false;
		}

		protected bool pPlayIfNotPlaying(string name, object owner, bool needstoown, bool looped, bool pausable) {
			// Because of the short-circuit, pPlayCue runs only when no matching instance is
			// playing.
			return (pIsPlaying(name, owner, needstoown) == false && pPlayCue(name, owner, looped, pausable));
		}

		/// <summary>
		/// Clearing Looped keeps Update from restarting these cues once they report stopped.
		/// </summary>
		protected void pStopMine(object owner, AudioStopOptions stopoptions) {
			if (!PlayingByOwner.ContainsKey(owner))  {
				return;
			}
			for (int c = 0; c < PlayingByOwner[owner].Count; c++) {
				PlayingByOwner[owner][c].Cue.Stop(stopoptions);
				PlayingByOwner[owner][c].Looped = false;
			}
		}


		/// <summary>
		/// With needstoown, an instance of the name is stopped only if it is also in the owner's
		/// list.
		/// </summary>
		protected void pStopCue(string name, object owner, AudioStopOptions stopoptions, bool needstoown) {
			if (!PlayingByName.ContainsKey(name)) {
				return;
			}
			if (needstoown && !PlayingByOwner.ContainsKey(owner)) {
				return;
			}
				for (int c = 0; c < PlayingByName[name].Count; c++) {
					if (needstoown) {
						if (PlayingByOwner[owner].Contains(PlayingByName[name][c])) {
							PlayingByName[name][c].Cue.Stop(stopoptions);
							PlayingByName[name][c].Looped = false;
						}
					}
					else {
						PlayingByName[name][c].Cue.Stop(stopoptions);
						PlayingByName[name][c].Looped = false;
					}
				}
		}

		/// <summary>
		/// Returns true if at least one matching sound actually paused; sounds that are not
		/// pausable, already paused or not playing are skipped.
		/// </summary>
		protected bool pPauseCue(string name, object owner, object pauser, bool needstoown) {
			bool usedone = false;
			if (needstoown) {
				if (PlayingByOwner.ContainsKey(owner)) {
					for (int c = 0; c < PlayingByOwner[owner].Count; c++) {
						if (PlayingByOwner[owner][c].Name == name) {
							if (PlayingByOwner[owner][c].Pause(pauser)) {
								usedone = true;
							}
						}
					}
				}
			}
			else {
				if (PlayingByName.ContainsKey(name)) {
					for (int c = 0; c < PlayingByName[name].Count; c++) {
						if( PlayingByName[name][c].Pause(pauser))
						{
							usedone = true;
						}
					}
				}
			}
			return usedone;
		}

		/// <summary>
		/// Only sounds whose recorded pauser is this same pauser object resume.
		/// </summary>
		protected bool pResumeCue(string name, object owner, object pauser, bool needstoown) {
			bool usedone = false;
			if (needstoown) {
				if (PlayingByOwner.ContainsKey(owner)) {
					for (int c = 0; c < PlayingByOwner[owner].Count; c++) {
						if (PlayingByOwner[owner][c].Name == name) {
							if (PlayingByOwner[owner][c].Resume(pauser)) {
								usedone = true;
							}
						}
					}
				}
			}
			else {
				if (PlayingByName.ContainsKey(name)) {
					for (int c = 0; c < PlayingByName[name].Count; c++) {
						if (PlayingByName[name][c].Resume(pauser)) {
							usedone = true;
						}
					}
				}
			}
			return usedone;
		}

		/// <summary>
		/// A sound already paused by another pauser keeps that pauser, because Pause refuses paused
		/// cues.
		/// </summary>
		protected void pPauseAllPlaying(object pauser) {
			foreach (DeRailSound sound in Playing) {
				sound.Pause(pauser);
			}
		}

		protected void pResumeAllPaused(object pauser) {
			foreach (DeRailSound sound in Playing) {
				sound.Resume(pauser);
			}
		}

		#region Public Methods
		/// <summary>
		/// Shorter overloads fill in defaults: looped false, pausable true, needstoown false, and
		/// AudioStopOptions.AsAuthored.
		/// </summary>
		public static bool Exists(string name) {
			if (Instance != null) {
				return Instance.pExists(name);
			}
			return false;
		}

		public static bool IsPlaying(string name, object owner, bool needstoown) {
			if (Instance != null) {
				return Instance.pIsPlaying(name, owner, needstoown);
			}
			return false;
		}

		public static bool PlayCue(string name, object owner, bool looped) {
			return SoundManager.PlayCue(name, owner, looped, true);
		}

		public static bool PlayCue(string name, object owner, bool looped, bool pausable) {
			if (Instance != null) {
				return Instance.pPlayCue(name, owner, looped, pausable);
			}
			return false;
		}

		public static bool PlayIfNotPlaying(string name, object owner, bool needstoown, bool looped) {
			return SoundManager.PlayIfNotPlaying(name, owner, needstoown, looped, true);
		}

		public static bool PlayIfNotPlaying(string name, object owner, bool needstoown, bool looped, bool pausable) {
			if (Instance != null) {
				return Instance.pPlayIfNotPlaying(name, owner, needstoown, looped, pausable);
			}
			return false;
		}

		public static bool PlayCue(string name, object owner) {
			return SoundManager.PlayCue(name, owner, false, true);
		}

		public static bool PlayIfNotPlaying(string name, object owner, bool needstoown) {
			return SoundManager.PlayIfNotPlaying(name, owner, needstoown, false, true);
		}

		public static void StopMine(object owner, AudioStopOptions stopoptions) {
			if (Instance != null) {
				Instance.pStopMine(owner, stopoptions);
			}
		}

		public static void StopCue(string name, object owner) {
			// needstoown is false, so every instance of the name stops, whatever owner is passed.
			SoundManager.StopCue(name, owner, AudioStopOptions.AsAuthored, false);
		}

		public static void StopCue(string name, object owner, AudioStopOptions stopoptions, bool needstoown) {
			if (Instance != null) {
				Instance.pStopCue(name, owner, stopoptions, needstoown);
			}
		}

		public static bool PauseCue(string name, object owner, object pauser, bool needstoown) {
			if (Instance != null) {
				return Instance.pPauseCue(name, owner, pauser, needstoown);
			}
			return false;
		}

		public static bool ResumeCue(string name, object owner, object pauser) {
			return SoundManager.ResumeCue(name, owner, pauser, false);
		}

		public static bool ResumeCue(string name, object owner, object pauser, bool needstoown) {
			if (Instance != null) {
				return Instance.pResumeCue(name, owner, pauser, needstoown);
			}
			return false;
		}

		public static void PauseAllPlaying(object pauser) {
			if (Instance != null) {
				Instance.pPauseAllPlaying(pauser);
			}
		}

		public static void ResumeAllPaused(object pauser) {
			if (Instance != null) {
				Instance.pResumeAllPaused(pauser);
			}
		}
		#endregion
	}

	/// <summary>
	/// Record for one tracked cue. Name reads from the current Cue, so it follows the replacement
	/// cue that Update creates for loops.
	/// </summary>
	public class DeRailSound {
		public Cue Cue;
		public bool Looped;
		public string Name { get { return Cue.Name; } }
		public object Owner { get; protected set; }
		public object Pauser { get; protected set; }
		public bool Pausable = true;
		public DeRailSound(Cue cue, object owner, bool looped, bool pausable) {
			this.Cue = cue;
			this.Owner = owner;
			this.Looped = looped;
			this.Pausable = pausable;
		}
		/// <summary>
		/// Example: if A pauses a playing pausable cue, Pauser becomes A; a later Pause(B) returns
		/// false and A stays recorded.
		/// </summary>
		public bool Pause(object pauser) {
			if (Pausable == false) {
				return false;
			}
			if (Cue.IsPaused == false && Cue.IsPlaying) {
				Cue.Pause();
				Pauser = pauser;
				return true;
			}
			return false;
		}
		public bool Resume(object pauser) {
			// Pausers are compared as object references, so Resume(B) leaves a cue that A paused
			// still paused.
			if (Pauser == pauser && Cue.IsPaused) {
				Pauser = null;
				Cue.Resume();
				return true;
			}
			return false;
		}
	}
}
