/*
 * Builds the digit string a modem dials from a set of dialing properties and a destination held in
 * DialString, and stores those properties in user preferences or in current-connect, bookmark and
 * history rows. Properties come in through GetUserPrefDialString or GetFromConnectRow.
 * CalcDialingString then either expands the calling-card sequence, or refreshes country and
 * area-code rules through UpdateDialingRules, picks one in calcLocationDialString and expands it
 * in calcFromRule. The SaveTo methods write the components first and the assembled, blank-stripped
 * string after them. SystemNotificationHandler gives dialogs a message queue that exists before
 * they subscribe to system notifications.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data;

using taltaFen;
using HardwareAssembly;
using soldeTec;
using VeltaLio;

namespace mivaRen
{
    /// <summary>
    /// Holds one set of dialing properties plus the destination. The TAPI codes and rule strings
    /// are not exposed as properties; UpdateDialingRules fills them, and calcFromRule expands a
    /// rule against the to-side fields.
    /// </summary>
    public class DialString
    {
        public string OutsideLine
        {
            get { return outsideLine; }
            set { outsideLine = value; }
        }
        public string DisableCallWaiting
        {
            get { return disableCallWaiting; }
            set { disableCallWaiting = value; }
        }
		public string DialUsing
        {
            get { return dialUsing; }
            set { dialUsing = value; }
        }
        public bool UseLocationRules
        {
            get { return useLocationRules; }
            set { useLocationRules = value; }
        }
        public bool LocationSame
        {
            get { return locationSame; }
            set { locationSame = value; }
        }
 
        public string FromCountryISOCode
        {
            get { return fromCountryISOCode; }
            set { fromCountryISOCode = value; }
        }
        public string AreacodeRuleIndex
        {
            get { return areacodeRuleIndex; }
            set { areacodeRuleIndex = value; }
        }
        public string AreacodeRule
        {
            // Parses AreacodeRuleIndex and returns the matching localized label. An index outside
            // 0 to 2 throws, and so does non-numeric text in Convert.ToInt32.
            get { return areacodeRuleItems[Convert.ToInt32(areacodeRuleIndex)]; }
            set { }
        }
        public string FromAreacode
        {
            get { return fromAreacode; }
            set { fromAreacode = value; }
        }
        public string CallingCardSequence
        {
            get { return callingCardSequence; }
            set { callingCardSequence = value; }
        }
        public string CallingCardPIN
        {
            get { return callingCardPIN; }
            set { callingCardPIN = value; }
        }
        
        public string[] DisableCallWaitingItems
        {
            get { return disableCallWaitingItems; }
            set { }
        }
        public string[] AreacodeRuleItems
        {
            get { return areacodeRuleItems; }
            set { }
        }
        public string ToCountryISOCode
        {
            get { return toCountryISOCode; }
            set { toCountryISOCode = value; }
        }

        public string ToAreacode
        {
            get { return toAreacode; }
            set { toAreacode = value; }
        }
        public string NormalAreacodeRule
        {
            get { return normalAreacodeRule; }
            set { normalAreacodeRule = value; }
        }
        public string ModemType
        {
            get { return modemType; }
            set { modemType = value; }
        }
        public string ToNumber
        {
            get { return toNumber; }
            set { toNumber = value; }
        }
        /// <summary>
        /// Only the text "1" selects the all-city rule in calcLocationDialString. Neither loader in
        /// this class sets it, so it stays null until assigned, and the all-city branch is then
        /// skipped.
        /// </summary>
        public string ToIsAllCity
        {
            get { return toIsAllCity; }
            set { toIsAllCity = value; }
        }
        
        string 	outsideLine;
        string 	disableCallWaiting;
        string 	dialUsing;
        bool 	useLocationRules;
        bool 	locationSame;
        string 	fromCountryISOCode;
        string 	areacodeRuleIndex;
        string 	fromAreacode;
        string 	callingCardSequence;
        string 	callingCardPIN;
        string 	toCountryISOCode;
        string 	toAreacode;
        string 	normalAreacodeRule;
        string 	modemType;
        string 	toNumber;
        string 	toIsAllCity;
        /// <summary>
        /// These six fields are written only by UpdateDialingRules and stay null until it runs with
        /// useLocationRules true.
        /// </summary>
        string 	fromCountryTAPICode;
        string 	toCountryTAPICode;
        string 	dialingRuleLocal;
        string	dialingRuleLong;
        string 	dialingRuleIntl;
        string 	dialingRuleAll;
        
        /// <summary>
        /// Choices for DisableCallWaiting. The empty first entry means no code is added. The others
        /// already end in a comma, so calcFromRule appends them without adding one.
        /// </summary>
        string[] disableCallWaitingItems = { "", "*70,", "1170,", "70#," };
        /// <summary>
        /// Positions 0, 1 and 2 match the AreacodeRuleIndex values "0", "1" and "2" tested in
        /// calcLocationDialString. The constructor replaces these placeholder texts with localized
        /// labels, and because this is an instance field initializer each DialString writes only to
        /// its own array.
        /// </summary>
        string[] areacodeRuleItems = 
                { "NoRmAl", "ArEa CoDe", "1 + ArEa CoDe" };

        public DialString()
        {
            areacodeRuleItems[0] = ResWrapper.GetString("G0003.Normal");
            areacodeRuleItems[1] = ResWrapper.GetString("G0003.AreaCode");
            areacodeRuleItems[2] = ResWrapper.GetString("G0003.1Plus");
        }
        
        /// <summary>
        /// Loads the dialing properties from user preferences, with the given defaults for missing
        /// values. It points the destination at the stored origin so the rules can be computed at
        /// once.
        /// </summary>
        public static DialString GetUserPrefDialString()
        {
            DialString ds = new DialString();
            
            ds.outsideLine = sydeTixData.GetUserPrefValue("DialProperties.General.OutsideLine", "");
                ds.disableCallWaiting = sydeTixData.GetUserPrefValue("DialProperties.General.DisableCallWaiting", "");

            ds.dialUsing = sydeTixData.GetUserPrefValue("DialProperties.General.DialUsing", "TONE");
            string val =  sydeTixData.GetUserPrefValue("DialProperties.UseLocationRules", "TRUE");
            // Only the exact text "TRUE" yields true; "true" or any other value gives false,
            // matching the "TRUE" and "FALSE" strings that SaveToUserPref writes.
            ds.useLocationRules = (val == "TRUE");
            
            val = sydeTixData.GetUserPrefValue("DialProperties.DialLocation.UseSameLocation", "TRUE");
            ds.locationSame = (val == "TRUE");
            
            ds.fromCountryISOCode = sydeTixData.GetUserPrefValue("DialProperties.DialLocation.FromCountryName", "US");
            ds.areacodeRuleIndex = sydeTixData.GetUserPrefValue("DialProperties.DialLocation.AreaCodeRuleIndex", "0");
            ds.fromAreacode = sydeTixData.GetUserPrefValue("DialProperties.DialLocation.FromAreaCode", "000");
            ds.callingCardSequence = sydeTixData.GetUserPrefValue("DialProperties.CallingCard.DialSequence", "");
            ds.callingCardPIN = sydeTixData.GetUserPrefValue("DialProperties.CallingCard.PIN", "");
            
            // With the to-side equal to the from-side, calcLocationDialString takes the
            // same-country path. For rule index "0" and equal area codes it uses the local rule.
            ds.toCountryISOCode = ds.fromCountryISOCode;
            ds.toAreacode = ds.fromAreacode;
            ds.toNumber = "8675309";
            ds.modemType = "D";
            // Fills the TAPI codes and rule strings now. If UseLocationRules was read as false, it
            // returns without touching them.
            ds.UpdateDialingRules();       
            
            return ds;
        }
        public void SaveToUserPref()
        {
            sydeTixData.SetUserPrefValue("DialProperties.General.OutsideLine", outsideLine);
            sydeTixData.SetUserPrefValue("DialProperties.General.DisableCallWaiting", disableCallWaiting);
            sydeTixData.SetUserPrefValue("DialProperties.General.DialUsing", dialUsing);
            if (useLocationRules)
                sydeTixData.SetUserPrefValue("DialProperties.UseLocationRules", "TRUE");
            else
                sydeTixData.SetUserPrefValue("DialProperties.UseLocationRules", "FALSE");
            // When the same location is used, fixed placeholders are stored instead of the
            // from-location. On the next calculation with LocationSame true, UpdateDialingRules
            // overwrites the "00" country and the "000" area code with the destination's, and the
            // rule index reads back as "0".
            if (!locationSame)
            {
                sydeTixData.SetUserPrefValue("DialProperties.DialLocation.UseSameLocation", "FALSE");
                sydeTixData.SetUserPrefValue("DialProperties.DialLocation.FromCountryName", fromCountryISOCode);
                sydeTixData.SetUserPrefValue("DialProperties.DialLocation.AreaCodeRuleIndex", areacodeRuleIndex);
                sydeTixData.SetUserPrefValue("DialProperties.DialLocation.FromAreaCode", fromAreacode);
            }
            else
            {
                sydeTixData.SetUserPrefValue("DialProperties.DialLocation.UseSameLocation", "TRUE");
                sydeTixData.SetUserPrefValue("DialProperties.DialLocation.FromCountryName", "00");
                sydeTixData.SetUserPrefValue("DialProperties.DialLocation.AreaCodeRuleIndex", "0");
                sydeTixData.SetUserPrefValue("DialProperties.DialLocation.FromAreaCode", "000");
            }            
            sydeTixData.SetUserPrefValue("DialProperties.CallingCard.DialSequence", callingCardSequence);
            sydeTixData.SetUserPrefValue("DialProperties.CallingCard.PIN", callingCardPIN);
        }

        /// <summary>
        /// Rebuilds properties from a connection row's DialString columns. Each cast to string
        /// throws InvalidCastException if a column holds DBNull. Rules are not computed here;
        /// CalcDialingString computes them when it is called.
        /// </summary>
        public static DialString GetFromConnectRow(DataRow iRow)
        {
          DialString ds = new DialString();

          ds.OutsideLine = (string)iRow["DialStringOutsideLine"];
          ds.DisableCallWaiting = (string)iRow["DialStringDisableCallWaiting"];
          ds.DialUsing = (string)iRow["DialStringDialUsing"];
          // Uses the same exact "TRUE" test as GetUserPrefDialString, so any other text, including
          // "True", reads as false.
          if ((string)iRow["DialStringUseLocationRules"] == "TRUE") ds.UseLocationRules = true; else ds.UseLocationRules = false;
          if ((string)iRow["DialStringLocationSame"] == "TRUE") ds.LocationSame = true; else ds.LocationSame = false;
          ds.FromCountryISOCode = (string)iRow["DialStringFromCountryISOCode"];
          ds.FromAreacode = (string)iRow["DialStringFromAreacode"];
          ds.AreacodeRuleIndex = (string)iRow["DialStringAreacodeRuleIndex"];
          ds.CallingCardSequence = (string)iRow["DialStringCallingCardSequence"];
          ds.CallingCardPIN = (string)iRow["DialStringCallingCardPIN"];
          ds.ToCountryISOCode = (string)iRow["DialStringToCountryISOCode"];
          ds.ToAreacode = (string)iRow["DialStringToAreacode"];
          ds.NormalAreacodeRule = (string)iRow["DialStringNormalAreacodeRule"];
          ds.ToNumber = (string)iRow["DialStringToNumber"];
          // ModemType is derived from the row's MediaAccessType rather than read from a DialString
          // column, and only the value "P" changes which rule calcLocationDialString uses.
          ds.ModemType = APhonebook.CalculateSQMAccessType((string)iRow["MediaAccessType"]);
          return ds;
        }

        /// <summary>
        /// SaveToCurrentConnect, SaveToBookmark and SaveToHistory follow one pattern for different
        /// rows: write the components, then the assembled dial string.
        /// </summary>
        public void SaveToCurrentConnect(DataRow iRow)
        {
            sydeTixData.SetDialStringInfoCurrentConnect(
                        iRow,
                        this.OutsideLine,
                        this.DisableCallWaiting,
                        this.DialUsing,
                        this.UseLocationRules,
                        this.LocationSame,
                        this.FromCountryISOCode,
                        this.FromAreacode,
                        this.AreacodeRuleIndex,
                        this.CallingCardSequence,
                        this.CallingCardPIN);

            // CalcDialingString runs after the components are written. With location rules on,
            // UpdateDialingRules may rewrite FromCountryISOCode and FromAreacode, so the stored
            // components keep the values from before that rewrite while the assembled string uses
            // the values after it.
            sydeTixData.SetAssembledDialStringCurrentConnect(iRow, this.CalcDialingString(true));
        }

        public void SaveToBookmark(DataRow iRow)
        {
          sydeTixData.SetDialStringInfoBookmark(
              iRow,
              this.OutsideLine,
              this.DisableCallWaiting,
              this.DialUsing,
              this.UseLocationRules,
              this.LocationSame,
              this.FromCountryISOCode,
              this.FromAreacode,
              this.AreacodeRuleIndex,
              this.CallingCardSequence,
              this.CallingCardPIN);

          sydeTixData.SetAssembledDialStringBookmark(iRow, this.CalcDialingString(true));
        }

        public void SaveToHistory(DataRow iRow)
        {
            sydeTixData.SetDialStringInfoHistory(
				iRow,
				this.OutsideLine,
				this.DisableCallWaiting,
				this.DialUsing,
				this.UseLocationRules,
				this.LocationSame,
				this.FromCountryISOCode,
				this.FromAreacode,
				this.AreacodeRuleIndex,
				this.CallingCardSequence,
				this.CallingCardPIN);

            sydeTixData.SetAssembledDialStringHistory(iRow, this.CalcDialingString(true));
        }
        
		/// <summary>
		/// Resolves the four rule strings and both TAPI country codes from the country, area-code
		/// and overlay lookups, with each later lookup overriding part of the earlier result. As a
		/// side effect, it changes fromCountryISOCode and fromAreacode when LocationSame is set or
		/// when the from area code is the "000" placeholder.
		/// </summary>
		public void UpdateDialingRules()
        {
            // When location rules are off, the earlier rule strings are left as they were, and
            // CalcDialingString uses the calling-card sequence instead.
            if (!this.useLocationRules)
                return;	// defaults
                
            DataTable dt = null;
            // These are cleared first so that a country with no dial-rule row yields empty rules.
            // calcFromRule turns an empty rule into only the outside-line and call-waiting prefix.
            dialingRuleLocal = "";
            dialingRuleLong = "";
            dialingRuleIntl = "";
            dialingRuleAll = "";
            fromCountryTAPICode = "";
            
            // The from-side must be settled here, before any lookup below reads it.
            if (this.locationSame)
            {
                fromCountryISOCode = toCountryISOCode;
                fromAreacode = toAreacode;
            }
            else
                if (fromAreacode == "000")
                    fromAreacode = toAreacode;
         
            // A country code of fewer than two characters skips every from-side lookup, which
            // leaves the rules empty.
            if (fromCountryISOCode.Length > 1)
            {
                dt = sydeTixData.GetCountryDialRule(fromCountryISOCode);
                if (dt != null && dt.Rows.Count > 0)
                {
                    fromCountryTAPICode = (string)dt.Rows[0]["CountryTAPICode"];
                    dialingRuleLocal = (string)dt.Rows[0]["LocalRule"];
                    dialingRuleLong = (string)dt.Rows[0]["LongDistanceRule"];
                    dialingRuleIntl = (string)dt.Rows[0]["InternationalRule"];
                    dialingRuleAll = (string)dt.Rows[0]["AllCityRule"];
                }                    

                // An area-code row overrides only the local rule; the long-distance, international
                // and all-city rules keep the country values. Example: origin US with area code
                // 206 takes the country's four rules, then replaces the local rule with the row
                // found for 206.
                if (fromAreacode.Length > 0)
                {
                    dt = sydeTixData.GetAreaCodeDialRule(fromCountryISOCode, fromAreacode);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        dialingRuleLocal = (string)dt.Rows[0]["Rule"];
                    }
                }
            }
            
            // This sets the destination code that calcFromRule inserts for each E in the chosen
            // rule.
            if (toCountryISOCode.Length > 1)
            {
                dt = sydeTixData.GetCountryDialRule(toCountryISOCode);
                if (dt != null && dt.Rows.Count > 0)
                {
                    toCountryTAPICode = (string)dt.Rows[0]["CountryTAPICode"];
                }
            }

            
            // The overlay lookup runs only within one country, between two different non-empty
            // area codes, and a row it finds replaces the long-distance rule. Example: from 206 to
            // 425 looks up (country, 425, 206). With rule index "0", calcLocationDialString uses
            // the long-distance rule for exactly this case unless ToIsAllCity is "1".
            if (toCountryISOCode == fromCountryISOCode)
                if (toAreacode.Length > 0 && fromAreacode.Length > 0)
                    if (toAreacode != fromAreacode)
                    {
                        dt = sydeTixData.GetAreaCodeOverlay(toCountryISOCode, toAreacode, fromAreacode);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            dialingRuleLong = (string)dt.Rows[0]["Rule"];
                        }
                    }
		}
	
		/// <summary>
		/// Rebuilds the rules on every call when location rules are on, so a changed destination or
		/// location is picked up without a separate UpdateDialingRules call.
		/// </summary>
		public string CalcDialingString(bool iStripBlanks)
		{           
            string s;
            
	       	if (!useLocationRules)
	        {
	          	s = calcCallingCardDialString();
	        }
	        else
	        {
	          	UpdateDialingRules();
	          	s = calcLocationDialString();
	        }

	        // Spaces copied from rules, prefixes or numbers are removed here, and every SaveTo
	        // method passes true.
	        if (iStripBlanks)
                s = s.Replace(" ","");
	        
	        return s;
		}
		
        /// <summary>
        /// Expands a rule sequence into dial characters. It writes the outside line plus a comma,
        /// then the call-waiting code, then each sequence character with E, F, G and H replaced by
        /// the destination TAPI code, area code, number and iPIN. Example: outside line "9",
        /// call-waiting "*70,", sequence "1FG", area "425" and number "5551234" give
        /// "9,*70,14255551234".
        /// </summary>
        protected string calcFromRule(string iSequence, string iPIN)
        {
            string d = "";

            if (outsideLine.Length > 0)
                d = d + outsideLine + ",";
            if (disableCallWaiting.Length > 0)
                d += disableCallWaiting;
            
            char c;
            for (int i = 0; i < iSequence.Length; ++i)
            {
                c = iSequence[i];
                switch (c)
                {
                    // Commas, ! and $ in a rule are dropped, so commas in the result come only
                    // from the outside-line suffix or the call-waiting code. Letters are matched
                    // case-sensitively, and any other character, such as a digit, is copied
                    // unchanged.
                    case ',': break;
                    case '!': break;
                    case '$': break;
                    case 'E':
                        d += toCountryTAPICode; break;
                    case 'F':
                        d += toAreacode; break;
                    case 'G':
                        d += toNumber; break;
                    case 'H':
                        d += iPIN; break;
                    default:
                        d += c; break;
                }
            }
            
            return d;
        }

        /// <summary>
        /// With location rules off, only the calling-card sequence drives the result, and each H in
        /// it becomes the stored PIN.
        /// </summary>
        protected string calcCallingCardDialString()
        {
            return calcFromRule(callingCardSequence, callingCardPIN);
        }
        
        /// <summary>
        /// Picks which rule to expand. Location rules always pass an empty PIN, so any H in them
        /// expands to nothing.
        /// </summary>
        protected string calcLocationDialString()
        {
			string ds = "";

            if (modemType == "P")	// always international dialing for X.25
            {
                ds = calcFromRule(dialingRuleLong, "");
                return ds;
            }
            
            // In the same country, rule index "0" follows the looked-up rules, "1" dials area code
            // and number, and any other value, including "2", dials 1 plus area code and number.
            // Example: index "2" with area "425" and number "5551234" gives "14255551234" after
            // the prefixes.
            if (toCountryISOCode == fromCountryISOCode)
            {
                if (areacodeRuleIndex == "0")
                {
                    if (toIsAllCity == "1")
                    {
                        ds = calcFromRule(dialingRuleAll, "");
                    }
                    else if (fromAreacode != toAreacode)
                    {
                        ds = calcFromRule(dialingRuleLong, "");
                    }
                    else
                    {
                        ds = calcFromRule(dialingRuleLocal, "");
                    }
                }
                else if (areacodeRuleIndex == "1")
                    ds = calcFromRule("FG", "");
                else
                    ds = calcFromRule("1FG", "");
            }
            else
              	ds = calcFromRule(dialingRuleIntl, "");
            
	        return ds;
        }
    }
 
    // base class for processing system notification in dialogs, base class is used
    // by connecting form. 
    public abstract class SystemNotificationHandler
    {
        // Ready Power Off notification should be taken as Abort connection, however,
        // If the connecting form is brought to the front from main window, any
        // system notification during connecting form's OnLoad event will be lost and
        // not processed, as a result when user is clicking Yes to the confirmation dialog
        // regarding exiting application, the application may abort before processing
        // Ready Power Off message, as a result, the cradle screen won't be shown.
        // To resolve the issue, we have to set up special notification queue for notifications
        // sent before the form's OnLoad event.
        // Subclass of this class need to process Ready Power Off notification in the 
        // constructor, after mIPCQ is initialized.
        protected IPCMessageQueue          mIPCQ;

        /// <summary>
        /// The queue is created before the handler is subscribed, so mIPCQ exists by the time
        /// HandleSystemNotificationEvent can first run. A subclass constructor runs after this one
        /// and can rely on both.
        /// </summary>
        protected SystemNotificationHandler(SystemNotificationThread iSysNtfThread,
                                            string queueName)
        {
            mIPCQ = new IPCMessageQueue(queueName, true);
            iSysNtfThread.OnSystemNotificationEvent += 
                new SystemNotificationThread.SystemNotificationEventHandler(
                    HandleSystemNotificationEvent);
        }
        
        /// <summary>
        /// Returns the Queue value of the underlying IPCMessageQueue.
        /// </summary>
        public int Queue()  // for blocking test harness only
        {
            return mIPCQ.Queue;
        }

        /// <summary>
        /// The base versions do nothing; subclasses override them to add or remove their own
        /// registrations.
        /// </summary>
        public virtual void RegisterForNotifications()
        {
        }

        public virtual void UnregisterForNotifications()
        {
        }

        /// <summary>
        /// Receives the argument string of each event raised by the thread passed to the
        /// constructor, and runs on the thread that raises the event.
        /// </summary>
        public abstract void HandleSystemNotificationEvent(object sender, string arg);
    }
}
