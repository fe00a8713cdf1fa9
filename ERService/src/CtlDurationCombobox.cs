/*
 * Combo box for editing a time span as localized text. DurationToString formats spans for list
 * items and display, and StringToDuration parses typed text back; both use unit names from
 * Globals.Lang. DurationCbo_Init fills a preset list. On focus loss, on drop-down and on Up/Down,
 * the typed text is parsed and stored as the last valid value. It is also added to the sorted list
 * as a user item that replaces any earlier one.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Globalization;
using FendeLio;

namespace ERService
{
	class CtlDurationCombobox : ComboBox
	{
		private const string dbgMODULENAME = "CtlDurationCombobox";

		/// <summary>
		/// m_bUserValue marks an entry added for a typed value; DurationCbo_EnsureValueInList
		/// removes only these.
		/// </summary>
		private class CItem
		{
			public TimeSpan	m_ts;
			public bool		m_bUserValue;

			public CItem(TimeSpan ts) : this(ts, false) {}
			public CItem(TimeSpan ts, bool bUserValue)
			{
				m_ts		 = ts;
				m_bUserValue = bUserValue;
			}

			public override string ToString()
			{
				return DurationToString(m_ts);
			}
		}

		public static string DurationToString(TimeSpan ts)
		{
			return DurationToString(ts, true);
		}

		/// <summary>
		/// Works in whole minutes: TotalMinutes is truncated toward zero, and a negative span is
		/// formatted by its absolute value with a leading minus. With bOneNumber false the nonzero
		/// weeks, days, hours and minutes are listed, e.g. 11610 minutes gives 1 week 1 day 1 hour
		/// 30 minutes, and zero gives 0 minutes.
		/// </summary>
		public static string DurationToString(TimeSpan ts, bool bOneNumber)
		{
			string s = null;
			int iSign = (ts.TotalMinutes < 0 ? -1 : 1);
			int iMinutes = iSign * (int)( ts.TotalMinutes );
			
			if( bOneNumber == false ) {
				int nWeeks = iMinutes / 10080;
				iMinutes -= nWeeks * 10080;
				int nDays = iMinutes / 1440;
				iMinutes -= nDays * 1440;
				int iHours = iMinutes / 60;
				iMinutes -= iHours * 60;

				s = "";
				if( nWeeks >= 1 )	s += ( (s.Length > 0) ? (" ") : ("") ) + nWeeks + " " + Globals.Lang[( nWeeks == 1 ) ? (	"LID_DURATION_WEEK" ) : (	"LID_DURATION_WEEKS" )];
				if( nDays >= 1 )	s += ( (s.Length > 0) ? (" ") : ("") ) + nDays + " " + Globals.Lang[( nDays == 1 ) ? (	"LID_DURATION_DAY" ) :	(	"LID_DURATION_DAYS" )];
				if( iHours >= 1 )	s += ( (s.Length > 0) ? (" ") : ("") ) + iHours + " " + Globals.Lang[( iHours == 1 ) ? (	"LID_DURATION_HOUR" ) :	(	"LID_DURATION_HOURS" )];
				if( iMinutes >= 1 ||
					s.Length == 0 )	s += ( (s.Length > 0) ? (" ") : ("") ) + iMinutes + " " + Globals.Lang[( iMinutes == 1 ) ? (	"LID_DURATION_MINUTE" ) : (	"LID_DURATION_MINUTES" )];

				return ( iSign < 0 ? "-" : "" ) + s;				
			}

			// One-unit form: under 60 minutes uses minutes; otherwise the largest unit of at least
			// 1 in which the value is a multiple of 0.05 wins. So 90 minutes shows as 1.5 hours
			// and 20160 as 2 weeks, while 100 minutes matches no unit and stays in minutes.
			char cMeasure	= 'm';
			double fWeeks	= ( double )iMinutes / ( double )10080;
			double fDays	= ( double )iMinutes / ( double )1440;
			double fHours	= ( double )iMinutes / ( double )60;
			bool bIsWeek	= DurationToString_Is5PecentRounded( iMinutes, 10080 );
			bool bIsDay		= DurationToString_Is5PecentRounded( iMinutes, 1440 );
			bool bIsHour	= DurationToString_Is5PecentRounded( iMinutes, 60 );

			if( iMinutes < 60 /*1 hour*/ )						cMeasure = 'm';
			else if( fWeeks >= 1 && bIsWeek != false )			cMeasure = 'w';
			else if( fDays >= 1 && bIsDay != false )			cMeasure = 'd';
			else if( fHours >= 1 && bIsHour != false )			cMeasure = 'h';
			else if( bIsDay != false )							cMeasure = 'd';
			else if( bIsWeek != false )							cMeasure = 'w';
			else if( bIsHour != false )							cMeasure = 'h';
			else												cMeasure = 'm';

			switch( cMeasure ) {
				case 'm':	s = iMinutes.ToString() + " " + Globals.Lang[( iMinutes == 1 ) ? (	"LID_DURATION_MINUTE" ) : (	"LID_DURATION_MINUTES" )];break;
				case 'h':	s = fHours.ToString() + " " + Globals.Lang[( fHours == 1 ) ? (	"LID_DURATION_HOUR" ) :	(	"LID_DURATION_HOURS" )];break;
				case 'd':	s = fDays.ToString() + " " + Globals.Lang[( fDays == 1 ) ? (	"LID_DURATION_DAY" ) :	(	"LID_DURATION_DAYS" )];break;
				case 'w':	s = fWeeks.ToString() + " " + Globals.Lang[( fWeeks == 1 ) ? (	"LID_DURATION_WEEK" ) :	(	"LID_DURATION_WEEKS" )];break;
			}
			return ( iSign < 0 ? "-" : "" ) + s;
		}

		/// <summary>
		/// Tests whether nMinutes / nDivider is a multiple of 0.05. Scaled by 100, the quotient
		/// must be whole, with the 0.0001 nudge absorbing a floating result just below it, and must
		/// end in 0 or 5. For 90 and 60 the scaled value is 150 (true); for 100 and 60 it is 166.67
		/// (false).
		/// </summary>
		private static bool DurationToString_Is5PecentRounded( int nMinutes, int nDivider )
		{
			double fWeeks = ( ( double )100 * ( double )nMinutes ) / ( double )nDivider; //*100 - do not have to round 1.0 to 0, etc.
			int nW = ( int )fWeeks;
			if( nW * nDivider != nMinutes * 100 ) {
				int n		=	( int )( fWeeks + 0.0001 ); //round up a little
				if( n * nDivider != nMinutes * 100 )
					return false;
				nW = n;
			}
			int nR = nW % 10;
			return ( nR == 0 || nR == 5 );
		}

		/// <summary>
		/// Reads an unsigned number with at most one '.' or ',' separator, then an optional unit
		/// name. The separator is swapped for the current culture's before parsing, so both forms
		/// work, and a number without a unit means hours. The result is rounded to whole minutes,
		/// so '1.5' gives 90. Every failure throws FormatException, which DurationCbo_ValidateValue
		/// catches.
		/// </summary>
		private static TimeSpan StringToDuration( string s )
		{
			string str	= null;
			double n	= 0.0;
			string sts	= null;
			int iMult	= 60; //default - assume hours

			if( s != null ) s = s.Trim();
			if( String.IsNullOrEmpty( s ) ) throw new FormatException( "Duration is null or empty" );

			int d = 0;
			for( ; ; ) {
				int p;
				char ch = s[d];
				int point_pos = -1;
				if( char.IsDigit( ch ) )
					point_pos = -1;
				else if( ch == '.' || ch == ',' )
					point_pos = d;
				else
					throw new FormatException( "first char is not digit or decimal separator!" );

				for( p = d + 1; p < s.Length; p++ ) {
					ch = s[p];
					if( !char.IsDigit( ch ) ) {
						if( ch != '.' && ch != ',' )
							break;
						else {
							if( point_pos >= 0 ) 
								throw new FormatException( "two decimal separators!" );
							point_pos = p;
						}
					}
				}
				str = s.Substring( d, p - d );

				if( point_pos >= 0 ) {
					point_pos -= d;
					if( str.Substring( point_pos, 1 ) != NumberFormatInfo.CurrentInfo.NumberDecimalSeparator ) {
						str = 
							( point_pos > 0 ? str.Substring( 0, point_pos ) : "" ) + 
							NumberFormatInfo.CurrentInfo.NumberDecimalSeparator + 
							( point_pos < str.Length - 1 ? str.Substring( ( point_pos + 1 ) ) : "" );
					}
				}

				if( double.TryParse( str, out n ) == false )
					throw new FormatException( "cant parse number!" );
				if( n < 0 )
					throw new FormatException( "number is negative!" );

				for( d = p; d < s.Length && ( s[d] == ' ' || s[d] == '\t' ); d++ ) { }
				if( d != s.Length ) {
					sts = s.Substring( d );
					// Units are tried as minutes, hours, days, weeks. The suffix may be the plural
					// or singular localized name or a case-insensitive prefix of it, so the first
					// unit whose name starts with the typed letters wins; no match after weeks
					// throws.
					for( int i = 1; ; i++ ) {
						string name  = null;
						string name1 = null;
						switch( i ) {
							case 1: name = Globals.Lang["LID_DURATION_MINUTES"]; name1 = Globals.Lang["LID_DURATION_MINUTE"]; iMult = 1;		break;
							case 2: name = Globals.Lang["LID_DURATION_HOURS"];	 name1 = Globals.Lang["LID_DURATION_HOUR"];	iMult = 60;		break;
							case 3: name = Globals.Lang["LID_DURATION_DAYS"];	 name1 = Globals.Lang["LID_DURATION_DAY"];	iMult = 1440;	break;
							case 4: name = Globals.Lang["LID_DURATION_WEEKS"];	 name1 = Globals.Lang["LID_DURATION_WEEK"];	iMult = 10080;	break;
							default: throw new FormatException( "invalid type name!" );
						}
						if( name == null || name1 == null ||
							( String.Compare( sts, name, true ) == 0 ) || //case insensetive!
							( String.Compare( sts, name1, true ) == 0 ) ||
							( sts.Length < name.Length && ( String.Compare( sts, name.Substring( 0, sts.Length ), true ) == 0 ) ) ||
							( sts.Length < name1.Length && ( String.Compare( sts, name1.Substring( 0, sts.Length ), true ) == 0 ) )
						)
							break;
					}
				}
				break;
			}

			return new TimeSpan( 0, 0, ( int )( n * ( double )iMult + 0.5 ), 0 );
		}

		public void DurationCbo_Init()
		{
			DurationCbo_Init( null, null );
		}

		public void DurationCbo_Init( TimeSpan tsSelected )
		{
			DurationCbo_Init( tsSelected, null );
		}

		/// <summary>
		/// A null or empty arMinutes selects presets from 5 minutes to 2 weeks. Items are added in
		/// array order, and DurationCbo_EnsureValueInList places values by comparing from the end,
		/// so a supplied array should be ascending.
		/// </summary>
		public void DurationCbo_Init( TimeSpan? ptsSelected, int[] arMinutes )
		{
			if( arMinutes == null ||
				arMinutes.GetLength( 0 ) == 0 )
					arMinutes = new int[]{
						5
						,10
						,15
						,30
						,1*60
						,2*60
						,3*60
						,4*60
						,5*60
						,6*60
						,7*60
						,8*60
						,9*60
						,10*60
						,11*60
						,12*60
						,18*60
						,1*1440
						,2*1440
						,3*1440
						,4*1440
						,7*1440
						,2*7*1440
						};

			for( int i = arMinutes.GetLowerBound( 0 ); i <= arMinutes.GetUpperBound( 0 ); i++ ) {
				Items.Add( new CItem( new TimeSpan( 0, 0, arMinutes[i], 0 ) ) );
			}

			if( ptsSelected != null )
				Text = DurationToString( ( TimeSpan )ptsSelected );

			MaxDropDownItems = 7;
			if( Environment.OSVersion.Version.Major >= 6 ) //Windows Vista or newer
				IntegralHeight = false;
		}

		/// <summary>
		/// Last value that parsed or was picked; an empty m_sLastValue means none, so
		/// DurationCbo_GetLastValue returns null and OnKeyDown leaves the text as is.
		/// </summary>
		private string m_sLastValue = "";
		private TimeSpan m_tsLastValue;

		/// <summary>
		/// Setting SelectedIndex can fire OnSelectedIndexChanged, which stores the item text;
		/// storing afterwards makes the formatted value win.
		/// </summary>
		public void DurationCbo_SetValue( TimeSpan tsValue )
		{
			string			sValue;

			sValue			=	DurationToString( tsValue );
			SelectedIndex	=	DurationCbo_EnsureValueInList( tsValue );

			DurationCbo_SetLastValue( tsValue, sValue );
		}

		/// <summary>
		/// Parses the text without changing the list; null means it does not parse, and a
		/// successful parse still updates the last value.
		/// </summary>
		public TimeSpan? DurationCbo_GetValue()
		{
			TimeSpan	ts;
			if( DurationCbo_ValidateValue( out ts, false ) == false )
				return null;
			return ts;
		}

		public TimeSpan? DurationCbo_GetLastValue()
		{
			if( String.IsNullOrEmpty( m_sLastValue ) )
				return null;
			return m_tsLastValue;
		}

		private void DurationCbo_SetLastValue( TimeSpan tsValue, string sValue )
		{
			m_sLastValue	=	sValue;
			m_tsLastValue	=	tsValue;
		}

		private bool DurationCbo_ValidateValue()
		{
			TimeSpan ts;
			return DurationCbo_ValidateValue( out ts, true );
		}

		/// <summary>
		/// tsValue stays zero when false is returned. On success the last value becomes the parsed
		/// span and its formatted text, and with bCorrectTextAndEnsureInList the span is found or
		/// inserted in the list and selected.
		/// </summary>
		private bool DurationCbo_ValidateValue( out TimeSpan tsValue, bool bCorrectTextAndEnsureInList )
		{
			string		sValue;
			string		sValuev;
			
			tsValue = new TimeSpan();

			sValue = Text;
			try {
				tsValue = StringToDuration( sValue );
			}
			catch( FormatException ) {
				return false;
			}

			sValuev			= DurationToString( tsValue );

			DurationCbo_SetLastValue( tsValue, sValuev );

			if( bCorrectTextAndEnsureInList ) {
				SelectedIndex	=	DurationCbo_EnsureValueInList( tsValue );
			}
			return true;
		}

		/// <summary>
		/// Returns the index of an item equal to tsValue. Otherwise it scans from the end to find
		/// the slot after the last smaller item, removes all user items while shifting the index
		/// for those below it, and inserts a new user item. E.g. with items 5, 10, 15, 20 (user),
		/// 30 and value 45, the slot is 5, becomes 4 when 20 goes, and 45 ends the list.
		/// </summary>
		private int DurationCbo_EnsureValueInList( TimeSpan tsValue )
		{
			int		iInsertTo	=	-1;
			CItem	oItem;

			for( int i = 0; i < Items.Count; i++ ) {
				oItem		=	( CItem )Items[i];
				if( tsValue == oItem.m_ts )
					iInsertTo	=	i;
			}

			if( iInsertTo == -1 ) {
				for( int i = Items.Count - 1; i >= 0; i-- ) {
					oItem		=	( CItem )Items[i];
					if( iInsertTo == -1 &&
						tsValue > oItem.m_ts )
						iInsertTo	=	i + 1;

					if( oItem.m_bUserValue ) {
						Items.RemoveAt( i );
						if( iInsertTo != -1 )
							iInsertTo--;
					}
				}

				if( iInsertTo < 0 )
					iInsertTo = 0;
				
				Items.Insert( iInsertTo, new CItem( tsValue, true ) );
			}

			return iInsertTo;
		}

		/// <summary>
		/// Text that does not parse cancels validation, keeping focus in the control.
		/// </summary>
		protected override void OnValidating( CancelEventArgs e )
		{
			if( DurationCbo_ValidateValue() == false )
				e.Cancel			= true;

			base.OnValidating( e );
		}

		/// <summary>
		/// Puts a typed value into the list and selects it before the list opens; a parse failure
		/// is ignored.
		/// </summary>
		protected override void OnDropDown( EventArgs e)
		{
			DurationCbo_ValidateValue();
			base.OnDropDown( e );
		}

		/// <summary>
		/// Up or Down on a closed list without Alt first adds a typed value to the list. If the
		/// text does not parse, it restores the last valid text when there is one, so the base
		/// handler steps from a known entry.
		/// </summary>
		protected override void OnKeyDown( KeyEventArgs e )
		{
			bool bAlt	=	( ( e.Modifiers & Keys.Alt )	== Keys.Alt );

			if( DroppedDown == false && bAlt == false ) {
				if( e.KeyCode == Keys.Down || e.KeyCode == Keys.Up ) {
					if( DurationCbo_ValidateValue() == false &&
						String.IsNullOrEmpty( m_sLastValue ) == false
					)
						Text = m_sLastValue;
				}
			}
			base.OnKeyDown( e );
		}

		/// <summary>
		/// A pick from the list becomes the last value; no selection (-1) is ignored.
		/// </summary>
		protected override void OnSelectedIndexChanged( EventArgs e )
		{
			if( SelectedIndex >= 0 )
				DurationCbo_SetLastValue(((CItem)Items[SelectedIndex]).m_ts, Text);

			base.OnSelectedIndexChanged( e );
		}
	}
}
