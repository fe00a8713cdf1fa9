/*
 * Shows the Outlook address book through AddinUtils.MAPIUtils.AddressBook and collects the
 * recipients the user picks as Contact objects. The constructors fix the title, multi-selection
 * and up to three recipient-field labels with their count, which Show passes to the dialog. Show
 * returns the number of chosen contacts, 0 on cancel, or -1 when the dialog cannot be used or
 * fails; ChosenContacts and Canceled then describe the outcome.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FendeLio;
using FendeLio.Contacts;
using FendeLio.Logging;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace EROLAddin
{
    partial class OlAddressBook : IDisposable
    {
        private string title;
        /// <summary>
        /// Labels default to COMMissingArg, the value passed for arguments left out of the COM
        /// call.
        /// </summary>
        private object toLabel = ERUtils.COMMissingArg;
        private object ccLabel = ERUtils.COMMissingArg;
        private object bccLabel = ERUtils.COMMissingArg;
        /// <summary>
        /// Number of label fields the dialog shows; 3 unless a label constructor counts the labels
        /// it was given.
        /// </summary>
        private int fields = 3;
        private bool multiChoice;
        /// <summary>
        /// Static, created by the first constructor call and shared by all instances.
        /// </summary>
        private static ERLogger log;
        private ICollection<Contact> contacts;
        private bool canceled;

        /// <summary>
        /// The multiSelect argument sets the initial value of MultiChoice, which the property can
        /// change later.
        /// </summary>
        public OlAddressBook(string title, bool multiSelect)
        {
            if (log == null)
            {
                log = new ERLogger(typeof(OlAddressBook));
            }
            contacts = new List<Contact>(5);
            multiChoice = multiSelect;

            // A null or empty title falls back to the localized address book title.
            if (!string.IsNullOrEmpty(title))
            {
                this.title = title;
            }
            else
            {
                this.title = Globals.Lang["LID_ADDRESS_BOOK_TITLE"];
            }
        }

        public OlAddressBook(string title, bool multiSelect, string toLabel, string ccLabel, string bccLabel)
            : this(title, multiSelect)
        {
            // Labels are counted in the order To, Cc, Bcc and counting stops at the first null:
            // with To and Bcc given but Cc null, fields is 1 and ccLabel becomes null. A null To
            // label throws.
            fields = 0;
            if (InitABLabel(toLabel, out this.toLabel))
            {
                fields++;
                if (InitABLabel(ccLabel, out this.ccLabel))
                {
                    fields++;
                    if (InitABLabel(bccLabel, out this.bccLabel))
                    {
                        fields++;
                    }
                }
            }
            else
            {
                throw new APIUsageException("At least one label (for \"To\") must be specified");
            }
        }

        public OlAddressBook(string title, bool multiSelect, string toLabel, string ccLabel)
            : this(title, multiSelect, toLabel, ccLabel, null)
        {
        }

        public OlAddressBook(string title, bool multiSelect, string toLabel)
            : this(title, multiSelect, toLabel, null, null)
        {
        }

        public OlAddressBook()
            : this(null, true)
        {
        }

        /// <summary>
        /// Returns false for null; an empty label becomes COMMissingArg and still counts as given,
        /// any other label is passed as it is.
        /// </summary>
        private bool InitABLabel(string label, out object param)
        {
            if (label == null)
            {
                param = null;
                return false;
            }
            else
            {
                if (string.Equals(string.Empty, label))
                {
                    param = ERUtils.COMMissingArg;
                }
                else
                {
                    param = label;
                }
                return true;
            }
        }

        public string Title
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

        public bool MultiChoice
        {
            get
            {
                return multiChoice;
            }
            set
            {
                multiChoice = value;
            }
        }

        /// <summary>
        /// Show replaces this collection on each successful call, so a reference taken earlier
        /// keeps the old selection.
        /// </summary>
        public ICollection<Contact> ChosenContacts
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

        public int Show()
        {
            ICollection<Contact> oldContacts = ChosenContacts;
            Redemption.SafeRecipients recps = null;
            Redemption.SafeRecipient recp = null;
            Redemption.AddressEntry aEntry = null;

            try
            {
                // Without the MAPI helper no dialog can open; -1 is returned and earlier results
                // stay as they were.
                if (AddinUtils.MAPIUtils == null)
                {
                    return -1;
                }
                recps = AddinUtils.MAPIUtils.AddressBook(ERUtils.COMMissingArg,
                    this.Title,
                    this.MultiChoice,
                    true,
                    fields,
                    this.toLabel,
                    this.ccLabel,
                    this.bccLabel,
                    ERUtils.COMMissingArg);

                // A null result means the user canceled: Canceled becomes true, 0 is returned and
                // the earlier contacts stay.
                if (recps != null)
                {
                    int ndx;

                    contacts = new List<Contact>(5);

                    // Walks from the last recipient down to 1, so removing item ndx never shifts
                    // an index still to be read; each COM object is released right after its entry
                    // is passed to ExtractContacts.
                    for (ndx = recps.Count; ndx >= 1; ndx--)
                    {
                        recp = recps.Item(ndx);
                        aEntry = recp.AddressEntry;
                        ExtractContacts(aEntry);
                        recps.Remove(ndx);
                        ERUtils.ReleaseCOM(aEntry);
                        aEntry = null;
                        ERUtils.ReleaseCOM(recp);
                        recp = null;
                    }
                    log.DebugFormat("The user has selected {0} contacts from his/her address book", contacts.Count);
                    canceled = false;

                    return contacts.Count;
                }
                else
                {
                    log.DebugFormat("Address book dialog was canceled");
                    canceled = true;
                    return 0;
                }
            }
            catch (Exception ex)
            {
                log.Warn("Unable to open Outlook Address Book", ex);
            }
            finally
            {
                // Runs on every exit, including the returns above, and releases whatever recipient
                // objects a failure left behind.
                log.Debug("recps disposed");
                ERUtils.ReleaseCOM(recps);
                recps = null;
                ERUtils.ReleaseCOM(recp);
                recp = null;
                ERUtils.ReleaseCOM(aEntry);
                aEntry = null;
            }

            // Reached only after an exception: the earlier selection is restored and -1 returned,
            // with Canceled left unchanged.
            contacts = oldContacts;
            return -1;

        }

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }
}
