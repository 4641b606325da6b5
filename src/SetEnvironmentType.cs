/*
 * Dresses a prop for the session's environment type when it wakes, in the editor as well as in
 * play. Static and dynamic props replace their child objects with the prefabs listed for that
 * type, and dynamic ones also rebuild their path meshes. Material-swap props only change renderer
 * and path materials. Elements are matched by type, so several may apply at once.
 */
using UnityEngine;

/// <summary>
/// SelectionBase makes a scene-view click on a child select this object.
/// </summary>
[ExecuteInEditMode]
[SelectionBase]
public class SetEnvironmentType : MonoBehaviour
{
    // Inspector
    public PropsType m_propsType;
    public PropsCategory m_propsCategory;

    [HideInInspector]
    public MegaShape m_path;

    public EnvironmentElement[] m_environmentelements;

    [HideInInspector]
    public Renderer m_renderer;

    // Private
    private Transform _transform;
    private Transform _prefab;

    // Functions
    void Awake()
    {
        // Dynamic props keep their instances under the first child, which must exist; other types
        // use this transform.
        if (m_propsType == PropsType.Dynamic)
        {
            _transform = transform.GetChild(0);
        }
        else
        {
            _transform = transform;
        }

        SetType(Session.Environment);
    }

    private void SetType(EnvironmentType p_type)
    {
        switch (m_propsType)
        {
            case PropsType.Static:
                // Clearing first keeps repeated runs from stacking duplicate props.
                CleanUpProp();
                UpdateProp(p_type);
            break;

            case PropsType.Dynamic:
                CleanUpProp();
                UpdateProp(p_type);
                UpdatePath();
            break;

            case PropsType.MaterialSwap:
                UpdateMaterials(p_type);
            break;
        }
    }

    private void UpdatePath()
    {
        if (m_path != null)
        {
            // The true argument includes inactive children, so disabled meshes are rebuilt too;
            // nothing happens without a path.
            MegaShapeUpdateMesh[] megaShapeUpdateMesh = _transform.GetComponentsInChildren<MegaShapeUpdateMesh>(true);
            if (megaShapeUpdateMesh != null && megaShapeUpdateMesh.Length > 0)
            {
                for (int i = 0; i < megaShapeUpdateMesh.Length; i++)
                {
                    megaShapeUpdateMesh[i].UpdateMesh(m_path);
                }
            }
            else
            {
                Debug.LogError("No MegaShapeUpdateMesh component detected!");
            }
        }
    }

    private void UpdateProp(EnvironmentType p_type)
    {
        if (m_environmentelements != null && m_environmentelements.Length > 0)
        {
            for (int i = 0; i < m_environmentelements.Length; i++)
            {
                // Every element with the matching type is instantiated, not just the first;
                // _prefab ends up holding the last one.
                if (m_environmentelements[i].m_type == p_type)
                {
                    InstantiateProp(i);
                }
            }
        }
    }

    private void UpdateMaterials(EnvironmentType p_type)
    {
        if (m_environmentelements != null && m_environmentelements.Length > 0)
        {
            for (int i = 0; i < m_environmentelements.Length; i++)
            {
                // Requires a renderer and a path; the materials array needs at least three
                // entries, which is its default size.
                if (m_environmentelements[i].m_type == p_type && m_renderer != null && m_path != null && m_environmentelements[i].m_materials != null)
                {
                    // Materials
                    m_renderer.sharedMaterials = m_environmentelements[i].m_materials;

                    m_path.mat1 = m_environmentelements[i].m_materials[0]; // Flag = material 0
                    m_path.mat2 = m_environmentelements[i].m_materials[1]; // Road Center = material 1
                    m_path.mat3 = m_environmentelements[i].m_materials[2]; // Road Border = material 2
                }
            }
        }
    }

    private void InstantiateProp(int p_index)
    {
        if (m_environmentelements[p_index].m_prefab != null)
        {
            _prefab = Instantiate(m_environmentelements[p_index].m_prefab);
            _prefab.SetParent(_transform, false);   
        }
    }

    private void CleanUpProp()
    {
        if (_transform.childCount > 0)
        {
            // Iterating backwards keeps indices valid whether destruction is deferred or immediate.
            for (int i = _transform.childCount - 1; i >= 0; i--)
            {
                Transform child = _transform.GetChild(i);
                // Destroy cannot be used outside play mode, as in the editor under
                // ExecuteInEditMode, so DestroyImmediate is used there.
                if (Application.isPlaying)
                {
                    Destroy(child.gameObject);
                }
                else
                {
                    DestroyImmediate(child.gameObject);
                }
            }
        }
    }

    void OnDrawGizmos()
    {
        // The container icon is drawn only when the session debug flag asks for it.
        if (Session.Debug.m_displayContainerGizmo)
        {
            Gizmos.DrawIcon(transform.position, "ContainerIcon.png", true);
        }
    }   
}
