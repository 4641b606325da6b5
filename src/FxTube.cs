using UnityEngine;
using System.Collections;

// It can generates a tube or a parabolic curve between two point

public class FxTube : MonoBehaviour
{
	/// <summary>
	/// The tube is only built automatically from Start when static and both transforms are set;
	/// otherwise Src and Dst must be assigned and Init called by the caller.
	/// </summary>
	public   bool			m_isStatic;		//If static  calculate tube shape only once.
	public   Transform		m_src_tr;		//Source transform
	public   Transform		m_dst_tr;		//Destination transform

	private Vector3 _src;
	private Vector3 _mid;
	private Vector3 _apex;
	private Vector3 _tgt;
	private bool _isLocal;

	private Vector3 _dst;
	public Vector3 Src
	{
		get { return _src; }
		set { _src = value; _isLocal = false; }
	}
	public Vector3 Dst
	{
		get { return _dst; }
		set { _dst = value; _isLocal = false; }
	}

	public bool  m_displayGizmo     = false;				// Draw spline do help you see what it is
	public bool  m_isRelativeToDistance = false;			// Apex height dependent on distance between source and destination
	public float m_maxBendHeight    = 1.0f;					// If m_isRelativeToDistance is false, max apex height

	public float m_bendHeight		= 1f;					// Apex height of the parabola
	public float m_bendAngle		= 0f;					// Parabola's rotation
	public AnimationCurve m_groundingCurve;					// Curve that defines the shape of the tube at each control spline's points. 
															// For instance if it is flat then the top of the tube will stay flat along the spline
	private	Vector3[] _points;								// Control point along the spline
	private	Vector3[] _normals;								// Transformation matrix to origin
	private	Vector3[] _tangents;							// Direction of when you are on the spline
	private float _distance;								// Distance between start and end
	private float _modifiedBendHeight;						// To know if it has been updated this frame
	
	public AnimationCurve m_thicknessVariation;				// Shape of the tube's section
	public Vector3 		  m_upVector = new Vector3(0, 1, 0);// Up direction according to which the cylinder is orientated
	public int			  m_segmentCount = 20;				// Controls the number of points along the spline. More points will result in less jagged shape when the spline bends 
	public int			  m_pointCount = 4;					// The number of vertex points generated around the section at each point of the spline. 
															// 4 Points will result in a square section. 20 points will results in a round section

	public float  m_tubeRadius = 1.0f;						// Radius of the tube's extents
	public float  m_lifeTime   = 2.0f;						// Use it for remainence
	public float  m_fadingTime = 0.2f;						// Use it to fade away
	public bool   m_destroyAtEnd = true;

	private Mesh  _mesh;
	private Vector3[] _verts;								//Mesh's Verticies
	private Vector2[] _uvs;									//Mesh's UVs	
	private int[]	  _tris;								//Mesh's Triangles
	
	private MeshFilter _meshfilter;
	private int _tubeVertCount;								//Total vertcount for the tube

	public  bool  m_isMoving = false;						//If true move along spline
	private float _curveCurrentProgress = 0;				//float value between 0 and 1 indicating the progress of a movement (used by foward middle and tail)

	public float m_speed = 0.05f;							//Movement speed
	public AnimationCurve m_envelopeCurve;
	
	private Vector3[] _initVerticesPos;						//Initial Mesh Vertex Positions

	public float CurvecurrentProgress
	{
		get { return _curveCurrentProgress; }
	}

	//=======================================================
	/**	Init
	 */
	private void Start()
	{
		if( m_isStatic && m_src_tr != null && m_dst_tr != null )
		{
			_src = m_src_tr.position;
			_dst = m_dst_tr.position;
			Init();
		}
	}

