using UnityEngine;
using System.Collections;

// A jagged lightning bolt between two points, grown from the source to the destination.

public class FxLightning : MonoBehaviour
{
	private Vector3 _src;
	private Vector3 _dst;
	public Vector3 Src
	{
		get { return _src; }
		set { _src = value; }
	}
	public Vector3 Dst
	{
		get { return _dst; }
		set { _dst = value; }
	}

	public int    m_segmentCount = 10;					// Number of straight pieces of the bolt
	public float  m_jitter       = 0.5f;				// Largest side offset of a bend
	public float  m_width        = 0.2f;				// Width of the bolt's ribbon
	public float  m_speed        = 30f;					// Growth speed in units per second; 0 or less shows the whole bolt at once
	public float  m_fadingTime   = 0.2f;				// Use it to fade away
	public bool   m_destroyAtEnd = true;

	private Vector2[] _offsets;							// Side offsets of each point, kept while the ends move
	private float _curveCurrentProgress = 0;			// 0..1, how much of the way the bolt has reached
	private MeshFilter _meshfilter;
	private Mesh _mesh;

	public float CurvecurrentProgress
	{
		get { return _curveCurrentProgress; }
	}

	// Draws a new bolt from Src to Dst (world positions).
	public void Init()
	{
		int count = Mathf.Max(m_segmentCount, 1);
		_offsets = new Vector2[count + 1];
		// The ends stay on Src and Dst.
		for (int i = 1; i < count; i++)
		{
			_offsets[i] = new Vector2(Random.Range(-m_jitter, m_jitter), Random.Range(-m_jitter, m_jitter));
		}

		_curveCurrentProgress = m_speed > 0f ? 0f : 1f;

		_meshfilter = GetComponent<MeshFilter>();
		if (_meshfilter != null)
		{
			_mesh = new Mesh();
			_meshfilter.mesh = _mesh;
		}
		BuildMesh();
	}

	private void Update()
	{
		if (_offsets == null)
			return;

		if (_curveCurrentProgress < 1f)
		{
			float distance = (_dst - _src).magnitude;
			_curveCurrentProgress = distance > 0f ? Mathf.Min(1f, _curveCurrentProgress + Time.deltaTime * m_speed / distance) : 1f;
		}
		// Src and Dst may move each frame, so the ribbon is rebuilt.
		BuildMesh();
	}

	// A flat ribbon through the bolt's points, in local space.
	private void BuildMesh()
	{
		if (_mesh == null)
			return;

		int count = _offsets.Length - 1;
		Vector3 src = transform.InverseTransformPoint(_src);
		Vector3 dst = transform.InverseTransformPoint(_dst);
		Vector3 direction = (dst - src).normalized;
		Vector3 side = Vector3.Cross(Vector3.up, direction);
		if (side.sqrMagnitude < 0.0001f)
			side = Vector3.right;
		side = side.normalized;
		Vector3 normal = Vector3.Cross(direction, side).normalized;

		Vector3[] verts = new Vector3[(count + 1) * 2];
		Vector2[] uvs = new Vector2[verts.Length];
		int[] tris = new int[count * 6];
		for (int i = 0; i <= count; i++)
		{
			float t = i / (float)count * _curveCurrentProgress;
			Vector3 point = Vector3.Lerp(src, dst, t) + side * _offsets[i].x + normal * _offsets[i].y;
			verts[i * 2] = point - side * (m_width * 0.5f);
			verts[i * 2 + 1] = point + side * (m_width * 0.5f);
			uvs[i * 2] = new Vector2(i / (float)count, 0f);
			uvs[i * 2 + 1] = new Vector2(i / (float)count, 1f);
		}
		for (int i = 0; i < count; i++)
		{
			int v = i * 2;
			tris[i * 6] = v;
			tris[i * 6 + 1] = v + 1;
			tris[i * 6 + 2] = v + 2;
			tris[i * 6 + 3] = v + 1;
			tris[i * 6 + 4] = v + 3;
			tris[i * 6 + 5] = v + 2;
		}

		_mesh.vertices = verts;
		_mesh.triangles = tris;
		_mesh.uv = uvs;
		_mesh.RecalculateNormals();
	}

	//_____________________________________________________________
	/** Fade material to color alpha
	 */
	public IEnumerator FadeTo(float aValue, float aTime)
	{
		Renderer rend = gameObject.GetComponent<Renderer>();
		Material mat = rend != null ? rend.material : null;
		Color col = mat != null ? mat.color : Color.white;

		for (float t = 0.0f; t < 1.0f; t += Time.deltaTime / aTime)
		{
			if (mat != null)
				mat.SetColor("_Color", new Color(col.r, col.g, col.b, Mathf.Lerp(col.a, aValue, t)));
			yield return new WaitForEndOfFrame();
		}
		if (mat != null)
			mat.SetColor("_Color", new Color(col.r, col.g, col.b, aValue));

		if (m_destroyAtEnd)
			GameObject.Destroy(gameObject);
	}

	private void OnDestroy()
	{
		StopAllCoroutines();
	}
}
