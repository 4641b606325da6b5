using UnityEngine;

/// <summary>
/// Receives pointer events from InputSystem, highest priority first; p_alreadyClaimed tells whether
/// a controller before it claimed the input.
/// </summary>
public interface IInputController
{
    void OnPointerDown(bool p_alreadyClaimed);
    void OnPointerUp(bool p_alreadyClaimed);
    void OnDrag(bool p_alreadyClaimed, Vector3 p_clickOriginPosition);
}
