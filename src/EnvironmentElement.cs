/*
 * Serializable pairing of an environment type with a prefab and three materials.
 */
using UnityEngine;

[System.Serializable]
public class EnvironmentElement
{
    public EnvironmentType m_type;
    public Transform m_prefab;
    public Material[] m_materials = new Material[3];
}