	// Create a tube between two points
	public void Init()
	{
		// UpdatePositions runs here and again in BuildMesh, but Src and Dst are converted to local
		// space only once after they are set; points are expected in world space before the call.
		_isLocal = false;
		UpdatePositions();
		
		_distance = (_dst - _src).magnitude;

		_modifiedBendHeight = m_bendHeight;
		if( m_isRelativeToDistance )
			_modifiedBendHeight *= Mathf.Min(_distance, m_maxBendHeight);
		
		if( m_lifeTime > 0 )
			StartCoroutine( WaitTillDeath() );

		if( m_isMoving )
		{		
			_curveCurrentProgress = 0;
			StartCoroutine( Move() );
		}
		else
		{
			// A non-moving tube is drawn along the whole arc at once.
			_curveCurrentProgress = 1;
		}

		_meshfilter = GetComponent<MeshFilter>();
		// Each of the m_segmentCount spline points gets a ring of m_pointCount vertices, e.g. 20 x
		// 4 = 80 vertices and 480 triangle indices.
		_tubeVertCount = m_segmentCount * m_pointCount;
		
		// Do one time allocation of Mesh components
		_mesh = new Mesh();
		_verts = new Vector3[_tubeVertCount];
		_uvs = new Vector2[_tubeVertCount];
		_tris = new int[_tubeVertCount * 6];
		_points = new Vector3[m_segmentCount];
		_normals = new Vector3[m_segmentCount];
		_tangents = new Vector3[m_segmentCount];
		
		ComputePointsNormalsTangents();
		
		BuildMesh();

		_initVerticesPos = _mesh.vertices;
	}

	// Compute the normal and tangent for each point along the spline
	private void ComputePointsNormalsTangents()
	{
		for (int segment = 0; segment < m_segmentCount; segment++)
		{
			// t is scaled by progress, so while moving the whole segment count is packed into the
			// part of the arc reached so far. m_segmentCount must be at least 2 or this divides by
			// zero.
			_points[segment] = SampleParabola(_src, _dst, _modifiedBendHeight, m_bendAngle, segment / (float)(m_segmentCount - 1) * _curveCurrentProgress);			
			
			Vector3 segmentForward;
			// The forward sample is one step ahead of the current point, so the last tangent
			// points slightly past the visible end.
			if( segment + 1  > m_segmentCount ) // Tangent from the origin to the start of the control spline
				segmentForward = _points[segment];
			else						  // Tangent
				segmentForward = SampleParabola(_src, _dst, _modifiedBendHeight, m_bendAngle, (segment + 1) / (float)(m_segmentCount - 1) * _curveCurrentProgress);

			// The normal is the plane of the two samples seen from the midpoint and serves as the
			// vertex direction rotated around the tangent axis.
			_normals[segment] = Vector3.Cross(_points[segment] - _mid, segmentForward - _mid).normalized;	// Normal
			_tangents[segment] = (segmentForward - _points[segment]).normalized;							// Tangent
		}
	}

