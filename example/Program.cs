using System;
using System.IO;
using System.Reflection;
using System.Text.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

// The start: does the Unity player's part and no more. It creates what the first scene holds
// (the start-up systems on one persistent object, the camera, the event system and the splash
// that loads LoginScene), starts the log-in flow whenever LoginScene loads, and runs frames.
public static class Boot
{
	// The start-up systems of the first scene, in the order the scene lists them.
	static readonly Type[] Systems =
	{
		typeof(DontDestroy), typeof(PathManager), typeof(CryptoSystem), typeof(EVDENIX.Unity.RequestManager),
		typeof(AutoLogout), typeof(TrackingAnalytics), typeof(PushManager),
		typeof(HelpshiftManager), typeof(ContentRevisionSystem), typeof(AudioGlobalEmitter), typeof(InAppStoreSystem),
		typeof(NewsManager), typeof(ReportPullSystem), typeof(LeagueResultSystem), typeof(FreemiumGenerator), typeof(TimerBuildingSystem),
		typeof(FillSquadSystem), typeof(ReplayKitSystem), typeof(ThirdPartyChecker), typeof(SequenceSystem),
		typeof(CommandSystem), typeof(PoolSystem), typeof(EVDENIX.Unity.EffectSystem), typeof(LogTime), typeof(EMPSDK_Android),
	};

	// Points the engine at Resources/ and the data folder, then creates the first scene.
	public static GameObject Start(string p_dataFolder, string p_settingsFile)
	{
		Directory.CreateDirectory(p_dataFolder);
		EngineHost.PersistentDataPath = Path.GetFullPath(p_dataFolder);
		EngineHost.Reset();
		JsonElement settings = JsonDocument.Parse(File.ReadAllText(p_settingsFile)).RootElement;
		Apply(Resources.Load<EVDENIX.Unity.Configuration>("Configuration"), settings);

		GameObject camera = new GameObject("Main Camera", typeof(Camera), typeof(AudioListener));
		camera.tag = "MainCamera";
		camera.GetComponent<Camera>().orthographic = true;
		GameObject.DontDestroyOnLoad(camera);
		GameObject.DontDestroyOnLoad(new GameObject("EventSystem", typeof(EventSystem)));

		GameObject systems = new GameObject("Systems");
		systems.SetActive(false);
		foreach (Type type in Systems)
		{
			Apply(systems.AddComponent(type), settings);
		}
		systems.GetComponent<AudioGlobalEmitter>().m_listener = new GameObject("Listener").transform;
		systems.GetComponent<AudioGlobalEmitter>().m_listener.SetParent(systems.transform);
		systems.SetActive(true);
		GameObject.DontDestroyOnLoad(GameObject.Instantiate(Resources.Load<GameObject>("CameraFade")));

		GameObject splash = new GameObject("Splash");
		splash.SetActive(false);
		Apply(splash.AddComponent<LoadScene>(), settings);
		splash.SetActive(true);

		SceneManager.sceneLoaded += (scene, mode) =>
		{
			Debug.Log("Scene loaded: " + scene.name);
			if (scene.name == "LoginScene")
			{
				AuthenticationSystem.Login();
			}
		};
		return systems;
	}

	// Sets an object's inspector values from the settings file (an asset field holds its resource path).
	static void Apply(UnityEngine.Object p_component, JsonElement p_settings)
	{
		if (!p_settings.TryGetProperty(p_component.GetType().Name, out JsonElement values))
		{
			return;
		}
		foreach (JsonProperty value in values.EnumerateObject())
		{
			FieldInfo field = p_component.GetType().GetField(value.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			object converted = typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType)
				? Resources.Load(value.Value.GetString(), field.FieldType)
				: value.Value.Deserialize(field.FieldType);
			field.SetValue(p_component, converted);
		}
	}

	// example <data folder> [seconds] [settings file]
	public static int Main(string[] args)
	{
		if (args.Length < 1)
		{
			Console.WriteLine("usage: example <data folder> [seconds] [settings.json]");
			return 2;
		}
		float seconds = args.Length > 1 ? float.Parse(args[1], System.Globalization.CultureInfo.InvariantCulture) : 30f;
		string settings = args.Length > 2 ? args[2] : Path.Combine(AppContext.BaseDirectory, "settings.json");
		Start(args[0], settings);
		EngineHost.Run(seconds);
		Console.WriteLine("Stopped after " + Time.time.ToString("0.0") + " s, scene " + SceneManager.GetActiveScene().name);
		return 0;
	}
}
