/*
 * Asset holding an array of stored positions and rotations.
 */
using UnityEngine;

[System.Serializable]
public class TransformDataTable : ScriptableObject
{
	public TransformData[] m_TransformDatas;
}

[System.Serializable]
public class TransformData
{
	public Vector3 m_position;
	public Quaternion m_quaternion;

}