	// Bakes a mesh from the above computed points
	private void BuildMesh()
	{
		UpdatePositions();

		Vector3[] ctrlPtVertices = new Vector3[m_pointCount]; //These are the Verticies for an individual Ctrl Point (ctrlPt)

		for (int segment = 0; segment < m_segmentCount; segment++)
		{
			// Adjusting the radius at the middle part of the line
			float thickness = m_thicknessVariation.Evaluate(segment / (float)(m_segmentCount - 1)); 
			float grounding = m_groundingCurve.Evaluate(segment / (float)(m_segmentCount - 1));

			int[] currPtIndex = new int[m_pointCount]; // Storage for the Vertex Index associated with the CtrlPt

			// Calculating Vertex Positions for A Ctrl Pt
			for (int currentPoint = 0; currentPoint < m_pointCount; currentPoint++)
			{
				// The rotation axis blends the tangent with an up vector that goes from +up at the
				// start to -up at the end, as far as the grounding curve says. The half-step
				// offset minus 90 degrees centres the ring, e.g. 4 points give angles -45, 45,
				// 135, 225.
				ctrlPtVertices[currentPoint] = RotateAround(_normals[segment], Vector3.zero, Vector3.Lerp(_tangents[segment], m_upVector * ((-2 * segment / (float)(m_segmentCount - 1)) + 1.0f), grounding), (360.0f / m_pointCount) * currentPoint - 90.0f + (360.0f / m_pointCount) * 0.5f); //ROtate

				currPtIndex[currentPoint] = segment * m_pointCount + currentPoint; // Identifying the Current Index
				
				_verts[currPtIndex[currentPoint]] = _points[segment] + m_tubeRadius * ctrlPtVertices[currentPoint] * thickness; // Add thickness variation (fat in the middle and tappered at the ends
				_uvs[currPtIndex[currentPoint]] = new Vector2(segment / (float)(m_segmentCount - 1), currentPoint / (float)(m_pointCount));

			}// at This point the first point has been completed, Verticies :)
		}

		// Tube triangle weaving 
		int tubeTriIndex = 0;
		// Only segmentCount - 1 rings are stitched, so the tail of the triangle array stays zero
		// and yields degenerate triangles.
		for (int segmentTri = 0; segmentTri < m_segmentCount - 1; segmentTri++)
		{
			int[] currPtTriIndex = new int[m_pointCount * 2];
			for (int i = 0; i < m_pointCount * 2; i++)
			{
				currPtTriIndex[i] = segmentTri * m_pointCount + i;
			}

			for (int currFaceTri = 0; currFaceTri < m_pointCount; currFaceTri++)
			{
				_tris[tubeTriIndex++] = currPtTriIndex[currFaceTri];
				// The last face of a ring wraps back to its first vertex; the index + 1 then lands
				// on the next ring's first vertex.
				_tris[tubeTriIndex++] = ((currFaceTri == m_pointCount - 1) ? currPtTriIndex[0] : currPtTriIndex[currFaceTri] + 1);
				_tris[tubeTriIndex++] = ((currFaceTri == m_pointCount - 1) ? currPtTriIndex[currFaceTri] + 1 : currPtTriIndex[currFaceTri] + m_pointCount + 1);
				_tris[tubeTriIndex++] = currPtTriIndex[currFaceTri];
				_tris[tubeTriIndex++] = ((currFaceTri == m_pointCount - 1) ? currPtTriIndex[currFaceTri] + 1 : currPtTriIndex[currFaceTri] + m_pointCount + 1);
				_tris[tubeTriIndex++] = currPtTriIndex[currFaceTri] + m_pointCount;
			}
		}

		// Finalize the mesh
		_mesh.vertices = _verts;
		_mesh.triangles = _tris;
		_mesh.uv = _uvs;
		_mesh.RecalculateNormals();
		_meshfilter.mesh = _mesh;
	}
	
	// Make sure all our points are in local space
	private void UpdatePositions()
	{
		// This converts in place, so it is done only once after Init or a new Src or Dst.
		if( !_isLocal )
		{
			_src = transform.InverseTransformPoint (_src);
			_tgt = transform.InverseTransformPoint (_tgt);
			_dst = transform.InverseTransformPoint (_dst);
			_isLocal = true;
		}

		// Update center position & Apex position
		_mid = (_dst + _src) / 2;
		_apex = SampleParabola(_src, _dst, _modifiedBendHeight, m_bendAngle, 0.5f);
	}

	//_____________________________________________________________
	/**	Parabola Animation
	 */
	private void Update()
	{
		if( m_isMoving )
		{
			ComputePointsNormalsTangents();
			
			BuildMesh();
			
			_initVerticesPos = _mesh.vertices;
		}
	}

	
	//_____________________________________________________________
	/** Move
	 */
	IEnumerator Move()
	{
		// The duration is in seconds for the whole arc: distance 10 at speed 0.05 takes 200
		// seconds. A zero speed gives an infinite duration and the tube never grows.
		float duration = _distance / m_speed;
		_curveCurrentProgress = 0;

		while( _curveCurrentProgress < 1 )
		{
			yield return new WaitForEndOfFrame();

			_curveCurrentProgress += Time.deltaTime / duration;
		}
		
		// Clamped so the last frame never draws past the destination.
		_curveCurrentProgress = 1;
	}

	//_____________________________________________________________
	/** Fade Away
	 */
	IEnumerator WaitTillDeath()
	{
		yield return new WaitForSeconds(m_lifeTime); 

		// When fading runs, FadeTo handles destruction, so it is not repeated here.
		if( m_fadingTime > 0 )
			StartCoroutine(FadeTo(0.0f, m_fadingTime));				// Fade away
		else if( m_destroyAtEnd )
			GameObject.Destroy(gameObject);
	}

