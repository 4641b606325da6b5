/*
 * Spline control point holding its position, eleven sub-knots and a cached distance from start
 * that Invalidate resets to -1.
 */
using UnityEngine;

[System.Serializable]
public class Knot
{
    public Vector3 position;
    public float distanceFromStart = -1f;
    public CatmullRomSpline.SubKnot[] subKnots = new CatmullRomSpline.SubKnot[11];

    public Knot(Vector3 position)
    {
        this.position = position;
    }

    public void Invalidate()
    {
        this.distanceFromStart = -1f;
    }
}
