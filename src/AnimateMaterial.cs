/*
 * Plays a MaterialAnimation over a list of transforms. Each frame,
 * ActionSystemMaterial.AnimMaterial gets the elapsed time for every transform. Once the elapsed
 * time passes the animation's m_time, SwapMaterial is called once with the stored colour options
 * and the component removes itself. Update does nothing until Init has run.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimateMaterial : MonoBehaviour
{
    private MaterialAnimation _animation = null;
    private float _currentTime;
    private List<Transform> _transforms;
    private bool _setArmyColor;
    private bool _skinnedMesh;
    private bool _defineArmyColor;
    private Color _newColor;

    public void Init(MaterialAnimation p_animation, List<Transform> p_transforms, bool p_setArmyColor, bool p_skinnedMesh, bool p_defineArmyColor, Color p_newColor)
    {
        _animation = p_animation;
        _transforms = p_transforms;
        _setArmyColor = p_setArmyColor;
        _skinnedMesh = p_skinnedMesh;
        _defineArmyColor = p_defineArmyColor;
        _newColor = p_newColor;
        _currentTime = 0.0f;
    }

    void Update()
    {
        if (_animation != null)
        {
            _currentTime += Time.deltaTime;
            // The comparison is strict, so a frame landing exactly on m_time still animates and
            // the swap happens on the next frame.
            if (_currentTime > _animation.m_time)
            {
                ActionSystemMaterial.SwapMaterial(_transforms, _animation.m_swapAtEnd, _setArmyColor, _skinnedMesh, _defineArmyColor, _newColor);
                Destroy(this);
            }
            else
            {
                for (int i = 0; i < _transforms.Count; i++)
                {
                    Transform trans = _transforms[i];

                    ActionSystemMaterial.AnimMaterial(trans, _animation, _currentTime, _skinnedMesh);
                }
            }
        }
    }
}
