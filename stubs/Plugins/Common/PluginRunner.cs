// Stand-in plumbing shared by the SDK stand-ins (no SDK of its own): a hidden, persistent MonoBehaviour
// that runs native-style callbacks on the main thread one frame later and ticks DOTween tweens each frame.
// While plug-in I/O is in flight, each frame waits for it up to one frame step of real time, as the
// engine stand-in does for WWW.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace PluginStandIns
{
	public sealed class PluginRunner : MonoBehaviour
	{
		static PluginRunner _current;
		readonly ConcurrentQueue<(long frame, Action action)> _posted = new ConcurrentQueue<(long, Action)>();
		readonly List<(long frame, Action action)> _waiting = new List<(long, Action)>();
		internal readonly List<DG.Tweening.Tween> Tweens = new List<DG.Tweening.Tween>();
		static readonly List<Task> s_inFlight = new List<Task>();

		// The runner of the current world; a new one is made after the world was reset.
		public static PluginRunner Current
		{
			get
			{
				if (_current == null)
				{
					GameObject go = new GameObject("PluginRunner");
					go.hideFlags = HideFlags.HideInHierarchy;
					DontDestroyOnLoad(go);
					_current = go.AddComponent<PluginRunner>();
				}
				return _current;
			}
		}

		// Runs the action on the main thread in a later frame (thread-safe, e.g. from an I/O task).
		public void Post(Action action) => _posted.Enqueue((Time.frameCount, action));

		// Keeps the frames waiting a little for this I/O task while it runs.
		public static void TrackIO(Task task)
		{
			lock (s_inFlight) s_inFlight.Add(task);
			task.ContinueWith(t => { lock (s_inFlight) s_inFlight.Remove(t); });
		}

		// Convenience for main-thread callers: the current world's runner, next frame.
		public static void NextFrame(Action action) => Current.Post(action);

		void Update()
		{
			Task[] io;
			lock (s_inFlight) io = s_inFlight.ToArray();
			if (io.Length > 0) Task.WaitAny(io, (int)(EngineHost.FixedStep * 1000f));

			long frame = Time.frameCount;
			while (_posted.TryDequeue(out var item)) _waiting.Add(item);
			List<(long frame, Action action)> due = _waiting.FindAll(w => w.frame < frame);
			_waiting.RemoveAll(w => w.frame < frame);
			foreach (var item in due)
			{
				try { item.action(); }
				catch (Exception e) { Debug.LogException(e); }
			}

			foreach (DG.Tweening.Tween tween in Tweens.ToArray())
			{
				try { tween.Tick(Time.deltaTime); }
				catch (Exception e) { Debug.LogException(e); tween.Kill(); }
			}
			Tweens.RemoveAll(t => t.IsDead);
		}

		// Catmull-Rom point of the segment p1→p2 (p0, p3 are its neighbours), u in [0,1].
		public static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float u)
		{
			float u2 = u * u, u3 = u2 * u;
			return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3);
		}
	}
}
