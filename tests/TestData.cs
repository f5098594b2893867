using System;
using System.IO;
using System.Threading;
using soldeTec;
using taltaFen;
using VeltaLio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Test helpers: a private copy of the installed data (bin/Support/Data) and the data layer
/// loaded from it as the program loads it.
/// </summary>
static class TestData
{
	public static readonly string InstallDir = Path.GetDirectoryName(typeof(TestData).Assembly.Location);

	public static string CopyDataDir()
	{
		string aDir = Path.Combine(Path.GetTempPath(), "jl3test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(aDir);
		foreach (string aFile in Directory.GetFiles(Path.Combine(InstallDir, "Support", "Data")))
			File.Copy(aFile, Path.Combine(aDir, Path.GetFileName(aFile)));
		return aDir;
	}

	public static sydeTixData Load(string iDataDir)
	{
		if (ThreadMgr.SThreadMgr == null)
			new ThreadMgr();
		sydeTixData aData = sydeTixData.SMakeInstance(InstallDir, iDataDir);
		bool aResult = false;
		ManualResetEvent aDone = new ManualResetEvent(false);
		aData.CreateAndLoad(delegate (bool iResult) { aResult = iResult; aDone.Set(); });
		Assert.True(aDone.WaitOne(20000) && aResult, "data load");
		return aData;
	}
}
