/*
 * Checks the data layer on its own, on a fresh copy of the install's data each time: phonebook
 * lookups by country, region and city, settings written to the encoded store and read back, and
 * dialing strings built from the dial rules.
 */
using System.Data;
using System.IO;
using mivaRen;
using soldeTec;
using Xunit;

public class DataTests
{
	[Fact]
	public void ShippedDataAnswersACountryRegionCityPhonebookSearch()
	{
		TestData.Load(TestData.CopyDataDir());
		Assert.Equal(2, sydeTixData.GetCountryNameList(null, null).Rows.Count);
		Assert.Equal("All Cities (Nationwide)", sydeTixData.GetRegionNameList(null, "US").Rows[0]["Name"]);
		Assert.Equal(2, sydeTixData.GetCityNameList(null, "US", "CA").Rows.Count);
		DataTable aBook = sydeTixData.GetPhoneBook(null, "US", "CA", "San Jose");
		Assert.Contains(aBook.Select(), r => (string)r["PopID"] == "P100" && (string)r["Phone"] == "5550100");
		Assert.Equal("1FG", sydeTixData.GetCountryDialRule("US").Rows[0]["LongDistanceRule"]);
	}

	[Fact]
	public void EncodedStoreWrittenByTheDataLayerReadsBack()
	{
		string aDir = TestData.CopyDataDir();
		TestData.Load(aDir);
		// Loading does not create config.ini. The second Load shows that a value written with
		// SetUserPrefValue is read back along with the shipped configuration.
		Assert.False(File.Exists(Path.Combine(aDir, "config.ini")));
		sydeTixData.SetUserPrefValue("Update.Settings.AutoCheck", "TRUE");
		TestData.Load(aDir);
		Assert.Equal("example.net", sydeTixData.GetConfigValue("DomainName"));
		Assert.Equal("TRUE", sydeTixData.GetUserPrefValue("Update.Settings.AutoCheck", "FALSE"));
	}

	[Fact]
	public void DialStringIsAssembledFromTheDialRules()
	{
		TestData.Load(TestData.CopyDataDir());
		DialString aDial = DialString.GetUserPrefDialString();
		aDial.OutsideLine = "9";
		aDial.LocationSame = false;
		aDial.FromAreacode = "212";
		aDial.ToAreacode = "408";
		aDial.ToNumber = "5550100";
		// Because the locations differ, the expected string is the outside line and a comma, then
		// 1, the area code 408 and the number.
		Assert.Equal("9,14085550100", aDial.CalcDialingString(true));
		aDial.ToCountryISOCode = "DE";
		aDial.ToAreacode = "30";
		Assert.Equal("9,01149305550100", aDial.CalcDialingString(true));
	}
}
