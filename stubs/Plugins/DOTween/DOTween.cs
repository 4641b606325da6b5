// Stand-in for the DOTween tweening engine (DG.Tweening): sequences and the Transform shortcuts the game
// calls. Tweens really move their target over their duration on the engine's frames (ticked by the hidden
// PluginRunner with Time.deltaTime), then call OnComplete.
using System;
using System.Collections.Generic;
using PluginStandIns;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum PathType { Linear, CatmullRom }
	public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }

	public abstract class Tween
	{
		internal float duration;
		internal Func<float, float> ease;
		internal TweenCallback onComplete;
		float _elapsed;
		bool _killed, _nested;

		internal bool IsDead => _killed || _nested;

		protected Tween(Func<float, float> defaultEase)
		{
			ease = defaultEase;
			PluginRunner.Current.Tweens.Add(this);
		}

		// Sets the tween at normalized time t (0..1, before easing).
		internal abstract void Goto(float t);

		internal void Tick(float deltaTime)
		{
			if (IsDead) return;
			_elapsed += deltaTime;
			float t = duration <= 0f ? 1f : Math.Min(1f, _elapsed / duration);
			Goto(t);
			if (_killed) return;
			if (t >= 1f)
			{
				_killed = true;
				onComplete?.Invoke();
			}
		}

		internal void Nest() { _nested = true; }

		public void Kill(bool complete = false)
		{
			if (_killed) return;
			if (complete)
			{
				Goto(1f);
				onComplete?.Invoke();
			}
			_killed = true;
		}
	}

	public class Tweener : Tween
	{
		readonly UnityEngine.Object _target;
		readonly Func<Action<float>> _startup;
		Action<float> _apply;

		// startup captures the start values when the tween first runs and returns the setter of eased t.
		internal Tweener(UnityEngine.Object target, float duration, Func<Action<float>> startup) : base(OutQuad)
		{
			_target = target;
			this.duration = duration;
			_startup = startup;
		}

		internal override void Goto(float t)
		{
			if (_target == null) { Kill(); return; }	// target destroyed: the tween dies quietly
			if (_apply == null) _apply = _startup();
			_apply(ease(t));
		}

		static float OutQuad(float t) => t * (2f - t);
	}

	public sealed class Sequence : Tween
	{
		readonly List<(float start, Tween tween)> _items = new List<(float, Tween)>();
		float _lastStart;

		internal Sequence() : base(t => t) { }

		public Sequence Append(Tween t)
		{
			// Nested tweens never run their own OnComplete here: Nest takes them out of the
			// runner's ticking, and the sequence's Goto only sets their positions. DOTween, by
			// contrast, still fires a nested tween's callbacks as the sequence plays past it.
			t.Nest();
			_lastStart = duration;
			_items.Add((duration, t));
			duration += t.duration;
			return this;
		}

		public Sequence Join(Tween t)
		{
			t.Nest();
			_items.Add((_lastStart, t));
			duration = Math.Max(duration, _lastStart + t.duration);
			return this;
		}

		internal override void Goto(float t)
		{
			float time = ease(t) * duration;
			foreach (var (start, tween) in _items)
			{
				if (time < start) continue;
				tween.Goto(tween.duration <= 0f ? 1f : Mathf.Clamp01((time - start) / tween.duration));
			}
		}
	}

	public static class DOTween
	{
		public static Sequence Sequence() => new Sequence();
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, AnimationCurve curve) where T : Tween
		{
			t.ease = x => curve.Evaluate(x);
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}
	}

	public static class ShortcutExtensions
	{
		// Moves through the waypoints starting from the current position, at constant speed along the path.
		public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
		{
			// pathMode is ignored here. In DOTween it sets how SetLookAt turns the target along
			// the path, an option this stub doesn't offer.
			return new Tweener(target, duration, () =>
			{
				List<Vector3> points = new List<Vector3> { target.position };
				points.AddRange(path);
				List<Vector3> line = Sample(points, pathType, Math.Max(1, resolution));
				float[] along = new float[line.Count];
				for (int i = 1; i < line.Count; i++) along[i] = along[i - 1] + Vector3.Distance(line[i - 1], line[i]);
				float total = along[line.Count - 1];
				return t =>
				{
					float d = t * total;
					int i = 1;
					while (i < line.Count - 1 && along[i] < d) i++;
					float seg = along[i] - along[i - 1];
					target.position = line.Count == 1 ? line[0] : Vector3.Lerp(line[i - 1], line[i], seg <= 0f ? 1f : (d - along[i - 1]) / seg);
				};
			});
		}

		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
		{
			return new Tweener(target, duration, () =>
			{
				Quaternion from = target.rotation, to = Quaternion.Euler(endValue);
				return t => target.rotation = Quaternion.SlerpUnclamped(from, to, t);
			});
		}

		static List<Vector3> Sample(List<Vector3> p, PathType type, int resolution)
		{
			if (type == PathType.Linear || p.Count < 2) return p;
			List<Vector3> line = new List<Vector3> { p[0] };
			for (int i = 0; i < p.Count - 1; i++)
			{
				Vector3 p0 = i > 0 ? p[i - 1] : p[i], p3 = i + 2 < p.Count ? p[i + 2] : p[i + 1];
				for (int s = 1; s <= resolution; s++)
					line.Add(PluginRunner.CatmullRom(p0, p[i], p[i + 1], p3, s / (float)resolution));
			}
			return line;
		}
	}
}
