// Stand-in for Windows Mobile's configuration API (Microsoft.WindowsMobile.Configuration), which
// exists only on the device. It answers the Wi-Fi query of an access point's Encryption from the
// stand-in device's networks in range: networks.txt of $STUB_DEVICE, else of stubs/device.
using System;
using System.IO;
using System.Xml;

namespace Microsoft.WindowsMobile.Configuration
{
	public static class ConfigurationManager
	{
		/// <summary>
		/// Returns the document with each Encryption parm-query of an access point answered as a
		/// parm holding the network's privacy code; an access point not in range throws.
		/// </summary>
		public static XmlDocument ProcessConfiguration(XmlDocument configDoc, bool metadata)
		{
			XmlDocument result = (XmlDocument)configDoc.Clone();
			foreach (XmlElement query in result.SelectNodes("//characteristic[@type='access-point']/characteristic/parm-query[@name='Encryption']"))
			{
				string ssid = ((XmlElement)query.ParentNode).GetAttribute("type");
				XmlElement parm = result.CreateElement("parm");
				parm.SetAttribute("name", "Encryption");
				parm.SetAttribute("value", privacyOf(ssid));
				query.ParentNode.ReplaceChild(parm, query);
			}
			return result;
		}

		private static string privacyOf(string ssid)
		{
			string dir = Environment.GetEnvironmentVariable("STUB_DEVICE");
			if (String.IsNullOrEmpty(dir))
				dir = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(typeof(ConfigurationManager).Assembly.Location)), "stubs/device");
			foreach (string line in File.ReadAllLines(Path.Combine(dir, "networks.txt")))
			{
				string[] fields = line.Split('\t');
				if (!line.StartsWith("#") && fields.Length > 2 && fields[0] == ssid)
					return fields[2];
			}
			throw new ArgumentException("no access point " + ssid);
		}
	}
}
