/*
 * Reads a text configuration file to decide whether the hardware layer is stubbed and which
 * connection types it reports. It also builds dummy tables of wireless networks and modems from
 * the same file. The constructor sets the defaults (SSID filter on, every connection type off),
 * creates the empty tables and then calls readConfiguration, whose result becomes IsStubbed. The
 * Is* methods and the table getters only report what that single read produced; nothing is
 * reloaded later.
 */
namespace HardwareAssembly
{
	using System;
	using System.Data;
	using System.IO;
	using VeltaLio;

	public class HALTestStub
	{
		private bool		mbStub;
		private bool		mbSSIDFilter;
		private bool		mbWireless;
		private bool		mbWired;
		private bool		mbModem;
		private bool		mbISDN;
		private bool		mbGSM;
		private bool		mbPHS;

		/// <summary>
		/// The leading backslash lets this name be appended to the constructor's base path as is.
		/// </summary>
		string				mHALStubConfigurationName = "\\HALTestStubConfig.cfg";

		BaseDataTable		mWirelessData;
		/// <summary>
		/// Index of the last added network row, -1 while the table is empty; RSSI and MAC lines
		/// write to that row.
		/// </summary>
		int					mWirelessDataIndex;
		BaseDataTable		mModems;
		/// <summary>
		/// Index of the last added modem row, -1 while the table is empty; MODEMTYPE lines write to
		/// that row.
		/// </summary>
		int					mModemsIndex;

		public HALTestStub(string iBasePath)
		{
			mbStub = false;
			mbSSIDFilter = true;
			mbWireless = false;
			mbWired = false;
			mbModem = false;
			mbISDN = false;
			mbGSM = false;
			mbPHS = false;

			string[] colNames =
			{
				"CtlFlags",                   
				"APMacAddress",
				"SSID",
				"Privacy",
				"RSSI",
				"NetworkType",
				"InfrastructureMode",
				"KeyIndex",
				"KeyLength",
				"WepKey",
				"AuthenticationMode",
				"Enable8021x",
				"DeviceName",
				"MediaAccessType",
				"AccessProc"
			};

			mWirelessData = new BaseDataTable(false, "DummyWireless", colNames);
			mWirelessDataIndex = -1;

			string[] modemColNames =
			{
				"ModemName",
				"ModemType"
			};

			mModems = new BaseDataTable(false, "DummyModems", modemColNames);
			mModemsIndex = -1;

			try
			{
				// readConfiguration catches its own errors and returns false, so a missing file
				// leaves the stub off.
				mbStub = readConfiguration(iBasePath+mHALStubConfigurationName);
			}
			catch
			{}

		}

		public bool IsStubbed()
		{
			return mbStub;
		}

		public bool IsSSIDFilterOn()
		{
			return mbSSIDFilter;
		}

		public void SetWirelessNetwork(string SSID)
		{
		}

		public bool IsModem()
		{
			return mbModem;
		}

		public bool IsISDN()
		{
			return mbISDN;
		}

		public bool IsGSM()
		{
			return mbGSM;
		}

		public bool IsPHS()
		{
			return mbPHS;
		}

		public bool IsWired()
		{
			return mbWired;
		}

		public bool IsWireless()
		{
			return mbWireless;
		}

		public BaseDataTable GetWirelessNetworks()
		{
			// Returns a copy, so callers can change it freely; GetModems hands out the live table
			// instead.
			return (BaseDataTable)mWirelessData.Copy();
		}

		public BaseDataTable GetModems()
		{
			return mModems;
		}

