// Stand-in for Stan's Assets iOS Native ReplayKit: nothing is drawn here, so a recording starts and stops
// successfully with nothing captured, and the share dialog answers that nothing was shared; every call
// answers on the next frame through its static event.
using System;
using PluginStandIns;

public class ISN_Error
{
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
	public static event Action<ISN_Result> ActionRecordStarted;
	public static event Action<ISN_Result> ActionRecordStoped;
	public static event Action<ISN_Error> ActionRecordInterrupted;
	public static event Action<ReplayKitVideoShareResult> ActionShareDialogFinished;

	public void StartRecording(bool microphoneEnabled)
	{
		PluginRunner.NextFrame(() => ActionRecordStarted?.Invoke(new ISN_Result(null)));
	}

	public void StopRecording()
	{
		PluginRunner.NextFrame(() => ActionRecordStoped?.Invoke(new ISN_Result(null)));
	}

	// Nothing was captured, so nothing is shared.
	public void ShowVideoShareDialog()
	{
		PluginRunner.NextFrame(() => ActionShareDialogFinished?.Invoke(new ReplayKitVideoShareResult(new string[0])));
	}
}
