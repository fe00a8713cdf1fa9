/*
 * Names each application setting as an enum member. The members have no explicit values, so they
 * are numbered from 0 in declaration order, and inserting one in the middle renumbers every later
 * member.
 */
using FendeLio.Application;
using FendeLio.Accounts;
using FendeLio.Statuses;
using FendeLio.Messages;
using FendeLio.Templates;
using FendeLio.PagerMobile;
using FendeLio.Utilities;
using Actions = System.Collections.Specialized.NotifyCollectionChangedAction;

namespace FendeLio.Settings
{
    public enum AppSetting
    {
        /// <summary>
        /// Values run from 0 here to 30 for LastUnscheduledStatus; for example, CmdPasswd is 15.
        /// </summary>
        ActiveStatus,
        Accounts,
        AutofwdEnabled,
        AutofwdRules,
        AutorespOnceForStatus,
        AutorespSenders,
        AutorespUseAccounts,
        AutorespUseSenders,
        AutorespSubjects,
        AutorespUseSubjects,
        AutorespSubjectsVer,
        BarLeft,
        BarPosition,
        BarRowIndex,
        BarTop,
        CmdPasswd,
        Enabled,
        FolderID,
        StoreID,
        SettingsCopied,
        WarnOnEnableAutoresp,
        WarnOnEnableAutofwd,
        WarnOnDisableAutofwd,
        ShowSplash,
        ShowSkypeNoAccess,
        ShowWizardAtStatusChanging,
        WizardCompleted_ERVersion,
        DisabledStatus,
        LastUsrStatus,
        AutorespUseSendersFromMyContacts,
        LastUnscheduledStatus
    }
}
