#region USING_DIRECTIVES

using System;
using System.Windows.Forms;
using FendeLio;
using System.Globalization;
using System.Drawing;
using System.ComponentModel;

#endregion // USING_DIRECTIVES

namespace ERService
{
    /// <summary>
    /// CtlComboboxTime - a regular combobox that shows times, one per half hour (i.e. of the form 2:00 PM, 2:30 PM).
    /// See ETimeComboboxType for complete doc.
    /// </summary>
    internal class CtlTimeCombobox : ComboBox
    {
        #region INTERNAL_DEBUGGING

        private const string dbgMODULENAME = "CtlTimeCombobox";

        #endregion // INTERNAL_DEBUGGING

        // ---------------------------------
        #region INIT_FUNCS

        /// <summary>
        /// OUTPUT_FORMAT - use locally if you need to output TimeSpan.
        /// </summary>
        public static string TimeToShortString(TimeSpan ts)
        {
            // Adding the span to the minimum date means only the time of day is shown. A day part
            // is dropped, so 1.01:30 displays as 1:30 AM in an en-US culture.
            return TimeToShortString(new DateTime(1, 1, 1) + ts);
        }
        public static string TimeToShortString(DateTime dt)
        {
            return dt.ToShortTimeString();
        }

        /// <summary>
        /// XFORM_TO_NUMBER - so that user displayed times will work relative to their time format.
        /// </summary>
        private static DateTime ShortStringToTime(string sTime)
        {
            DateTime dt = new DateTime(1, 1, 1);
            bool bError = true;
            string sFormatException = null;

            if (sTime != null)
            {
                sTime = sTime.Trim();
            }
            if (string.IsNullOrEmpty(sTime))
            {
                // return midnight, let validation logic figure out what to do.
                return dt;
            }

            // ----------
            for (int iState1 = 0; iState1 < 2 && bError != false; iState1++)
            {
                // ----------
                if (iState1 == 0)
                {
                    // try using as-is                    
                }
                else if (iState1 == 1)
                {
                    // try using FixIt
                    try
                    {
                        bError = false;
                        sTime = ShortStringToTime_FixIt(sTime);
                    }
                    catch (FormatException exp)
                    {
                        bError = true;
                        if (string.IsNullOrEmpty(sFormatException))
                        {
                            // return first format exception only.
                            sFormatException = exp.Message;
                        }
                    }

                    // skip below innerLoop if couldn't fix it.
                    if (bError)
                    {
                        // The FixIt message is kept as the first error only if the as-is parse
                        // produced none. With an as-is failure, the caller always sees that first
                        // message.
                        continue;
                    }

                    // don't let outer state switch throw an assert if about to exit.
                    bError = true;
                }
                else
                {
                    Globals.logAssert(false, dbgMODULENAME + ".ShortStringToTime", "81");
                }

                // ----------
                for (int iState2 = 0; iState2 < 2 && bError != false; iState2++)
                {
                    CultureInfo ci = null;
                    if (iState2 == 0)
                    {
                        ci = CultureInfo.CurrentCulture;
                    }
                    else if (iState2 == 1)
                    {
                        // If the current culture is not US then:
                        // try the US backup (it's the only one I know of that displays a time with AM and PM).
                        if (string.Compare(CultureInfo.CurrentCulture.Name, "en-US", true) == 0)
                        {
                            // en-US was already tried as the current culture, so a second try
                            // would only repeat the same failure.
                            continue;
                        }
                        ci = new CultureInfo("en-US");
                    }
                    else
                    {
                        Globals.logAssert(false, dbgMODULENAME + ".ShortStringToTime", "90");
                    }
                    try
                    {
                        bError = false;
                        // "t" is the culture's short time pattern, the same one ToShortTimeString
                        // writes. Text this control produced therefore parses back exactly.
                        dt = DateTime.ParseExact(sTime, new string[] { "t", "H:mm" }, ci, DateTimeStyles.None);
                    }
                    catch (FormatException exp)
                    {
                        bError = true;
                        if (string.IsNullOrEmpty(sFormatException))
                        {
                            // return first format exception only.
                            sFormatException = exp.Message;
                        }
                    }
                } // end of for (int iState2...)
            } // end of for (int iState1...)

            // return fist format exception if no good.
            if (bError)
            {
                // Empty or whitespace input never reaches here; it returns midnight of day 0
                // above.
                throw new FormatException(sFormatException);
            }

            // if we got here all is good.
            return dt;
        }

