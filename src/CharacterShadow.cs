/*
 * Keeps a shadow on the ground plane under the unit's chest slot and stretches its height with the
 * slot's distance from a fixed height.
 */
using UnityEngine;

public class CharacterShadow : MonoBehaviour 
{

    public GameObject m_unitObject;
    Transform _hips;
    float _scale;
    Transform _transform;

    void Start()
    {
        _hips = FxSlot.FindSlot(m_unitObject, FxSlotName.Chest);
        _scale = transform.localScale.x;
        _transform = transform;
    }
	
    void Update()
    {
        _transform.position = new Vector3(_hips.position.x,0,_hips.position.z);
        // Example: a start scale of 2 with the chest at y 1.15 gives 2 * |1.15 - 1.65| = 1.
        float deltaPos = _scale * Mathf.Abs(_hips.position.y - 1.65f);
        _transform.localScale = new Vector3(_transform.localScale.x, deltaPos, _transform.localScale.z);
    }
}
