/// <summary>
/// Pointer events dispatched by InputSystem.
/// </summary>
public enum InputType
{
    PointerDown,
    PointerUp,
    Drag
}