        /// <summary>
        /// XFORM_TO_NUMBER - to try to tolerate some common typing and formatting errors,
        /// when we try to parse them into a traditional US time format.
        /// </summary>
        private static string ShortStringToTime_FixIt(string sTime_)
        {
            string sTime    = sTime_;   // unformated time string
            string sMessage = null;     // assume good for now

            // Format is, h+:mm<:-><pP><mM> - e.g. 9, 9a, 9am, 10p, 10:5, 10:5p, 10:5 p, 10:5pm, 10:5a.
            string sHour            = null;
            int iHour               = 0;
            string sMinute          = null;
            int iMinute             = 0;
            string sPostfix         = null;

            // Parse the hour.
            int iCharBegin  = 0;
            int iCharCount  = 0;
            int iChar       = 0;
            for (;         // place iter outside to reuse below
                iChar < sTime.Length && char.IsDigit(sTime[iChar]);
                iChar++)
            { }

            iCharCount  = iChar - iCharBegin;
            if (iCharCount == 0)
            {
                // e.g. 10*p, p*10:3p, a*
                sMessage = "No hour";
                goto exit_label;
            }
            else
            {
                // get hour number from iCharCount
                sHour = sTime.Substring(iCharBegin, iCharCount);
                // The hour is limited to 0-23 even when a postfix follows. Hours such as "21p"
                // still pass this step and are left to the culture parse.
                if (!int.TryParse(sHour, out iHour) ||
                    iHour < 0   ||  iHour >= 24)
                {
                    sMessage = "Invalid hour";
                    goto exit_label;
                }
            }

            // eat back string
            if (iChar >= sTime.Length)
            {
                sTime   = "";
            }
            else
            {
                sTime   = sTime.Substring(iChar).Trim();
            }

            // Parse the minutes.
            iChar   = 0;
            if (sTime.Length == 0)
            {
                // e.g. "9", "0900", .

                // calc done
                sMessage = null;
                goto exit_label;
            }

            // The colon is optional. Text after the hour that is not a colon goes straight to the
            // postfix check, so "9p" becomes "9:00 PM".
            if (sTime[iChar] == ':')
            {
                // e.g. "9"

                // eat back string
                if (iChar == sTime.Length)
                {
                    sTime   = "";
                }
                else
                {
                    sTime   = sTime.Substring(iChar + 1).Trim();
                }

                if (sTime.Length == 0)
                {
                    // e.g. "9"
                    
                    // calc done
                    sMessage = null;
                    goto exit_label;
                }
                iChar   = 0;

                // A non-digit after the colon leaves the minute at 0 and treats the rest as the
                // postfix, so "9:pm" becomes "9:00 PM".
                if (char.IsDigit(sTime[iChar]))
                {
                    iCharBegin  = iChar;
                    iChar++;
                    for (;         // place iter outside to reuse below
                        iChar < sTime.Length && char.IsDigit(sTime[iChar]);
                        iChar++)
                    { }
                    iCharCount  = iChar - iCharBegin;

                    // get minute number from iCharCount
                    sMinute = sTime.Substring(iCharBegin, iCharCount);
                    if (!int.TryParse(sMinute, out iMinute) ||
                        iMinute < 0 ||  iMinute >= 60)
                    {
                        sMessage = "Invalid minute";
                        goto exit_label;
                    }

                    // eat back string
                    if (iChar == sTime.Length)
                    {
                        sTime   = "";
                    }
                    else
                    {
                        sTime   = sTime.Substring(iChar).Trim();
                    }

                    if (sTime.Length == 0)
                    {
                        // e.g. "09:0"
                        
                        // calc done
                        sMessage = null;
                        goto exit_label;
                    }
                }
            }

            // Parse the postfix.
            sPostfix        = sTime;
            // Single-letter postfixes are widened to AM/PM. Comparisons ignore case, and a postfix
            // already written as AM or PM is kept as typed.
            if (string.Compare(sPostfix, "P", true) == 0)               // 0900p, etc.
            {
                sPostfix    = "PM";
            }
            else if (string.Compare(sPostfix, "A", true) == 0)          // 0900A
            {
                sPostfix    = "AM";
            }                                                           // 0900pm
            else if (string.Compare(sPostfix, "PM", true) != 0 &&
                string.Compare(sPostfix, "AM", true) != 0)             // 0900apm
            {
                sMessage = "Invalid postfix";
                goto exit_label;
            }

            // calc done
            sMessage = null;

            exit_label:

            if (sMessage != null)
            {
                throw new FormatException(sMessage);
            }

            // Repostulate time canonically befire return.
            sHour   = iHour.ToString();
            sMinute = iMinute.ToString();
            // Minutes are padded to two digits. For example, "10:5 p" becomes "10:05 PM" and
            // "21:5" becomes "21:05" with no postfix.
            if (sMinute.Length == 1)
            {
                sMinute     = "0" + sMinute;
            }

            // return fixed string
            return (sHour + ":" + sMinute + (string.IsNullOrEmpty(sPostfix) ? "" : " " + sPostfix));
        }

