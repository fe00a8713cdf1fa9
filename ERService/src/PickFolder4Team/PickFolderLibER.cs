namespace PickFolder4Team
{
	//
	//	PickFolderLib_ExchandeRules
	//

	internal class PickFolderLibER: PickFolderLib
	{
		private const string dbgMODULENAME = "PickFolderLibER";		// Used in log warnings, errors, ...

		//
		//	Init params and init instance
		//
		public PickFolderLibER(string sProductCode,
							   string sLangID,
							   string sFileMask,
							   bool bUseLog)
			: base(sProductCode, sLangID, sFileMask, bUseLog, "")
		{
		}


		//
		//	Log functions
		//
		protected override void warLogger(string sFrom, string sDesc, int lNum)
		{
			// Routes the base class's warnings to the FendeLio log. The error override below takes
			// the number before the text, so keep the argument order when editing either.
			FendeLio.Globals.logWarning(sFrom, sDesc, lNum);
		}

		protected override void errLogger(string sFrom, int lNum, string sDesc)
		{
			FendeLio.Globals.logError(sFrom, lNum, sDesc);
		}

	}	// class PickFolderLib_ExchandeRules
}	// namespace PickFolder4Team
