/*
 * Runs a hidden window that owns a tray icon, builds the icon's context menu from the products
 * that need an upgrade, an update or a reminder, and shows one balloon per due notice. The
 * constructors store the name lists, read the language from the registry and call FillContextMenu,
 * which also refills notifyList. If that list is not empty, a thread pool loop shows each balloon
 * through Invoke and waits while balloonIsShowing is set. The balloon events and click handlers
 * share currentNotify and balloonIsShowing with that loop, open the upgrade or update dialog or
 * the product page, and save changes through SaveToXml. Closing the form schedules the next run
 * and disposes the icon.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using MainData.Classes;
using MainData.Enums;
using MainData.Helpers;

using Microsoft.Win32;

using Auto_Updater.Texts.OtherTexts;
using Auto_Updater.Texts.ReminderTexts;
using Auto_Updater.Texts.UpdateTexts;
using Auto_Updater.Texts.UpgradeTexts;

namespace Auto_Updater
{
	/// <summary>
	/// The form stays hidden; the tray icon and its menu are the only user interface.
	/// </summary>
	public class FormTray : Form
	{
		private readonly Products productList;
		private readonly Logger.FTLogger logger;
		private readonly List<String> upgradeList;
		private readonly List<String> updateList;
		private readonly List<String> reminderList;

		/// <summary>
		/// Rebuilt by every FillContextMenu call. The notification loop reads its Count again on
		/// each pass, so a rebuild changes what the loop still walks.
		/// </summary>
		private readonly List<NotifyObject> notifyList;
		/// <summary>
		/// Set by the worker loop before each balloon and read by the balloon events on the UI
		/// thread. Closing a balloon sets it back to null.
		/// </summary>
		private NotifyObject currentNotify;
		/// <summary>
		/// The notice that a left click on the icon opens directly. It is the first product found
		/// while building the menu, whether or not that product is due.
		/// </summary>
		private NotifyObject firstNotify;
		/// <summary>
		/// Set when a balloon appears and cleared when it closes or its click is handled. The
		/// worker loop polls it to learn when to move on.
		/// </summary>
		private Boolean balloonIsShowing;
		private FormUpgrade formUpgrade;
		private FormUpdate formUpdate;
		private String language;

		private IContainer components;
		private NotifyIcon ntfIcon;
		private ContextMenuStrip ctxMenuTray;
		private System.Windows.Forms.Timer tmrNotification;

		#region " Constructor(s) "
		/// <summary>
		/// Leaves the lists and logger null, so the other methods here are only usable through the
		/// two constructors below.
		/// </summary>
		public FormTray()
		{
			InitializeComponent();
		}

		/// <summary>
		/// This constructor is executed when either a list of upgrades or a list of reminders is there.
		/// </summary>
		/// <param name="productList"></param>
		/// <param name="list"></param>
		/// <param name="isUpgradeList"></param>
		/// <param name="logger"></param>
		public FormTray(ref Products productList, ref List<String> list, Boolean isUpgradeList, ref Logger.FTLogger logger)
		{
			InitializeComponent();

			// The logger must be set before GetLanguage, which logs its outcome.
			this.logger = logger;
			this.productList = productList;
			this.notifyList = new List<NotifyObject>();

			this.language = this.GetLanguage().ToLower();
			// The culture has to be in place before FillContextMenu, which reads every menu text
			// from culture-specific resources.
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(language, false);

			// Only one of the two list fields is set; the other stays null, so FillContextMenu
			// skips its section.
			if (isUpgradeList)
			{
				this.upgradeList = list;
				this.FillContextMenu();
			}
			else
			{
				this.reminderList = list;
				this.FillContextMenu();
			}

			this.ntfIcon.Text = OtherTexts.ContextTitle;

			// FillContextMenu has filled notifyList; with nothing due, no balloons are shown and
			// the icon just waits for menu use.
			if (this.notifyList.Count > 0)
			{
				this.RunNotificationThread();
			}
		}

		/// <summary>
		/// This constructor is executed when both list of upgraded and updated are there.
		/// </summary>
		/// <param name="productList"></param>
		/// <param name="upgradeList"></param>
		/// <param name="updateList"></param>
		/// <param name="logger"></param>
		public FormTray(ref Products productList, ref List<String> upgradeList, ref List<String> updateList, ref Logger.FTLogger logger)
		{
			InitializeComponent();

			this.logger = logger;
			this.productList = productList;
			this.upgradeList = upgradeList;
			this.updateList = updateList;
			this.notifyList = new List<NotifyObject>();

			this.language = this.GetLanguage().ToLower();
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(language, false);

			// Upgrades are added to the menu before updates, and the first known product among
			// them becomes firstNotify.
			this.FillContextMenu();
			this.ntfIcon.Text = OtherTexts.ContextTitle;

			if (this.notifyList.Count > 0)
			{
				this.RunNotificationThread();
			}
		}
		#endregion

		#region " Event Handlers "
		/// <summary>
		/// Handler wired to the form's Load event; it hides the window without showing it in the
		/// taskbar.
		/// </summary>
		void FormTrayLoad(object sender, EventArgs e)
		{
			//Hide form window.
			this.Visible = false;
			this.ShowInTaskbar = false;
			// Mono shows the form after Load whatever Load set, so it is hidden once Load is done.
			this.BeginInvoke(new MethodInvoker(this.Hide));
		}

		void RunNotificationThread()
		{
			// The balloons are shown through this form, so it needs its window first.
			this.CreateHandle();
			ThreadPool.QueueUserWorkItem(this.ThreadPoolCallback);
		}

		/// <summary>
		/// Worker loop: for each notice it shows a balloon that stays for up to 60 000 ms, polls
		/// every 5 seconds until the balloon is gone, then sleeps one hour before the next notice.
		/// It also sleeps one hour after the last notice, then asks for the next scheduled run.
		/// </summary>
		void ThreadPoolCallback(Object threadContext)
		{
			for(int i = 0; i < this.notifyList.Count; i++)
			{
				// This loop runs on a thread pool thread, which has its own UI culture, and the
				// user may pick another language between notices. The culture is checked on every
				// pass so the resource texts below follow the current choice.
				// The balloon is a window under Mono, so it is shown on the UI thread, which paints it.
				if (String.Compare(Thread.CurrentThread.CurrentUICulture.Name, this.language, StringComparison.OrdinalIgnoreCase) != 0)
				{
					Thread.CurrentThread.CurrentUICulture = new CultureInfo(language, false);
				}

				NotifyObject notify = this.notifyList[i];
				this.currentNotify = notify;

				switch (notify.Type)
				{
					case NotificationType.Upgrade:
						// Upgrade text depends on how far the license date is from today; see
						// GetUpgradeNotifyText.
						this.Invoke(new Action<int, String, String, ToolTipIcon>(this.ntfIcon.ShowBalloonTip), 60000, String.Format(UpgradeTexts.TrayUpgradeTitle, notify.Name), GetUpgradeNotifyText(notify.Date, notify.Name), ToolTipIcon.None);
						while (this.balloonIsShowing)
						{
							// DoEvents on this worker thread runs no messages for the form, which
							// are handled on the UI thread; the wait ends when a balloon event or
							// a click clears the flag.
							Application.DoEvents();
							Thread.Sleep(5000);
						}
						break;

					case NotificationType.Update:
						this.Invoke(new Action<int, String, String, ToolTipIcon>(this.ntfIcon.ShowBalloonTip), 60000, String.Format(UpdateTexts.TrayUpdateTitle, notify.Name), String.Format(UpdateTexts.TrayUpdate, notify.Name), ToolTipIcon.None);
						while (this.balloonIsShowing)
						{
							Application.DoEvents();
							Thread.Sleep(5000);
						}
						break;

					case NotificationType.Reminder:
						// Reminder balloons use a fixed title; only the body carries the product
						// name.
						this.Invoke(new Action<int, String, String, ToolTipIcon>(this.ntfIcon.ShowBalloonTip), 60000, ReminderTexts.TrayReminderTitle, String.Format(ReminderTexts.TrayReminder, notify.Name), ToolTipIcon.None);
						while (this.balloonIsShowing)
						{
							Application.DoEvents();
							Thread.Sleep(5000);
						}
						break;
				}

				// One hour between notices. With three notices, the last balloon appears at least
				// two hours after the first.
				Thread.Sleep(new TimeSpan(1, 0, 0));
			}
			MainApplication.ScheduleTask();
		}

		/// <summary>
		/// Upgrade: marks each notification whose date has come and is unshown as shown, and writes
		/// the XML only if one changed. Reminder: moves the product's next reminder
		/// ReminderInterval days past today and saves. Update needs no bookkeeping here.
		/// </summary>
		void NtfIconBalloonTipShown(object sender, EventArgs e)
		{
			this.balloonIsShowing = true;

			if (this.currentNotify != null)
			{
				switch (this.currentNotify.Type)
				{
					case NotificationType.Upgrade:
					{
						ProductInfo product = productList.Exists(currentNotify.Name);
						if (product != null)
						{
							Boolean needToWriteToXml = false;
							foreach (Notification t in product.Notifications)
							{
								if (!t.Shown && t.Date <= DateTime.Now.Date)
								{
									needToWriteToXml = true;
									t.Shown = true;
								}
							}
							
							if (needToWriteToXml)
							{
								this.productList.SaveToXml(MainApplication.ProductXmlPath);
							}
						}
						break;
					}

					case NotificationType.Reminder:
					{
						ProductInfo product = this.productList.Exists(currentNotify.Name);
						if (product != null)
						{
							product.ReminderDate = DateTime.Now.Date.AddDays(MainApplication.ReminderInterval);
							this.productList.SaveToXml(MainApplication.ProductXmlPath);
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Clearing both fields ends the worker's wait and stops a later click from acting on an
		/// old notice.
		/// </summary>
		void NtfIconBalloonTipClosed(object sender, EventArgs e)
		{
			this.balloonIsShowing = false;
			this.currentNotify = null;
		}

		void NtfIconBalloonTipClicked(object sender, EventArgs e)
		{
			// A copy, since the balloon may close, and clear currentNotify, while the dialog is open.
			NotifyObject clicked = this.currentNotify;
			this.ManageNotificationClicks(ref clicked, false);
		}

		/// <summary>
		/// Runs for every close path, including Close() calls from the menu and dialog handlers, so
		/// the next run is always scheduled.
		/// </summary>
		void FormTrayFormClosing(object sender, FormClosingEventArgs e)
		{
			MainApplication.ScheduleTask();
			// Mono does not dispose a hidden form on Close; the icon left to its finalizer crashes the exit.
			this.ntfIcon.Dispose();
		}

		/// <summary>
		/// The item Tag holds the product's check-update link built in FillContextMenu; items with
		/// no Tag do nothing.
		/// </summary>
		void ProductToolStripMenuItemClick(object sender, EventArgs e)
		{
			ToolStripItem itm = (ToolStripItem)sender;
			if (itm.Tag != null && !String.IsNullOrEmpty(itm.Tag.ToString()))
			{
				// Mono 6's Process.Start(url) fails on Linux, so there the link goes to xdg-open itself.
				if (Environment.OSVersion.Platform == PlatformID.Unix) Process.Start("xdg-open", "\"" + itm.Tag + "\""); else Process.Start(itm.Tag.ToString());
			}
		}

		/// <summary>
		/// The tag is a Languages name taken from the resource key in FillContextMenu. Each case
		/// stores the lower-case code, switches the UI culture, rebuilds the menu so texts and
		/// links use the new code, and saves the choice to the registry.
		/// </summary>
		void LanguageToolStripMenuItemClick(object sender, EventArgs e)
		{
			ToolStripItem itm = (ToolStripItem)sender;
			if (itm.Tag != null && !String.IsNullOrEmpty(itm.Tag.ToString()))
			{
				switch ((Languages)Enum.Parse(typeof(Languages), itm.Tag.ToString()))
				{
					case Languages.bg:
						((ToolStripMenuItem)itm).Checked = true;
						this.language = Languages.bg.ToString().ToLower();
						Thread.CurrentThread.CurrentUICulture = new CultureInfo(language, false);
						this.FillContextMenu();
						this.WriteLanguage(Languages.bg.ToString());
						break;
					case Languages.en:
						((ToolStripMenuItem)itm).Checked = true;
						this.language = Languages.en.ToString().ToLower();
						Thread.CurrentThread.CurrentUICulture = new CultureInfo(language, false);
						this.FillContextMenu();
						this.WriteLanguage(Languages.en.ToString());
						break;
					case Languages.es:
						((ToolStripMenuItem)itm).Checked = true;
						this.language = Languages.es.ToString().ToLower();
						Thread.CurrentThread.CurrentUICulture = new CultureInfo(language, false);
						this.FillContextMenu();
						this.WriteLanguage(Languages.es.ToString());
						break;
					case Languages.fr:
						((ToolStripMenuItem)itm).Checked = true;
						this.language = Languages.fr.ToString().ToLower();
						Thread.CurrentThread.CurrentUICulture = new CultureInfo(language, false);
						this.FillContextMenu();
						this.WriteLanguage(Languages.fr.ToString());
						break;
				}
				// The icon's tooltip is not part of the menu, so it is refreshed here in the new
				// language.
				this.ntfIcon.Text = OtherTexts.ContextTitle;
			}
		}

		void NotifyLaterToolStripMenuItemClick(object sender, EventArgs e)
		{
			// Postpones all notices for the product list by 14 days; for example, chosen on the
			// 1st, the next notice comes on the 15th.
			this.productList.NotifyAfter = DateTime.Now.Date.AddDays(14);
			this.productList.SaveToXml(MainApplication.ProductXmlPath);
			Close();
		}

		void CloseToolStripMenuItemClick(object sender, EventArgs e)
		{
			// Closing from the menu only postpones the next check until tomorrow's date, then
			// FormClosing schedules the task as well.
			DateTime now = DateTime.Now;
			MainApplication.ScheduleCheck(now.Date.AddDays(1));
			Close();
		}
		#endregion

		/// <summary>
		/// Rebuilds the whole menu and notifyList from the lists in this order: title, separator,
		/// product items sorted by ToolStripItemComparer, separator, language submenu, separator,
		/// Notify Later, Close. It runs at construction and after each language change.
		/// </summary>
		void FillContextMenu()
		{
			this.firstNotify = null;
			this.ctxMenuTray.Items.Clear();

			//Title
			ToolStripItem ctxTitle = new ToolStripLabel(OtherTexts.ContextTitle, null, false);
			ctxTitle.Font = new Font(ctxTitle.Font.FontFamily, ctxTitle.Font.SizeInPoints, FontStyle.Bold, ctxTitle.Font.Unit, ctxTitle.Font.GdiCharSet, ctxTitle.Font.GdiVerticalFont);
			ctxTitle.Tag = "Title";
			this.ctxMenuTray.Items.Add(ctxTitle);
			this.ctxMenuTray.Items.Add(new ToolStripSeparator { Tag = "TopSeparator"});

			// Cleared here so that a rebuild after a language change does not add the same notices
			// twice.
			if (this.notifyList != null)
			{
				this.notifyList.Clear();
			}

			ArrayList orderedList = new ArrayList();
			if (this.upgradeList != null && this.upgradeList.Count > 0)
			{
				foreach (String productName in this.upgradeList)
				{
					ProductInfo product = this.productList.Exists(productName);
					if (product != null)
					{
						// The menu text drops the brand "braveBex " from the product name, so every
						// name here needs at least 9 characters.
						ToolStripItem ctxProduct = new ToolStripMenuItem(product.Name.Substring(9), null, this.ProductToolStripMenuItemClick);
						ctxProduct.Tag = String.Format("http://updates.example/check_update.asp?prid={0}&CLSID={1}&vers={2}&lang={3}", product.Id, product.UserCLSID == Guid.Empty ? String.Empty : product.UserCLSID.ToString(), product.CurrentVersion, this.language.ToUpper());
						ctxProduct.Name = product.Name;
						orderedList.Add(ctxProduct);

						// The flag ends false when any notification of the product is due and
						// unshown; only then is an upgrade balloon queued.
						Boolean needToAdd = true;
						foreach (Notification t in product.Notifications)
						{
							if (!t.Shown && t.Date <= DateTime.Now.Date)
							{
								needToAdd = false;
								break;
							}
						}
						if (!needToAdd && this.notifyList != null)
						{
							this.notifyList.Add(new NotifyObject(product.Name, product.LicenseExpires, ctxProduct.Tag.ToString(), NotificationType.Upgrade));
						}

						// Every known upgrade product is a candidate, so firstNotify is the first
						// one in upgradeList, due or not.
						if (this.firstNotify == null)
						{
							this.firstNotify = new NotifyObject(product.Name, product.LicenseExpires, ctxProduct.Tag.ToString(), NotificationType.Upgrade);
						}
					}
				}
			}

			if (this.updateList != null && this.updateList.Count > 0)
			{
				foreach (String productName in this.updateList)
				{
					ProductInfo product = this.productList.Exists(productName);
					if (product != null)
					{
						ToolStripMenuItem ctxProduct = new ToolStripMenuItem(product.Name.Substring(9), null, this.ProductToolStripMenuItemClick);
						ctxProduct.Tag = String.Format("http://updates.example/check_update.asp?prid={0}&CLSID={1}&vers={2}&lang={3}", product.Id, product.UserCLSID == Guid.Empty ? String.Empty : product.UserCLSID.ToString(), product.CurrentVersion, this.language.ToUpper());
						ctxProduct.Name = product.Name;
						orderedList.Add(ctxProduct);
						// Only the first name in updateList gets a balloon, and that product is
						// moved to the end of the product list.
						if (this.updateList[0] == product.Name && this.notifyList != null)
						{
							this.notifyList.Add(new NotifyObject(product.Name, ctxProduct.Tag.ToString()));
							this.productList.MoveToEnd(product.Name);
						}

						if (this.firstNotify == null)
						{
							this.firstNotify = new NotifyObject(product.Name, ctxProduct.Tag.ToString());
						}
					}
				}
			}

			if (this.reminderList != null && this.reminderList.Count > 0)
			{
				foreach (String productName in this.reminderList)
				{
					ProductInfo product = this.productList.Exists(productName);
					if (product != null)
					{
						// Reminder items are only added when notifyList exists, and each one also
						// queues a reminder balloon.
						if (this.notifyList != null)
						{
							ToolStripMenuItem ctxProduct = new ToolStripMenuItem(String.Format(ReminderTexts.ContextReminder, product.Name.Substring(9)), null, this.ProductToolStripMenuItemClick);
							ctxProduct.Tag = String.Format("http://updates.example/check_update.asp?prid={0}&CLSID={1}&vers={2}&lang={3}", product.Id, product.UserCLSID == Guid.Empty ? String.Empty : product.UserCLSID.ToString(), product.CurrentVersion, this.language.ToUpper());
							// Named like the other product items: Mono finds an unnamed item already in the menu.
							ctxProduct.Name = product.Name;
							orderedList.Add(ctxProduct);
							this.notifyList.Add(new NotifyObject(product.Name, product.ReminderDate, ctxProduct.Tag.ToString(), NotificationType.Reminder));
							if (this.firstNotify == null)
							{
								this.firstNotify = new NotifyObject(product.Name, product.ReminderDate, ctxProduct.Tag.ToString(), NotificationType.Reminder);
							}
						}
					}
				}
			}

			// order the items
			orderedList.Sort(new ToolStripItemComparer());
			for (int i = 0; i < orderedList.Count; i++)
			{
				// A product named in more than one list gets one menu item; the first one after
				// sorting wins.
				if (!this.ctxMenuTray.Items.ContainsKey(((ToolStripMenuItem)orderedList[i]).Name))
				{
					this.ctxMenuTray.Items.Add((ToolStripMenuItem)orderedList[i]);
				}
			}

			//Language
			ToolStripMenuItem chooseLanguageItem = new ToolStripMenuItem(OtherTexts.ContextLanguage);
			ArrayList orderedLanguagesList = new ArrayList();
			// Every key starting with "Lang" in the current culture's resource set becomes a
			// language choice; a key Langen gives the tag en, which LanguageToolStripMenuItemClick
			// parses as a Languages name.
			foreach (DictionaryEntry entry in OtherTexts.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, false, true))
			{
				string t = "Lang";
				if (entry.Key.ToString().StartsWith(t))
				{
					ToolStripMenuItem languageItem = new ToolStripMenuItem(entry.Value.ToString(), null, this.LanguageToolStripMenuItemClick);
					languageItem.Tag = entry.Key.ToString().Substring(t.Length);
					//Current
					if (String.Compare(languageItem.Tag.ToString(), this.language, StringComparison.OrdinalIgnoreCase) == 0)
					{
						languageItem.Checked = true;
					}
					orderedLanguagesList.Add(languageItem);
				}
			}
			// order the items
			orderedLanguagesList.Sort(new ToolStripItemComparer());
			for(int i = 0; i < orderedLanguagesList.Count; i++)
			{
				chooseLanguageItem.DropDownItems.Add((ToolStripMenuItem)orderedLanguagesList[i]);
			}

			this.ctxMenuTray.Items.Add(new ToolStripSeparator{ Tag = "MiddleSeparator"});
			this.ctxMenuTray.Items.Add(chooseLanguageItem);

			//Notify Later
			ToolStripItem notifyLaterItm = new ToolStripMenuItem(OtherTexts.ContextNotifyLater, null, this.NotifyLaterToolStripMenuItemClick);
			notifyLaterItm.Tag = "NotifyLater";

			//Close
			ToolStripItem ctxClose = new ToolStripMenuItem(OtherTexts.ContextClose, null, this.CloseToolStripMenuItemClick);
			ctxClose.Tag = "Close";
			this.ctxMenuTray.Items.Add(new ToolStripSeparator { Tag = "BottomSeparator" });
			this.ctxMenuTray.Items.Add(notifyLaterItm);
			this.ctxMenuTray.Items.Add(ctxClose);
		}

		void NtfIconMouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				// The menu always holds seven fixed items, title, three separators, language,
				// Notify Later and Close, so more than 8 means at least two products. With exactly
				// one product, a left click opens that product's dialog directly unless its notice
				// is a reminder or there is none.
				if (this.ctxMenuTray.Items.Count > 8 || this.firstNotify == null || this.firstNotify.Type == NotificationType.Reminder)
				{
					// display the context menu on all other cases
					MethodInfo mi = typeof(NotifyIcon).GetMethod("ShowContextMenu", BindingFlags.Instance | BindingFlags.NonPublic);
					// Mono's NotifyIcon has no such method: there the menu is shown where the mouse is.
					if (mi != null) mi.Invoke(this.ntfIcon, null); else this.ctxMenuTray.Show(Cursor.Position);
				}
				else
				{
					this.ManageNotificationClicks(ref firstNotify, true);
				}
			}
		}

		/// <summary>
		/// Opens the dialog or page for a notice. Because notify is passed by ref, setting it to
		/// null at the end clears the caller's variable; a balloon click passes a copy, a left
		/// click passes firstNotify with isFirstNotify true so it is kept.
		/// </summary>
		void ManageNotificationClicks(ref NotifyObject notify, Boolean isFirstNotify)
		{
			switch (notify.Type)
			{
				case NotificationType.Upgrade:
					// Only one upgrade dialog at a time; a second request just brings the open one
					// forward.
					if (this.formUpgrade == null)
					{
						Boolean ignoreUpgrades = false;
						ProductInfo product = productList.Exists(notify.Name);
						if (product != null)
						{
							ignoreUpgrades = product.IgnoreUpgrades;
						}
						this.formUpgrade = new FormUpgrade(notify, ignoreUpgrades);
						// Reads the checkbox while the dialog still exists; the value lands in the
						// local that the result handling below compares with the product.
						this.formUpgrade.FormClosing += delegate
						{
							try
							{
								ignoreUpgrades = this.formUpgrade.IgnoreUpgrades;
							}
							catch (Exception)
							{
								// Do nothing.
							}
						};
						this.formUpgrade.FormClosed += delegate { this.formUpgrade = null; };
						// Modal: this blocks until the dialog closes, and FormClosed has then
						// already reset formUpgrade to null.
						DialogResult result = this.formUpgrade.ShowDialog(this);
						switch (result)
						{
							// OK saves any changed Ignore Upgrades setting and closes the tray;
							// Cancel saves it but keeps the tray. Other results change nothing.
							case DialogResult.OK:
								// Ignore Upgrades - closing infromation here
								// We do information closing before closing the form, because the app should go to standby state if Ignore Upgrades is checked
								if (product != null && ignoreUpgrades != product.IgnoreUpgrades)
								{
									product.IgnoreUpgrades = ignoreUpgrades;
									this.productList.SaveToXml(MainApplication.ProductXmlPath);
								}

								Close();
								break;

							case DialogResult.Cancel:
								// Ignore Upgrades - closing infromation in here
								if (product != null && ignoreUpgrades != product.IgnoreUpgrades)
								{
									product.IgnoreUpgrades = ignoreUpgrades;
									this.productList.SaveToXml(MainApplication.ProductXmlPath);
								}
								break;
						}
					}
					else
					{
						this.formUpgrade.BringToFront();
					}
					break;

				case NotificationType.Update:
					if (this.formUpdate == null)
					{
						Boolean doNotAutoCheck = false;
						ProductInfo product = this.productList.Exists(notify.Name);
						if (product != null)
						{
							doNotAutoCheck = !product.AutoUpdate;
						}
						// The dialog's checkbox means the opposite of the product's AutoUpdate
						// flag, so it is inverted on the way in.
						this.formUpdate = new FormUpdate(notify, doNotAutoCheck);
						this.formUpdate.FormClosing += delegate
						                               	{
															try
															{
																doNotAutoCheck = this.formUpdate.DoNotCheck;
															}
															catch (Exception)
															{
																// Do nothing.
															}
						                               	};
						this.formUpdate.FormClosed += delegate { this.formUpdate = null; };
						switch (this.formUpdate.ShowDialog(this))
							{
								case DialogResult.Ignore:
									if (product != null)
									{
										product.HasUpdate = false;
										// Hides the update until the day before the same date next
										// month; from 15 March, IgnoreDate becomes 14 April.
										product.IgnoreDate = DateTime.Now.Date.AddMonths(1).AddDays(-1);
										this.productList.SaveToXml(MainApplication.ProductXmlPath);
									}
									Close();
									break;

								// Retry and Cancel both send the product to the end of the list
								// and save, so another product comes first next time; the tray
								// stays open.
								case DialogResult.Retry:
									this.productList.MoveToEnd(notify.Name);
									this.productList.SaveToXml(MainApplication.ProductXmlPath);
									break;

								case DialogResult.OK:
									Close();
									break;

								case DialogResult.Cancel:
									this.productList.MoveToEnd(notify.Name);
									this.productList.SaveToXml(MainApplication.ProductXmlPath);
									break;
							}

						// Do not auto-check for updates functionality
						// the registry modifications will be executed if DoNotAuto is either checked or not
						this.UpdateAutoUpdateCheckRegistry(notify.Name, !doNotAutoCheck);
					}
					else
					{
						this.formUpdate.BringToFront();
					}
					break;

				case NotificationType.Reminder:
					// the reminder shows up only once, so we can open the page without checking for any opened windows
					// Mono 6's Process.Start(url) fails on Linux, so there the link goes to xdg-open itself.
					if (Environment.OSVersion.Platform == PlatformID.Unix) Process.Start("xdg-open", "\"" + notify.Link + "\""); else Process.Start(notify.Link);
					Close();
					break;
			}
			// Clearing the flag releases the waiting notification loop. A balloon click clears its
			// copy; closing the balloon clears currentNotify. A left click keeps firstNotify so it works again.
			this.balloonIsShowing = false;
			if (!isFirstNotify)
			{
				notify = null;
			}
		}

		/// <summary>
		/// This function updates registry value for every product update check.
		/// </summary>
		/// <param name="productName">The product name. Taken from Language file</param>
		/// <param name="autoUpdate">Is the check mark in area in the user Action Box checked or not? If it is checked the value in the registry should be 0.</param>
		void UpdateAutoUpdateCheckRegistry(String productName, Boolean autoUpdate)
		{
			try
			{
				// initialize loop
				foreach (DictionaryEntry entry in SupportedProductsNames.ResourceManager.GetResourceSet(Thread.CurrentThread.CurrentUICulture, true, true))
				{
					if (productName.Equals(entry.Value))
					{
						String productCode = SupportedProductsRegistryKeys.ResourceManager.GetString(entry.Key.ToString());
						if (String.IsNullOrEmpty(productCode))
						{
							break;
						}

						RegistryHelper.WriteRegistry(Registry.CurrentUser,
						                             Path.Combine("SOFTWARE\\braveBex", productCode),
						                             RegistryKeys.AutoUpdateCheck.ToString(),
						                             (autoUpdate ? 1 : 0).ToString(CultureInfo.InvariantCulture),
						                             RegistryValueKind.DWord);
						break;
					}
				}
			}
			catch (Exception ex)
			{
				this.logger.Log(ex, LogErrorTypes.Fail);
			}
		}

		/// <summary>
		/// This function returns notification text fpr upgrade notifications.
		/// </summary>
		/// <param name="upgradeDate"></param>
		/// <param name="productName"></param>
		/// <returns></returns>
		String GetUpgradeNotifyText(DateTime upgradeDate, String productName)
		{
			if (upgradeDate > DateTime.Now.Date)
			{
				return String.Format(UpgradeTexts.TrayWillExpire, productName, (upgradeDate - DateTime.Now.Date).Days);
			}
			
			if (upgradeDate == DateTime.Now.Date)
			{
				return String.Format(UpgradeTexts.TrayNowExpires, productName);
			}

			DateTime now = DateTime.Now;
			TimeSpan nowSpan = (now.Date - upgradeDate);

			if (nowSpan.Days > 90)
			{
				return String.Format(UpgradeTexts.TrayExpired3Months, productName);
			}

			return String.Format(UpgradeTexts.TrayExpired, productName, (DateTime.Now.Date - upgradeDate).Days);
		}

		/// <summary>
		/// Writes the selected language in the registry.
		/// </summary>
		/// <param name="lang"></param>
		void WriteLanguage(string lang)
		{
			try
			{
				if (!RegistryHelper.WriteRegistry(Registry.CurrentUser, Path.Combine("SOFTWARE\\braveBex", "braveBex-Updater"), RegistryKeys.UpdaterLanguage.ToString(), lang, RegistryValueKind.String))
				{
					this.logger.Log("Could not write new language value to registry.", LogErrorTypes.Warning);
				}
			}
			catch (Exception ex)
			{
				this.logger.Log(new Exception("Could not write default StartDelay value to registry.", ex), LogErrorTypes.Fail);
			}
		}

		/// <summary>
		/// Gets the language from registry.
		/// </summary>
		/// <returns></returns>
		String GetLanguage()
		{
			String lang;
			try
			{
				// initialize language
				lang = RegistryHelper.ReadRegistry(Registry.CurrentUser, Path.Combine("SOFTWARE\\braveBex", "braveBex-Updater"), RegistryKeys.UpdaterLanguage.ToString());
				if (String.IsNullOrEmpty(lang) || lang == "No Entry")
				{
					lang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
					this.logger.Log("Could not parse language from the registry.. Assuming it is default: " + lang, LogErrorTypes.Warning);
				}
				else
				{
					this.logger.Log("Parsed language from registry, current language is: " + lang, LogErrorTypes.Info);
				}
			}
			catch (Exception)
			{
				lang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
				this.logger.Log("Could not parse language from the registry.. Assuming it is default: " + lang, LogErrorTypes.Warning);
			}
			return lang;
		}

		/// <summary>
		/// The components container owns the tray icon, the menu and the timer, so disposing it
		/// releases them too.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Wires the four tray icon events to the handlers above and makes the icon visible as soon
		/// as the form is built. The "Auto-Updater" tooltip is replaced by the constructors with
		/// the localized title.
		/// </summary>
		void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(FormTray));
			this.ntfIcon = new NotifyIcon(this.components);
			this.ctxMenuTray = new ContextMenuStrip(this.components);
			this.tmrNotification = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// ntfIcon
			// 
			this.ntfIcon.BalloonTipIcon = ToolTipIcon.Warning;
			this.ntfIcon.ContextMenuStrip = this.ctxMenuTray;
			this.ntfIcon.Icon = (Icon)resources.GetObject("ntfIcon.Icon");
			this.ntfIcon.Text = "Auto-Updater";
			this.ntfIcon.Visible = true;
			this.ntfIcon.BalloonTipClicked += this.NtfIconBalloonTipClicked;
			this.ntfIcon.BalloonTipClosed += this.NtfIconBalloonTipClosed;
			this.ntfIcon.BalloonTipShown += this.NtfIconBalloonTipShown;
			this.ntfIcon.MouseUp += this.NtfIconMouseUp;
			// 
			// ctxMenuTray
			// 
			this.ctxMenuTray.Name = "ctxMenuTray";
			this.ctxMenuTray.Size = new Size(61, 4);
			// 
			// tmrNotification
			// 
			this.tmrNotification.Interval = 15000;
			// 
			// FormTray
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(432, 289);
			this.FormBorderStyle = FormBorderStyle.None;
			this.Icon = (Icon)resources.GetObject("$this.Icon");
			this.Name = "FormTray";
			this.ShowInTaskbar = false;
			this.Text = "FormTray";
			this.FormClosing += this.FormTrayFormClosing;
			this.Load += this.FormTrayLoad;
			this.ResumeLayout(false);
		}
	}
}
