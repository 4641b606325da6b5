namespace EVDENIX.Unity
{
	/// <summary>
	/// A record stored by DataBaseWrapper and cached by DataBuffer under its id.
	/// </summary>
	public interface IDataObject
	{
		string GetId();
	}
} // namespace