        // ---------------------------------

        // Always show exactly 48 times, one per half hour.
        // Always show times sorted from top to bottom.
        // If nType == StartTime: times start at midnight.
        // If nType == EndTime and the span is under a day: times start at the start time and contain the duration.
        // If nType == EndTime and the span is a day or more: times start at midnight of the end day.

        public void TimeCbo_Init(ETimeComboboxType nType,
            TimeSpan tsStartTime, TimeSpan tsEndTime)
        {
            // Parameters.
            TimeSpan tsInitialValue         = new TimeSpan(0, 0, 0);
            TimeSpan tsFirstItemValue       = new TimeSpan(0, 0, 0);
            TimeSpan tsHalfHour             = new TimeSpan(0, 30, 0);
            bool bEndTimeShowDuration       = false;

            // Parameters check.
            if (tsEndTime < tsStartTime)
            {
                Globals.logAssert(false, dbgMODULENAME + ".TimeCbo_Init", "tsEndTime >= tsStartTime");
                // An end before the start is forced to start plus half an hour, so the list can
                // still be built.
                tsEndTime   = tsStartTime + tsHalfHour;
            }
            Globals.logAssert(tsStartTime.Days == 0, dbgMODULENAME + ".TimeCbo_Init", "tsStartTime.Days == 0");
            
            // Init stuff.
            switch (nType)
            {
                case ETimeComboboxType.StartTime:
                    tsInitialValue      = tsStartTime;
                    break;
                case ETimeComboboxType.EndTime:
                    tsInitialValue      = tsEndTime;
                    // A span of a full day or more lists the end day from midnight, with no
                    // durations. A shorter span lists from the start time and shows durations.
                    if (tsEndTime - tsStartTime >= new TimeSpan(1, 0, 0, 0))
                    {
                        // Only the day part of the end is kept, so the list runs from 00:00 to
                        // 23:30 of that day.
                        tsFirstItemValue    = new TimeSpan(tsEndTime.Days, 0, 0, 0);
                        bEndTimeShowDuration = false;
                    }
                    else
                    {
                        // Forty-eight half-hour steps from the start cover exactly 24 hours. A
                        // start of 9:00 lists 9:00 up to 8:30 on the next day.
                        tsFirstItemValue    = tsStartTime;
                        bEndTimeShowDuration = true;
                    }
                    break;
                default:
                    Globals.logAssert(false, dbgMODULENAME + ".TimeCbo_Init", "ETimeComboboxType");
                    break;
            }

            // Stored before the list is built and a value is set, because the duration drawing and
            // any later re-init check read these fields.
            m_nType                 = nType;
            m_tsStartTime           = tsStartTime;
            m_tsEndTime             = tsEndTime;
            m_bEndTimeShowDuration  = bEndTimeShowDuration;
            this.Items.Clear();

            // Generate list of 48 times, one per half hour, from the first item value.
            for (int iTime = 0; iTime < 48; iTime++)
            {
                Items.Add(new CItem(tsFirstItemValue));
                tsFirstItemValue += tsHalfHour;
            }

            // Inital value should default from tsStart.
            // Set value from TimeSpan, takes care of the item selection correctly based on TimeSpan given.                
            TimeCbo_SetValue(tsInitialValue.Hours, tsInitialValue.Minutes); 

            this.MaxDropDownItems = 7;  // show 3 items above current, current, and 3 items below current.

            // On Vista and later make height exact, this affects listbox display.
            if (Environment.OSVersion.Version.Major >= 6)
            {
                this.IntegralHeight     = false;
            }

            // Owner drawing is needed only to append the duration text. Otherwise the items'
            // ToString is drawn.
            if (m_bEndTimeShowDuration)
            {
                this.DrawMode           = DrawMode.OwnerDrawFixed;
            }
        }

