/*
 * Holds a map identifier and a list of squad positions privately.
 */
using System.Collections.Generic;

public class Deploy
{

	private string _mapId;
	private List<UnityEngine.Vector3> _squadPositions;
}
