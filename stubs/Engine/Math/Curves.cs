// Stand-in for the Unity engine: AnimationCurve, Keyframe and Gradient (evaluated for real).
// Keys are public fields so the asset/prefab JSON readers can fill them by name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
		}
	}

	[Serializable]
	public class AnimationCurve
	{
		// Sorted by time.
		public Keyframe[] keys;

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

		public int length => keys == null ? 0 : keys.Length;

		public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));

		public int AddKey(Keyframe key)
		{
			List<Keyframe> list = new List<Keyframe>(keys ?? new Keyframe[0]);
			int index = 0;
			while (index < list.Count && list[index].time < key.time) index++;
			if (index < list.Count && list[index].time == key.time) return -1;
			list.Insert(index, key);
			keys = list.ToArray();
			return index;
		}

		// Clamped outside the keys; cubic Hermite between two keys (an infinite tangent holds the value).
		public float Evaluate(float time)
		{
			if (keys == null || keys.Length == 0) return 0f;
			Keyframe first = keys[0], last = keys[keys.Length - 1];
			if (keys.Length == 1 || time <= first.time) return first.value;
			if (time >= last.time) return last.value;
			int i = 1;
			while (i < keys.Length - 1 && keys[i].time < time) i++;
			Keyframe k0 = keys[i - 1], k1 = keys[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f) return k1.value;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
			float t = (time - k0.time) / dt, t2 = t * t, t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * k0.outTangent * dt
				+ (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * k1.inTangent * dt;
		}
	}

	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;
		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;
		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	[Serializable]
	public class Gradient
	{
		// Sorted by time. A new gradient is opaque white.
		public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			this.colorKeys = colorKeys;
			this.alphaKeys = alphaKeys;
		}

		// Colour and alpha are each blended linearly between their surrounding keys.
		public Color Evaluate(float time)
		{
			Color c = Color.white;
			if (colorKeys != null && colorKeys.Length > 0)
			{
				int i = Segment(colorKeys.Length, k => colorKeys[k].time, time, out float f);
				c = Color.LerpUnclamped(colorKeys[Math.Max(i - 1, 0)].color, colorKeys[i].color, f);
			}
			c.a = 1f;
			if (alphaKeys != null && alphaKeys.Length > 0)
			{
				int i = Segment(alphaKeys.Length, k => alphaKeys[k].time, time, out float f);
				c.a = Mathf.LerpUnclamped(alphaKeys[Math.Max(i - 1, 0)].alpha, alphaKeys[i].alpha, f);
			}
			return c;
		}

		// Index of the key ending the segment holding time, and the fraction inside it (1 past the end, 0 before the start).
		static int Segment(int count, Func<int, float> timeOf, float time, out float fraction)
		{
			fraction = 1f;
			if (time <= timeOf(0)) return 0;
			for (int i = 1; i < count; i++)
			{
				if (time <= timeOf(i))
				{
					float span = timeOf(i) - timeOf(i - 1);
					fraction = span > 0f ? (time - timeOf(i - 1)) / span : 1f;
					return i;
				}
			}
			return count - 1;
		}
	}
}