		protected bool readConfiguration(string iPath)
		{
			// Stays true when the file is read but has no STUB line; only an explicit STUB value
			// other than TRUE turns it off.
			bool bStub = true;

			// Open the HAL stub configuration file.
			try
			{
				string	comment = "//";

				StreamReader sr = File.OpenText(iPath);
				// The first line is a header and is never parsed.
				string line = sr.ReadLine();    // read the first header line

				while ((line = sr.ReadLine()) != null)
				{
					// ignore comment, and empty lines
					if (line.IndexOf(comment) < 0)
					{
						// Any line containing // anywhere is skipped whole. Each remaining line is
						// tested against every key in turn, and a matching key replaces line with
						// the text after it, so the later tests run on that value.
						string	key;
						int		p;

						key = "STUB=";
						p = line.IndexOf(key);
						if ( p >= 0 )
						{
							line = line.Substring(key.Length+p);
							// Only the exact, case-sensitive text TRUE with nothing after it
							// enables a flag; TRUE with trailing spaces counts as false.
							if (line == "TRUE")
								bStub = true;
							else
								bStub = false;
						}

						key = "SSIDFilter=";
						p = line.IndexOf(key);
						if ( p >= 0 )
						{
							line = line.Substring(key.Length+p);
							if (line == "TRUE")
								mbSSIDFilter = true;
							else
								mbSSIDFilter = false;
						}

						key = "WIRED=";
						p = line.IndexOf(key);
						if ( p >= 0 )
						{
							line = line.Substring(key.Length+p);
							if (line == "TRUE")
								mbWired = true;
							else
								mbWired = false;
						}

						key = "WIRELESS=";
						p = line.IndexOf(key);
						if ( p >= 0 )
						{
							line = line.Substring(key.Length+p);
							if (line == "TRUE")
							{
								mbWireless = true;
							}
							else
							{
								mbWireless = false;
							}
						}

						key = "GSM=";
						p = line.IndexOf(key);
						if ( p >= 0 )
						{
							line = line.Substring(key.Length+p);
							if (line == "TRUE")
							{
								mbGSM = true;
							}
							else
							{
								mbGSM = false;
							}
						}

						key = "ISDN=";
						p = line.IndexOf(key);
						if ( p >= 0 )
						{
							line = line.Substring(key.Length+p);
							if (line == "TRUE")
								mbISDN = true;
							else
								mbISDN = false;
						}

						key = "PHS=";
						p = line.IndexOf(key);
						if ( p >= 0 )
						{
							line = line.Substring(key.Length+p);
							if (line == "TRUE")
								mbPHS = true;
							else
								mbPHS = false;
						}

						key = "DIALUP=";
						p = line.IndexOf(key);
						if ( p >= 0 )
						{
							line = line.Substring(key.Length+p);
							if (line == "TRUE")
							{
								mbModem = true;
							}
							else
							{
								mbModem = false;
							}
						}

						key = "MODEMNAME=";
						p = line.IndexOf(key);
						if ( p >= 0 )
						{
							DataRow modem;

							modem = mModems.NewRow();
							modem["ModemName"] = line.Substring(key.Length+p);

							mModems.Rows.Add(modem);
							// Each MODEMNAME line starts a new modem row that later MODEMTYPE
							// lines fill in.
							mModemsIndex++;
						}

						key = "MODEMTYPE=";
						p = line.IndexOf(key);
						if ( p >= 0 )
						{
							// A MODEMTYPE line before any MODEMNAME line leaves the index at -1,
							// so the lookup throws and readConfiguration returns false.
							mModems.Rows[mModemsIndex]["ModemType"] = line.Substring(key.Length+p);
						}

						key = "SSID=";
						p = line.IndexOf(key);
						if ( p >= 0 )
						{
							DataRow network;

							network = mWirelessData.NewRow();
							network["SSID"] = line.Substring(key.Length+p);

							// Every network gets the same fixed placeholder values for all columns
							// other than SSID, RSSI and the AP MAC.
							network["CtlFlags"] = "0";
							network["Privacy"] = "0";
							network["NetworkType"] = "0";
							network["InfrastructureMode"] = "0";
							network["KeyIndex"] = "0";
							network["KeyLength"] = "10";
							network["WepKey"] = "0123456789";
							network["AuthenticationMode"] = "0";
							network["Enable8021x"] = "0";
							network["DeviceName"] = "DummyNIC";
							network["MediaAccessType"] = "0x1000010";
							network["AccessProc"] = "";

							mWirelessData.Rows.Add(network);
							mWirelessDataIndex++;
						}
						key = "RSSI=";
						p = line.IndexOf(key);
						if ( p >= 0 )
						{
							// RSSI and MAC lines apply to the most recent SSID line, and they hit
							// the same -1 failure when no SSID line came first.
							mWirelessData.Rows[mWirelessDataIndex]["RSSI"] = line.Substring(key.Length+p);
						}
						key = "MAC=";
						p = line.IndexOf(key);
						if ( p >= 0 )
						{
							mWirelessData.Rows[mWirelessDataIndex]["APMacAddress"] = line.Substring(key.Length+p);
						}
					}
				}
				sr.Close();
			}
			catch
			{
				// Any read or parse error makes the whole result false, even after a STUB=TRUE
				// line; flags set from earlier lines keep their values.
				return false;
			}

			return bStub;
		}
	}
}
