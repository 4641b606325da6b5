// Stand-in for Stan's Assets iOS Native ReplayKit: screen recording is not available here, so every call
// answers on the next frame through its static event with a failed result.
using System;
using PluginStandIns;

public class ISN_Error
{
	public ISN_Error(string description) { Description = description; }
	public string Description { get; }
}

public class ISN_Result
{
	public ISN_Result(ISN_Error error) { Error = error; }
	public bool IsSucceeded => Error == null;
	public ISN_Error Error { get; }
}

public class ReplayKitVideoShareResult
{
	public ReplayKitVideoShareResult(string[] sources) { Sources = sources; }
	public string[] Sources { get; }
}

public class ISN_ReplayKit : ISN_Singleton<ISN_ReplayKit>
{
	const string NotAvailable = "Screen recording is not available";

	public static event Action<ISN_Result> ActionRecordStarted;
	public static event Action<ISN_Result> ActionRecordStoped;
	public static event Action<ISN_Error> ActionRecordInterrupted;
	public static event Action<ReplayKitVideoShareResult> ActionShareDialogFinished;

	public void StartRecording(bool microphoneEnabled)
	{
		PluginRunner.NextFrame(() => ActionRecordStarted?.Invoke(new ISN_Result(new ISN_Error(NotAvailable))));
	}

	public void StopRecording()
	{
		PluginRunner.NextFrame(() => ActionRecordStoped?.Invoke(new ISN_Result(new ISN_Error(NotAvailable))));
	}

	// Nothing was recorded, so nothing is shared.
	public void ShowVideoShareDialog()
	{
		PluginRunner.NextFrame(() => ActionShareDialogFinished?.Invoke(new ReplayKitVideoShareResult(new string[0])));
	}
}
