/*
 * Exposes an inspector-assigned list of UpgradeDisplay entries, m_camps.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrefabUpgradeFactory : MonoBehaviour 
{
    public List<UpgradeDisplay> m_camps;
}
