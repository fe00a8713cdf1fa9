using System;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using FendeLio;
using FendeLio.Settings;

namespace EROLAddin.Gui
{
    /// <summary>
    /// The command bar's start: the explorer it lives in, its event handlers and the bar itself
    /// (the rest of the class is in ERCommandBar.cs).
    /// </summary>
    partial class ERCommandBar
    {
        public ERCommandBar(Explorer exp, bool useOutlookIcons)
        {
            if (log == null)
                log = new FendeLio.Logging.ERLogger(typeof(ERCommandBar));
            m_explorer = exp;
            this.useOutlookIcons = useOutlookIcons;
            m_sTagUnique = "#" + Guid.NewGuid().ToString("N");
            menuEntryClickHandler = OnMenuEntryClick;
            statusItemClickHandler = OnStatusItemClick;
            btnMainMenuClickHandler = OnBtnMainMenuClick;
            explorerCloseHandler = ExplorerCloseHandler;
            ((ExplorerEvents_Event)m_explorer).Close += explorerCloseHandler;
            AddinApp.Instance.RegisterERCommandBar(this);
        }

        /// <summary>Before Outlook 12 an explorer's bars can be built only once it is shown: the menu is made at its first Activate.</summary>
        public void CreateMenuOnFirstActivate()
        {
            explorerActiveHandler = ExplorerActivateHandler;
            ((ExplorerEvents_Event)m_explorer).Activate += explorerActiveHandler;
        }

        /// <summary>The add-in's bar (made once, where the user left it): the main button and the main menu.</summary>
        CommandBar OurCommandBar()
        {
            if (erCmdBar != null)
                return erCmdBar;
            RemoveCmdBar(ERUtils.AppName); // left over from an earlier run
            erCmdBar = m_explorer.CommandBars.Add(ERUtils.AppName, ERUtils.COMMissingArg, ERUtils.COMMissingArg, true);
            SettingStore settings = AddinApp.Instance.Settings;
            if (settings != null)
            {
                erCmdBar.Position = (MsoBarPosition)settings.BarPosition.Value;
                if (settings.BarRowIndex.Value >= 0)
                    erCmdBar.RowIndex = settings.BarRowIndex.Value;
                erCmdBar.Left = settings.BarLeft.Value;
                erCmdBar.Top = settings.BarTop.Value;
            }
            btnMainMenu = AddButton(erCmdBar);
            btnMainMenu.TooltipText = ERUtils.AppName;
            SetButtonFace(btnMainMenu, ERMenuEntry.DisabledSwitch);
            btnMainMenu.Click += btnMainMenuClickHandler;
            menuMain = AddMenuItem(erCmdBar, Globals.Lang["LID_STATUS_DISABLED"]);
            return erCmdBar;
        }
    }
}
