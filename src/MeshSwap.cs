/*
 * Asset holding two meshes, m_mesh and m_mesh_opp.
 */
using UnityEngine;

[System.Serializable]
public class MeshSwap : ScriptableObject
{
	public Mesh m_mesh;
	public Mesh m_mesh_opp;
}
