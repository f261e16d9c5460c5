/*
 * Keeps a process-wide registry of textures, each reachable by a numeric TID or by name through
 * two static dictionaries and a list kept in step. Creating an instance registers it, and
 * unloading disposes its Texture2D and removes it from all three collections. Lookups by a missing
 * name or TID throw instead of returning null, so callers that may miss should check TextureExists
 * first.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using DeRail_2D.Components.Content;

namespace DeRail_2D.Components.Content.Textures
{
	public class DeRailTexture
	{
		private static List<DeRailTexture> Textures = new List<DeRailTexture>();
		private static Dictionary<int, DeRailTexture> TexturesByTID = new Dictionary<int, DeRailTexture>();
		private static Dictionary<string, DeRailTexture> TexturesByName = new Dictionary<string, DeRailTexture>();
		/// <summary>
		/// Starting point for the automatic TID search; IDs below it are never handed out by
		/// NextTID.
		/// </summary>
		private static int nexttid = 1;

		protected static int NextTID
		{
			get
			{
				// Skips IDs already taken, including ones passed explicitly to the three-argument
				// constructor. For example, with TIDs 1 and 2 registered and nexttid at 1, this
				// returns 3. The ID is not reserved here; it only counts as taken once the
				// constructor registers it.
				while (TexturesByTID.ContainsKey(DeRailTexture.nexttid))
				{
					DeRailTexture.nexttid++;
				}
				return DeRailTexture.nexttid;
			}
		}

		public Texture2D Texture { get; set; }

		public string Name { get; protected set; }
		public int TID { get; protected set; }

		public DeRailTexture(int tid, string name, Texture2D texture)
		{
			// Both duplicate checks run before any collection is changed, so a rejected texture
			// leaves the registry untouched.
			if (TexturesByTID.ContainsKey(tid))
			{
				throw (new Exception(String.Format("Texture already exists (TID = \"{0}\")", tid)));
			}
			if (TexturesByName.ContainsKey(name))
			{
				throw (new Exception(String.Format("Texture already exists (Name = \"{0}\")", name)));
			}
			this.Name = name;
			this.TID = tid;
			this.Texture = texture;
			TexturesByName.Add(this.Name, this);
			TexturesByTID.Add(this.TID, this);
			Textures.Add(this);
		}

		public DeRailTexture(string name, Texture2D texture)
			: this(DeRailTexture.NextTID, name, texture)
		{
		}

		public static DeRailTexture GetDeRailTexture(string name)
		{
			if (TexturesByName.ContainsKey(name))
			{
				return TexturesByName[name];
			}
			throw new Exception(String.Format("Texture does not exist (Name = \"{0}\")", name));
		}

		public static bool TextureExists(string name)
		{
			if (TexturesByName.ContainsKey(name))
			{
				return true;
			}
			return false;
		}

		public static bool TextureExists(int tid)
		{
			if (TexturesByTID.ContainsKey(tid))
			{
				return true;
			}
			return false;
		}

		public static DeRailTexture GetDeRailTexture(int tid)
		{
			if (TexturesByTID.ContainsKey(tid))
			{
				return TexturesByTID[tid];
			}
			throw new Exception(String.Format("Texture does not exist (TID = \"{0}\")", tid));
		}

		public static Texture2D GetTexture2D(string name)
		{
			return GetDeRailTexture(name).Texture;
		}

		public static Texture2D GetTexture2D(int tid)
		{
			return GetDeRailTexture(tid).Texture;
		}

		public static int GetDeRailTextureTID(string name)
		{
			return GetDeRailTexture(name).TID;
		}

		public static void UnloadTexture(string name)
		{
			DeRailTexture tex = GetDeRailTexture(name);
			UnloadTexture(tex);
		}

		public static void UnloadTexture(int tid)
		{
			DeRailTexture tex = GetDeRailTexture(tid);
			UnloadTexture(tex);
		}

		public static void UnloadAll()
		{
			// TIDs are copied first because UnloadTexture removes from Textures, and changing a
			// List during foreach throws.
			List<int> tids = new List<int>();
			foreach (DeRailTexture texture in Textures)
			{
				tids.Add(texture.TID);
			}
			foreach (int tid in tids)
			{
				UnloadTexture(tid);
			}
		}

		public static void UnloadTexture(DeRailTexture tex)
		{
			// The GPU texture is disposed before the entries are dropped.
			tex.Texture.Dispose();
			TexturesByName.Remove(tex.Name);
			TexturesByTID.Remove(tex.TID);
			Textures.Remove(tex);
		}

		public static List<DeRailTexture> GetLoadedTextures()
		{
			return Textures;
		}
	}

}
