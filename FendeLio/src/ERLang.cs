/*
 * Loads localized UI texts from an INI-style language file and applies them to Windows Forms. Init
 * checks the [version] section, reads the main section's lists of global and per-form subsections
 * through ReadSection into lowercase-keyed dictionaries, then merges an optional sibling override
 * file whose extension ends in '_'. TryGetText and its wrappers look up global or form texts and
 * run them through sprintf or ReplaceEscaped. LocalizeForm reloads the file when its write time
 * changes, walks the control tree applying text, position and size entries, and can dump the
 * form's current layout back out in the same format. InitEx chooses which file to load from the
 * stored language id and file name.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;

namespace FendeLio
{
	public class ERLang
	{
		private const string	dbgMODULENAME						= "ERLang";
		/// <summary>
		/// Either character starts a comment: a line whose first non-blank character is one of them
		/// is skipped, and RemoveComment cuts a value at the first one found outside quotes.
		/// </summary>
		private const string	STR_COMMENTS						= ";'";
		/// <summary>
		/// The [version] signature must equal this exactly (case-sensitive string.Compare) for Init
		/// or GetAvailableLangs to accept a file.
		/// </summary>
		private const string	STR_SIGNATURE						= "4Team.LangLngFile";
		private const string	SECTION_VERSION						= "version";
		private const string	PARAM_SIGNATURE						= "signature";
		private const string	PARAM_LANG_ID						= "langid";
		private const string	PARAM_LANG_NAME						= "lang";
		/// <summary>
		/// Keys of the main section: forms and globals are comma-separated subsection suffixes, so
		/// 'globals = a, b' under main section 'app' loads [app.a] and [app.b]; dumpforms and debug
		/// are integers.
		/// </summary>
		private const string	PARAM_FORMS							= "forms";
		private const string	PARAM_GLOBAL						= "globals";
		private const string	PARAM_DUMP_FORMS					= "dumpforms";
		private const string	PARAM_DEBUG_TEXTS					= "debug";
		/// <summary>
		/// Lazily built search set for RemoveComment: the comment characters plus backslash and
		/// double quote, shared by all instances.
		/// </summary>
		private static char[]	m_RemoveComments_ar					= null;
		/// <summary>
		/// Global texts keyed by lowercased name, filled from every section listed in globals; when
		/// two listed sections define the same name, ReadSection keeps the first and logs the
		/// repeat.
		/// </summary>
		private	 Dictionary<string, string>																			  m_mapGlobals	    = null;
		/// <summary>
		/// Outer key is the lowercased form section suffix, matched against Form.Name; inner keys
		/// are lowercased entries such as '.text' or 'button1.left'.
		/// </summary>
		private	 Dictionary<string, Dictionary<string, string>>														  m_mapmapForms		= null;
		
		
		private	 string			m_filename							= "";
		private	 string			m_langID							= "";
		private	 string			m_langName							= "";
		/// <summary>
		/// Kept so LocalizeForm can reload the file and DumpForm can write matching section
		/// headers.
		/// </summary>
		private	 string			m_MainSection						= "";
		//
		private DateTime		m_dtLMT								= DateTime.MinValue;
		/// <summary>
		/// Set from dumpforms; while not dumpNull, each LocalizeForm call writes the form's layout
		/// to the log folder.
		/// </summary>
		private EDumpForm		m_eDumpForms						= EDumpForm.dumpNull;
		/// <summary>
		/// When set, every returned text is wrapped in '!' marks so strings that bypass
		/// localization stand out; TryGetInt strips the marks again.
		/// </summary>
		private bool			m_bDebugTexts						= false;


		/// <summary>
		/// Looks up a global text, substituting args through sprintf when any are given.
		/// </summary>
		public string this[string sLID, params object[] args]
		{
			get
			{
				return GetText( null, sLID, args );
			}
		}
		
		
		/// <summary>
		/// On failure the text is the bare id or 'section\id', so callers get a usable string
		/// instead of null.
		/// </summary>
		public string GetText( string sSection, string sLID, params object[] args )
		{
			string sText = null;
			TryGetText( sSection, sLID, out sText, args );
			return sText;
		}
		
		
		/// <summary>
		/// A null or empty section means the global map. An unknown section yields 'section\id' and
		/// false; an unknown key makes the dictionary indexer throw, which is logged and yields the
		/// bare id. With one or more args the value goes through sprintf, which also unescapes;
		/// otherwise only ReplaceEscaped runs.
		/// </summary>
		public bool TryGetText( string sSection, string sLID, out string sText, params object[] args )
		{
			Dictionary<string, string> map = GetSectionDictionary( sSection );
			if( map == null )
			{
				sText = string.IsNullOrEmpty( sSection ) ? sLID : sSection + @"\" + sLID;
				return false;
			}
			
			try
			{
				sText = map[sLID.ToLower()];
				// For an empty args array the upper bound is -1, below the lower bound 0, so the
				// plain unescape path is taken.
				if( args != null && args.GetUpperBound( 0 ) >= args.GetLowerBound( 0 ) )
					sText = sprintf( sText, args );
				else
					sText = ReplaceEscaped( sText );
			}
			catch( Exception e )
			{
				Globals.logError( "ERLang.TryGetText", e, sLID );
				sText = sLID;
				return false;
			}
			// Applied after formatting, so the marks enclose the final text.
			if( m_bDebugTexts )
				sText = @"!" + sText + "!";
			
			return true;
		}
		
		/// <summary>
		/// Reads a global or form value as an integer; returns false with nInt 0 when the text is
		/// missing or does not parse.
		/// </summary>
		public bool TryGetInt( string sSection, string sLID, out int nInt )
		{
			nInt = 0;
			
			string sText;
			if( !TryGetText( sSection, sLID, out sText ) )
				return false;

			// Removes the leading and trailing '!' added by TryGetText, so '!42!' parses as 42.
			if( m_bDebugTexts )
				sText = sText.Substring( 1, sText.Length - 2 );
			
			if( !int.TryParse( sText, out nInt ) )
			{
				Globals.logError( "ERLang.GetInt", string.Format( @"TryParse([{0}] = {1}) failed", sLID, sText ) );
				return false;
			}

			return true;
		}
		
		
		
		
		/// <summary>
		/// Form keys were stored with ToLower in Init, so the lookup lowercases too; an unknown
		/// form returns null.
		/// </summary>
		private Dictionary<string, string> GetSectionDictionary( string sSection )
		{
			Dictionary<string, string> map = null;

			if( string.IsNullOrEmpty( sSection ) )
				return m_mapGlobals;
			
			if( true == m_mapmapForms.TryGetValue( sSection.ToLower(), out map ) )
				return map;
			
			return null;
		}

		
		public string Filename	{ get { return m_filename; } }
		public string LangID	{ get { return m_langID; } }
		public string LangName	{ get { return m_langName; } }
		
		
		
		
		
		/// <summary>
		/// Resets every field to its unloaded state; Init calls it first so a failed load leaves no
		/// mix of old and new data.
		/// </summary>
		private void Done()
		{
			m_mapGlobals		= null;
			m_mapmapForms		= null;

			m_filename			= "";
			m_langID			= "";
			m_langName			= "";
			m_MainSection		= "";

			m_dtLMT				= DateTime.MinValue;
			m_eDumpForms		= EDumpForm.dumpNull;
			m_bDebugTexts		= false;
		}
		
		
		/// <summary>
		/// Loads in stages: version check, main section, global sections, form sections, then the
		/// optional override file. A failing stage logs and returns false with the instance already
		/// reset; the maps are built in locals and assigned to fields only after all required
		/// sections are read. An exception resets the instance through Done.
		/// </summary>
		public bool Init( string sFilename, string sMainSection )
		{
			bool bRes = false;
			
			//HashMaps
			Dictionary<string, string> mapGlobals = null;
			Dictionary<string, Dictionary<string, string>> mapmapForms = null;
			
			try
			{
				Done();
			
				Dictionary<string, string> map = ReadSection( sFilename, SECTION_VERSION );
				if( null == map )
				{
					Globals.logError( "ERLang.Init", 0, "file \"" + sFilename + "\" has no version section" );
					return false;
				}
			
				string sSignature = "";
				if( map.ContainsKey( PARAM_SIGNATURE ) )
					sSignature = map[ PARAM_SIGNATURE ];
				string sLID = "";
				if( map.ContainsKey( PARAM_LANG_ID ) )
					sLID = map[ PARAM_LANG_ID ];
				string sName = "";
				if( map.ContainsKey( PARAM_LANG_NAME ) )
					sName = map[ PARAM_LANG_NAME ];
			
				// The signature match is exact and case-sensitive; an empty langid or lang also
				// rejects the file.
				if( string.Compare( sSignature, STR_SIGNATURE ) != 0 || sLID.Length == 0 || sName.Length == 0 )
				{
					Globals.logError( "ERLang.Init", 0, sprintf( "file \"%s\" has no(or wrong) signature or lang or langid in [version] section", sFilename ) );
					return false;
				}


				map = ReadSection( sFilename, sMainSection );
				if( null == map )
				{
					Globals.logError( "ERLang.Init", 0, sprintf( "file \"%s\" has no [%s] section", sFilename, sMainSection ) );
					return false;
				}
			
				string sGlobal = map.ContainsKey( PARAM_GLOBAL ) ? map[PARAM_GLOBAL] : "";
				// A missing globals list is only logged; loading continues with an empty global
				// map.
				if( sGlobal.Length == 0 )
				{
					Globals.logError( "ERLang.Init", 0, sprintf( "file \"%s\" has no (or empty) [%s].texts", sFilename, sMainSection ) );
				}
				
				string sForms = map.ContainsKey( PARAM_FORMS ) ? map[PARAM_FORMS] : "";
				if( sForms.Length == 0 )
				{
					Globals.logWarning( "ERLang.Init", sprintf( "file \"%s\" has no (or empty) [%s].forms", sFilename, sMainSection ) );
				}

				
				m_eDumpForms = EDumpForm.dumpNull;
				string sDumpFormMode = map.ContainsKey( PARAM_DUMP_FORMS ) ? map[PARAM_DUMP_FORMS] : "";
				int nDump = 0;
				// Only 1, 2 or 3 turn dumping on; any other number or non-numeric text leaves
				// dumpNull.
				if( sDumpFormMode.Length > 0 && int.TryParse( sDumpFormMode, out nDump ) )
				{
					if( nDump == 1 || nDump == 2 || nDump == 3 )
					{
						m_eDumpForms = (EDumpForm)nDump;
						Globals.logWarning( "ERLang.Init", "The forms will be dumped when they will appear" );
					}
				}
				
				
				//null or empty or = "0" => FALSE, another strings May be not equeal "1"=>TRUE
				m_bDebugTexts = false;
				string sDebugFormMode = map.ContainsKey( PARAM_DEBUG_TEXTS ) ? map[PARAM_DEBUG_TEXTS] : "";
				// Any nonzero integer enables the debug marks; non-numeric text leaves them off.
				if( sDebugFormMode.Length > 0 && int.TryParse( sDebugFormMode, out nDump ) )
				    m_bDebugTexts = nDump != 0;

				
				//texts
				mapGlobals = new Dictionary<string, string>();

				if( sGlobal.Length > 0 )
				{
					// Splitting 'a,,b' yields an empty entry, which fails the whole Init rather
					// than being skipped.
					string [] ar = sGlobal.Split( ",".ToCharArray() );
					for( int i = ar.GetLowerBound( 0 ) ; i <= ar.GetUpperBound( 0 ) ; i++ )
					{
						string sSec = ar[i].Trim();
						if( sSec.Length == 0 )
						{
							Globals.logError( "ERLang.Init", 0, sprintf( "file \"%s\" has error in [%s].texts", sFilename, sMainSection ) );
							return false;
						}
						// Every global section accumulates into the same map.
						if( !ReadSection( sFilename, sMainSection + "." + sSec, mapGlobals ) )
						{
							Globals.logError( "ERLang.Init", 0, sprintf( "Error readig section [%s] in file \"%s\"", sMainSection + "." + sSec, sFilename ) );
							return false;
						}
					}
				}
				
				
				//forms
				mapmapForms = new Dictionary<string, Dictionary<string, string>>();
				if( sForms.Length > 0 )
				{
					string [] ar = sForms.Split( ",".ToCharArray() );
					for( int i = ar.GetLowerBound( 0 ) ; i <= ar.GetUpperBound( 0 ) ; i++ )
					{
						string sSec = ar[i].Trim();
						if( sSec.Length == 0 )
						{
							Globals.logError( "ERLang.Init", 0, sprintf( "file \"%s\" has error in [%s].forms", sFilename, sMainSection ) );
							return false;
						}
						map = ReadSection( sFilename, sMainSection + "." + sSec );
						if( null == map )
						{
							Globals.logError( "ERLang.Init", 0, sprintf( "Error readig section [%s] in file //%s//", sMainSection + "." + sSec, sFilename ) );
							return false;
						}

						// A form listed twice makes Add throw; the outer catch then logs, resets
						// through Done and returns false.
						mapmapForms.Add( sSec.ToLower(), map );
					}
				}
				
				
				// Final
				m_mapGlobals					= mapGlobals;
				m_mapmapForms					= mapmapForms;

				m_filename						= sFilename;
				m_langID						= sLID;
				m_langName						= sName;
				m_MainSection					= sMainSection;
				//
				m_dtLMT							= GetLMT( m_filename );

				// The override step below only adds or replaces entries; a rejected override file
				// is dropped and the base texts stay in place.
				bRes = true;



				// Extra section...
				ERLang ex = null;
				string ext = Path.GetExtension( sFilename );
				// For 'ru.lng' this builds 'ru.lng_' in the same folder; a file whose extension
				// already ends in '_' is itself an override, so the recursive Init does not look
				// for a further file.
				if( !string.IsNullOrEmpty( ext ) && ext[ ext.Length - 1 ] != '_' )
				{
					ext = Path.GetDirectoryName( sFilename ) + @"\" + Path.GetFileNameWithoutExtension( sFilename ) + ext + "_";
					if( File.Exists( ext ) )
					{
						ex = new ERLang();
						if( !ex.Init( ext, sMainSection ) )
							ex = null;
						// The override must declare the same langid, compared case-sensitively, or
						// it is discarded.
						if( ex != null && String.Compare( LangID, ex.LangID ) != 0 )
						{
							Globals.logError( "ERLang.Init", 0, "LangPlus.LangID(" + ex.LangID + ") != LangID(" + LangID + ")" );
							ex = null;
						}
					}
				}
				if( ex != null )
				{
					// Override global entries replace base entries with the same key.
					foreach( KeyValuePair< string, string > kv in ex.m_mapGlobals )
					{
						if( m_mapGlobals.ContainsKey( kv.Key ) )
							m_mapGlobals.Remove( kv.Key );
						m_mapGlobals.Add( kv.Key, kv.Value );
					}

					foreach( KeyValuePair< string, Dictionary<string, string> > kv_f in ex.m_mapmapForms )
					{
						// Forms that exist only in the override are added whole; shared forms are
						// merged key by key, the override winning.
						if( !m_mapmapForms.ContainsKey( kv_f.Key ) )
						{
							m_mapmapForms.Add( kv_f.Key, kv_f.Value );
						}
						else
						{
							Dictionary<string, string> map_f = m_mapmapForms[ kv_f.Key ];
							foreach( KeyValuePair< string, string > kv in kv_f.Value )
							{
								if( map_f.ContainsKey( kv.Key ) )
									map_f.Remove( kv.Key );
								map_f.Add( kv.Key, kv.Value );
							}
						}
					}
				}
			}
			catch( Exception e )
			{
				Globals.logError( "ERLang.Init", e );
				Done();
			}
			
			return bRes;
		}





		/// <summary>
		/// Takes the language id from the stored setting, defaulting it to EN and saving that. A
		/// stored file name is tried first; if it fails to load or its langid differs from the id
		/// (case-insensitively), that name is excluded and the loop scans sDir for a file with the
		/// id, saves its name and loads it. Returns false when no file matches or that load fails.
		/// </summary>
		public bool InitEx( string sDir, string sMainSection )
		{
			bool bTryAgain;

			try
			{
				bTryAgain = false;
				string sLID = Globals.RegLangID;
				if( string.IsNullOrEmpty( sLID ) )
				{
					sLID = "EN";	//CONST
					Globals.RegLangID = sLID;
				}

				string sFilename = Globals.RegLangFilename;
				string sIgnore = null;

				do
				{
					bTryAgain = false;
				
					if( string.IsNullOrEmpty( sFilename ) )
					{
						// The first listed file whose langid equals sLID wins; this comparison is
						// case-sensitive, unlike the check on the stored file.
						List<TLang> aLangs = GetAvailableLangs( sDir, sIgnore );
						foreach( TLang l in aLangs )
							if( l.sLangID == sLID )
							{
								sFilename = l.sNameExt;
								break;
							}
						if( string.IsNullOrEmpty( sFilename ) )
						{
							Globals.logError( "ERLang.InitEx", 0, "Cant find lang file by langID = " + sLID );
							return false;
						}

						// The name found in sDir is loaded relative to the application path.
						if( !Init( Globals.GetAppPath() + @"\" + sFilename, sMainSection ) )
						{
							sFilename = "";
							return false;
						}

						Globals.RegLangFilename = sFilename;
					}
					else
					{
						if( !Init( Globals.GetAppPath() + @"\" + sFilename, sMainSection ) )
						
						{
							// Remembering the failed name keeps the scan from picking the same
							// file again; the next pass goes through the scan branch, which never
							// repeats, so the loop runs at most twice.
							sIgnore = sFilename;
							sFilename = "";
							bTryAgain = true;
						}
						else if( string.Compare( LangID, sLID, true ) != 0 )
						{
							sIgnore = sFilename;
							sFilename = "";
							// Done discards the wrong-language texts before the rescan.
							Done();
							bTryAgain = true;
						}
                    }
				}
				while( bTryAgain );
			}
			catch( Exception e )
			{
				Globals.logError( "ERLang.InitEx", e );
				return false;
			}
			return true;
		}


		
		
		
		
		/// <summary>
		/// Lists every valid language file in sDir without excluding any.
		/// </summary>
		public static List< TLang > GetAvailableLangs( string sDir )
		{
		   return  GetAvailableLangs( sDir, null );
		}

		/// <summary>
		/// Keeps files whose [version] section has the exact signature plus a non-empty langid and
		/// lang, skipping override files and the ignored name (case-insensitive). Invalid files are
		/// only logged. Returns null rather than an empty list when nothing qualifies.
		/// </summary>
		public static List< TLang > GetAvailableLangs( string sDir, string sIgnoreNameExt )
		{
			string[] files = null;
			List<TLang> vRes = new List<TLang>();
		
			try
			{
				// A search pattern with a three-letter extension also matches longer extensions,
				// so 'ru.lng_' is returned too; the extension test below drops such files.
				files = Directory.GetFiles( sDir, "*.lng" );
				if( files == null )
					return null;


				for( int i = 0; i < files.Length ; i++ )
				{
					string sExt = Path.GetExtension( files[i] );
					string sNameExt = Path.GetFileName( files[i] );
					
					Dictionary<string, string> map = null;
					string sSignature = null;
					string sLID = null;
					string sName = null;
					
					
					// lng_ - override file
					if( string.Compare( sExt, ".lng_", true ) != 0 )
					{
						if( string.IsNullOrEmpty( sIgnoreNameExt ) || string.Compare( sIgnoreNameExt, sNameExt, true ) != 0 )
						{
							map = ReadSection( files[i], SECTION_VERSION );
							if( null == map )
							{
								Globals.logError( "ERLang.GetAvailableLangs", 0, "file \"" + files[i] + "\" has no version section" );
							}
							else
							{
								if( map.ContainsKey( PARAM_SIGNATURE ) )
									sSignature = map[ PARAM_SIGNATURE ];
								if( map.ContainsKey( PARAM_LANG_ID ) )
									sLID = map[ PARAM_LANG_ID ];
								if( map.ContainsKey( PARAM_LANG_NAME ) )
									sName = map[ PARAM_LANG_NAME ];
			
								if( string.IsNullOrEmpty( sSignature ) ||
									string.Compare( sSignature, STR_SIGNATURE ) != 0 ||
									string.IsNullOrEmpty( sLID ) || string.IsNullOrEmpty( sName ) )
								{
									Globals.logError( "ERLang.GetAvailableLangs", 0, sprintf( "file \"%s\" has no(or wrong) signature or lang or langid in [version] section", files[i] ) );
								}
								else
								{
									vRes.Add( new TLang( sLID, sName, sNameExt ) );
								}
							}
						}
					}
				}

			}
			catch( Exception e )
			{
				Globals.logError( "ERLang.GetAvailableLangs", e );
			}

			if( vRes.Count == 0 )
				return null;
			
			return vRes;
		}


		
		
		
		
		/// <summary>
		/// Returns a fresh map for one section, or null when the section is absent or a header line
		/// is malformed.
		/// </summary>
		private static Dictionary< string, string > ReadSection( string sFilename, string sFindSection )
		{
			Dictionary<string, string> map = new Dictionary<string, string>();
			if( false == ReadSection( sFilename, sFindSection, map ) )
				return null;
			return map;
		}

		/// <summary>
		/// Scans the file for the section named sFindSection (case-insensitive) and adds its 'name
		/// = "value"' entries to map with lowercased names, stopping at the next header. A
		/// malformed header before that point aborts with false; a bad entry line is logged and
		/// skipped. Returns true whenever the header was found, even if no entry was valid.
		/// </summary>
		private static bool ReadSection( string sFilename, string sFindSection, Dictionary<string, string> map )
		{
			bool bRes = false;
			StreamReader sr = null;

			try
			{
				bool bFind = false;
				
				int i = 0;
				sr = new StreamReader( sFilename );
				while( sr.EndOfStream == false )
				{
					string s = sr.ReadLine();
					s = s.Trim();
					i++;

					// Blank and comment lines are skipped before the header test, so ';[x]' is
					// only a comment.
					if( s.Length == 0 || STR_COMMENTS.IndexOf( s[0] ) != -1 )
						continue;
										
					if( s[0] == '[' )
					{
						int n = s.IndexOf( ']' );
						if( n == -1 )
						{
							Globals.logError( "ERLang.ReadSection", 0, string.Format( "symbol \"]\" is absent, line = {0}, file = \"{1}\"", i, sFilename ) );
							return bRes;
						}
						
						// For '[ app.main ] ; note' the name is 'app.main', and the remainder ';
						// note' passes because it is a comment.
						string sSection = s.Substring( 1, n - 1 ).Trim();
						if( sSection.Length == 0 )
						{
							Globals.logError( "ERLang.ReadSection", 0, string.Format( "empty section name, line - {0}, file = \"{1}\"", i, sFilename ) );
							return bRes;
						}

						s = s.Substring( n + 1 ).Trim();
						if( s.Length != 0 && STR_COMMENTS.IndexOf( s[0] ) == -1 )
						{
							Globals.logError( "ERLang.ReadSection", 0, string.Format( "\"{0}\" is not the comment, line - {1}, file = \"{2}\"", s, i, sFilename ) );
							return bRes;
						}

						// Checked before matching, so the first header after the found section
						// ends the read; a later section with the same name is never reached.
						if( bFind )
							break;
						
						if( string.Compare( sSection, sFindSection, true ) == 0 )
							bFind = true;
					}
					else if( bFind )
					{
						// Splits at the first '=', so values may contain '=' themselves.
						int n = s.IndexOf( '=' );
						if( n == -1 )
						{
							Globals.logError( "ERLang.ReadSection", 0, sprintf( "symbol \"=\" is absent, line = %d, file = \"%s\"", i, sFilename ) );
							continue;
						}

						string sName = s.Substring( 0, n ).Trim();
						string sValue = s.Substring( n + 1 ).Trim();
						
						if( sName.Length == 0 )
						{
							Globals.logError( "ERLang.ReadSection", 0, sprintf( "Const's name does not exist, line - %d, file = \"%s\"", i, sFilename ) );
							continue;
						}

						// Comments after the closing quote are cut here; a ';' inside the quotes
						// survives because RemoveComment tracks quoting.
						sValue = RemoveComment( sValue ).Trim();
						if( sValue.Length == 0 )
						{
							Globals.logError( "ERLang.ReadSection", 0, sprintf( "Const's value does not exist, line - %d, file = \"%s\"", i, sFilename ) );
							continue;
						}

						string sErr;
						// Values must be double-quoted; a doubled quote inside becomes one, while
						// backslash escapes stay for ReplaceEscaped at lookup time.
						if( !UnQuoteString( ref sValue, out sErr ) )
						{
							Globals.logError( "ERLang.ReadSection", 0, sprintf( "Syntactic error - \"%s\", line - %d, file = \"%s\"", sErr, i, sFilename ) );
							continue;
						}

						sName = sName.ToLower();
						// The first definition of a name wins; later repeats, including ones from
						// another section merged into the same map, are logged and dropped.
						if( map.ContainsKey( sName ) )
						{
							Globals.logError( "ERLang.ReadSection", 0, sprintf( "declaration of constant \"%s\" repeats in a line %d of \"%s\" file", sName, i, sFilename ) );
							continue;
						}
						
						map.Add( sName, sValue );
					} // bFind
				} // sr.EndOfStream

				if( bFind )
					bRes = true;
			}
			catch( Exception e )
			{
				Globals.logError( "ERLang.ReadSection", e, sFilename );
			}
			finally
			{
				if( sr != null )
					sr.Close();
			}

			return bRes;
		}




















		/// <summary>
		/// Lets the caller switch dumping on or off at run time regardless of the file setting.
		/// </summary>
		public EDumpForm	DumpFormMode
		{
			get { return m_eDumpForms; }
			set { m_eDumpForms = value; }
		}

		/// <summary>
		/// Writes the form's current texts, plus sizes and positions for dumpAll, as section
		/// 'mainsection.FormName' into FormName.lng in the log folder, overwriting any earlier
		/// dump. Controls appear top to bottom, then left to right, with names in the dotted form
		/// LocalizeFormControl reads.
		/// </summary>
		private void DumpForm( ContainerControl frm, EDumpForm nDump )
		{
			if( nDump == EDumpForm.dumpNull )
				return;
				
			StreamWriter sw = null;

			try
			{
				sw = new StreamWriter( Globals.GetAppLogPath() + @"\" + frm.Name + ".lng", false, Encoding.UTF8 );
				

				List< string > lines = new List< string >();

				sw.WriteLine( "[" + m_MainSection + "." + frm.Name + "]" );

				string sText = EncodeText( frm.Text );
				// dumpNotEmptyTexts omits empty texts; dumpTexts and dumpAll keep them.
				if( sText.Length > 0 || nDump != EDumpForm.dumpNotEmptyTexts )
					lines.Add( ".Text =\"" + sText + "\"" );

				if( nDump == EDumpForm.dumpAll )
					lines.Add( ".ClientSize =\"Width=" + frm.ClientSize.Width +
						",Height=" + frm.ClientSize.Height + "\"" );

				//sorting
				SortedList<string,Control> map = DumpForm_SortControls( frm.Controls );
				foreach( KeyValuePair<string,Control> kv in map )
				{
					DumpForm_DumpControl( lines, "", kv.Value, nDump );
				}

				DumpForm_WriteLines( sw, lines );
			}
			catch( Exception e )
			{
				Globals.logError( "ERLang.DumpForm", e );
			}
			finally
			{
				if( sw != null )
					sw.Close();
			}
		}

		/// <summary>
		/// The key is zero-padded Top, then Left, then the collection index, so a control at Top 8,
		/// Left 120, index 2 sorts as '00008.00120.  2' ahead of one at Top 40; the index keeps
		/// keys unique. ERLangControl keys start with 'Z', which sorts after the digit keys and
		/// places those controls last.
		/// </summary>
		private SortedList<string,Control> DumpForm_SortControls( Control.ControlCollection colControls )
		{
			SortedList<string,Control> map = new SortedList<string,Control>();
			int n = 0;
			foreach( Control ctl in colControls )
			{
				string skey = ctl.Top.ToString().PadLeft( 5, '0' ) + "." +
					ctl.Left.ToString().PadLeft( 5, '0' ) + "." + n.ToString().PadLeft( 3 );
				if( ctl is ERLangControl )
					skey = @"Z" + n.ToString().PadLeft( 3, '0' );

				map.Add( skey, ctl );
				n++;
			}

			return map;
		}

		/// <summary>
		/// Extends the dotted path from the parent, for example 'panel1.button1'. An ERLangControl
		/// contributes one line per dictionary entry and its children are not visited.
		/// </summary>
		private void DumpForm_DumpControl( List<string> lines, string sPrefix, Control ctl, EDumpForm nDump )
		{
			sPrefix += ( sPrefix.Length > 0 ? "." : "" ) +  ctl.Name;

			if( nDump == EDumpForm.dumpAll )
			{
				// For dumpAll, a comment line naming the control's type precedes its entries.
				lines.Add( @";" );
				lines.Add( @";" + ctl.GetType().ToString() );
			}

			ERLangControl erlangctl = ctl as ERLangControl;
			if( erlangctl != null )
			{
				Dictionary<string,string>map = erlangctl.GetDictionary();
				foreach( string s in map.Keys )
					lines.Add( sPrefix + "." + s + "=\"" + EncodeText( map[s] ) + "\"" );
			}
			else
			{
				string sText = EncodeText( ctl.Text );
				if( sText.Length > 0 || nDump != EDumpForm.dumpNotEmptyTexts )
					lines.Add( sPrefix + "=\"" + sText + "\"" );

				if( nDump == EDumpForm.dumpAll )
				{
					lines.Add( sPrefix + ".Bounds=\"Left=" + ctl.Left +
						",Top=" + ctl.Top +
						",Width=" + ctl.Width +
						",Height=" + ctl.Height + "\""
						);
	
					// Written only when AutoSize is true, so the value is always 1.
					if( ctl.AutoSize )
						lines.Add( sPrefix + ".AutoSize=" + ( ctl.AutoSize ? "1" : "0" ) );
				}
			}

			if( erlangctl == null )
			{
				SortedList<string,Control> map = DumpForm_SortControls( ctl.Controls );
				foreach( KeyValuePair<string,Control> kv in map )
					DumpForm_DumpControl( lines, sPrefix, kv.Value, nDump );
			}
		}

		/// <summary>
		/// Pads each name so every '=' lines up one column past the longest name: with names of 5
		/// and 12 characters, both '=' signs land at index 13. Lines with '=' at index 0 or with
		/// none are written unchanged.
		/// </summary>
		private void DumpForm_WriteLines( StreamWriter sw, List<string> lines )
		{
			if( lines.Count == 0 )
				return;
			
			int[] indexOfEq = new int[ lines.Count ];
			int max = 0;
			for( int i = 0 ; i < lines.Count ; i++ )
			{
				indexOfEq[i] = lines[i].IndexOf( '=' );
				if( max < indexOfEq[i] )
					max = indexOfEq[i];
			}
			max++;
			
			for( int i = 0 ; i < lines.Count ; i++ )
			{
				string s = lines[i];
				if( indexOfEq[i] > 0 && indexOfEq[i] < max )
					s = s.Substring( 0, indexOfEq[i] ).PadRight( max ) + s.Substring( indexOfEq[i] );
				sw.WriteLine( s );
			}

		}

		/// <summary>
		/// Backslash is doubled first so the escapes added afterwards are not doubled again; CRLF
		/// becomes a single '\n', and a lone LF does too.
		/// </summary>
		private string EncodeText( string sText )
		{
			//no reverse
			sText = sText.Replace( "\\", "\\\\" );
			sText = sText.Replace( "\r\n", "\\n" );
			sText = sText.Replace( "\n", "\\n" );
			sText = sText.Replace( "\t", "\\t" );
			sText = sText.Replace( "\"", "\\\"" );
			return sText;
		}


		
		
		
		
		
		
		
		
		/// <summary>
		/// Applies the form's section to oFrm: form text, client size, each control recursively,
		/// then the dump if enabled. If the file's write time changed since loading, a new instance
		/// loads it and its fields are copied over only when that load succeeds. A form with no
		/// section makes the indexer throw; the catch logs the form name and the form stays
		/// unchanged.
		/// </summary>
		public void LocalizeForm( ContainerControl oFrm )
		{
			//CONST
			string		sFormName			= "";
			string		sKey				= "";
		
			
		
			// Check file mod time ?
			DateTime dt = GetLMT( m_filename );
			// MinValue means the time could not be read, so no reload is attempted.
			if( dt != m_dtLMT && dt != DateTime.MinValue )
			{
				Globals.logWarning( "ERLang.LocalizeForm", sprintf( "last modification time of file '%s' was changed, reloading file...", m_filename ) );
				ERLang fresh = new ERLang();
				if( fresh.Init( m_filename, m_MainSection ) )
				{
					m_mapGlobals	= fresh.m_mapGlobals;
					m_mapmapForms	= fresh.m_mapmapForms;
					m_filename		= fresh.m_filename;
					m_langID		= fresh.m_langID;
					m_langName		= fresh.m_langName;
					m_MainSection	= fresh.m_MainSection;
					m_dtLMT			= fresh.m_dtLMT;
					m_eDumpForms	= fresh.m_eDumpForms;
					m_bDebugTexts	= fresh.m_bDebugTexts;
				}
			}


			
			try
			{
				sFormName = oFrm.Name;
				Dictionary<string, string> map = m_mapmapForms[ sFormName.ToLower() ];
				string sText;
			



				// Texts
				// Form.Text
				sKey = ".text";
				if( map.TryGetValue( sKey, out sText ) )
				{
					string sValue = ReplaceEscaped( sText );
					if( m_bDebugTexts )
						sValue = @"!" + sValue + @"!";
					oFrm.Text = sValue;
				}
				
				// Form.ClientSize
				sKey = ".clientsize";
				if( map.TryGetValue( sKey, out sText ) )
				{
					// The value is comma-separated 'name=int' pairs; 'width=400, dheight=-20' sets
					// width 400, then reduces height by 20. Pairs applied before an error stay
					// applied.
					string [] ar = sText.Split( new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries );
					bool err = ar.GetLength( 0 ) == 0;
					for( int i = 0 ; i <= ar.GetUpperBound( 0 ) ; ++i )
					{
						string[] v = ar[i].Split( new char[] { '=' } );
						if( v.GetLength( 0 ) != 2 )
						{
							err = true;
							break;
						}
						
						string sProp = v[0].Trim().ToLower();
						string sVal = v[1].Trim();
						int val = 0;
						if( !int.TryParse( sVal, out val ) )
						{
							err = true;
							break;
						}
						
						switch( sProp )
						{
						case "width":   oFrm.ClientSize = new Size( val, oFrm.ClientSize.Height ); break;
						case "height":  oFrm.ClientSize = new Size( oFrm.ClientSize.Width, val ); break;
						case "dwidth":  oFrm.ClientSize = new Size( oFrm.ClientSize.Width + val, oFrm.ClientSize.Height ); break;
						case "dheight": oFrm.ClientSize = new Size( oFrm.ClientSize.Width, oFrm.ClientSize.Height + val ); break;
						default: err = true; break;
						}
						
						if( err == true )
							break;
					}
					
					if( err == true )
						Globals.logError( "ERLang.LocalizeForm", "Invalid value in [" + sFormName + "] -> " + sKey );
				}



				// Controls
				foreach( Control ctl in oFrm.Controls )
				{
					// Each top-level control starts with an empty prefix; sKey comes back holding
					// the last key tried, so the catch can report it.
					sKey = "";
					LocalizeFormControl( ctl, map, sFormName , ref sKey );
				}


			
				if( m_eDumpForms != EDumpForm.dumpNull )
					DumpForm( oFrm, m_eDumpForms );
			}
			catch( Exception e )
			{
				Globals.logError( "ERLang.LocalizeForm", e, "[" + sFormName + "] -> " + sKey );
			}
		}




		/// <summary>
		/// Builds the control's key from the lowercased parent path and name, then applies text,
		/// left/top/width/height in absolute and 'd' relative forms, bounds and autosize, in that
		/// fixed order, and recurses into children. With 'x.left=10' and 'x.dleft=5', Left ends as
		/// 15. Bad numbers are logged and skipped.
		/// </summary>
		public void LocalizeFormControl( Control ctl, Dictionary<string, string> map, string sSectionName, ref string sKey )
		{
			string	sControlName		= (sKey.Length == 0 ? "" : sKey + ".") + ctl.Name.ToLower();
		
			string sText;
			int nValue;
			
			// ERLangControl
			ERLangControl erlangctrl = ctl as ERLangControl;
			if( erlangctrl != null )
			{
				Dictionary<string,string> props = erlangctrl.GetDictionary();
				if( props.Count > 0 )
				{
					// Keys are copied to an array first so that props can be written while
					// iterating over them.
					string [] props_keys = new string[ props.Count ];
					int i = 0;
					foreach( string k in props.Keys )
						props_keys[i++] = k;
					foreach( string k in props_keys )
					{
						sKey = sControlName + "." + k.ToLower();
						if( map.TryGetValue( sKey, out sText ) )
						{
							string sValue = ReplaceEscaped( sText );
							if( m_bDebugTexts )
								sValue = @"!" + sValue + "!";
							props[k] = sValue;
						}
					}
				}
				return;
			}

			
			// Normal...
			sKey = sControlName;
			// Text may be given as 'name' or 'name.text'; the bare name is tried first.
			if( map.TryGetValue( sKey, out sText ) || map.TryGetValue( sKey + ".text", out sText ) )
			{
				string sValue = ReplaceEscaped( sText );
				if( m_bDebugTexts )
					sValue = @"!" + sValue + "!";
				ctl.Text = sValue;
			}
			
			sKey = sControlName + ".left";
			if( map.TryGetValue( sKey, out sText ) )
			{
				if( !int.TryParse( sText, out nValue ) )
					Globals.logError( "ERLang.LocalizeFormControl", "Invalid value in [" + sSectionName + "] -> " + sKey );
				else
					ctl.Left = nValue;
			}
			
			sKey = sControlName + ".dleft";
			if( map.TryGetValue( sKey, out sText ) )
			{
				if( !int.TryParse( sText, out nValue ) )
					Globals.logError( "ERLang.LocalizeFormControl", "Invalid value in [" + sSectionName + "] -> " + sKey );
				else
					ctl.Left += nValue;
			}
			
			sKey = sControlName + ".top";
			if( map.TryGetValue( sKey, out sText ) )
			{
				if( !int.TryParse( sText, out nValue ) )
					Globals.logError( "ERLang.LocalizeFormControl", "Invalid value in [" + sSectionName + "] -> " + sKey );
				else
					ctl.Top = nValue;
			}
			
			sKey = sControlName + ".dtop";
			if( map.TryGetValue( sKey, out sText ) )
			{
				if( !int.TryParse( sText, out nValue ) )
					Globals.logError( "ERLang.LocalizeFormControl", "Invalid value in [" + sSectionName + "] -> " + sKey );
				else
					ctl.Top += nValue;
			}
			
			sKey = sControlName + ".width";
			if( map.TryGetValue( sKey, out sText ) )
			{
				if( !int.TryParse( sText, out nValue ) )
					Globals.logError( "ERLang.LocalizeFormControl", "Invalid value in [" + sSectionName + "] -> " + sKey );
				else
					ctl.Width = nValue;
			}
			
			sKey = sControlName + ".dwidth";
			if( map.TryGetValue( sKey, out sText ) )
			{
				if( !int.TryParse( sText, out nValue ) )
					Globals.logError( "ERLang.LocalizeFormControl", "Invalid value in [" + sSectionName + "] -> " + sKey );
				else
					ctl.Width += nValue;
			}
			
			sKey = sControlName + ".height";
			if( map.TryGetValue( sKey, out sText ) )
			{
				if( !int.TryParse( sText, out nValue ) )
					Globals.logError( "ERLang.LocalizeFormControl", "Invalid value in [" + sSectionName + "] -> " + sKey );
				else
					ctl.Height = nValue;
			}
			
			sKey = sControlName + ".dheight";
			if( map.TryGetValue( sKey, out sText ) )
			{
				if( !int.TryParse( sText, out nValue ) )
					Globals.logError( "ERLang.LocalizeFormControl", "Invalid value in [" + sSectionName + "] -> " + sKey );
				else
					ctl.Height += nValue;
			}

			sKey = sControlName + ".bounds";
			if( map.TryGetValue( sKey, out sText ) )
			{
				// Same pair format as '.clientsize', with left/top/width/height absolute and their
				// 'd' forms relative.
				string [] ar = sText.Split( new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries );
				bool err = ar.GetLength( 0 ) == 0;
				for( int i = 0 ; i <= ar.GetUpperBound( 0 ) ; ++i )
				{
					string[] v = ar[i].Split( new char[] { '=' } );
					if( v.GetLength( 0 ) != 2 )
					{
						err = true;
						break;
					}
					
					string sProp = v[0].Trim().ToLower();
					string sVal = v[1].Trim();
					int val = 0;
					if( !int.TryParse( sVal, out val ) )
					{
						err = true;
						break;
					}
					
					switch( sProp )
					{
					case "left":    ctl.Left   = val; break;
					case "dleft":   ctl.Left  += val; break;
					case "top":     ctl.Top    = val; break;
					case "dtop":    ctl.Top   += val; break;
					case "width":   ctl.Width  = val; break;
					case "dwidth":  ctl.Width += val; break;
					case "height":  ctl.Height = val; break;
					case "dheight": ctl.Height+= val; break;
					default: err = true; break;
					}
					
					if( err == true )
						break;
				}
				
				if( err == true )
					Globals.logError( "ERLang.LocalizeFormControl", "Invalid value in [" + sSectionName + "] -> " + sKey );
			}
			
			
			sKey = sControlName + ".autosize";
			if( map.TryGetValue( sKey, out sText ) )
			{
				if( !int.TryParse( sText, out nValue ) )
					Globals.logError( "ERLang.LocalizeFormControl", "Invalid value in [" + sSectionName + "] -> " + sKey );
				else
					ctl.AutoSize = nValue != 0;
			}
			



			// sKey is reset to this control's path before each child, so a child 'btn' inside
			// 'panel1' uses keys like 'panel1.btn.left'.
			foreach( Control c in ctl.Controls )
			{
				sKey = sControlName;
				LocalizeFormControl( c, map, sSectionName, ref sKey );
			}
		}
		





		
		/// <summary>
		/// Returns the line up to the first comment character outside double quotes; inside quotes
		/// a backslash skips the next character, so an escaped quote does not end the quoted part.
		/// For '"a;b" ; note' the result is '"a;b" ', and a line starting with a comment character
		/// gives an empty string.
		/// </summary>
		private static string RemoveComment( string sLine )
		{
			char[] ar = m_RemoveComments_ar;
			bool bInQuotes = false;
			int i;

			if( ar == null )
			{
				List<char> chars = new List<char>();
				for( i = 0 ; i < STR_COMMENTS.Length ; i++ )
					chars.Add( STR_COMMENTS[i] );
				chars.Add( '\\' );
				chars.Add( '"' );
				ar = chars.ToArray();
				m_RemoveComments_ar = ar;
			}

			i = sLine.IndexOfAny( ar, 0 );
			while( i >= 0 )
			{
				char c = sLine[i];
				if( !bInQuotes )
				{
					if( c == '"' )
						bInQuotes = true;
					else if( STR_COMMENTS.IndexOf( c ) != -1 )
						return i != 0 ? sLine.Substring( 0, i ) : string.Empty;
				}
				else if( c == '\\' )
					i++;
				else if( c == '"' )
					bInQuotes = false;

				i = sLine.IndexOfAny( ar, i + 1 );
			}

			return sLine;
		}







		// ---  unescape
		private static bool UnQuoteString( ref string s, out string sErr )
		{
		   // Strips the outer quotes and collapses each doubled quote to one, stepping over
		   // backslash pairs unchanged; '"say ""hi"""' becomes 'say "hi"'. A lone inner quote
		   // fails with a message.
		   char[] ar = new char[]{ '\\', '"' };
		   int i = 0;

		   sErr = "";
		   
		   if( s.Length < 2 || s[ 0 ] != '"' || s[ s.Length - 1 ] != '"' )
		   {
				sErr = "The string should be in quotes";
				return false;
		   }

		   s = s.Substring( 1, s.Length - 2 );

		   i = s.IndexOfAny( ar, 0 );
		   while( i >= 0 )
		   {
			   char c = s[i];
			   
			   if( c == '\\' )
			   {
					// Skips the backslash and the character after it, so an escaped quote is not
					// treated as a delimiter.
					i += 2;
			   }
			   else if( c == '"' )
			   {
					if( i + 1 >= s.Length || s[ i + 1 ] != '"' )
					{
						sErr = "quoted string has unary quotes";
						return false;
					}

					// After removal, i + 1 lands past the kept quote, so four inner quotes
					// collapse to two, not one.
					s = s.Remove( i, 1 );
					i += 1;
			   }
			   else
			   {
				   sErr = "assert429";
				   return false;
			   }

			   i = s.IndexOfAny( ar, i );
		   }

		   return true;
		}
		

		//CONST
		//DESIGN:     Convert name= text[Format By Args( "0 arg1 1 arg2" )] to Text= (Format( text, arg1, arg2 ))
		//            If Format Error, log Error
		private static string sprintf( string strFormat, params object[] args )
		{
			// Handles only %s, %d and %% (case-insensitive), using args in order after unescaping;
			// 'File %s has %d rows' with ("a", 3) gives 'File a has 3 rows'. An unknown specifier
			// is logged and dropped with its '%'. Any exception, such as too few args or a
			// non-string for %s, is logged and the raw format string is returned.
			string strResult = strFormat;
			int nIndex = args.GetLowerBound( 0 );

			strFormat = ReplaceEscaped( strFormat );

			try
			{
				//str processing
				string s = "";
				int p_pre = 0;
				int p;
				do
				{
					p = strFormat.IndexOf( '%', p_pre );
					// A '%' at the very end has no specifier and is kept as text with the rest.
					if( p == -1 || p == strFormat.Length - 1 )
						s += strFormat.Substring( p_pre );
					else
					{
						s += strFormat.Substring( p_pre, p - p_pre );
						char cSpecifier = strFormat[ p + 1 ];
						switch( char.ToLower( cSpecifier ) )
{
						case '%': s += '%'; break;
						case 's': s += (string)args[ nIndex++ ]; break;
						case 'd': s += ((int)args[ nIndex++ ]).ToString(); break;
						default:
							Globals.logError( "ERLang.sprintf", 0, "Invalid format specificator(" + cSpecifier.ToString() + ")", strResult );
							break;
						}
					}
					// Moves past the '%' and its specifier; when no '%' remains, p is -1 and the
					// loop ends after appending the tail.
					p_pre = p + 2;
				} while( p != -1 && p_pre < strFormat.Length );

				strResult = s;
			}
			catch( Exception e )
			{
				Globals.logError( "ERLang.sprintf", e, strFormat + "\r\n" + nIndex.ToString() );
			}

			return strResult;
		}

		//CONST, see sprintf
		private static string ReplaceEscaped( string strFormat )
		{
			// Replaces backslash-backslash, backslash-n (as CRLF), backslash-t and backslash-quote
			// from left to right, with letters matched case-insensitively. An unknown escape is
			// logged and kept as written; a trailing lone backslash stays.
			string strResult = strFormat;

			try
			{
				//str processing
				int p = strResult.IndexOf( '\\' );
				while( p != -1 && p + 1 < strResult.Length )
				{
					char cEscape = strResult[ p + 1 ];
					string s;
					switch( char.ToLower( cEscape ) )
					{
					case '\\': s = "\\"; break;
					case 'n': s = "\r\n"; break;
					case 't': s = "\t"; break;
					case '"': s = "\""; break;
					default:
						Globals.logError( "ERLang.ReplaceEscaped", 0, string.Format( @"Invalid escape specificator '\{0}'", cEscape ), strFormat );
						s = "\\" + cEscape;
						break;
					}
					
					strResult = strResult.Substring( 0, p ) + s + strResult.Substring( p + 2 );
					// The search resumes after the inserted text, so a doubled backslash followed
					// by n yields a backslash and the letter n, not a line break.
					p = strResult.IndexOf( '\\', p + s.Length );
				}


			}
			catch( Exception e )
			{
				Globals.logError( "ERLang.ReplaceEscaped", e, strFormat );
			}

			return strResult;
		}
		



      /// <summary>
      /// Any exception yields MinValue, which LocalizeForm treats as no change.
      /// </summary>
      private static DateTime GetLMT( string sFilename )
      {
      	try
      	{
			return new FileInfo( sFilename ).LastWriteTime;
      	}
      	catch
      	{
      		return DateTime.MinValue;
      	}
      }
      
      
      
      
      
	  /// <summary>
	  /// One accepted language file: the id and display name from [version], and the file name with
	  /// extension but without its folder.
	  /// </summary>
	  public class	TLang
	  {
	  	public	string	sLangID;
	  	public	string	sLangName;
	  	public	string	sNameExt;
	  	
	  	public TLang( string sLangID, string sLangName, string sNameExt )
	  	{
	  		this.sLangID   = sLangID;
	  		this.sLangName = sLangName;
	  		this.sNameExt  = sNameExt;
	  	}

	  }
	  
				
	/// <summary>
	/// Values match the dumpforms setting: 1 dumps texts with positions and sizes, 2 every text, 3
	/// only non-empty texts; 0 turns dumping off.
	/// </summary>
	public enum EDumpForm
	{
		dumpNull = 0,
		dumpAll = 1,
		dumpTexts = 2,
		dumpNotEmptyTexts = 3
	}
	}
}
