/// <summary>
/// Marker for objects that handle messages.
/// </summary>
public interface IHandle
{
}

/// <summary>
/// Handles messages of type T.
/// </summary>
public interface IHandle<T> : IHandle
{
    void Handle(T p_message);
}