        /// <summary>
        /// Should be ok to re-init the control.  Caller should save current value and restore after.
        /// UNUSED - could be used if endtime needs to change as result of duration change, but cc responsibility.
        /// </summary>
        public bool TimeCbo_EndTime_ReInitIsRequired(TimeSpan tsNewDuration)
        {
            if (m_nType != ETimeComboboxType.EndTime)
            {
                Globals.logAssert(false, dbgMODULENAME + ".TimeCbo_EndTime_ReInitIsRequired", "346");
                return false;
            }
            // A duration under one day means the list should show durations. Re-init is needed
            // only when this differs from the current setting.
            bool bNewEndTimeShowDuration    = (tsNewDuration.Ticks < new TimeSpan(1, 0, 0, 0).Ticks);
            return !(m_bEndTimeShowDuration == bNewEndTimeShowDuration);
        }

        /// <summary>
        /// TimeSpan of item to use, it knows the selected index.
        /// no need to return.
        /// </summary>
        public void TimeCbo_SetValue(int nHour, int nMinute)
        {
            TimeSpan tsValue    = TimeCbo_FindTimeSpan(nHour, nMinute);
            string sValue       = TimeToShortString(tsValue);
            // The selection is set before the last value is stored. Changing the index raises the
            // selection-changed handler, which stores the item text, and the line below then
            // overwrites it with the canonical text.
            SelectedIndex       = TimeCbo_EnsureValueInList(tsValue);
            TimeCbo_SetLastValue(tsValue, sValue);
        }
        
        /// <summary>
        /// Ok for this to return null if not possible to get a time.
        /// Not in initial design spec but we regularly use this to avoid double validation.
        /// </summary>
        public TimeSpan? TimeCbo_GetValue()
        {
            TimeSpan tsValue;
            if (!TimeCbo_ValidateValue(out tsValue, false))
            {
                return null;            
            }
            return tsValue;
        }

		private string m_sLastValue = "";

        private void TimeCbo_SetLastValue(TimeSpan tsValue, string sValue)
        {
            m_sLastValue        = sValue;
            m_tsLastValue       = tsValue;
        }
        /// <summary>
        /// Ok for this to return null if not possible to get a time.
        /// Not in initial design spec but we regularly use this to avoid double validation.
        /// </summary>
        public TimeSpan? TimeCbo_GetLastValue()
        {
            // An empty last-value string means no valid value was stored yet, since every stored
            // value comes from TimeToShortString.
            if (string.IsNullOrEmpty(m_sLastValue))
            {
                return null;
            }
            return m_tsLastValue;
        }

        #endregion // INIT_FUNCS

        // ---------------------------------
        #region INTERNAL_FUNCS

        /// BASE_FUNCS ---------------------------------
        /// <summary>
        /// XFORM_TO_NUMBER - so that user keyed text is canonical.
        /// Returns whether validation succeeded (i.e. no other value needed.)
        /// </summary>
        private bool TimeCbo_ValidateValue()
        {
            TimeSpan tsValue;
            return TimeCbo_ValidateValue(out tsValue, true);
        }
        /// <summary>
        /// Client is allowed to still know value if return false here, just don't know if we want to set text or ensure in list.
        /// </summary>
        private bool TimeCbo_ValidateValue(out TimeSpan tsValue, bool bCorrectTextAndEnsureInList)
        {
            string sValue   = this.Text;
            string sCorrectedValue = null;

            // Take, time in any format xxxxx or full .net format.
            tsValue         = default(TimeSpan);
            try
            {
                // Parsing accepts the culture format, en-US, and the loose forms handled by FixIt.
                // Only FormatException is caught here.
                DateTime dtTmp  = ShortStringToTime(sValue);
                tsValue         = TimeCbo_FindTimeSpan(dtTmp.Hour, dtTmp.Minute);
            }
            catch (FormatException)
            {
                return false;
            }
            sCorrectedValue     = TimeToShortString(tsValue);

            // The last value is stored even when the list is left untouched, so GetLastValue
            // follows the last text that parsed.
            TimeCbo_SetLastValue(tsValue, sCorrectedValue);
            // Only the event-driven validation writes back into the list. GetValue reads the typed
            // text without adding an item or moving the selection.
            if (bCorrectTextAndEnsureInList)
            {
                SelectedIndex   = TimeCbo_EnsureValueInList(tsValue);
            }

            // Valid
            return true;
        }

