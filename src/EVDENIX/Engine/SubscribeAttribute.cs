using System;

namespace EVDENIX.Engine
{
	/// <summary>
	/// Marks a public HandleEvent method as a NotificationSystem handler. NotificationSystem finds
	/// handlers by name, so the mark is documentation only.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class SubscribeAttribute : Attribute
	{
	}
} // namespace
