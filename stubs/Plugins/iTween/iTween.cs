// Stand-in for the iTween animation plug-in: a component added to the tweened GameObject that animates it
// over "time" seconds (after "delay") on the engine's frames, then sends "oncomplete" (with
// "oncompleteparams") to "oncompletetarget" (default: the tweened object) and removes itself.
// Also the path helper PointOnPath. Hash keys read: position, islocal, color, x/y/z/amount, time, delay,
// easetype, oncomplete, oncompletetarget, oncompleteparams.
using System;
using System.Collections;
using PluginStandIns;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { easeInOutQuad, easeOutCubic, easeInOutCubic, easeOutExpo, linear }

	enum Kind { Move, Color, Shake }

	Kind _kind;
	Hashtable _args;
	float _elapsed;
	bool _started, _done;
	Action<float> _apply;	// sets the animated value at eased progress
	Action _finish;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) table[args[i].ToString().ToLowerInvariant()] = args[i + 1];
		return table;
	}

	// Nothing to warm up here: components are cheap to add.
	public static void Init(GameObject target) { }

	public static void MoveTo(GameObject target, Hashtable args) => Launch(target, Kind.Move, args);
	public static void ColorTo(GameObject target, Hashtable args) => Launch(target, Kind.Color, args);
	public static void ShakeRotation(GameObject target, Hashtable args) => Launch(target, Kind.Shake, args);

	// Point at percent (0..1) on a Catmull-Rom curve through the nodes, each section an equal share.
	public static Vector3 PointOnPath(Vector3[] path, float percent)
	{
		if (path.Length == 1) return path[0];
		int sections = path.Length - 1;
		int i = Math.Min((int)Math.Floor(Mathf.Clamp01(percent) * sections), sections - 1);
		float u = Mathf.Clamp01(percent) * sections - i;
		Vector3 p0 = i > 0 ? path[i - 1] : path[0] + (path[0] - path[1]);
		Vector3 p3 = i + 2 < path.Length ? path[i + 2] : path[i + 1] + (path[i + 1] - path[i]);
		return PluginRunner.CatmullRom(p0, path[i], path[i + 1], p3, u);
	}

	static void Launch(GameObject target, Kind kind, Hashtable args)
	{
		// A new tween of the same kind replaces the running one, as with the plug-in.
		foreach (iTween running in target.GetComponents<iTween>())
			if (running._kind == kind) Destroy(running);
		iTween tween = target.AddComponent<iTween>();
		tween._kind = kind;
		tween._args = args;
	}

	T Arg<T>(string key, T fallback) => _args.ContainsKey(key) ? (T)Convert(_args[key], typeof(T)) : fallback;

	static object Convert(object value, Type type)
	{
		if (type.IsEnum && value is string s) return Enum.Parse(type, s, true);
		if (type == typeof(float) || type == typeof(bool)) return System.Convert.ChangeType(value, type);
		return value;
	}

	void Update()
	{
		if (_args == null || _done) return;
		_elapsed += Time.deltaTime;
		float delay = Arg("delay", 0f);
		if (_elapsed < delay) return;
		if (!_started) { _started = true; Begin(); }

		float time = Arg("time", 1f);
		float t = time <= 0f ? 1f : Mathf.Clamp01((_elapsed - delay) / time);
		_apply(_kind == Kind.Shake ? t : Ease(Arg("easetype", EaseType.easeOutExpo), t));
		if (t < 1f) return;

		_done = true;
		_finish?.Invoke();
		Destroy(this);
		string onComplete = Arg<string>("oncomplete", null);
		if (onComplete != null)
		{
			GameObject receiver = _args.ContainsKey("oncompletetarget") ? (GameObject)_args["oncompletetarget"] : gameObject;
			if (receiver != null) receiver.SendMessage(onComplete, _args["oncompleteparams"], SendMessageOptions.DontRequireReceiver);
		}
	}

	void Begin()
	{
		Transform tr = transform;
		switch (_kind)
		{
			case Kind.Move:
				bool local = Arg("islocal", false);
				Vector3 from = local ? tr.localPosition : tr.position;
				Vector3 to = _args["position"] is Transform t ? (local ? t.localPosition : t.position) : (Vector3)_args["position"];
				_apply = e => { Vector3 p = Vector3.LerpUnclamped(from, to, e); if (local) tr.localPosition = p; else tr.position = p; };
				break;
			case Kind.Color:
				Renderer[] renderers = GetComponentsInChildren<Renderer>();
				Color[] starts = Array.ConvertAll(renderers, r => r.material.color);
				Color end = Arg("color", Color.white);
				_apply = e => { for (int i = 0; i < renderers.Length; i++) renderers[i].material.color = Color.Lerp(starts[i], end, e); };
				break;
			case Kind.Shake:
				Vector3 amount = Arg("amount", new Vector3(Arg("x", 0f), Arg("y", 0f), Arg("z", 0f)));
				Vector3 rest = tr.localEulerAngles;
				// Random offsets within the amount, fading out over the time; the rotation is restored at the end.
				_apply = p => tr.localEulerAngles = rest + Vector3.Scale(amount * (1f - p), new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)));
				_finish = () => tr.localEulerAngles = rest;
				break;
		}
	}

	static float Ease(EaseType type, float t)
	{
		switch (type)
		{
			case EaseType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
			case EaseType.easeOutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
			case EaseType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
			case EaseType.easeOutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
			default: return t;
		}
	}
}
