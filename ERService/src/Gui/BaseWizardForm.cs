/*
 * Hosts a set of wizard pages inside pnlPage and moves between them with the Back and Next
 * buttons, calling Finish on every page at the end. Pages are chained through their PrevPage and
 * NextPage properties, not by array index; the array only supplies hosting and the finish pass.
 * InitializePages must run after the array is filled and before ShowPage, since pages are added
 * hidden and ShowPage only toggles their visibility.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FendeLio;
using ERService.Gui.Internal;

namespace ERService.Gui
{
    public partial class BaseWizardForm : FormBase
    {
        /// <summary>
        /// Filled by derived forms; the parameterless constructor leaves it null, so
        /// InitializePages and the indexer need it assigned first.
        /// </summary>
        protected WizardPageBase[] pages;

        private WizardPageBase currentPage;

        public BaseWizardForm()
        {
            InitializeComponent();
        }

        public BaseWizardForm(int numberOfPages)
        {
            InitializeComponent();

            pages = new WizardPageBase[numberOfPages];
        }

        public virtual void InitializePages()
        {
            pnlPage.SuspendLayout();
            foreach (var page in pages)
            {
                page.Visible = false;
                pnlPage.Controls.Add(page);
            }
            pnlPage.ResumeLayout();
        }

        public WizardPageBase CurrentPage { get { return currentPage; } }

        public ICollection<WizardPageBase> Pages { get { return pages; } }

        /// <summary>
        /// Returns null for any out-of-range id instead of throwing, e.g. id 3 with three pages.
        /// </summary>
        public WizardPageBase this[int id]
        {
            get
            {
                if (id >= 0 && id < pages.Length)
                {
                    return pages[id];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// With force, button state is reapplied even for the current page; ShowingOtherPage and
        /// RefreshPage run only on a real change, and RefreshPage gets the old page because
        /// currentPage is updated last.
        /// </summary>
        public virtual void ShowPage(WizardPageBase page, bool force)
        {
            if (page != null)
            {
                if (CurrentPage != page || force)
                {
                    btnBack.Enabled = (page.PrevPage != null);
                    btnNext.Text = (page.NextPage != null) ? Globals.Lang["LID_ServiceRes_Wizard_Next"] : Globals.Lang["LID_ServiceRes_Wizard_Finish"];
                    page.Visible = true;
                    if (CurrentPage != page)
                    {
                        if (CurrentPage != null)
                        {
                            CurrentPage.Visible = false;
                            CurrentPage.ShowingOtherPage(page);
                        }
                        page.RefreshPage(CurrentPage);
                    }
                    currentPage = page;
                }
            }
        }

        public void ShowPage(WizardPageBase page)
        {
            ShowPage(page, false);
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            // A failed validation keeps the current page, and resetting DialogResult to None keeps
            // the form open.
            if (ValidateChildren())
            {
                // A null NextPage marks the last page.
                if (CurrentPage.NextPage == null)
                {
                    foreach (var page in pages)
                    {
                        page.Finish();
                    }
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else
                {
                    ShowPage(CurrentPage.NextPage);
                }
            }
            else
            {
                DialogResult = DialogResult.None;
            }
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            if (CurrentPage.PrevPage != null)
            {
                ShowPage(CurrentPage.PrevPage);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

    }
}
