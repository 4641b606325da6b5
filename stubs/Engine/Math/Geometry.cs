// Stand-in for the Unity engine: Rect, RectOffset, Ray and Plane (computed for real).
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Rect : IEquatable<Rect>
	{
		float m_XMin, m_YMin, m_Width, m_Height;

		public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }
		public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }

		public static Rect zero => new Rect(0f, 0f, 0f, 0f);

		public float x { get => m_XMin; set => m_XMin = value; }
		public float y { get => m_YMin; set => m_YMin = value; }
		public float width { get => m_Width; set => m_Width = value; }
		public float height { get => m_Height; set => m_Height = value; }
		public Vector2 position { get => new Vector2(m_XMin, m_YMin); set { m_XMin = value.x; m_YMin = value.y; } }
		public Vector2 size { get => new Vector2(m_Width, m_Height); set { m_Width = value.x; m_Height = value.y; } }
		public Vector2 center
		{
			get => new Vector2(m_XMin + m_Width / 2f, m_YMin + m_Height / 2f);
			set { m_XMin = value.x - m_Width / 2f; m_YMin = value.y - m_Height / 2f; }
		}
		// Setting a min edge keeps the opposite edge where it is.
		public float xMin { get => Math.Min(m_XMin, m_XMin + m_Width); set { float oldMax = xMax; m_XMin = value; m_Width = oldMax - m_XMin; } }
		public float yMin { get => Math.Min(m_YMin, m_YMin + m_Height); set { float oldMax = yMax; m_YMin = value; m_Height = oldMax - m_YMin; } }
		public float xMax { get => Math.Max(m_XMin, m_XMin + m_Width); set => m_Width = value - m_XMin; }
		public float yMax { get => Math.Max(m_YMin, m_YMin + m_Height); set => m_Height = value - m_YMin; }
		public Vector2 min { get => new Vector2(xMin, yMin); set { xMin = value.x; yMin = value.y; } }
		public Vector2 max { get => new Vector2(xMax, yMax); set { xMax = value.x; yMax = value.y; } }


		public bool Contains(Vector2 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		public bool Contains(Vector3 point) => Contains((Vector2)point);

		public static bool operator ==(Rect lhs, Rect rhs) => lhs.Equals(rhs);
		public static bool operator !=(Rect lhs, Rect rhs) => !lhs.Equals(rhs);
		public bool Equals(Rect other) => m_XMin.Equals(other.m_XMin) && m_YMin.Equals(other.m_YMin) && m_Width.Equals(other.m_Width) && m_Height.Equals(other.m_Height);
		public override bool Equals(object other) => other is Rect r && Equals(r);
		public override int GetHashCode() => m_XMin.GetHashCode() ^ (m_Width.GetHashCode() << 2) ^ (m_YMin.GetHashCode() >> 2) ^ (m_Height.GetHashCode() >> 1);

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
	}

	[Serializable]
	public class RectOffset
	{
		public int left, right, top, bottom;

		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

		public int horizontal => left + right;
		public int vertical => top + bottom;

		public override string ToString() => string.Format("RectOffset (l:{0} r:{1} t:{2} b:{3})", left, right, top, bottom);
	}

	public struct Ray
	{
		Vector3 m_Origin, m_Direction;

		public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

		public Vector3 origin { get => m_Origin; set => m_Origin = value; }
		public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }

		public Vector3 GetPoint(float distance) => m_Origin + m_Direction * distance;

		public override string ToString() => string.Format("Origin: {0}, Dir: {1}", m_Origin, m_Direction);
	}

	public struct Plane
	{
		Vector3 m_Normal;
		float m_Distance;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			m_Normal = inNormal.normalized;
			m_Distance = -Vector3.Dot(m_Normal, inPoint);
		}

		public Plane(Vector3 inNormal, float d) { m_Normal = inNormal.normalized; m_Distance = d; }

		// Normal follows the winding a, b, c (left-handed).
		public Plane(Vector3 a, Vector3 b, Vector3 c)
		{
			m_Normal = Vector3.Normalize(Vector3.Cross(b - a, c - a));
			m_Distance = -Vector3.Dot(m_Normal, a);
		}

		public Vector3 normal { get => m_Normal; set => m_Normal = value; }
		public float distance { get => m_Distance; set => m_Distance = value; }

		public bool GetSide(Vector3 point) => Vector3.Dot(m_Normal, point) + m_Distance > 0f;

		// enter = distance along the ray to the plane; false when parallel or behind the origin.
		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, m_Normal);
			float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
			if (Mathf.Approximately(vdot, 0f))
			{
				enter = 0f;
				return false;
			}
			enter = ndot / vdot;
			return enter > 0f;
		}

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(normal:{0}, distance:{1:F1})", m_Normal, m_Distance);
	}
}
