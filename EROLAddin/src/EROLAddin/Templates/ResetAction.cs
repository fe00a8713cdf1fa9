/*
 * Lists template reset actions; NONE shares AUTO's value, zero, so they compare equal.
 */
using Outlook2003;
using FendeLio;
using FendeLio.KB;
using EROLAddin.Settings;

namespace EROLAddin.Templates
{
    #region Enums
    internal enum ResetAction { AUTO, SYNC_WITH_OL, SOFT, RESTORE, DEFAULTS, NONE = AUTO }
    #endregion Enums
}
