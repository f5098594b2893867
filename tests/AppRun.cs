using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using mivaRen;
using taltaFen;
using VeltaLio;
using Xunit;

/// <summary>
/// The program's own Main run on a thread of the test process to its ready state, on a copy of
/// the stand-in device; steps run on its UI thread as a user's clicks would.
/// </summary>
public class AppRun : IDisposable
{
	public readonly string Device = Path.Combine(Path.GetTempPath(), "jl3dev-" + Guid.NewGuid().ToString("N"));
	private readonly Thread mMain;
	// The install's data as built, put back before every start: runs write their bookmarks,
	// history and phonebook updates there as the program does.
	private static readonly string sData = Path.Combine(TestData.InstallDir, "Support", "Data");
	private static readonly string sBuilt = CopyDir(sData, Path.Combine(Path.GetTempPath(), "jl3data-" + Guid.NewGuid().ToString("N")));

	static string CopyDir(string iFrom, string iTo)
	{
		Directory.CreateDirectory(iTo);
		foreach (string aFile in Directory.GetFiles(iFrom))
			File.Copy(aFile, Path.Combine(iTo, Path.GetFileName(aFile)));
		foreach (string aDir in Directory.GetDirectories(iFrom))
			CopyDir(aDir, Path.Combine(iTo, Path.GetFileName(aDir)));
		return iTo;
	}

	public AppRun()
	{
		Assert.Equal("", string.Join(",", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name)));
		Directory.Delete(sData, true);
		CopyDir(sBuilt, sData);
		Directory.CreateDirectory(Device);
		foreach (string aFile in Directory.GetFiles(Path.Combine(TestData.InstallDir, "..", "stubs", "device")))
			File.Copy(aFile, Path.Combine(Device, Path.GetFileName(aFile)));
		Environment.SetEnvironmentVariable("STUB_DEVICE", Device);
		// The program makes its own thread manager, as at a real start.
		ThreadMgr.SThreadMgr = null;
		mMain = new Thread(() =>
		{
			// The thread gets its window message queue first, as the process's first thread has it
			// when the program starts alone; the program's timers are started before its windows.
			Application.DoEvents();
			typeof(jalsaLor3App).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
		});
		// A program that does not end fails its test without keeping the test run alive.
		mMain.IsBackground = true;
		mMain.Start();
		Assert.True(WaitFor(() => EAppStates.appIdle.Equals(State), 60), "ready");
	}

	public static object State
	{
		get { return typeof(jalsaLor3App).GetField("mAppState", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
	}

	public static bool ThruputRunning()
	{
		return Win32.ProcessEntry.GetProcesses().Any(p => p.ExeFile == "Thruput.exe");
	}

	public static bool WaitFor(Func<bool> iCondition, int iSeconds)
	{
		for (int i = 0; i < iSeconds * 10 && !iCondition(); i++)
			Thread.Sleep(100);
		return iCondition();
	}

	public static T OnUI<T>(Func<T> iStep)
	{
		return (T)jalsaLor3App.thePrimaryForm.Invoke(iStep);
	}

	public static void OnUI(Action iStep)
	{
		jalsaLor3App.thePrimaryForm.Invoke(iStep);
	}

	/// <summary>A private field of a form, such as a combo box.</summary>
	public static T Field<T>(object iObject, string iName)
	{
		return (T)iObject.GetType().GetField(iName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(iObject);
	}

	/// <summary>Calls a form's private handler, as a click does.</summary>
	public static void Click(object iForm, string iHandler)
	{
		iForm.GetType().GetMethod(iHandler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(iForm, new object[] { iForm, EventArgs.Empty });
	}

	/// <summary>Waits for a dialog of the given type to open, returns its text, closes it.</summary>
	public static string CloseDialog(string iTypeName, Func<Form, string> iText)
	{
		Form aForm = null;
		Assert.True(WaitFor(() => (aForm = OnUI(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == iTypeName))) != null, 20), iTypeName);
		return OnUI(() => { string aText = iText(aForm); aForm.Close(); return aText; });
	}

	public void Dispose()
	{
		AppStatus.SSetAppState(EAppStates.GearDown);
		Assert.True(mMain.Join(60000), "exit " + string.Join(",", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name)));
		Assert.True(WaitFor(() => !ThruputRunning(), 20), "Thruput.exe ended");
		Environment.SetEnvironmentVariable("STUB_DEVICE", null);
	}
}
