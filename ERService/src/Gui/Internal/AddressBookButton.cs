/*
 * Button that opens the address book through the add-in communication manager and hands back the
 * chosen contacts. A click sends a non-blocking request. A successful reply is marshaled to the UI
 * thread, turned into Contact objects and announced through GotContactsEvent, and Contacts and
 * Canceled hold the last outcome. Availability follows the application's IsFullyReady state. It is
 * refreshed on visibility changes and on the application's state-change event, which is subscribed
 * while visible and unsubscribed when hidden, when no handle exists, or on dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using FendeLio;
using FendeLio.AddinComm;
using FendeLio.AddinComm.Messages;
using FendeLio.Application;
using FendeLio.Contacts;
using ERService.Properties;

namespace ERService.Gui.Internal
{
	public class AddressBookButton : Button
	{
		public delegate void GotContacts();

		/// <summary>
		/// Both setters below set Enabled to the AND of these two flags.
		/// </summary>
		private bool m_bAvailable = false;
		private bool m_bEnabledIfAvailable = true;
		private Image image_avail = Resources.AddressBook;
		private Image image_unavail = Resources.AddressBook_Disabled;
		private ToolTip tooltip;
		private FendeLioApp app;
		private FendeLioAppStateChanged stateChangedDelegate;
		private IList<Contact> contacts;
		private bool canceled;

		public event AddressBookButton.GotContacts GotContactsEvent;

		private string title = "Address Book";
		private bool multiSelect = true;

		private string toLabel = string.Empty;
		private string ccLabel;
		private string bccLabel;

		public AddressBookButton()
			: this(FendeLioApp.Instance)
		{
		}

		public AddressBookButton(FendeLioApp app)
		{
			tooltip = new ToolTip();
			Size = new System.Drawing.Size(27, 22);
			this.app = app;
			ImageAlign = ContentAlignment.MiddleCenter;
		}

		public bool EnabledIfAvailable
		{
			get
			{
				return this.m_bEnabledIfAvailable;
			}
			set
			{
				this.m_bEnabledIfAvailable = value;
				Enabled = m_bAvailable && m_bEnabledIfAvailable;
			}
		}

		public bool Available
		{
			get
			{
				return this.m_bAvailable;
			}
			set
			{
				// The image is swapped only when the button has no text, so a button with text
				// keeps its look; the tooltip changes either way.
				bool noText = string.IsNullOrEmpty(this.Text);
				this.m_bAvailable = value;
				if (value)
				{
					if (noText)
					{
						this.Image = this.image_avail;
					}
					tooltip.SetToolTip(this, Globals.Lang["LID_ServiceRes_AddressBook_AvailableTooltip"]);
				}
				else
				{
					if (noText)
					{
						this.Image = this.image_unavail;
					}
					tooltip.SetToolTip(this, Globals.Lang["LID_ServiceRes_AddressBook_UnavailableTooltip"]);
				}
				Enabled = m_bAvailable && m_bEnabledIfAvailable;
			}
		}

		[DefaultValue("Address Book")]
		public string AddrBookTitle
		{
			get
			{
				return title;
			}
			set
			{
				title = value;
			}
		}

		[DefaultValue(true)]
		public bool AddrBookMultiSelect
		{
			get
			{
				return multiSelect;
			}
			set
			{
				multiSelect = value;
			}
		}

		[DefaultValue("")]
		public string AddrBookToLabel
		{
			get
			{
				return toLabel;
			}
			set
			{
				toLabel = value;
			}
		}

		[DefaultValue(null)]
		public string AddrBookCCLabel
		{
			get
			{
				return ccLabel;
			}
			set
			{
				ccLabel = value;
			}
		}

		[DefaultValue(null)]
		public string AddrBookBCCLabel
		{
			get
			{
				return bccLabel;
			}
			set
			{
				bccLabel = value;
			}
		}

		public IList<Contact> Contacts
		{
			get
			{
				return contacts;
			}
		}

		public bool Canceled
		{
			get
			{
				return canceled;
			}
		}

		/// <summary>
		/// The null check keeps the handler from being subscribed twice when the button becomes
		/// visible again.
		/// </summary>
		private void AttachEvents()
		{
			if (stateChangedDelegate == null)
			{
				this.stateChangedDelegate = new FendeLioAppStateChanged(AppStateChanged);
				this.app.StateChangedEvent += this.stateChangedDelegate;
			}
		}

		private void DeatchEvents()
		{
			if (stateChangedDelegate != null)
			{
				this.app.StateChangedEvent -= this.stateChangedDelegate;
				this.stateChangedDelegate = null;
			}
		}

		private void OpenAddressBook()
		{
			if (Available)
			{
				ACClient_OpenAddressBook msg = new ACClient_OpenAddressBook(AddrBookTitle, AddrBookMultiSelect, AddrBookToLabel, AddrBookCCLabel, AddrBookBCCLabel);
				this.app.ACommManager.ExecCmdNonBlock(msg, OpenAddressBook_Finish);
			}
		}

		/// <summary>
		/// Replies that did not succeed are dropped, so neither an error message nor the event
		/// follows.
		/// </summary>
		private void OpenAddressBook_Finish(AddinCommManager manager, ACMessage msg)
		{
			if (msg.State == ACMessageState.Succeeded)
			{
				// Marshal to main thread
				this.BeginInvoke(new CmdCompleted(OpenAddressBook_FinishInternal), manager, msg);
			}
		}

		private void OpenAddressBook_FinishInternal(AddinCommManager manager, ACMessage msg)
		{
			IList<object[]> list = (IList<object[]>)(msg as ACResultMessage).Result;
			// Resets both results first, so a failed or canceled request leaves no contacts from
			// an earlier one.
			canceled = false;
			contacts = null;
			// A null list means the address book could not be opened, an empty list means the user
			// canceled, and a single null row means there are no contacts. Any other list becomes
			// one Contact per row, so three rows give three contacts. Only that last case raises
			// GotContactsEvent.
			if (list == null)
			{
				ShowError(Globals.Lang["LID_ServiceRes_AddressBook_UnableToOpen"]);
				return;
			}
			else
			{
				if (list.Count == 0)
				{
					canceled = true;
					return;
				}
				else
				{
					if (list.Count == 1 && list[0] == null)
					{
						ShowError(Globals.Lang["LID_ServiceRes_AddressBook_NoContacts"]);
						return;
					}
					else
					{
						contacts = new List<Contact>(list.Count);
						foreach (object[] ent in list)
						{
							Contact contact = new Contact(ent);
							contacts.Add(contact);
						}
					}
				}
			}
			if (GotContactsEvent != null)
			{
				GotContactsEvent();
			}
		}

		private void ShowError(string error)
		{
			MessageBox.Show(this, error, ERUtils.AppName + "- " + AddrBookTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			if (app != null)
			{
				// Availability is refreshed on each visibility change. The state-change handler is
				// attached only while the button is visible, so a hidden button gets no updates.
				Available = app.IsFullyReady();
				if (Visible)
				{
					AttachEvents();
				}
				else
				{
					DeatchEvents();
				}
			}
			base.OnVisibleChanged(e);
		}

		private void AppStateChanged(FendeLioAppState prevSt, FendeLioAppState st)
		{
			// BeginInvoke needs a window handle, so a button without one unsubscribes instead of
			// updating.
			if (Created)
			{
				this.BeginInvoke(new FendeLio.STAInvoker.SimpleDelegate(() =>
				{
					Available = app.IsFullyReady();
				}));
			}
			else
			{
				DeatchEvents();
			}
		}

		protected override void OnClick(EventArgs e)
		{
			// Calls the base first, so Click subscribers run before the address book request is
			// sent.
			base.OnClick(e);
			ClickHandler();
		}

		/// <summary>
		/// Public so callers can start the request without a click; it does nothing while the
		/// address book is unavailable.
		/// </summary>
		public void ClickHandler()
		{
			if (Available)
			{
				OpenAddressBook();
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Unsubscribes from the application, so the application's event no longer references
			// this button.
			DeatchEvents();
			base.Dispose(disposing);
		}
	}
}
