/*
 * Runs the example program as a separate dotnet process on a temporary data folder and checks its
 * standard output. The first run against the game server creates an account and saves user.dat. A
 * second run on the same folder logs in with it. A run pointed at a port with no server started on
 * it fails to log in.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The start as a user runs it: the example program, twice on one data folder, against the server stand-in.
public class StartTests
{
	static string RunExample(string p_dataFolder, string p_url)
	{
		ProcessStartInfo start = new ProcessStartInfo("dotnet");
		start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "example.dll"));
		start.ArgumentList.Add(p_dataFolder);
		start.ArgumentList.Add("8");
		start.ArgumentList.Add(Play.Settings(p_url));
		start.RedirectStandardOutput = true;
		start.WorkingDirectory = Play.RepoRoot;
		using (Process process = Process.Start(start))
		{
			// The output is read to its end before WaitForExit, so a child that writes more than
			// the pipe holds cannot block both processes.
			string output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			return output;
		}
	}

	[Fact]
	public void FirstStartCreatesTheAccountAndTheNextLogsInAgain()
	{
		// A Guid in N format, 32 hex digits, gives each run its own empty folder.
		string folder = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));

		string first = RunExample(folder, Play.Server.BaseUrl);
		Assert.Contains("/user_create", first);
		Assert.Contains("\"camps\":[{", first);
		Assert.EndsWith("scene CampScene", first.Trim());
		Assert.True(File.Exists(Path.Combine(folder, "user.dat")));

		string second = RunExample(folder, Play.Server.BaseUrl);
		Assert.DoesNotContain("/user_create", second);
		Assert.Contains("/session_get", second);
		Assert.EndsWith("scene CampScene", second.Trim());
	}

	[Fact]
	public void WithNoServerTheLogInFails()
	{
		string folder = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
		string output = RunExample(folder, "http://127.0.0.1:" + GameServer.Server.FreePort());
		Assert.Contains("log-in failed", output);
		Assert.EndsWith("scene LoginScene", output.Trim());
	}
}
