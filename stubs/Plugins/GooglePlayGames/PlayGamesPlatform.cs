// Stand-in for the Google Play games plug-in (GooglePlayGames.PlayGamesPlatform): the game service can't
// be reached here, so the sign-in signs in a local player of this machine, whose id is made once and kept
// in the data folder (Application.persistentDataPath); it answers on the next frame, as a sign-in answers
// later. The signed-in player's id is the auth data the game's server knows it by (google_user_id).
using System;
using System.IO;
using PluginStandIns;
using UnityEngine;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

		public PlayGamesLocalUser localUser { get; } = new PlayGamesLocalUser();
	}

	public class PlayGamesLocalUser
	{
		// The signed-in player's id (null until a sign-in).
		public string id { get; private set; }

		public void Authenticate(Action<bool> callback)
		{
			string file = Path.Combine(Application.persistentDataPath, "play-games-player");
			if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
			string player = File.ReadAllText(file).Trim();
			PluginRunner.NextFrame(() =>
			{
				id = player;
				callback(true);
			});
		}
	}
}
