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

	// The camp of an account past its tutorial, as the game completes it (the account_creation step, then a new log-in).
	public static void Veteran()
	{
		Camp();
		if (Session.UserCurrent.TutoState != TutorialState.Done)
		{
			bool done = false;
			Tutorial.CompleteTutorial("account_creation", (p_values, p_success) => done = true);
			Until(() => done);
			Relog();
		}
	}

	// A new player's account as the server's seed holds it.
	public static readonly System.Text.Json.Nodes.JsonNode NewPlayer = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(GameServer.Server.DefaultSeedFile))["new_player"];

	// Logs in again (as after a restart) once the requests in flight are answered, on the server's account
	// as p_seed leaves it.
	public static void Relog(Action<GameServer.Account> p_seed = null)
	{
		Settle();
		if (p_seed != null)
		{
			Server.Seed(s => p_seed(s.AccountByToken(RequestManager.Instance.Token)));
		}
		Session.Reboot();
		Rebooted();
	}

	// Waits for a new start of the game (the log-in scene, then the camp) and the requests of the log-in.
	public static void Rebooted()
	{
		Until(() => Scene == "LoginScene");
		Until(() => Scene == "CampScene" && !Session.LevelLoading, 120);
		Settle();
	}

	// What p_read reads from the server's account of the logged-in player.
	public static T OnServer<T>(Func<GameServer.Account, T> p_read)
	{
		T value = default(T);
		Server.Seed(s => value = p_read(s.AccountByToken(RequestManager.Instance.Token)));
		return value;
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