        private int TimeCbo_EnsureValueInList(TimeSpan tsValue)
        {
            int iValue  = -1;
            for (int iItem = 0; iItem < Items.Count; iItem++)
            {
                CItem oItem     = (CItem)Items[iItem];

                // The scan has no break, so with duplicate times the last matching index wins.
                if (tsValue == oItem.m_ts)
                {
                    iValue      = iItem;
                }
            }
            if (iValue == -1)
            {
                // Is not already in list.

                // Find index where we should insert value.
                // Remove all previous user item as we go, see note below.
                for (int iItem = Items.Count - 1; iItem >= 0; iItem--)
                {
                    CItem oItem     = (CItem)Items[iItem];

                    // Walking backwards, the first item smaller than the value marks the insert
                    // slot just after it. If no item is smaller, iValue stays -1 and the value
                    // belongs before everything.
                    if (iValue == -1 && tsValue > oItem.m_ts)
                    {
                        iValue      = iItem + 1;
                    }

                    // Every user item is dropped while searching, so at most one user item is ever
                    // in the list. Each time a new value is typed, the previous typed value is
                    // replaced.
                    if (oItem.m_bUserValue)
                    {
                        // User items may only exist at start or end of list.
                        // As we search we remove them.
                        Items.RemoveAt(iItem);
                        // The removed item sat below the chosen slot, so the slot moves up by one
                        // to stay next to the same neighbour.
                        if (iValue != -1)
                        {
                            // account for item removed before where we inserted.
                            iValue--;
                        }
                    }
                }

                // If this fails then there was no space in the list between last user item and us, investigate.
                if (iValue < 0)
                {
                    // Reached when the value is smaller than every item. It is then inserted at
                    // the end, not at the start.
                    Globals.logAssert(false, dbgMODULENAME + ".TimeCbo_EnsureValueInList", "iValue >= 0");
                    iValue  = Items.Count;
                }
               
                // Insert our value.
                Items.Insert(iValue, new CItem(tsValue, true));
            }
            return iValue;
        }

        private TimeSpan TimeCbo_FindTimeSpan(int nHour, int nMinute)
        {
            int iDayOfRollover              = 0;
            bool bFound                     = false;
            CItem oItem                     = null;

            // This function only allows times we already know about.
            if (Items.Count < 48)
            {
                Globals.logAssert(false, dbgMODULENAME + ".TimeCbo_FindTimeSpan", "Items.Count >= 48");
            }
            
            // Previous day to first is next day to last, we adjust our day accordingly.
            if (Items.Count > 0)
            {
                oItem                       = (CItem)Items[0];
                Globals.logAssert(!oItem.m_bUserValue, dbgMODULENAME + ".TimeCbo_FindTimeSpan", "Not oItem[0].m_bUserValue");
                // Compare minutes since midnight with the first item. A time earlier than the
                // first item belongs to the next day. For example, with a first item of 22:00 on
                // day 0, a typed 1:00 gives 60 - 1320 < 0, so it becomes day 1, 1:00 (25 hours
                // after the list's midnight).
                int iCompare                = (nHour * 60 + nMinute) - (oItem.m_ts.Hours * 60 + oItem.m_ts.Minutes);
                if (iCompare >= 0)
                {
                    iDayOfRollover          = oItem.m_ts.Days;
                }
                else
                {
                    iDayOfRollover          = oItem.m_ts.Days + 1;
                }
                bFound          = true;
            }

            if (!bFound)
            {
                Globals.logAssert(false, dbgMODULENAME + ".TimeCbo_FindTimeSpan", "bFound");
            }
            // The day comes from the first item, so in a list starting on day 2 at midnight every
            // time maps to day 2.
            return new TimeSpan(iDayOfRollover, nHour, nMinute, 0);
        }

