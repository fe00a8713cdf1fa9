using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ERService.Gui;
using ERService.Gui.Internal;
using FendeLio;
using FendeLio.Settings;
using FendeLio.Statuses;
using System.Collections.Generic;
using Redemption;
using Xunit;
using static Tests.Dialogs.TrayProgram;

namespace Tests.Dialogs
{
    [Collection("Tray")]
    public class DialogTests : IClassFixture<TrayProgram>
    {
        readonly TrayProgram tray;
        public DialogTests(TrayProgram tray) { this.tray = tray; }

        /// <summary>A mouse click on a grid cell, through the grid's own mouse handling.</summary>
        static void ClickCell(DataGridView grid, int col, int row)
        {
            Ui(() =>
            {
                grid.Focus();
                Rectangle r = grid.GetCellDisplayRectangle(col, row, false);
                MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, r.X + r.Width / 2, r.Y + r.Height / 2, 0);
                foreach (string on in new[] { "OnMouseDown", "OnMouseUp", "OnClick", "OnMouseClick" })
                    typeof(Control).GetMethod(on, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { e });
            });
        }

        static int Row(DataGridView grid, string caption)
        {
            return Ui(() => grid.Rows.Cast<DataGridViewRow>().First(r => ((StatusItem)r.Tag).Caption == caption).Index);
        }

        /// <summary>Types a caption into the grid's caption cell being edited, and leaves it (Enter).</summary>
        static void TypeCaption(DataGridView grid, string text)
        {
            Ui(() => { grid.EditingControl.Text = text; grid.EndEdit(); });
        }

        [Fact]
        public void ManageStatuses_NewRenameDeleteAndFlags_AreSaved()
        {
            Ui(() => { App.Statuses.Add(new StatusItem("Ren", true, true)); App.Statuses.Add(new StatusItem("Del", true, true)); });
            FormManageStatus form = tray.Open<FormManageStatus>(ERMenuEntry.MANAGE_STATUSES_MENUITEM);
            TabControl tabs = Field<TabControl>(form, "tabs");
            DataGridView std = Field<DataGridView>(Field<CtlManageStatusStd>(form, "msStd"), "tblStatuses");
            Ui(() => { tabs.Focus(); tabs.SelectedIndex = 2; });
            ClickCell(std, 2, Row(std, "Vacation"));   // its auto-reply box

            CtlManageStatusUsr usr = Field<CtlManageStatusUsr>(form, "msUsr");
            DataGridView grid = Field<DataGridView>(usr, "tblStatuses");
            Ui(() => { tabs.Focus(); tabs.SelectedIndex = 3; });
            Ui(Field<Button>(usr, "btnNew").PerformClick);
            TypeCaption(grid, "Night shift");
            ClickCell(grid, 1, Row(grid, "Ren"));
            Ui(Field<Button>(usr, "btnRename").PerformClick);
            TypeCaption(grid, "Renamed");
            ClickCell(grid, 1, Row(grid, "Del"));
            Ui(Field<Button>(usr, "btnDelete").PerformClick);
            Button ok = Field<Button>(form, "btnOk");
            Ui(() => ok.Focus());
            Click(ok);
            Closed(form);

            StatusStore saved = new ACStatusStore(null, Reloaded());
            Assert.False(saved.FindItem("Vacation").Reply);
            Assert.Equal(new[] { "Night shift", "Renamed" }, saved.GetUserItems().Select(i => i.Caption).OrderBy(c => c));
            Assert.True(tray.Addin.Heard("statuses "));
        }
    

        [Fact]
        public void SelectCalendars_SavesThePickedFoldersForTheProfile()
        {
            RDOSession session = new RDOSession();
            session.Logon(Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            RDOFolder cal = session.GetDefaultFolder(rdoDefaultFolders.olFolderCalendar);
            RDOFolder team = cal.Folders.Add("Team " + Guid.NewGuid().ToString("N"), rdoDefaultFolders.olFolderCalendar);
            RDOFolder gone = cal.Folders.Add("Gone " + Guid.NewGuid().ToString("N"), rdoDefaultFolders.olFolderCalendar);
            CalendarFolderID work = new CalendarFolderID("Work", true, "\\Work\\Calendar", "W1", "S1");
            Ui(() =>
            {
                App.Settings.CalendarFoldersID.Value = new List<CalendarFolderID> { work,
                    new CalendarFolderID("Outlook", false, "", team.EntryID, team.StoreID), new CalendarFolderID("Outlook", false, "", gone.EntryID, gone.StoreID) };
                App.CommitSettings(true);
            });
            gone.Delete();   // a calendar deleted in Outlook since it was chosen

            FormManageStatus form = tray.Open<FormManageStatus>(ERMenuEntry.MANAGE_STATUSES_MENUITEM);
            Ui(Field<Button>(Field<CtlManageStatusCal>(form, "msCalendar"), "btnSelectCalendars").PerformClick);
            Click(Field<Button>(form, "btnOk"));
            Closed(form);

            List<CalendarFolderID> saved = Reloaded().CalendarFoldersID.Value;
            Assert.Equal(new[] { "Outlook " + team.EntryID + " " + team.FolderPath, "Work W1 \\Work\\Calendar" },
                         saved.Select(f => f.ProfileName + " " + f.EntryID + " " + f.FolderPath));
            Assert.True(tray.Addin.Heard("calendars"));
        }
    }
}
