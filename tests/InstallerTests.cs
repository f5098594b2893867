using System;
using System.Diagnostics;
using System.IO;
using VeltaLio;
using Xunit;

/// <summary>
/// The desktop installer under installutil, started by its command stubs/install.sh on a stand-in
/// device folder of its own.
/// </summary>
public class InstallerTests
{
	static readonly string Stubs = Path.Combine(TestData.InstallDir, "..", "stubs");

	static string Device(string iRegistry)
	{
		string aDevice = Path.Combine(Path.GetTempPath(), "jl3dev-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(aDevice);
		File.WriteAllText(Path.Combine(aDevice, "registry.txt"), "SOFTWARE\\Microsoft\\.NETCompactFramework\t" + iRegistry + "\t4\t1\n");
		return aDevice;
	}

	// Runs the command until the condition holds (at most a minute), then ends it if it still runs.
	static bool Run(string iDevice, string iArgs, Func<Process, bool> iUntil)
	{
		ProcessStartInfo aStart = new ProcessStartInfo(Path.Combine(Stubs, "install.sh"), iArgs);
		aStart.UseShellExecute = false;
		aStart.EnvironmentVariables["STUB_DEVICE"] = iDevice;
		using (Process aRun = Process.Start(aStart))
			try { return AppRun.WaitFor(() => iUntil(aRun), 60); }
			finally { if (!aRun.HasExited) { aRun.Kill(); aRun.WaitForExit(); } }
	}

	[Fact]
	public void InstallStartsTheManagerOnSetupIniAndUninstallWithNone()
	{
		string aDevice = Device("3.5.7283.0"), aLog = Path.Combine(aDevice, "run", "appmgr.txt");
		Func<int, bool> aLines = n => File.Exists(aLog) && File.ReadAllLines(aLog).Length == n;
		Assert.True(Run(aDevice, "", p => p.HasExited && p.ExitCode == 0) && AppRun.WaitFor(() => aLines(1), 10), "install");
		Assert.True(Run(aDevice, "/u", p => p.HasExited && p.ExitCode == 0) && AppRun.WaitFor(() => aLines(2), 10), "uninstall");
		Assert.Equal(new[] { Path.Combine(TestData.InstallDir, "Setup.ini"), "" }, File.ReadAllLines(aLog));
		Directory.Delete(aDevice, true);
	}

	[Fact]
	public void InstallWithoutDeviceOrCompactFramework2Warns()
	{
		// No device folder: the connection warning; a device with only version 1.0: the framework's.
		string aOld = Device("1.0.4292.0");
		foreach (string[] aCase in new[] { new[] { aOld + "-none", "Warning" }, new[] { aOld, "Error" } })
			Assert.True(Run(aCase[0], "", p => Win32.FindWindowW(null, aCase[1]) != IntPtr.Zero), aCase[1]);
		Directory.Delete(aOld, true);
	}
}