	//_____________________________________________________________
	/** Fade material to color alpha
	 */
	public IEnumerator FadeTo(float aValue, float aTime)
	{
		Material mat = gameObject.GetComponent<Renderer>().material; 
		
		Color col = mat.color;
		
		// The loop reaches t = 1 only approximately, so the final alpha may be a little above
		// aValue.
		for (float t = 0.0f; t < 1.0f; t += Time.deltaTime / aTime)
		{ 
			Color newColor = new Color(col.r, col.g, col.b, Mathf.Lerp(col.a, aValue, t));
			mat.SetColor("_Color", newColor);
			yield return new WaitForEndOfFrame();
		}
		
		if( m_destroyAtEnd )
			GameObject.Destroy(gameObject);
	}

	// Rotate around pivot
	private Vector3 RotateAround( Vector3 point, Vector3 pivot, Vector3 axis, float angle) 
	{
		Quaternion q  = Quaternion.AngleAxis(angle, axis);
		Vector3    v  = point - pivot;
		v			  = q * v;
		Vector3     r = pivot + v;
		return r;
	}
	
	// Evaluate parabola at a specific point
	private Vector3 SampleParabola(Vector3 start, Vector3 end, float height, float angle, float t)
	{
		float parabolicT 	= t * 2 - 1;
		// When both ends are nearly level, the bend is pure world-up; otherwise up is
		// perpendicular to the tilted travel direction.
		if( Mathf.Abs(start.y - end.y) < 0.1f ) //if the difffrom start to end is on the same y-value
		{
			Vector3 travelDirection = end - start;
			Vector3 result 			= start + t * travelDirection;
			
			Vector3 ret = result;
			// The shape is -x² + 1 over x in [-1, 1], so the height is 0 at both ends and reaches
			// its full value at t = 0.5.
			ret.y += (-parabolicT * parabolicT + 1) * height;
			
			if( angle != 0 )
				ret = RotateAround( ret, result, travelDirection, angle);
			
			return ret;
		} 
		else // if not same value
		{
			Vector3 travelDirection 	= end - start;
			Vector3 levelDirection 		= end - new Vector3(start.x, end.y, start.z);
			Vector3 right 				= Vector3.Cross(travelDirection, levelDirection);
			Vector3 up 					= Vector3.Cross(right, travelDirection);
			// The perpendicular is flipped for rising arcs so the bend stays on the same side.
			if( end.y > start.y ) 
				up = -up;
			Vector3 result 				= start + t * travelDirection;
			
 			Vector3  ret 				= result;
			ret 						+= (-parabolicT * parabolicT + 1) * height * up.normalized;
			
			if( angle != 0 )
				ret = RotateAround( ret, result, travelDirection, angle);
			
			return ret;
		}
	}
	
	//_____________________________________________________________
	/** Always clean up edit-time behaviours! If you start a
	 * coroutine from an edit-time behaviour then it will continue to 
	 * run while you're in edit mode and you may leak the coroutine.
	 */
	private void OnDestroy() 
	{
		StopAllCoroutines();
	}	
	
	//_____________________________________________________________
	/** Overlay info on editor window
	 */
	void OnDrawGizmos()
	{
		if( m_displayGizmo )
		{
			Gizmos.color = Color.red;
			Gizmos.DrawLine (_src, _dst);

			Gizmos.color = Color.yellow;
			Gizmos.DrawLine (_mid, _apex);

			Vector3 lastPosition = _src;
			// The gizmo samples m_segmentCount + 1 points so the line reaches t = 1.
			for (float t = 0; t < m_segmentCount + 1; t++) 
			{
				Vector3 currentPosition = SampleParabola(_src, _dst, _modifiedBendHeight, m_bendAngle, t / m_segmentCount);
				Gizmos.color = t % 2 == 0 ? Color.blue : Color.green;
				Gizmos.DrawLine (lastPosition, currentPosition);
				lastPosition = currentPosition;
			}
		}
	}
}
