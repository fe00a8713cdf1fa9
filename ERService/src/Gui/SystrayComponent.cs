/*
 * Keeps the notification-area icon, its tooltip and its context menu in step with the active
 * status, the auto-forward flag and the current MenuMode. The constructor creates the menu's
 * window, takes the status store through Reload and shows the icon. Reload subscribes to the
 * store's events, which rebuild the menu on the UI thread while the mode is Normal. Rebuild clears
 * and refills the menu and its two lookup collections, then UpdateEntries applies current and
 * autoFwd to them; ChangeCurrentStatus, Disable and the AutoFwd setter change that state and call
 * UpdateEntries as well. Menu clicks send add-in messages instead of changing the state here,
 * except Help and Exit, which call ServiceApp directly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using FendeLio;
using FendeLio.AddinComm;
using FendeLio.AddinComm.Messages;
using FendeLio.Application;
using FendeLio.Gui;
using FendeLio.Logging;
using FendeLio.Settings;
using FendeLio.Statuses;

namespace ERService.Gui
{
    /// <summary>
    /// ERService's icon in the notification area and its menu, rebuilt for each MenuMode. A click
    /// sends the message the add-ins' own status menus send, so ERService and every add-in stay in
    /// step: the server and the clients all react to it.
    /// </summary>
    internal class SystrayComponent
    {
        private static readonly ERLogger log = new ERLogger(typeof(SystrayComponent));

        /// <summary>The icon itself; the launcher shows its balloons on it.</summary>
        public readonly NotifyIcon sysTray;

        /// <summary>
        /// One menu object serves every mode: Rebuild clears and refills its items rather than
        /// replacing it, so the tray icon and the end-session handling keep the same window.
        /// </summary>
        private readonly ContextMenuStripWithEndSession menu = new ContextMenuStripWithEndSession();
        private readonly SettingStore settings;
        private StatusStore statuses;
        private MenuMode mode = MenuMode.None;
        private StatusItem current;          // null: disabled
        private string label, tooltip;       // a provider's label and tooltip for the current status
        /// <summary>
        /// Starts from the setting and is then changed only through the AutoFwd setter; StatusImage
        /// and UpdateEntries read it.
        /// </summary>
        private bool autoFwd;
        /// <summary>
        /// The status items of both submenus, with each Tag holding the status name, so
        /// UpdateEntries can tick the active one without walking the submenus.
        /// </summary>
        private readonly List<ToolStripMenuItem> statusItems = new List<ToolStripMenuItem>();
        /// <summary>
        /// Holds only the entries the current mode added, so UpdateEntries looks them up with
        /// TryGetValue and skips those that are missing.
        /// </summary>
        private readonly Dictionary<ERMenuEntry, ToolStripMenuItem> entries = new Dictionary<ERMenuEntry, ToolStripMenuItem>();

        public SystrayComponent(SettingStore settings, StatusStore statuses)
        {
            this.settings = settings;
            // With no settings, auto-forward counts as off.
            autoFwd = settings != null && settings.AutofwdEnabled.Value;
            // The end-session message reaches only a window that exists: create the menu's now.
            menu.CreateControl();
            // Reading Handle forces the window handle to exist if it does not yet; the value
            // itself is not kept.
            IntPtr handle = menu.Handle;
            // The mode is still None here, so Reload subscribes to the store but builds no items;
            // the menu stays empty until SetMenuMode is called.
            Reload(statuses);
            sysTray = new NotifyIcon();
            sysTray.ContextMenuStrip = menu;
            SetIcon(Globals.MainIcon16x16, ERUtils.AppName);
            sysTray.Visible = true;
        }

        /// <summary>The menu of every mode; it catches the end of the Windows session.</summary>
        public ContextMenuStripWithEndSession GetNormalMenu()
        {
            return menu;
        }

        /// <summary>May be set from any thread (Terminate runs on the channel's threads too): the icon is changed on the UI thread.</summary>
        public bool Visible
        {
            set
            {
                // On the UI thread the icon is set directly; from any other thread the change is
                // handed to STAInvoker.
                if (STAInvoker.Instance.IsSTAThread())
                    sysTray.Visible = value;
                else
                    STAInvoker.Instance.Invoke(new STAInvoker.SimpleDelegate(delegate { sysTray.Visible = value; }));
            }
        }

        public bool AutoFwd
        {
            set
            {
                // Redraws the remembered status with its saved label and tooltip, so the icon
                // switches between the active and normal image; when disabled, only the menu is
                // updated.
                autoFwd = value;
                if (current != null)
                    ChangeCurrentStatus(current, false, label, tooltip);
                UpdateEntries();
            }
        }

        public void SetMenuMode(MenuMode newMode)
        {
            log.InfoFormat("Tray menu mode: {0}", newMode);
            // Rebuilds even when the mode has not changed.
            mode = newMode;
            Rebuild();
        }

        /// <summary>Takes the (reloaded) status store; the menu follows its changes.</summary>
        public void Reload(StatusStore newStatuses)
        {
            // Unsubscribes from the old store first, so its events no longer rebuild this menu;
            // passing the same store again leaves exactly one subscription.
            if (statuses != null)
            {
                statuses.StatusAddedEvent -= OnStatusAdded;
                statuses.StatusRemovedEvent -= OnStatusRemoved;
                statuses.StatusModifiedEvent -= OnStatusModified;
            }
            statuses = newStatuses;
            if (statuses != null)
            {
                statuses.StatusAddedEvent += OnStatusAdded;
                statuses.StatusRemovedEvent += OnStatusRemoved;
                statuses.StatusModifiedEvent += OnStatusModified;
            }
            // Only Normal mode lists statuses; the other modes' menus do not depend on the store.
            if (mode == MenuMode.Normal)
                Rebuild();
        }

        /// <summary>
        /// The event arguments are ignored: any change to the store rebuilds the whole menu.
        /// </summary>
        private void OnStatusAdded(StatusItem item, int pos) { RebuildOnSTA(); }
        private void OnStatusRemoved(StatusItem item, int pos) { RebuildOnSTA(); }
        private void OnStatusModified(ERCommonStorage item) { RebuildOnSTA(); }

        private void RebuildOnSTA()
        {
            // Posted rather than run directly, so the store's event returns at once and the menu
            // is changed only on the UI thread.
            if (mode == MenuMode.Normal)
                STAInvoker.Instance.BeginInvoke(new STAInvoker.SimpleDelegate(Rebuild));
        }

        public void ChangeCurrentStatus(StatusItem item)
        {
            ChangeCurrentStatus(item, false, null, null);
        }

        /// <summary>Shows the status: its icon, its caption (and the provider's label) as tooltip, its tick in the menu.</summary>
        public void ChangeCurrentStatus(StatusItem item, bool force, string guiLabel, string guiTooltip)
        {
            // A null status behaves like Disable(): current becomes null and the default disabled
            // tooltip is shown.
            if (item == null)
            {
                Disable();
                return;
            }
            // Kept so that the AutoFwd setter can redraw the same status later.
            current = item;
            label = guiLabel;
            tooltip = guiTooltip;
            // Example: Caption "Away" and label "Skype" give "Away (Skype)", which is inserted
            // into the LID_MENU_STATUS_TOOLTIP text; a non-empty guiTooltip replaces that whole
            // text.
            string caption = item.Caption + (string.IsNullOrEmpty(guiLabel) ? "" : " (" + guiLabel + ")");
            SetIcon(StatusImage(item).Icon,
                string.IsNullOrEmpty(guiTooltip) ? string.Format(Globals.Lang["LID_MENU_STATUS_TOOLTIP"], caption) : guiTooltip);
            UpdateEntries();
        }

        public void Disable()
        {
            Disable(string.Format(Globals.Lang["LID_MENU_STATUS_TOOLTIP"], Globals.Lang["LID_STATUS_DISABLED"]));
        }

        /// <summary>Shows the disabled icon with the reason as tooltip.</summary>
        public void Disable(string reason)
        {
            // With current null, UpdateEntries unticks every status, hides Disabled, shows Enabled
            // and greys out the auto-forward entry.
            current = null;
            SetIcon(new ERImage(ERImageID.Status_Disabled).Icon, reason);
            UpdateEntries();
        }

        public void DisableIfEnabled()
        {
            // When already disabled, nothing happens, so a reason shown earlier by Disable(reason)
            // stays as the tooltip.
            if (current != null)
                Disable();
        }

        public void ShowBallon(ToolTipIcon icon, string text, int timeout)
        {
            // The timeout is handed to NotifyIcon.ShowBalloonTip in milliseconds.
            sysTray.BalloonTipIcon = icon;
            sysTray.BalloonTipTitle = ERUtils.AppLongName;
            sysTray.BalloonTipText = text;
            sysTray.ShowBalloonTip(timeout);
        }

        /// <summary>The schedule has a status now, but the schedule was switched off by the user.</summary>
        public void ShowBallonScheduledStatusCantAutoOn()
        {
            ShowBallon(ToolTipIcon.Info, Globals.Lang["LID_BALLOON_SCHEDULED_STATUS_CANT_AUTO_ON"], 6000);
        }

        private void SetIcon(Icon icon, string text)
        {
            // A null icon keeps the previous one, but the tooltip text is still replaced.
            if (icon != null)
                sysTray.Icon = icon;
            // The notification area takes at most 63 characters.
            sysTray.Text = text.Length > 63 ? text.Substring(0, 63) : text;
        }

        /// <summary>The status's image: the "active" one while it replies, or forwards with auto-forward on.</summary>
        private ERImage StatusImage(StatusItem item)
        {
            // Example: a status with Forward set and Reply clear shows ImageA only while autoFwd
            // is on. A virtual status is active when any standard status of its root type is; with
            // no store it is never active.
            bool active = false;
            if (!item.IsOfType(StatusItemType.Virtual))
                active = item.Reply || item.Forward && autoFwd;
            else if (statuses != null)
            {
                VirtualStatusItem vi = item as VirtualStatusItem;
                // The root type comes from the VirtualStatusItem itself, otherwise it is derived
                // from the status name.
                StatusItemType type = vi != null ? vi.RootType : StatusStore.VirtualName2Type(item.Name);
                foreach (StatusItem i in statuses.GetStandardItems())
                    active |= i.IsOfType(type) && (i.Reply || i.Forward && autoFwd);
            }
            return active ? item.ImageA : item.ImageN;
        }

        #region Menu

        private void Rebuild()
        {
            // The lookup collections are cleared together with the items, so UpdateEntries never
            // touches items that are no longer in the menu.
            menu.Items.Clear();
            statusItems.Clear();
            entries.Clear();
            switch (mode)
            {
                case MenuMode.Normal:
                    // Without a store the status submenus are left out, but the fixed entries are
                    // still added.
                    if (statuses != null)
                    {
                        ToolStripMenuItem std = new ToolStripMenuItem(ERMenuDB.GetMenuText(ERMenuEntry.Menu_StdStatuses));
                        ToolStripMenuItem usr = new ToolStripMenuItem(ERMenuDB.GetMenuText(ERMenuEntry.Menu_UsrStatuses));
                        // The lock is held across all three enumerations of the store.
                        lock (statuses)
                        {
                            // A null list of virtual statuses counts as empty; each virtual status
                            // appears as its root status, which UpdateEntries ticks accordingly.
                            foreach (VirtualStatusItem vi in statuses.GetVirtualItems() ?? new VirtualStatusItem[0])
                                AddStatus(std, vi.RootStatus);
                            foreach (StatusItem item in statuses.GetStandardItems())
                            {
                                // The user-choosable standard statuses come first.
                                if (!item.IsTypeUserChoosable())
                                    break;
                                // The separator goes before the "free" status only when something
                                // is already above it, so the submenu never starts with a
                                // separator.
                                if (item.Name == StatusStore.STATUS_ITEM_FREE_NAME && std.DropDownItems.Count > 0)
                                    std.DropDownItems.Add(new ToolStripSeparator());
                                AddStatus(std, item);
                            }
                            foreach (StatusItem item in statuses.GetUserItems())
                                AddStatus(usr, item);
                        }
                        // Disabled statuses are added hidden, so the user submenu is enabled by
                        // HasEnabledUsrStatuses rather than by its item count.
                        std.Enabled = std.DropDownItems.Count > 0;
                        usr.Enabled = statuses.HasEnabledUsrStatuses();
                        menu.Items.Add(std);
                        menu.Items.Add(usr);
                    }
                    // Both entries are always added; UpdateEntries shows only the one that fits
                    // current.
                    AddEntry(ERMenuEntry.Menu_Disabled);
                    AddEntry(ERMenuEntry.Menu_Enabled);
                    menu.Items.Add(new ToolStripSeparator());
                    AddEntry(ERMenuEntry.Menu_AutoFwd);
                    menu.Items.Add(new ToolStripSeparator());
                    AddEntry(ERMenuEntry.Menu_Wizard);
                    AddEntry(ERMenuEntry.Menu_EditSchedules);
                    AddEntry(ERMenuEntry.Menu_Filter);
                    AddEntry(ERMenuEntry.Menu_AddRemStatus);
                    AddEntry(ERMenuEntry.Menu_Options);
                    if (Globals.DebugButton)
                        AddEntry(ERMenuEntry.Menu_Debug);
                    menu.Items.Add(new ToolStripSeparator());
                    break;
                // This mode offers only the launch item, followed by the entries common to all
                // modes below.
                case MenuMode.LaunchOutlook:
                    menu.Items.Add(Globals.Lang["LID_MENU_LAUNCH_OUTLOOK"], null, delegate { ServiceApp.Instance.LaunchOutlook(); });
                    menu.Items.Add(new ToolStripSeparator());
                    break;
            }
            // MenuMode.None leaves the menu empty. Any other mode ends with Help, then About only
            // in HelpAboutExit, then Exit.
            if (mode != MenuMode.None)
            {
                AddEntry(ERMenuEntry.Menu_Help);
                if (mode == MenuMode.HelpAboutExit)
                    AddEntry(ERMenuEntry.Menu_About);
                AddEntry(ERMenuEntry.Menu_Exit);
            }
            // The new items have no ticks or visibility yet; this applies the current state to
            // them.
            UpdateEntries();
        }

        private void AddStatus(ToolStripMenuItem parent, StatusItem item)
        {
            // The Tag carries the name read at click time. Checked is sent along, so the receiver
            // knows whether the clicked status was already active; the icon is not changed here.
            ToolStripMenuItem mi = new ToolStripMenuItem(item.Caption, StatusImage(item).IconAsBitmap);
            mi.Tag = item.Name;
            mi.Visible = item.Enabled;
            mi.Click += delegate { ExecCmd(new ACServer_ActiveStatusItemChanging((string)mi.Tag, mi.Checked)); };
            parent.DropDownItems.Add(mi);
            statusItems.Add(mi);
        }

        private void AddEntry(ERMenuEntry entry)
        {
            ERImage image = ERMenuDB.GetImage(entry);
            // ERMenuDB may have no image for an entry; the item then has none.
            ToolStripMenuItem mi = new ToolStripMenuItem(ERMenuDB.GetMenuText(entry), image == null ? null : image.IconAsBitmap);
            mi.Click += delegate { OnEntryClick(entry); };
            menu.Items.Add(mi);
            // Adding the same entry twice would leave only the later item in the lookup.
            entries[entry] = mi;
        }

        /// <summary>Ticks the active status (a virtual one by its root) and shows the entries that fit it.</summary>
        private void UpdateEntries()
        {
            VirtualStatusItem vi = current as VirtualStatusItem;
            // Example: if current is a virtual status whose root is "Away", the item tagged "Away"
            // is ticked; with no status nothing is ticked.
            string name = current == null ? null : vi != null ? vi.RootStatus.Name : current.Name;
            foreach (ToolStripMenuItem mi in statusItems)
                mi.Checked = name != null && name == (string)mi.Tag;
            ToolStripMenuItem entry;
            if (entries.TryGetValue(ERMenuEntry.Menu_Disabled, out entry))
                entry.Visible = current != null;
            if (entries.TryGetValue(ERMenuEntry.Menu_Enabled, out entry))
                entry.Visible = current == null;
            if (entries.TryGetValue(ERMenuEntry.Menu_AutoFwd, out entry))
            {
                entry.Checked = autoFwd;
                // Auto-forward can only be toggled while a status is active.
                entry.Enabled = current != null;
            }
        }

        private void OnEntryClick(ERMenuEntry entry)
        {
            switch (entry)
            {
                case ERMenuEntry.Menu_Disabled:
                    ExecCmd(new ACServer_DisablingStatus());
                    break;
                case ERMenuEntry.Menu_Enabled:
                    // Back to the status that was active before disabling; with none, the wizard.
                    if (statuses != null && !string.IsNullOrEmpty(statuses.DisabledStatusName) && statuses.FindItem(statuses.DisabledStatusName) != null)
                        ExecCmd(new ACServer_ActiveStatusItemChanging(statuses.DisabledStatusName, false));
                    else
                        ExecCmd(new ACNotifyAll_MenuItemClicked(ERMenuEntry.Menu_Wizard, null));
                    break;
                case ERMenuEntry.Menu_AutoFwd:
                    // The requested state is the opposite of the shown one. autoFwd itself changes
                    // only when the AutoFwd setter is called. A declined warning sends nothing;
                    // without settings, or when CanAutoFwdBeEnabled is false, no warning is shown.
                    bool enable = !autoFwd;
                    if (settings != null && settings.CanAutoFwdBeEnabled && !WarningMessageBox.ShowAutofwdWarning(settings, enable))
                        break;
                    ExecCmd(new ACNotifyAll_MenuItemClicked(entry, enable));
                    break;
                case ERMenuEntry.Menu_Help:
                    // Help and Exit act in this process and are not sent to the add-ins.
                    ServiceApp.Instance.ShowMainHelp();
                    break;
                case ERMenuEntry.Menu_Exit:
                    ServiceApp.Instance.Terminate();
                    break;
                default:
                    // Every other entry, such as Wizard or Options, is sent to all parties with no
                    // value.
                    ExecCmd(new ACNotifyAll_MenuItemClicked(entry, null));
                    break;
            }
        }

        private static void ExecCmd(ACMessage message)
        {
            // Sent through ACommManager's ExecCmdNonBlock.
            FendeLioApp.Instance.ACommManager.ExecCmdNonBlock(message);
        }

        #endregion
    }
}
