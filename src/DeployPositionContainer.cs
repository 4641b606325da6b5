/*
 * Unity component that snaps its transform onto the nav mesh and passes the snapped position to
 * its linked deploy position.
 */
using UnityEngine;
using EVDENIX.Unity;

public class DeployPositionContainer : MonoBehaviour
{
    public DeployPosition m_deployPosition = null;
	public string m_specificLayerOnly = null;

    public void SetPosition()
    {
		// Without a linked deploy position the transform is not moved.
		if(m_deployPosition != null)
		{
			Vector3 position = Map.NavMeshPositionFromMapPosition(transform.position, m_specificLayerOnly);
			transform.position = position;

			m_deployPosition.SetDeployPosition(transform.position);
		}
    }

}
