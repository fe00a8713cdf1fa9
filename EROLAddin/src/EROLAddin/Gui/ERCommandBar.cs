/*
 * Shows and maintains a menu bar inside an Outlook explorer window, rebuilding it in one of
 * several modes according to the add-in's state, and lists standard, virtual and user-defined
 * statuses as buttons. ConfigureUIInternal reads the application state and calls CreateMenu, which
 * first tears down the previous mode's controls through DestroyMenu, then builds the new ones and
 * subscribes to status store events. ChangeCurrentStatus and Disable then update the main button's
 * face, caption and tooltip and press the matching status button. Button clicks are mapped back
 * through their tags to handlers that mostly post messages to the communication manager instead of
 * acting directly. Once barException is set, CreateMenu and ChangeCurrentStatus return false, and
 * Dispose deletes the controls, releases COM references and unsubscribes explorer events.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using FendeLio;
using FendeLio.Settings;
using FendeLio.Statuses;
using Exception = System.Exception;

namespace EROLAddin.Gui
{
    /// <summary>
    /// Initialization:
    /// First is refered to the Explorer window it currently displays.
    /// Then CreateMenu is called to create the menu in a specific mode.
    /// When the explorer is being closed, Dispose is called to save
    /// the menu position and release resources.
    /// </summary>
    partial class ERCommandBar :IDisposable
    {
        /// <summary>
        /// Static, so one logger serves every bar instance.
        /// </summary>
        static FendeLio.Logging.ERLogger log;
        /// <summary>
        /// When true and an image carries a nonzero OutlookFaceID, SetButtonFace uses that built-in
        /// face instead of loading the image's bitmap.
        /// </summary>
        bool useOutlookIcons = false;
        /// <summary>
        /// DestroyMenu resets it to None and CreateMenu sets it to the target mode only after the
        /// build succeeds. CreateMenu compares against it to skip a rebuild when the mode is
        /// unchanged.
        /// </summary>
        volatile ERExplorerMenuMode curMode;
        /// <summary>
        /// UniqueID of the status shown on the main button; null means the bar is in the disabled
        /// state. Disable clears it, ChangeCurrentStatus sets it, and the store handlers re-enable
        /// btnEnabled while it is empty.
        /// </summary>
        string curStatusID = null;
        string curRootStatusID = null;
        /// <summary>
        /// Backing value for AutoFwd; it is only written while btnAutoFwd exists.
        /// </summary>
        bool _autoFwd = false;
        /// <summary>
        /// First exception caught in Disable, ChangeCurrentStatus or CreateMenu; it is stored and
        /// then rethrown. While it is set, CreateMenu and ChangeCurrentStatus return false and
        /// leave the UI untouched.
        /// </summary>
        Exception barException = null;
        CommandBar erCmdBar = null; // the command bar
        Explorer m_explorer;
        /// <summary>
        /// Ensures AddAboutMenu calls the licensing wrapper at most once for this explorer.
        /// </summary>
        bool m_bAboutMenuAdded = false;
        #region Controls
        CommandBarPopup menuMain = null; //Email Responder - Main menu
        /// <summary>
        /// Its face mirrors the current status. Clicking it acts as whichever of btnDisabled or
        /// btnEnabled is visible.
        /// </summary>
        CommandBarButton btnMainMenu = null;
        CommandBarButton btnHelp = null;
        CommandBarButton btnAbout = null;
        CommandBarPopup menuStdStatuses = null;
        CommandBarPopup menuUsrStatuses = null;
        #region Standard menu items
        CommandBarButton btnDisabled = null;
        CommandBarButton btnEnabled = null;
        CommandBarButton btnAutoFwd = null;
        #region Standard status items
        /// <summary>
        /// Buttons of the standard submenu in creation order, virtual items first. DestroyMenu
        /// frees each one and then drops the list.
        /// </summary>
        List<CommandBarButton> btnsStdStatuses = null;
        #endregion
        CommandBarButton btnAccounts = null;
        CommandBarButton btnWizard = null;
        CommandBarButton btnEditSchedules = null;
        CommandBarButton btnOpenFolder = null;
        CommandBarButton btnFilter = null;
        CommandBarButton btnAddRemStatus = null;
        CommandBarButton btnOptions = null;
        #endregion
        #region User-Defined status items
        /// <summary>
        /// Index i must match the user status at index i in the store: OnStatusAddedToStore inserts
        /// at insertPos and OnStatusRemovedFromStore removes at removePos.
        /// </summary>
        List<CommandBarButton> btnsUsrStatuses = null;
        #endregion
        #region Advanced menu items
        CommandBarButton btnLauchERService = null;
        #endregion
        #endregion
        #region Event handlers
        /// <summary>
        /// The delegates are kept in fields so that the same instances can be removed from the
        /// explorer, the buttons and the store during teardown.
        /// </summary>
        ExplorerEvents_ActivateEventHandler explorerActiveHandler;
        ExplorerEvents_CloseEventHandler explorerCloseHandler;
        _CommandBarButtonEvents_ClickEventHandler btnMainMenuClickHandler;
        _CommandBarButtonEvents_ClickEventHandler menuEntryClickHandler;
        _CommandBarButtonEvents_ClickEventHandler statusItemClickHandler;
        StatusItemAdded onStatusAddedToStore;
        ERCommonStorageModified onStatusModifiedOnStore;
        StatusItemRemoved onStatusRemovedFromStore;
        #endregion
        /// <summary>
        /// ERCommandBar Constructor.
        /// </summary>
        /// <param name="exp"></param>
        public ERCommandBar(Explorer exp)
            : this(exp, false) { }

        /// <summary>
        /// Adds the About menu for Outlook versions before 2010.
        /// </summary>
        public void AddAboutMenu()
        {
            // The flag is set only on versions below 14, so on newer versions every call re-checks
            // the version and does nothing.
            if (!m_bAboutMenuAdded)
            {
                if (ERUtils.OutlookVersion < 14)
                {
                    try
                    {
                        ((ForTeam.Licensing.Wrapper.CLib4Team)AddinApp.Instance.Lib4Team).AddAboutMenu(m_explorer);
                    }
                    catch (Exception ex)
                    {
                        Globals.logError("ERCommandBar.AddAboutMenu", ex);
                    }
                    // Set even when the wrapper call threw, so a failed attempt is not repeated.
                    m_bAboutMenuAdded = true;
                }
            }
        }
        /// <summary>
        /// Deletes the first command bar of the explorer whose Name matches. Returns true whenever
        /// a match was found, even if Delete threw; returns false when nothing matched.
        /// </summary>
        bool RemoveCmdBar(string name)
        {
            foreach (CommandBar cb in m_explorer.CommandBars)
                if (cb.Name == name)
                {
                    try
                    {
                        cb.Delete();
                    }
                    catch { }
                    return true;
                }
            return false;
        }

        /// <summary>
        /// 设置或者获取启动转换功能
        /// </summary>
        public bool AutoFwd
        {
            // Reports false whenever btnAutoFwd does not exist, whatever _autoFwd holds.
            get { return btnAutoFwd == null ? false : _autoFwd; }
            set
            {
                // Without the button the assignment is dropped entirely, so CreateMenu sets this
                // property only after creating btnAutoFwd.
                if (btnAutoFwd != null)
                {
                    if (value)
                    {
                        SetButtonFace(btnAutoFwd, ERMenuEntry.AutoFwdSwitch);
                        btnAutoFwd.State = MsoButtonState.msoButtonDown;
                    }
                    else
                    {
                        // Face id 0 goes through SetButtonFace(int), which assigns any
                        // non-negative id.
                        SetButtonFace(btnAutoFwd, 0); // reset to default
                        btnAutoFwd.State = MsoButtonState.msoButtonUp;
                    }
                    // Stored before the icon refresh because StatusItem_Image reads AutoFwd to
                    // decide which image a forwarding status gets.
                    _autoFwd = value;
                    //update status icons
                    MenuStatuses_RefreshIcons();
                }
            }
        }

        public ERExplorerMenuMode Mode
        {
            get { return curMode; }
        }

        public Exception BarException
        {
            get { return barException; }
        }
        /// <summary>
        /// Mark autoreply to be inactive
        /// </summary>
        public void Disable(string reason, string tooltip, bool force)
        {
            try
            {
                // Before a menu has been built there is nothing to update, and the call does
                // nothing.
                if (btnMainMenu != null && menuMain != null)
                {
                    // The face and both status ids are reset only when a status is currently shown
                    // or force is set. Caption and tooltip are always rewritten, so calling again
                    // with a new reason still changes the text.
                    if (curStatusID != null || force)
                    {
                        SetButtonFace(btnMainMenu, ERMenuEntry.DisabledSwitch);
                        curStatusID = null;
                        curRootStatusID = null;
                    }
                    menuMain.Caption = reason;
                    // An empty tooltip falls back to the reason text.
                    menuMain.TooltipText = string.IsNullOrEmpty(tooltip) ? reason : tooltip;
                    if (btnDisabled != null)
                    {
                        // Hides Disabled and shows Enabled, the opposite of what
                        // ChangeCurrentStatus does, so exactly one switch is offered at a time.
                        btnDisabled.Visible = false;
                        btnDisabled.Enabled = false;
                    }
                    if (btnEnabled != null)
                    {
                        btnEnabled.Visible = true;
                        btnEnabled.Enabled = true;
                    }
                    if (btnAutoFwd != null)
                        btnAutoFwd.Enabled = false;
                    // Passing null releases every status button without pressing any.
                    MenuStatuses_ToggleStatus(null);
                }
            }
            catch (Exception ex)
            {
                // Recorded before rethrowing, which blocks later CreateMenu and
                // ChangeCurrentStatus calls.
                barException = ex;
                throw;
            }
        }
        public void Disable(string reason, string tooltip)
        {
            Disable(reason, tooltip, false);
        }
        public void Disable()
        {
            //by default show Disabled state
            Disable(Globals.Lang["LID_STATUS_DISABLED"],
                string.Format(Globals.Lang["LID_MENU_STATUS_TOOLTIP"], Globals.Lang["LID_STATUS_DISABLED"]));
        }
        public bool ChangeCurrentStatus(StatusItem oStatus)
        {
            return ChangeCurrentStatus(oStatus, false);
        }
        public bool ChangeCurrentStatus(StatusItem oStatus, bool bForce)
        {
            return ChangeCurrentStatus(oStatus, bForce, null, null);
        }
        /// <summary>
        /// Changes "mashine readable" name of the status (oStatus)
        /// and its "human readable" presentation (sGuiLabel)
        /// </summary>
        /// <param name="oStatus"></param>
        /// <param name="sGuiLabel">if null or empty then oStatus.Caption is used as gui-label</param>
        /// <returns>true if status has been chenged, false - otherwise</returns>
        public bool ChangeCurrentStatus(StatusItem oStatus, bool bForce, string sGuiLabel, string sGuiTooltip)
        {
            // After an earlier failure the bar is frozen; false tells the caller that nothing
            // changed.
            if (barException != null)
                return false;
            try
            {
                // With no menu built yet there is nothing to show, yet the call still reports
                // true.
                if (btnMainMenu == null || menuMain == null)
                    return true;
                // A null status means no active status, so the bar switches to the default
                // disabled look.
                if (oStatus == null)
                {
                    Disable();
                    return true;
                }
                // Example: Caption "Away" and sGuiLabel "Meeting" give "Away (Meeting)"; an empty
                // label leaves just "Away".
                string sCaption = oStatus.Caption +
                    (string.IsNullOrEmpty(sGuiLabel) ? "" : " (" + sGuiLabel + ")");
                // An explicit tooltip wins; otherwise the caption is inserted into the localized
                // tooltip template.
                string sTooltip =
                    string.IsNullOrEmpty(sGuiTooltip) ?
                    string.Format(Globals.Lang["LID_MENU_STATUS_TOOLTIP"], sCaption)
                    : sGuiTooltip;
                // Face, caption and ids are redrawn only when something differs from what is
                // shown, unless bForce is set. The switches and the pressed status button below
                // are updated on every call.
                if (bForce || oStatus.UniqueID != curStatusID ||
                    this.menuMain.Caption != sCaption || this.menuMain.TooltipText != sTooltip)
                {
                    log.DebugFormat("Changing ERCommandBar status to {0}...", oStatus.Name);
                    // Null when oStatus is not a virtual item; used below to pick the id stored in
                    // curRootStatusID.
                    VirtualStatusItem vi = oStatus as VirtualStatusItem;

                    SetButtonFace(btnMainMenu, oStatus);
                    menuMain.Caption = sCaption;
                    menuMain.TooltipText = sTooltip;

                    curStatusID = oStatus.UniqueID;
                    // curRootStatusID holds the root status ID for virtual items and the item's own
                    // ID otherwise.
                    curRootStatusID = vi == null ? oStatus.UniqueID : vi.RootStatus.UniqueID;
                }
                // Shows Disabled and hides Enabled, the reverse of Disable.
                if (btnDisabled != null)
                {
                    btnDisabled.Enabled = true;
                    btnDisabled.Visible = true;
                }
                if (btnEnabled != null)
                {
                    btnEnabled.Visible = false;
                    btnEnabled.Enabled = false;
                }
                if (btnAutoFwd != null)
                    btnAutoFwd.Enabled = true;
                // Presses the button of oStatus and releases all others in both submenus.
                this.MenuStatuses_ToggleStatus(oStatus);
                return true;
            }
            catch (Exception ex)
            {
                barException = ex;
                throw;
            }
        }

        /// <summary>
        /// Chooses between a status's active image (ImageA) and its normal image (ImageN). A status
        /// counts as active when it replies, or when it forwards while AutoFwd is on.
        /// </summary>
        private ERImage StatusItem_Image(StatusItem item) {
            bool autofwd = false;
            if (!item.IsOfType(StatusItemType.VirtualType)) {
                // && binds tighter than ||, so Reply alone is enough. Example: Reply=false,
                // Forward=true with AutoFwd off gives ImageN; with AutoFwd on it gives ImageA.
                autofwd = item.Reply || item.Forward && this.AutoFwd;
            }
            else try { // iconify virtual status items
                    VirtualStatusItem vi = item as VirtualStatusItem;
                    StatusStore store = AddinApp.Instance.Statuses;
                    // A virtual item not of the VirtualStatusItem class has its root type derived
                    // from its Name instead.
                    StatusItemType itype = vi != null ? vi.RootType
                        : StatusStore.VirtualName2Type(item.Name);
                    // Locks the store, as BuildStandardStatusMenu does, while enumerating its
                    // standard items.
                    lock (store) {
                        // A virtual status takes the active image if any standard item of its root
                        // type replies, or forwards while AutoFwd is on; the first match ends the
                        // search.
                        foreach (StatusItem i in store.GetStandardItems()) {
                            if (i.IsOfType(itype))
                                if (i.Reply || i.Forward && this.AutoFwd) {
                                    autofwd = true;
                                    break;
                                }
                        }
                    }
                }
                catch (Exception ex) { log.Warn("StatusItem_Image", ex); }
            // If the lookup above threw, autofwd is still false, so the normal image is used.
            return autofwd ? item.ImageA : item.ImageN;
        }
        /// <summary>
        /// Recomputes the face of every status button in both submenus from the store. Called when
        /// AutoFwd changes, because the images depend on that flag.
        /// </summary>
        private void MenuStatuses_RefreshIcons()
        {
            try
            {
                bool bActiveStatusFound = false;
                StatusStore store = AddinApp.Instance.Statuses;
                // Pass 0 walks the standard submenu and pass 1 walks the user-defined one; a
                // submenu that does not exist is skipped.
                for (int j = 0; j < 2; j++)
                {
                    CommandBarPopup mnu = j == 0 ? menuStdStatuses : menuUsrStatuses;
                    if (mnu != null)
                    {
                        // Office control collections are 1-based, hence the loop from 1 to Count
                        // inclusive.
                        for (int i = 1; i <= mnu.Controls.Count; ++i)
                        {
                            CommandBarControl ctrl = mnu.Controls[i];
                            if (ctrl.Type == MsoControlType.msoControlButton)
                            {
                                CommandBarButton btn = (CommandBarButton)ctrl;
                                // The tag without its unique suffix is the status name that
                                // InitStatusButton stored, and FindItem resolves it back to a
                                // store item.
                                string btnTag = this.GetControlTag(btn);
                                StatusItem item = store.FindItem(btnTag);
                                if (item == null)
                                {
                                    log.WarnFormat("MenuStatuses_RefreshIcons:\n cant get status by name({0})", btnTag);
                                    continue;
                                }
                                SetButtonFace(btn, item);
                                // The main button shares the face of the current status, so it is
                                // refreshed in the same pass.
                                if (item.UniqueID == curStatusID)
                                {
                                    this.SetButtonFace(btnMainMenu, item);
                                    bActiveStatusFound = true;
                                }
                            }
                        }
                    }
                }
                // Warns only when a status is active and the standard menu exists, yet no button
                // matched curStatusID.
                if (!string.IsNullOrEmpty(curStatusID)
                    && menuStdStatuses != null
                    && !bActiveStatusFound)
                {
                    log.WarnFormat("MainIcon is not refreshed (curStatusID={0}) !", curStatusID);
                }
            }
            catch (Exception ex)
            {
                log.WarnFormat("MenuStatuses_RefreshIcons", ex);
            }
        }
        /// <summary>
        /// Releases every status button and then presses the one whose tag matches toStatus; a null
        /// toStatus leaves all buttons released.
        /// </summary>
        private void MenuStatuses_ToggleStatus(StatusItem toStatus)
        {
            string name = "";
            bool userdef = false;
            CommandBarButton itemToCheck = null;
            if (toStatus != null)
            {
                // A virtual status has no button of its own. Its root status's button in the
                // standard submenu is pressed, because BuildStandardStatusMenu initializes virtual
                // buttons with RootStatus and so tags them with its Name.
                if ((toStatus.Type & StatusItemType.VirtualType) == StatusItemType.VirtualType)
                {
                    name = (toStatus as VirtualStatusItem).RootStatus.Name; //Standard
                    userdef = false;
                }
                else if ((toStatus.Type & StatusItemType.UserDef) == StatusItemType.UserDef)
                {
                    name = toStatus.Name;
                    userdef = true;
                }
                else
                {
                    name = toStatus.Name;
                    userdef = false;
                }
            }
            //clear standards
            if (menuStdStatuses != null)
            {
                // Each button is released; when several tags match, the last one found is the one
                // pressed.
                for (int i = 1; i <= menuStdStatuses.Controls.Count; ++i)
                {
                    CommandBarControl ctrl = menuStdStatuses.Controls[i];
                    if (ctrl.Type == MsoControlType.msoControlButton)
                    {
                        CommandBarButton btn = (CommandBarButton)ctrl;
                        btn.State = MsoButtonState.msoButtonUp;
                        // The Length check stops the empty name of a null status from matching a
                        // button.
                        if (!userdef && name.Length > 0 && name == GetControlTag(btn))
                            itemToCheck = btn;
                    }
                }
            }
            //clear users
            if (menuUsrStatuses != null)
            {
                for (int i = 1; i <= menuUsrStatuses.Controls.Count; ++i)
                {
                    CommandBarControl ctrl = menuUsrStatuses.Controls[i];
                    if (ctrl.Type == MsoControlType.msoControlButton)
                    {
                        CommandBarButton btn = (CommandBarButton)ctrl;
                        btn.State = MsoButtonState.msoButtonUp;
                        if (userdef && name.Length > 0 && name == GetControlTag(btn))
                            itemToCheck = btn;
                    }
                }
            }
            // Missing buttons are reported only when the submenu that should contain the status
            // exists.
            if (toStatus != null)
            {
                if (itemToCheck != null)
                    itemToCheck.State = MsoButtonState.msoButtonDown;
                else
                    if ((!userdef && menuStdStatuses != null) || (userdef && menuUsrStatuses != null))
                        log.Error(string.Format("cant find mnuitem by StatusItem(Name={0},Type={1})", toStatus.Name, toStatus.Type.ToString()));
            }
        }

        #region Menu constructor
        /// <summary>
        /// Adds a popup to the bar. The missing-value arguments leave Id, Parameter and Before at
        /// their defaults, and the final true makes the control temporary, so Office does not keep
        /// it after the session.
        /// </summary>
        CommandBarPopup AddMenuItem(CommandBar bar, string caption)
        {
            CommandBarPopup mnu = (CommandBarPopup)bar.Controls.Add(MsoControlType.msoControlPopup,
                    ERUtils.COMMissingArg, ERUtils.COMMissingArg, ERUtils.COMMissingArg, true);
            mnu.Priority = 1;
            mnu.Caption = caption;
            mnu.Visible = true;
            return mnu;
        }
        /// <summary>
        /// before is a 1-based position among the parent's controls; null appends at the end.
        /// </summary>
        CommandBarPopup AddMenuItem(CommandBarPopup parentMenu, string caption, int? before)
        {
            CommandBarPopup mnu = (CommandBarPopup)parentMenu.Controls.Add(MsoControlType.msoControlPopup,
              ERUtils.COMMissingArg, ERUtils.COMMissingArg, before.HasValue ? before.Value : ERUtils.COMMissingArg, true);
            mnu.Priority = 1;
            mnu.Caption = caption;
            mnu.Visible = true;
            return mnu;
        }
        CommandBarPopup AddMenuItem(CommandBarPopup parentMenu, string caption)
        {
            return AddMenuItem(parentMenu, caption, null);
        }
        /// <summary>
        /// Each prepended item lands at position 1, so items prepended later appear above items
        /// prepended earlier.
        /// </summary>
        CommandBarPopup PrependMenuItem(CommandBarPopup parentMenu, string caption)
        {
            return AddMenuItem(parentMenu, caption, 1);
        }
        CommandBarButton AddButton(CommandBar bar)
        {
            return (CommandBarButton)bar.Controls.Add(MsoControlType.msoControlButton,
                ERUtils.COMMissingArg, ERUtils.COMMissingArg, ERUtils.COMMissingArg, true);
        }
        CommandBarButton AddButton(CommandBarPopup menu, int? before)
        {
            return (CommandBarButton)menu.Controls.Add(MsoControlType.msoControlButton,
                ERUtils.COMMissingArg, ERUtils.COMMissingArg, before.HasValue ? before.Value : ERUtils.COMMissingArg, true);
        }
        CommandBarButton AddButton(CommandBarPopup menu)
        {
            return AddButton(menu, null);
        }
        CommandBarButton PrependButton(CommandBarPopup menu)
        {
            return AddButton(menu, 1);
        }
        /// <summary>
        /// Negative ids leave the current face unchanged; zero and positive ids are assigned.
        /// </summary>
        void SetButtonFace(CommandBarButton btn, int faceID)
        {
            if (faceID >= 0)
                btn.FaceId = faceID;
        }
        void SetButtonFace(CommandBarButton btn, ERMenuEntry entry)
        {
            SetButtonFace(btn, ERMenuDB.GetImage(entry));
        }
        void SetButtonFace(CommandBarButton btn, StatusItem item)
        {
            SetButtonFace(btn, this.StatusItem_Image(item));
        }
        /// <summary>
        /// Decides in order: a null image changes nothing, an image without a bitmap uses its face
        /// id, useOutlookIcons with a nonzero id uses that id, version 9 or older uses the id, and
        /// anything newer loads Picture and, when present, Mask. Failures while setting the face
        /// are only logged.
        /// </summary>
        void SetButtonFace(CommandBarButton btn, ERImage image)
        {
            if (image == null)
                return; // no change
            if (image.Face == null)
            {
                btn.FaceId = image.OutlookFaceID;
                return;
            }

            if (this.useOutlookIcons)
            {
                if (image.OutlookFaceID != 0)
                {
                    btn.FaceId = image.OutlookFaceID;
                    return;
                }
            }
            try
            {
                if (ERUtils.OutlookVersion <= 9)
                {
                    btn.FaceId = image.OutlookFaceID;
                }
                else
                {
                    btn.Picture = OLEConvert.ToIPictureDisp(image.Face);
                    if (image.Mask != null)
                        btn.Mask = OLEConvert.ToIPictureDisp(image.Mask);
                }
            }
            catch (Exception ex)
            {
                log.Warn("SetButtonFaceBitmap", ex);
            }
        }
        void InitButton(CommandBarButton btn, string caption, bool isActive)
        {
            InitButton(btn, caption, isActive, 0);
        }
        /// <summary>
        /// Always assigns faceID, which is 0 when called through the three-argument overload;
        /// InitMenuButton and InitStatusButton then apply the real face.
        /// </summary>
        void InitButton(CommandBarButton btn, string caption, bool isActive, int faceID)
        {
            btn.Caption = caption;
            btn.Style = MsoButtonStyle.msoButtonIconAndCaption;
            btn.Visible = true;
            btn.TooltipText = caption;
            SetButtonFace(btn, faceID);
        }
        /// <summary>
        /// Shared by creation and re-initialization. The Click handler is attached only while the
        /// tag is empty, so initializing the same button again does not add a second subscription.
        /// </summary>
        void InitMenuButton(CommandBarButton btn, ERMenuEntry entry, bool isActive)
        {
            InitButton(btn, ERMenuDB.GetMenuText(entry), isActive);
            SetButtonFace(btn, entry);
            if (string.IsNullOrEmpty(this.GetControlTag(btn)))
            {
                // The tag holds the entry's enum name, which OnMenuEntryClick turns back into an
                // ERMenuEntry.
                SetControlTag(btn, entry.ToString());
                btn.Click += this.menuEntryClickHandler;
            }
        }
        /// <summary>
        /// The button's visibility follows item.Enabled. A button that already has a tag keeps its
        /// tag and handler, which lets OnStatusModifiedOnStore re-run this method on an existing
        /// button.
        /// </summary>
        void InitStatusButton(CommandBarButton btn, StatusItem item, bool isActive)
        {
            InitButton(btn, item.Caption, isActive);
            SetButtonFace(btn, item);
            btn.Visible = item.Enabled;
            if (string.IsNullOrEmpty(this.GetControlTag(btn)))
            {
                this.SetControlTag(btn, item.Name);
                btn.Click += this.statusItemClickHandler;
                // OnStatusModifiedOnStore and OnStatusRemovedFromStore rely on this back-reference
                // from the item to its button.
                item.Tag = btn; //store the button with the status
            } //else because status item may be already has button
        }
        #endregion
        #region Menu creation
        /// <summary>
        /// SetControlTag appends this suffix to every tag and GetControlTag strips it again, which
        /// tells this bar's controls apart.
        /// </summary>
        string m_sTagUnique;// id to identify erol buttons in Tag fields
        /// <summary>
        /// Help and About live across modes: they are created once here and removed only by
        /// DestroyMenu for None (both) or Help (About only).
        /// </summary>
        void ConfigCommonButtons(ERExplorerMenuMode targetMode)
        {
            //Help
            if (targetMode != ERExplorerMenuMode.None)
            {
                if (btnHelp == null)
                {
                    btnHelp = AddButton(menuMain);
                    InitMenuButton(btnHelp, ERMenuEntry.Help, true);
                }
                // In Help mode Help is on its own and has no separator above it; in the other
                // modes a separator divides it from the mode's entries.
                btnHelp.BeginGroup = (targetMode != ERExplorerMenuMode.Help);
                
                //HelpAbout - hide About
                if (btnAbout == null && targetMode != ERExplorerMenuMode.Help && btnAbout == null)
                {
                    // About is not created in Help mode, and in the other modes it is created only
                    // once.
                    btnAbout = AddButton(menuMain);
                    InitMenuButton(btnAbout, ERMenuEntry.About, true);
                }
            }
        }
        /// <summary>
        /// Creates menu with catalog of statuses taken from the speciffied StatusStore
        /// </summary>
        /// <param name="targetMode">action to take. None is a synonym of Destroy()</param>
        /// <returns></returns>
        public bool CreateMenu(ERExplorerMenuMode targetMode, bool force)
        {
            // After an earlier failure no rebuild is attempted.
            if (this.barException != null)
            {
                log.DebugFormat("!!! Skipping menu (targetMode={0} creation. BarException found !!!", targetMode.ToString());
                return false;
            }
            // Asking for the current mode without force is treated as success and changes nothing.
            if (curMode == targetMode && !force)
            {
                return true; // actually we didnt change mode. assume OK
            }
            try
            {
                Res resources = Res.Instance;
                // The bar must exist before DestroyMenu runs, because DestroyMenu does nothing and
                // only resets curMode when erCmdBar is null.
                this.OurCommandBar(); // make sure Erol bar exist (previously created)
                DestroyMenu(targetMode); // remove all Erol bar commands bar if any
                log.DebugFormat("Creating ERCommandBar menu (mode={0})", targetMode.ToString());
                // Normal needs a status store. Without one the mode falls back to None, which
                // builds no entries but still shows the bar.
                if (targetMode == ERExplorerMenuMode.Normal && AddinApp.Instance.Statuses == null)
                {
                    log.Fatal("Initialization of Normal menu but information about statuses is not available. It's a bug!.  Reverting back to None");
                    targetMode = ERExplorerMenuMode.None;
                }
                this.ConfigCommonButtons(targetMode);
                switch (targetMode)
                {
                    #region Normal
                    case ERExplorerMenuMode.Normal:
                        StatusStore store = AddinApp.Instance.Statuses;
                        // Because every entry is prepended at position 1, the menu reads top-down
                        // in the reverse of this order: Standard submenu, User submenu, Disabled,
                        // Enabled, AutoFwd, Wizard, EditSchedules, OpenFolder, Filter,
                        // AddRemStatus, Options, then Help and About.
                        this.btnOptions = this.PrependButton(this.menuMain);
                        InitMenuButton(this.btnOptions, ERMenuEntry.Settings, true);

                        this.btnAddRemStatus = this.PrependButton(menuMain);
                        InitMenuButton(this.btnAddRemStatus, ERMenuEntry.EditCatalog, true);

                        this.btnFilter = this.PrependButton(menuMain);
                        InitMenuButton(this.btnFilter, ERMenuEntry.Filter, true);

                        this.btnOpenFolder = this.PrependButton(menuMain);
                        InitMenuButton(this.btnOpenFolder, ERMenuEntry.OpenFolder, true);

                        this.btnEditSchedules = this.PrependButton(menuMain);
                        InitMenuButton(this.btnEditSchedules, ERMenuEntry.EditSchedules, true);

                        this.btnWizard = this.PrependButton(menuMain);
                        this.btnWizard.BeginGroup = true;
                        InitMenuButton(this.btnWizard, ERMenuEntry.Wizard, true);

                        this.btnAutoFwd = this.PrependButton(menuMain);
                        this.btnAutoFwd.BeginGroup = true;
                        InitMenuButton(this.btnAutoFwd, ERMenuEntry.AutoFwdSwitch, true);
                        // Must follow the creation of btnAutoFwd, because the AutoFwd setter
                        // ignores writes while the button is missing.
                        if (AddinApp.Instance.Settings != null)
                            this.AutoFwd = AddinApp.Instance.Settings.AutofwdEnabled.Value;

                        this.btnEnabled = this.PrependButton(menuMain);
                        InitMenuButton(this.btnEnabled, ERMenuEntry.EnabledSwitch, true);
                        this.btnEnabled.Enabled = true;

                        this.btnDisabled = this.PrependButton(menuMain);
                        InitMenuButton(this.btnDisabled, ERMenuEntry.DisabledSwitch, true);
                        this.btnMainMenu.TooltipText = Globals.Lang["LID_MENU_DISABLE_ENABLE"];

                        // The user-defined submenu is filled right after it is inserted; both
                        // submenus must exist before their Build methods add buttons to them.
                        this.menuUsrStatuses = this.PrependMenuItem(menuMain, ERMenuDB.GetMenuText(ERMenuEntry.UsrDefMenu));
                        this.BuildUserDefStatusMenu(store);

                        this.menuStdStatuses = this.PrependMenuItem(menuMain, ERMenuDB.GetMenuText(ERMenuEntry.StandardMenu));
                        this.BuildStandardStatusMenu(store);

                        //subscribe to statuses updates
                        this.onStatusAddedToStore = new StatusItemAdded(this.OnStatusAddedToStore);
                        this.onStatusModifiedOnStore = new ERCommonStorageModified(this.OnStatusModifiedOnStore);
                        this.onStatusRemovedFromStore = new StatusItemRemoved(this.OnStatusRemovedFromStore);
                        // The stored delegate instances are the ones DestroyMenu removes when it
                        // leaves Normal mode.
                        store.StatusAddedEvent += this.onStatusAddedToStore;
                        store.StatusModifiedEvent += this.onStatusModifiedOnStore;
                        store.StatusRemovedEvent += this.onStatusRemovedFromStore;

                        break;
                    #endregion
                    #region ERService
                    case ERExplorerMenuMode.LaunchERService:
                        btnLauchERService = this.PrependButton(menuMain);
                        InitMenuButton(btnLauchERService, ERMenuEntry.StartERService, true);
                        this.btnMainMenu.TooltipText = ERUtils.AppName;
                        break;
                    #endregion
                    #region Help
                    case ERExplorerMenuMode.HelpAbout:
                    case ERExplorerMenuMode.Help:
                        this.btnMainMenu.TooltipText = ERUtils.AppName;
                        break;
                    #endregion
                }
                // curMode is updated only after every step succeeded; an exception instead sets
                // barException and is rethrown.
                erCmdBar.Visible = true;
                curMode = targetMode;
                return true;
            }
            catch (Exception ex)
            {
                barException = ex;
                throw;
            }
        }
        public bool CreateMenu(ERExplorerMenuMode targetMode)
        {
            return CreateMenu(targetMode, false);
        }
        void DestroyMenu(ERExplorerMenuMode targetMode)
        {
            FendeLio.STAInvoker.Instance.Assert();
            // Without a bar there are no controls to free, so only the mode is reset.
            if (erCmdBar == null)
            {
                curMode = ERExplorerMenuMode.None;
                return;
            }
            log.DebugFormat("Destroying menu (curMode={0}, targetMode={1})", curMode.ToString(), targetMode.ToString());
            //destroy currently unneeeded menus
            switch (curMode)
            {
                #region Normal
                // What gets freed depends on the mode being left; the Help and About handling
                // below depends on the target mode instead.
                case ERExplorerMenuMode.Normal:
                    #region remove  status items
                    //uustatus hendlers
                    if (AddinApp.Instance.Statuses != null)
                    {
                        // Unsubscribes the same delegate instances CreateMenu added, so store
                        // events stop reaching this bar.
                        StatusStore store = AddinApp.Instance.Statuses;
                        store.StatusAddedEvent -= this.onStatusAddedToStore;
                        store.StatusModifiedEvent -= this.onStatusModifiedOnStore;
                        store.StatusRemovedEvent -= this.onStatusRemovedFromStore;
                    }
                    //standard statuses
                    foreach (CommandBarButton button in this.btnsStdStatuses)
                    {
                        // The loop variable cannot be passed by ref, so it is copied; FreeControl
                        // nulls only that copy, and the whole list is dropped afterwards.
                        CommandBarButton _btn = button;
                        this.FreeControl(ref _btn);
                    }
                    btnsStdStatuses = null;
                    //userdef statuses
                    if (this.btnsUsrStatuses != null)
                    foreach (CommandBarButton button in this.btnsUsrStatuses)
                    {
                        CommandBarButton _btn = button;
                        this.FreeControl(ref _btn);
                    }
                    btnsUsrStatuses = null;
                    #endregion
                    #region remove  Menus standard & userdef
                    // The submenus are deleted after the buttons they contain have been freed.
                    this.FreeControl(ref this.menuStdStatuses);
                    this.FreeControl(ref this.menuUsrStatuses);
                    #endregion
                    #region remove menu switches
                    FreeControl(ref btnDisabled);
                    FreeControl(ref btnEnabled);
                    FreeControl(ref btnAutoFwd);
                    #endregion
                    #region free common items
                    FreeControl(ref btnAccounts);
                    FreeControl(ref btnWizard);
                    FreeControl(ref btnEditSchedules);
                    FreeControl(ref btnOpenFolder);
                    FreeControl(ref btnFilter);
                    FreeControl(ref btnAddRemStatus);
                    FreeControl(ref btnOptions);
                    #endregion
                    break;
                #endregion
                #region LaunchERService
                case ERExplorerMenuMode.LaunchERService:
                    FreeControl(ref btnLauchERService);
                    break;
                #endregion
            }
            #region destroy common menus
            switch (targetMode)
            {
                case ERExplorerMenuMode.None:
                    // None removes both Help and About, and Help removes only About; for every
                    // other target they stay and ConfigCommonButtons reuses them.
                    FreeControl(ref btnHelp);
                    FreeControl(ref btnAbout);
                    break;
                case ERExplorerMenuMode.Help:
                    FreeControl(ref btnAbout);
                    break;
            }
            #endregion
            // Every path ends in None, so CreateMenu can rebuild from scratch.
            curMode = ERExplorerMenuMode.None;
            log.Debug("Destroy menu finished");
        }
        /// <summary>
        /// Hides, untags and deletes a button. The finally block releases the COM reference and
        /// nulls the caller's field even when Delete throws.
        /// </summary>
        private void FreeControl(ref CommandBarButton btn)
        {
            if (btn != null)
            {
                // Read before the tag is cleared, so the warning can still name the button.
                string sTag = GetControlTag(btn);
                if (string.IsNullOrEmpty(sTag))
                    sTag = string.Empty;
                try
                {
                    btn.Visible = false;
                    SetControlTag(btn, "");
                    btn.Delete(true);
                }
                catch (Exception ex)
                {
                    log.Warn(string.Format("Exception while deleting a CommandBarButton \"{0}\"", sTag), ex);
                }
                finally
                {
                    ERUtils.ReleaseCOM(btn);
                    btn = null;
                }
                GC.Collect(); // unbelieveable but this is needed!!! why? i havent a slightest idea
            }
        }
        /// <summary>
        /// Unlike the button overload, this one catches nothing, so a failed Delete propagates to
        /// DestroyMenu and from there to CreateMenu.
        /// </summary>
        private void FreeControl(ref CommandBarPopup menu)
        {
            if (menu != null)
            {
                menu.Visible = false;
                SetControlTag(menu, string.Empty);
                menu.Delete(true);
                ERUtils.ReleaseCOM(menu);
                menu = null;
            }
        }
        void BuildStandardStatusMenu(StatusStore store)
        {
            int nAvail = 0;
            // Holding the store lock keeps the standard and virtual lists stable while the buttons
            // are built.
            lock (store)
            {
                IList<StatusItem> items = store.GetStandardItems();
                // add virtual statuses
                VirtualStatusItem[] vitems = store.GetVirtualItems();

                // The list is sized before the null check on vitems, so a null vitems array counts
                // as empty here.
                btnsStdStatuses = new List<CommandBarButton>(items.Count + (vitems == null ? 0 : vitems.Length));
                // Virtual items come first and are initialized with their RootStatus, so their
                // caption and tag are the root's. Each one counts as available whatever its
                // Enabled flag.
                if(vitems != null)
                    foreach (VirtualStatusItem vi in vitems) {
                        CommandBarButton viButton = this.AddButton(this.menuStdStatuses);
                        this.InitStatusButton(viButton, vi.RootStatus, true);
                        ++nAvail;
                        btnsStdStatuses.Add(viButton);
                    }

                // create standard statuses
                if (items != null)
                    foreach (StatusItem item in items) {
                        // The loop stops at the first item that is not user-choosable, so every
                        // item after it is skipped and the store's order matters.
                        if (!item.IsTypeUserChoosable())
                            break;
                        CommandBarButton btn;
                        // "Free" gets a separator above it; every other name gets a plain button.
                        switch (item.Name) { // MainEntries:Free, Out-of-office, Auto-replied
                            case "Free":
                                btn = AddButton(this.menuStdStatuses);
                                InitStatusButton(btn, item, true);
                                btn.BeginGroup = true;
                                break;
                            default:
                                btn = this.AddButton(this.menuStdStatuses);
                                this.InitStatusButton(btn, item, true);
                                break;
                        }
                        // Only enabled standard items count, because InitStatusButton hides
                        // disabled ones.
                        if(item.Enabled) ++nAvail;
                        btnsStdStatuses.Add(btn);

                    }
            } // lock( store )
            // Example: no virtual items and every standard item disabled gives nAvail 0, so the
            // submenu is greyed out.
            menuStdStatuses.Enabled = nAvail>0;
        }
        void AddUserDefStatusItem(StatusItem item, int insertPos)//throw(Exception)
        {
            if (item != null)
            {
                CommandBarButton btn;
                // insertPos is a 0-based list index, while the Before position is 1-based.
                // Example: insertPos 0 gives Before 1, the top of the submenu, and list index 0. A
                // negative insertPos appends to both.
                if (insertPos >= 0)
                {
                    btn = this.AddButton(menuUsrStatuses, insertPos + 1);
                    btnsUsrStatuses.Insert(insertPos, btn);
                }
                else
                {
                    btn = this.AddButton(menuUsrStatuses);
                    btnsUsrStatuses.Add(btn);
                }
                this.InitStatusButton(btn, item, true);
            }
        }
        void AddUserDefStatusItem(StatusItem item)//throw(Exception)
        {
            AddUserDefStatusItem(item, -1);
        }
        void BuildUserDefStatusMenu(StatusStore store)
        {
            IList<StatusItem> items = store.GetUserItems();
            int nAvail = 0;
            if (items != null)
            {
                // The list is created only when the store returns items; otherwise it stays null,
                // which DestroyMenu checks for.
                btnsUsrStatuses = new List<CommandBarButton>(items.Count);
                foreach (StatusItem item in items)
                {
                    AddUserDefStatusItem(item);
                    if(item.Enabled) ++nAvail;
                }
                btnsUsrStatuses.TrimExcess();
            }
            // The submenu is greyed out when no user status is enabled.
            menuUsrStatuses.Enabled = nAvail > 0;
        }
        void ConfigUsrDefMenu()
        {
            if (menuUsrStatuses != null)
            {
                // Unlike the count in BuildUserDefStatusMenu, this asks the store whether any user
                // status is enabled.
                menuUsrStatuses.Enabled = AddinApp.Instance.Statuses.HasEnabledUsrStatuses();
            }
            else log.Warn("ConfigUsrDefMenu() called, but the menu itself is not available");
        }
        #endregion
        #region Resource Releasers
        /// <summary>
        /// Navigates the explorer to the template folder, but only once the application is Ready
        /// and the templates have a folder. Errors are logged and not rethrown.
        /// </summary>
        public void OpenTemplateFolder(bool twice)
        {
            log.Debug("Attempting to open template folder...");
            if (AddinApp.Instance.AppState == FendeLioAppState.Ready)
            {
                MAPIFolder folder = null;
                MAPIFolder curFolder = null;
                MAPIFolder tf = null;
                try
                {
                    tf = AddinApp.Instance.Templates.OlTemplateFolder;
                    if (tf != null)
                    {
                        curFolder = this.m_explorer.CurrentFolder;
                        // Navigation happens only when no folder is open or the open one differs
                        // from the template folder; a reference match or equal EntryID and StoreID
                        // counts as already open.
                        if (curFolder == null || curFolder != tf && (curFolder.EntryID != tf.EntryID || curFolder.StoreID != tf.StoreID)) // defense from slow com server
                        {
                            // The folder is fetched again through the session by its ids instead
                            // of assigning tf itself.
                            folder = AddinApp.Instance.OSession.GetFolderFromID(tf.EntryID, tf.StoreID);
                            this.m_explorer.CurrentFolder = folder;
                        }
                        else
                        {
                            log.Debug("Template folder IS ALREADY OPEN. Doing nothing");
                        }
                    }
                    else log.Debug("Unable to open template folder because templates are not initialized yet");
                }
                catch (Exception ex)
                {
                    log.Warn("Exception while openning Email Responder template folder: " + ex.Message, ex);
                }
                finally 
                {
                    // curFolder and folder are released unless they are the very object held by
                    // Templates, which keeps ownership of tf.
                    if (curFolder != tf)
                        ERUtils.ReleaseCOM(curFolder);
                    curFolder = null;
                    if (folder != tf)
                        ERUtils.ReleaseCOM(folder);
                    folder= null;
                }
            }
            else log.Debug("Email Responder is not ready yet");
        }
        public void Dispose(bool unregister)
        {
            FendeLio.STAInvoker.Instance.Assert();
            // de-command bar
            if (erCmdBar != null)
            {
                log.DebugFormat("Disposing(unregister={0}) ERCommandBar...", unregister);
                // With target None every control is removed, Help and About included.
                DestroyMenu(ERExplorerMenuMode.None);
                // The click handler delegates are released before the buttons that used them are
                // deleted.
                ERUtils.ReleaseCOM(menuEntryClickHandler); //MenuEntry button commands handler
                menuEntryClickHandler = null;
                ERUtils.ReleaseCOM(statusItemClickHandler); //Status Items click handler
                statusItemClickHandler = null;
                erCmdBar.Visible = false;
                // destroying menus
                ERUtils.ReleaseCOM(btnMainMenuClickHandler); // before freeing btnMainMenu!!
                btnMainMenuClickHandler = null; 
                if (btnMainMenu != null)
                {
                    // The main button and the main popup are deleted before the bar that holds
                    // them; the bar is then deleted, released and set to null.
                    btnMainMenu.Delete(true);
                    ERUtils.ReleaseCOM(btnMainMenu);
                }
                if (menuMain != null)
                {
                    menuMain.Delete(true);
                    ERUtils.ReleaseCOM(menuMain);
                }
                erCmdBar.Delete();
                ERUtils.ReleaseCOM(erCmdBar);
                erCmdBar = null;
            }
            // de-explorer.
            if (m_explorer != null)
            {
                // Dispose(false), used by ConfigureUIInternal after a failure, leaves the
                // explorer, its event subscriptions and the registration in place, so the
                // explorer's Close event can still dispose the bar later.
                if (unregister)
                {
                    // unsubscribe
                    if (explorerActiveHandler != null)
                    {
                        ((ExplorerEvents_Event)m_explorer).Activate -= explorerActiveHandler;
                        ERUtils.ReleaseCOM(explorerActiveHandler);
                    }
                    if (explorerCloseHandler != null)
                    {
                        var exp = m_explorer as ExplorerEvents_Event;
                        exp.Close -= explorerCloseHandler;
                        ERUtils.ReleaseCOM(explorerCloseHandler);
                    }
                    //free outlook object
                    ERUtils.ReleaseCOM(m_explorer);
                    // The cached window wrapper belongs to this explorer and is dropped with it.
                    explorerWindow = null;
                    m_explorer = null;
                }
            }
            // Removes this bar from the application's list of bars.
            if (unregister)
                // de-register
                AddinApp.Instance.UnregisterERCommandBar(this);
        }

        /// <summary>
        /// Created on first request from m_explorer and cleared by Dispose(true).
        /// </summary>
        OutlookWin32Window explorerWindow;
        public OutlookWin32Window GetExplorerWin32Window()
        {
            if (explorerWindow == null)
            {
                explorerWindow = new OutlookWin32Window(this.m_explorer);
            }
            return explorerWindow;
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
        #region Model

        /// <summary>
        /// Turns the button's tag back into an entry. Some entries are handled here, and the rest
        /// are posted to the communication manager together with an optional new value.
        /// </summary>
        void OnMenuEntryClick(CommandBarButton btn, ref bool cancelDefault)
        {
            ERMenuEntry entry = ERMenuDB.ToERMenuEntry(GetControlTag(btn));
            object newValue = null;
            log.DebugFormat("+++ Menu entry button (tag={0}) has been CLICKED", GetControlTag(btn));
            switch (entry)
            {
                case ERMenuEntry.About:
                    // In the Ready_NotActualizedLib4Team state, About falls through to break and
                    // nothing is done.
                    if (AddinApp.Instance.AppState != FendeLioAppState.Ready_NotActualizedLib4Team)
                    {
                        ((ForTeam.Licensing.Wrapper.CLib4Team)AddinApp.Instance.Lib4Team).ShowAbout();
                        return;
                    }
                    break;
                case ERMenuEntry.Help:
                    // When communication is Centralized the click is forwarded; otherwise help is
                    // shown directly for the current state.
                    if (AddinApp.Instance.ACommState == FendeLio.AddinComm.AddinCommStatus.Centralized)
                    {
                        AddinApp.Instance.ACommManager.ExecCmdNonBlock(new FendeLio.AddinComm.Messages.ACNotifyAll_MenuItemClicked(entry, null)); //ER will execute default action
                        return;
                    }
                    else
                    {
                        ERUtils.ShowMainHelp(AddinApp.Instance.AppState);
                        return;
                    }
                case ERMenuEntry.OpenFolder:
                    try
                    {
                        // OpenTemplateFolder catches its own errors; this catch only logs anything
                        // that still escapes.
                        OpenTemplateFolder(false);
                    }
                    catch (Exception ex)
                    {
                        log.Debug("An exception occured while opening template folder. Ignoring...", ex);
                    }
                    break;
                case ERMenuEntry.StartERService:// "Email Responder" pressed
                    AddinApp.Instance.LaunchERService(true, true);
                    return;
                case ERMenuEntry.EnabledSwitch:
                    if (AddinApp.Instance.Statuses != null)
                    {
                        StatusStore store = AddinApp.Instance.Statuses;
                        // Re-enabling asks for the store's disabled-status name as the new active
                        // status if that status exists; otherwise the Wizard entry is requested
                        // instead.
                        if (!string.IsNullOrEmpty(store.DisabledStatusName) && store.FindItem(store.DisabledStatusName) != null)
                            Exec_ActiveStatusItemChanged(AddinApp.Instance.Statuses.DisabledStatusName, false);
                        else
                            AddinApp.Instance.ACommManager.ExecCmdNonBlock(new FendeLio.AddinComm.Messages.ACNotifyAll_MenuItemClicked(ERMenuEntry.Wizard, null));
                    }
                    return;
                case ERMenuEntry.DisabledSwitch:
                    AddinApp.Instance.ACommManager.ExecCmdNonBlock(new FendeLio.AddinComm.Messages.ACServer_DisablingStatus());
                    return;
                // Clicks on the submenu entries do nothing.
                case ERMenuEntry.StandardMenu:
                    break;
                case ERMenuEntry.UsrDefMenu:
                    break;
                case ERMenuEntry.SettingsMenu:
                    break;
                default:
                    // For AutoFwd the new value is the inverse of the current one. If the settings
                    // allow it, a warning box asks for confirmation first, and a cancel returns
                    // without notifying anyone. Every entry that reaches the default case is then
                    // posted with newValue, which is null unless AutoFwd set it.
                    if (entry == ERMenuEntry.AutoFwdSwitch)
                    {
                        newValue = ! this.AutoFwd;
                        if (AddinApp.Instance.Settings != null && AddinApp.Instance.Settings.CanAutoFwdBeEnabled)
                        {
                            if (!FendeLio.Gui.WarningMessageBox.ShowAutofwdWarning(
                                AddinApp.Instance.Settings, (bool)newValue))
                            {
                                log.DebugFormat("The user canceled enable/disable autoforwarding");
                                return;
                            }
                        }
                    }
                    //notify AC manager
                    AddinApp.Instance.ACommManager.ExecCmdNonBlock(new FendeLio.AddinComm.Messages.ACNotifyAll_MenuItemClicked(entry, newValue)); //default action
                    break;
            }
        }
        void OnStatusItemClick(CommandBarButton btn, ref bool cancelDefault)
        {
            // Passes whether the button was already pressed, which tells the receiver that the
            // clicked status is the active one.
            log.DebugFormat("+++ StatusItem button (tag={0}) has been CLICKED", GetControlTag(btn));
            //notify AC manager
            this.Exec_ActiveStatusItemChanged(this.GetControlTag(btn), btn.State == MsoButtonState.msoButtonDown);
        }
        void Exec_ActiveStatusItemChanged(string statusName, bool currentlyChecked)
        {
            // The change is only posted without blocking; the menu itself changes later, when
            // ChangeCurrentStatus is called.
            AddinApp _Instance = AddinApp.Instance;
            _Instance.ACommManager.ExecCmdNonBlock(new FendeLio.AddinComm.Messages.ACServer_ActiveStatusItemChanging(statusName, currentlyChecked));
        }
        void OnBtnMainMenuClick(CommandBarButton btn, ref bool cancelDefault)
        {
            // Only Normal mode has the switches. The click acts as Disabled while a status is
            // shown and as Enabled otherwise, whichever switch is both visible and enabled.
            if (this.curMode == ERExplorerMenuMode.Normal)
            {
                if (this.btnDisabled != null && this.btnDisabled.Enabled && this.btnDisabled.Visible)
                {
                    OnMenuEntryClick(this.btnDisabled, ref cancelDefault);
                }
                else if (this.btnEnabled != null && this.btnEnabled.Enabled && this.btnEnabled.Visible)
                {
                    OnMenuEntryClick(this.btnEnabled, ref cancelDefault);
                }
            }
        }
        #endregion Events handlers
        /// <summary>
        /// Configures the UI on the first activation of the explorer, then unsubscribes so that
        /// later activations do nothing here.
        /// </summary>
        void ExplorerActivateHandler()
        {
            ConfigureUIInternal(false);
            // Activate must be called only once!
            if (explorerActiveHandler != null)
            {
                //unsubscribe event handler
                ((ExplorerEvents_Event)m_explorer).Activate -= explorerActiveHandler;
                ERUtils.ReleaseCOM(explorerActiveHandler);
            }
        }
        /// <summary>
        /// Maps the application state to a menu mode and a status display; force rebuilds even when
        /// the mode is unchanged.
        /// </summary>
        internal void ConfigureUIInternal(bool force)
        {
            try
            {   // conigure UI depending on state of the AddinApp
                AddinApp _Instance = AddinApp.Instance;
                log.DebugFormat("Configuring user interface... (AppState={0}, ACommState={1}, force={2})", _Instance.AppState.ToString(), _Instance.ACommState.ToString(), force.ToString());
                // A fully ready application gets the Normal menu. It shows the active status, or
                // the disabled look when the settings disable the feature or no status is active.
                if (_Instance.IsFullyReady())
                {
                    this.CreateMenu(ERExplorerMenuMode.Normal, force);
                    if (
                        !_Instance.Settings.Enabled.Value ||
                        _Instance.Statuses.ActiveStatus == null
                    )
                        this.Disable();
                    else
                        this.ChangeCurrentStatus(_Instance.Statuses.ActiveStatus);
                }
                else if (_Instance.AppState == FendeLioAppState.Ready_NotActualizedLib4Team)
                {
                    // Every non-ready branch builds a reduced menu and calls Disable with a
                    // tooltip that gives the reason.
                    this.CreateMenu(ERExplorerMenuMode.Help, force);
                    this.Disable(Globals.Lang["LID_STATUS_DISABLED"], Globals.Lang["LID_DISABLED_TT_LIB4TEAM_ERROR"]);
                }
                else if (_Instance.AppState == FendeLioAppState.Ready_TrialOver)
                {

                    // An expired trial and a fatal error both get Help and About.
                    this.CreateMenu(ERExplorerMenuMode.HelpAbout, force);
                    this.Disable(Globals.Lang["LID_STATUS_DISABLED"], Globals.Lang["LID_DISABLED_TT_TRIAL_OVER"]);
                }
                else if (_Instance.AppState == FendeLioAppState.FatalError)
                {
                    this.CreateMenu(ERExplorerMenuMode.HelpAbout, force);
                    this.Disable(Globals.Lang["LID_STATUS_DISABLED"], Globals.Lang["LID_DISABLED_TT_FATAL_ERROR"]);
                }
                else if (_Instance.AppState == FendeLioAppState.Running)
                {
                    // do nothing with UI; beacuse ER2.0 beta - is to silent for now
                    return;
                }
                else
                {
                    // Neither ready nor Running: without centralized communication, or while
                    // Uninitialized, the bar offers to launch the service; otherwise it shows Help
                    // with an unknown-problem tooltip.
                    if (_Instance.ACommState != FendeLio.AddinComm.AddinCommStatus.Centralized
                        || _Instance.AppState == FendeLioAppState.Uninitialized )
                    {
                        this.CreateMenu(ERExplorerMenuMode.LaunchERService, force);
                        this.Disable(Globals.Lang["LID_STATUS_DISABLED"], Globals.Lang["LID_DISABLED_TT_NO_ERSERVICE"]);
                    }
                    else
                    {
                        this.CreateMenu(ERExplorerMenuMode.Help, force);
                        this.Disable(Globals.Lang["LID_STATUS_DISABLED"], Globals.Lang["LID_DISABLED_TT_UNKNOWN_PROBLEM"]);
                    }
                }
                // Reached by every branch except Running, which returns without touching the UI.
                AddAboutMenu();
            }
            catch (Exception ex)
            {
                // On any failure the bar is disposed without unregistering, so the explorer
                // subscriptions stay in place.
                Dispose(false);
                log.Error(Globals.Lang["ERR_OUTLOOK_UI_SETUP_ERROR"], ex);
            }
        }
        void ExplorerCloseHandler()
        {
            log.Info("OnExplorerClose");

            //save the position of the commandbar
            log.Debug("Saving ER command bar position... ");
            SettingStore settings = AddinApp.Instance.Settings;

            // The position is read before Dispose, which deletes erCmdBar.
            if (settings != null && erCmdBar != null)
            {
                settings.BarPosition.Value = (int)erCmdBar.Position;
                settings.BarRowIndex.Value = erCmdBar.RowIndex;
                settings.BarLeft.Value = erCmdBar.Left;
                settings.BarTop.Value = erCmdBar.Top;
            }

            // release outlook objects. main bar
            Dispose();
            // Runs after Dispose(true) has unregistered this bar, so the application sees the bar
            // count without it.
            AddinApp.Instance.TerminateIfNoBars();
        }
        #region Status Store events
        void OnStatusAddedToStore(StatusItem item, int insertPos)
        {
            // Only user-defined additions are handled. The button is inserted through
            // STAInvoker.Invoke at the same insertPos as the store, and the submenu is enabled
            // when it was greyed out and the new item is enabled.
            if ((item.Type & StatusItemType.UserDef) == StatusItemType.UserDef)
                FendeLio.STAInvoker.Instance.Invoke(new FendeLio.STAInvoker.SimpleDelegate(delegate{
            //refresh status
            this.AddUserDefStatusItem(item, insertPos);
            //correct the popup menu in case it was empty
            if (!this.menuUsrStatuses.Enabled && item.Enabled)
                menuUsrStatuses.Enabled = true;
            }));
            else
                log.Warn("Non user-defined status item was added. How could it be? Ignoring, but it is a BUG!");
        }
        void OnStatusRemovedFromStore(StatusItem item, int removePos)
        {
            if ((item.Type & StatusItemType.UserDef) == StatusItemType.UserDef)
                FendeLio.STAInvoker.Instance.Invoke(new FendeLio.STAInvoker.SimpleDelegate(delegate{
            //refresh(INVALIDATE) status
            CommandBarButton btn = btnsUsrStatuses[removePos];
            // removePos indexes btnsUsrStatuses exactly as it indexes the store's user items. The
            // button is deleted, released and unlinked from the item before its list slot is
            // removed, and then the submenu's enabled state is re-evaluated.
            btn.Delete(true);
            ERUtils.ReleaseCOM(btn);
            btn = null;
            item.Tag = null;
            btnsUsrStatuses.RemoveAt(removePos);
            //reconfig popup
            this.ConfigUsrDefMenu();
            //re-enable switcher (if it was the active status)
            if (this.btnEnabled != null && string.IsNullOrEmpty(curStatusID))
                this.btnEnabled.Enabled = true;
            }));
            else
                log.Warn("Non user-defined status item was removed. How could it be? Ignoring, but it is BUG!");
        }
        /// <summary>
        /// Updates the menu after a stored status changed: its own button, the virtual buttons
        /// whose root type it matches, and the main button when the change affects the active
        /// status.
        /// </summary>
        void OnStatusModifiedOnStore(ERCommonStorage obj)
        {
            StatusItem item = (StatusItem)obj;
            // item.Tag is the button InitStatusButton linked to it, or null when the item has no
            // button.
            CommandBarButton btn = (CommandBarButton)item.Tag;
            if (btn == null) //item is not in menu
            {
                // A standard or user-defined item without a button is only reported. Other items
                // without a button go on only while the standard submenu exists, because only
                // virtual buttons there can need refreshing.
                if ((item.Type & StatusItemType.ERStandard) == StatusItemType.ERStandard ||
                    (item.Type & StatusItemType.UserDef) == StatusItemType.UserDef)
                {
                    log.WarnFormat("Could not find CommandBarButton for standard or userdef status \"{0}\"", item.Name);
                    return;
                }
                else if (this.menuStdStatuses == null) //standard menu is not in use
                    return;
            }
            FendeLio.STAInvoker.Instance.Invoke(new FendeLio.STAInvoker.SimpleDelegate(delegate
            {
                StatusStore store = AddinApp.Instance.Statuses;

                //change menu text, icon & enable switch
                try
                {
                    //refresh icons
                    if (btn != null)
                        this.InitStatusButton(btn, item, true);
                    //refresh 
                    VirtualStatusItem[] vitems = store.GetVirtualItems();
                    for (int i = 0; i < vitems.GetLength(0); i++)
                    {
                        VirtualStatusItem vi = vitems[i];
                        // A virtual button's image depends on the standard items of its root type,
                        // so a change to such an item updates the face of the virtual button found
                        // by its root's name.
                        if (item.IsOfType(vi.RootType))
                        {
                            CommandBarButton mbtn = this.FindButtonByTag(this.menuStdStatuses, vi.RootStatus.Name);
                            if (mbtn != null)
                                this.SetButtonFace(mbtn, vi.RootStatus);
                        }
                    }
                }
                catch (Exception ex) { log.Warn("OnStatusModifiedOnStore - error738", ex); }

                //re-enable switcher (if it was the active status)
                if (this.btnEnabled != null && string.IsNullOrEmpty(this.curStatusID))
                    this.btnEnabled.Enabled = true;
                //refresh active status
                if (store.ActiveStatus != null)
                {
                    // The main button is redrawn when the modified item is the active status, is
                    // the active virtual status's SubStatus, or has that virtual status's root
                    // type.
                    bool bShouldUpdate = false;
                    if (store.ActiveStatus == item)
                        bShouldUpdate = true;
                    else
                    {
                        VirtualStatusItem vs = store.ActiveStatus as VirtualStatusItem;
                        if (vs != null)
                        {
                            if (vs.SubStatus == item)
                                bShouldUpdate = true;
                            else
                                bShouldUpdate = item.IsOfType(vs.RootType);
                        }
                    }
                    // Forced, because the caption and id may be unchanged while the face needs
                    // recomputing.
                    if (bShouldUpdate)
                        this.ChangeCurrentStatus(store.ActiveStatus, true);
                }

                //config userdef
                if (this.menuUsrStatuses != null)
                    this.ConfigUsrDefMenu();
                log.InfoFormat("OnStatusModifiedOnStore:\n\tModifiedStatus(UniqueID={0})\n\tActiveStatus(UniqueID={1})",
                    item.UniqueID,
                    AddinApp.Instance.Statuses.ActiveStatus == null ? "{null}" : AddinApp.Instance.Statuses.ActiveStatus.UniqueID);
            }));
        }
        /// <summary>
        /// Returns the first button of the popup whose stripped tag equals tag, or null when the
        /// popup is null or no button matches.
        /// </summary>
        private CommandBarButton FindButtonByTag(CommandBarPopup mnu, string tag)
        {
            CommandBarButton res = null;
            if (mnu == null)
                return null;
            for (int i = 1; i <= mnu.Controls.Count; ++i)
            {
                CommandBarControl ctrl = mnu.Controls[i];
                if (ctrl.Type == MsoControlType.msoControlButton && GetControlTag(ctrl) == tag)
                {
                    res = (CommandBarButton)ctrl;
                    log.WarnFormat("FindButtonByTag: found button(caption={0}) by tag({1})", res.Caption, tag);
                    break;
                }
            }
            return res;
        }
        /// <summary>
        /// 由于设置按钮的Tag时Tag会有变化以及为了唯一性的考虑，
        /// 所以对于Tag进行一系列的处理
        /// </summary>
        /// <param name="ctl"></param>
        /// <returns></returns>
        private string GetControlTag(CommandBarControl ctl)
        {
            // Strips the unique suffix. Example: with suffix S, a stored tag "Free"+S gives
            // "Free". An empty tag returns empty, which is how the Init methods spot a fresh
            // button. A tag no longer than the suffix is returned unchanged with a warning, so a
            // tag cleared by FreeControl returns the suffix itself rather than an empty string.
            string _tag = ctl.Tag;
            if (_tag.Length > 0)
            {
                if (_tag.Length > m_sTagUnique.Length && _tag.EndsWith(m_sTagUnique))
                    _tag = _tag.Substring(0, _tag.Length - m_sTagUnique.Length);
                else
                    log.WarnFormat("GetControlTag.Assert: ctl.tag({0}) not starts with ({1})",
                        _tag, m_sTagUnique);
            }
            return _tag;
        }

        private void SetControlTag(CommandBarControl ctl,string stag)
        {
            // Every tag written here carries the suffix, which GetControlTag later removes.
            ctl.Tag = stag + m_sTagUnique;
        }
        #endregion 
        #region OLEConvert Class
        /// <summary>
        /// Derives from AxHost only to reach its protected static picture conversion; the private
        /// constructor just satisfies the base class, and only the static method is used.
        /// </summary>
        private class OLEConvert : AxHost
        {
            private OLEConvert()
                : base(string.Empty)
            {
            }

            public static stdole.IPictureDisp ToIPictureDisp(Image image)
            {
                // If the AxHost conversion throws NotImplementedException, the image is wrapped in
                // a PictureDisp instead.
                try { return GetIPictureDispFromPicture(image) as stdole.IPictureDisp; }
                catch (NotImplementedException) { return new PictureDisp(image); } // Mono
            }
        }
        #endregion
    }
}
