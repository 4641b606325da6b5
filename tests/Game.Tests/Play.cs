using System;
using System.IO;
using System.Linq;
using EVDENIX.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;

// Starts the program as the example does, against the game server stand-in on a free loopback port.
// The game's statics live as long as the process, as on a device: the tests share one started game
// and one data folder.
public static class Play
{
	// The repository's root, where Resources/ lies (the build writes it into the test assembly).
	public static readonly string RepoRoot = typeof(Play).Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyMetadataAttribute), false)
		.Cast<System.Reflection.AssemblyMetadataAttribute>().First(a => a.Key == "RepoRoot").Value;

	public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	static GameServer.Server s_server;
	static bool s_started;

	public static GameServer.Server Server
	{
		get
		{
			if (s_server == null)
			{
				s_server = new GameServer.Server();
				s_server.Start(GameServer.Server.FreePort());
			}
			return s_server;
		}
	}

	public static string Scene { get { return SceneManager.GetActiveScene().name; } }

	// A settings file for the example with the start URL pointed at p_url.
	public static string Settings(string p_url)
	{
		string json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settings.json")).TrimEnd().TrimEnd('}');
		string file = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N") + ".json");
		File.WriteAllText(file, json + ",\n  \"Configuration\": { \"m_urlProd\": \"" + p_url + "\", \"m_urlStaging\": \"" + p_url + "\" }\n}");
		return file;
	}

	// The game started once and logged in, back in its camp.
	public static void Camp()
	{
		Settle();
		if (!s_started)
		{
			s_started = true;
			EngineHost.ResourcesPath = Path.Combine(RepoRoot, "Resources");
			global::Boot.Start(DataFolder, Settings(Server.BaseUrl));
		}
		else if (Scene != "CampScene")
		{
			Session.LoadUserCamp();
		}
		Until(() => Scene == "CampScene", 120);
		Settle();
	}

	// Runs frames until the requests sent so far are answered and handled.
	public static void Settle()
	{
		for (int quiet = 0; quiet < 10; quiet = EngineHost.NetworkIdle ? quiet + 1 : 0)
		{
			EngineHost.Frame();
		}
	}

	// Runs frames until p_cond holds, failing the test after p_seconds of game time.
	public static void Until(Func<bool> p_cond, float p_seconds = 30)
	{
		if (!EngineHost.RunUntil(p_cond, p_seconds))
		{
			throw new Exception("condition not reached in " + p_seconds + " s; scene " + Scene);
		}
	}
}
