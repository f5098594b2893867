/*
 * Checks the resource layer, which the constructor sets up before each test from the test
 * assembly's folder, its Support/Images folder and the current culture. The first test looks up
 * text for a sample key of each family. The second test loads every image and icon that the code
 * asks the layer for.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using taltaFen;
using VeltaLio;
using Xunit;

public class ResourceTests
{
	static readonly string InstallDir = Path.GetDirectoryName(typeof(ResWrapper).Assembly.Location);

	public ResourceTests()
	{
		ResWrapper.SMakeInstance(InstallDir, Path.Combine(InstallDir, "Support", "Images"), CultureInfo.CurrentCulture);
	}

	[Fact]
	public void ResAssemblyGivesTextForEveryKeyFamily()
	{
		foreach (string aKey in new[] { "00002.Ready", "M0016.Exit", "G0001.Any", "E0005.LoadFailure", "C0002.NameError",
				"CL001.LoggedIn", "T0010.DataBlockFailed", "B0007.Copyright" })
			Assert.NotEqual("", ResWrapper.GetString(aKey));
		// The RAS line error text has to end in a space, and the WPA-PSK entry has to match its
		// exact text.
		Assert.EndsWith(" ", ResWrapper.GetString("E0004.RASLineError"));
		Assert.Equal("WPA-PSK/TKIP", ResWrapper.GetString("00012.WPAPSK"));
		// DescribeFailReason sets the static FailureReason from a code. The next check fails if
		// code 504 is described with the CF502 text.
		ConnectionFailureReason.DescribeFailReason(504);
		Assert.NotEqual(ResWrapper.GetString("CF502.ConnReason"), ConnectionFailureReason.FailureReason);
	}

	[Fact]
	public void EveryImageTheCodeLoadsExists()
	{
		var aNames = Enumerable.Range(0, 24).Select(i => "BW000.WL" + i + "Image")
			.Concat(new[] { "BG000.HelpBtnImage", "BG000.OkBtnImage", "BG000.CancelBtnImage" })
			.Select(ResWrapper.GetString)
			.Concat(new[] { "splash.bmp", "cobrand.bmp", "logo_customer_brand.bmp", "logo_partner_brand.bmp" });
		foreach (string aName in aNames)
			Assert.NotNull(ResWrapper.GetImage(aName));
		Assert.NotNull(ResWrapper.GetIcon("icon.ico"));
		// As the dialog loads it: a form built on this thread would keep the program's own from running.
		Assert.NotNull(new System.Resources.ResourceManager(typeof(FullOpenFileDialog)).GetObject("pictureBox1.Image"));
	}
}