        /// BASE_CLASS_EVENTS ---------------------------------
        protected override void OnValidating(CancelEventArgs e)
        {
            if (!TimeCbo_ValidateValue())
            {
                // Cancelling keeps focus in the control until the text parses.
                e.Cancel    = true;
            }
            base.OnValidating(e);
        }

        protected override void OnDropDown(EventArgs e)
        {
            // Validating before the drop-down opens puts a typed time into the list and selects
            // it, so the list opens at that time.
            TimeCbo_ValidateValue();
            base.OnDropDown(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            bool bAlt   = ((e.Modifiers & Keys.Alt) == Keys.Alt);
            // Only arrow keys on a closed list without Alt are handled. Alt+Down opens the list
            // and is left to the base class.
            if (!DroppedDown && !bAlt)
            {
                // Down arrow will attempt to validate, if fail load last.
                if (e.KeyCode == Keys.Down ||
                    e.KeyCode == Keys.Up)
                {
                    if (!TimeCbo_ValidateValue() &&
                        !string.IsNullOrEmpty(m_sLastValue))
                    {
                        // When the typed text does not parse, the last good text is restored so
                        // the arrow key moves from a known item.
                        Text            = m_sLastValue;
                    }                    
                }
            }

            base.OnKeyDown(e);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            if (SelectedIndex >= 0)
            {
                // Here Text is the selected item's text, so the stored string matches what the
                // list displays.
                TimeCbo_SetLastValue(((CItem)Items[SelectedIndex]).m_ts, this.Text);
            }
            base.OnSelectedIndexChanged(e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            // An index of -1 is raised for an empty edit area. Only the background is drawn then.
            if (e.Index != -1)
            {
                CItem oItem     = (CItem)Items[e.Index];
                string sText    = oItem.ToString();
                if (m_bEndTimeShowDuration)
                {
                    // For example, with a start of 9:00 and an item of 10:30 the text shows a
                    // duration of 1:30. Items past midnight carry day 1, so the difference stays
                    // positive.
                    TimeSpan tsDuration = oItem.m_ts - m_tsStartTime;
                    sText           += @" (" + CtlDurationCombobox.DurationToString(tsDuration) + @")";
                }
                TextRenderer.DrawText(e.Graphics, sText, e.Font, e.Bounds.Location,
                    e.ForeColor, e.BackColor, TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
            }
        }

        #endregion // INTERNAL_FUNCS

        // ---------------------------------
        #region INIT_DATA

        /// <summary>
        /// Constructor.
        /// </summary>
        public CtlTimeCombobox()
        {
        }

        private class CItem
        {
            public TimeSpan                 m_ts;
            /// <summary>
            /// Set only for values typed by the user. At most one such item exists, and it is
            /// replaced whenever a new typed value is inserted.
            /// </summary>
            public bool                     m_bUserValue;   // m_ts is from user so not in list.

            public CItem(TimeSpan ts) :
                this(ts, false) { }
            public CItem(TimeSpan ts, bool bUserValue)
            {
                m_ts                        = ts;
                m_bUserValue                = bUserValue;
            }

            /// <summary>
            /// OUTPUT_FORMAT
            /// </summary>
            public override string ToString()
            {
                return TimeToShortString(m_ts);
            }
        }

        #endregion // INIT_DATA

        // ---------------------------------
        #region ML_ENCAPSULATION

        private TimeSpan                        m_tsLastValue;
        
        public enum ETimeComboboxType
        {
            /// <summary>
            /// StartTime - times start at midnight, initial value is the start time.
            /// </summary>
            StartTime                           = 0,

            /// <summary>
            /// EndTime - times start at the start time and show the duration, or at midnight of the end day
            /// if the span is a day or more; initial value is the end time.
            /// </summary>
            EndTime                             = 1,

            /// <summary>
            /// Default is an alias for StartTime with the same value 0, so it is not a separate
            /// case in TimeCbo_Init.
            /// </summary>
            Default                             = StartTime
        }

        private ETimeComboboxType               m_nType;
        private TimeSpan                        m_tsStartTime;
        private TimeSpan                        m_tsEndTime;
        private bool                            m_bEndTimeShowDuration;

        #endregion // ML_ENCAPSULATION
   }
}
