/*
 * Runs end-to-end scenarios against a MailRig. The tests drive the tray process with Tray.Call,
 * Send and Expect, and deliver mail through the add-in process with Deliver. They read the outcome
 * back from the add-in: Sent, Templates, BackupMail and similar calls. Each class gets one MailRig
 * through IClassFixture, shared by all its facts, so a status, filter or forward rule set by one
 * fact is still in place for the next. Sent returns only mails since its previous call, so each
 * assertion sees just the mails of its own step.
 */
using System.IO;
using System.Linq;
using Xunit;
using static Tests.Mail.MailRig;

namespace Tests.Mail
{
    // The add-in's mail jobs, each checked in the mail store (Sent Items, the template folder). The add-in
    // runs in the state it has behind the licence (see MailPeer), connected to the tray program's core.

    /// <summary>Auto-reply from the active status's template, and the rules of who gets one.</summary>
    public class AutoReplyTests : IClassFixture<MailRig>
    {
        readonly MailRig rig;
        public AutoReplyTests(MailRig rig) { this.rig = rig; }

        [Fact]
        public void ReplyFromTheStatusTemplate_OncePerSenderWhileTheStatusLasts()
        {
            // With the once filter, a sender gets one reply until the status changes.
            rig.Tray.Call("Filter", "once");
            // Status answers with the name of the status that became active.
            Assert.Equal("Busy", rig.Tray.Call("Status", "Busy"));
            // me[0] is the user's name, used as the signature; me[1] is the address the delivered
            // mails go to.
            string[] me = rig.Me;
            rig.Deliver("Ann Lee <ann@x.org>", "Hello", "See you");
            string reply = Assert.Single(rig.Sent());
            // The reply carries the responder's marker and an Auto-Submitted header, fills
            // %ToName% with the sender's display name, and quotes the original below.
            Assert.StartsWith("To: ann@x.org\nSubject: Auto-Re: Hello\nX-Email-Responder-Mail: Autoresponse\nAuto-Submitted: auto-replied\nAttachments: \n\n"
                + "Hello Ann Lee,\n\nI am busy at the moment and will answer your message as soon as I can.\n\n" + me[0]
                + "\n\n----- Original Message -----\nFrom: Ann Lee [mailto: ann@x.org]\n", reply);
            Assert.Contains("\nTo: " + me[1] + "\nSubject: Hello\n", reply);

            rig.Deliver("Ann Lee <ann@x.org>", "Hello again");
            // Same sender, same status, so no second reply.
            Assert.Empty(rig.Sent());
            rig.Tray.Call("Status", "Meeting");
            // Switching to Meeting starts a new status period, so Ann is answered again, now from
            // Meeting's template.
            rig.Deliver("Ann Lee <ann@x.org>", "Hello again");
            reply = Assert.Single(rig.Sent());
            Assert.StartsWith("To: ann@x.org\nSubject: Auto-Re: Hello again\n", reply);
            Assert.Contains("\n\nHello Ann Lee,\n\nI am in a meeting and will answer your message afterwards.\n", reply);
        }

        [Fact]
        public void NoReplyToOwnMailsBouncesAutoSubmittedOrFilteredMails()
        {
            rig.Tray.Call("Filter", "none");
            rig.Tray.Call("Status", "Busy");
            // None of these four is answered: one carries the responder's own marker, one has
            // Auto-Submitted, one has an empty Return-Path and one comes from a mailer-daemon
            // address.
            rig.Deliver("Bob <bob@x.org>", "Auto-Re: Hi", "", "X-Email-Responder-Mail: Autoresponse");
            rig.Deliver("Bob <bob@x.org>", "Away", "", "Auto-Submitted: auto-replied");
            rig.Deliver("Bob <bob@x.org>", "Undeliverable", "", "Return-Path: <>");
            rig.Deliver("Mail Delivery <mailer-daemon@x.org>", "Failure");
            Assert.Empty(rig.Sent());

            string[] me = rig.Me;
            // Adds Carl to the mail store's address book, which the contacts filter in round 4
            // relies on.
            File.AppendAllText(Path.Combine(rig.Home, "mail", "addressbook.txt"), "Carl Jones <carl@y.org>\n");
            string[] filters = { "subject:newsletter", "sender:bob@x.org", "account:" + me[1], "account:other@x.org", "contacts" };
            // Each round sets one filter, then delivers one mail from Bob and one from Carl. The
            // expected list shows who each filter lets through: round 0 only Carl, 1 only Bob, 2
            // (the user's own account) both, 3 (another account) neither, 4 (contacts) only Carl.
            for (int i = 0; i < filters.Length; i++)
            {
                rig.Tray.Call("Filter", filters[i]);
                rig.Deliver("Bob <bob@x.org>", "Weekly newsletter " + i);
                rig.Deliver("Carl Jones <carl@y.org>", "Question " + i);
            }
            Assert.Equal(new[] {
                "To: carl@y.org\nSubject: Auto-Re: Question 0",
                "To: bob@x.org\nSubject: Auto-Re: Weekly newsletter 1",
                "To: bob@x.org\nSubject: Auto-Re: Weekly newsletter 2", "To: carl@y.org\nSubject: Auto-Re: Question 2",
                "To: carl@y.org\nSubject: Auto-Re: Question 4" }, rig.Sent().Select(Head));
        }
    }

    /// <summary>Auto-forward by the rules: the recipient, a mobile gateway, compression, attachments.</summary>
    public class ForwardTests : IClassFixture<MailRig>
    {
        readonly MailRig rig;
        public ForwardTests(MailRig rig) { this.rig = rig; }

        [Fact]
        public void MatchingSenderIsForwardedToTheRuleRecipientWithAttachments()
        {
            // Vacation also sends status replies, so those are filtered out below.
            rig.Tray.Call("Status", "Vacation");
            rig.Tray.Call("Forward", "x.org", "boss@z.org", "0", "1");
            string file = Path.Combine(rig.Home, "report.txt");
            File.WriteAllText(file, "the report");
            // The attachment line gives the file name and size: "the report" is 10 characters,
            // hence (10).
            rig.Deliver("Ann <ann@x.org>", "Monthly report", "Please read the report.", "", file);
            // Dan is in w.org, outside the rule, so only Ann's mail is forwarded.
            rig.Deliver("Dan <dan@w.org>", "Lunch?");
            string[] sent = rig.Sent().Where(m => !m.Contains("Autoresponse")).ToArray();
            Assert.StartsWith("To: boss@z.org\nSubject: FW: Monthly report\nX-Email-Responder-Mail: Autoforward\nAuto-Submitted: auto-replied\nAttachments: report.txt (10)\n\n",
                Assert.Single(sent));
            Assert.Contains("From: Ann [ann@x.org]", sent[0]);
            Assert.EndsWith("\nPlease read the report.", sent[0]);
        }

        [Fact]
        public void MobileGatewayGetsTheCompressedMailWithoutAttachments_OnlyWhileForwardingIsOn()
        {
            rig.Tray.Call("Status", "Vacation");
            // A provider:number recipient is answered with the gateway address it resolves to.
            Assert.Equal("Executed 5551234@messaging.nextel.com", rig.Tray.Call("Forward", "carl@y.org", "Nextel:5551234", "3", "0"));
            string file = Path.Combine(rig.Home, "plan.txt");
            File.WriteAllText(file, "the plan");
            // Compression drops vowels, repeated spaces and the final period, so "The   weekly
            // plan" becomes "Th wkly pln". The attachment is left out.
            rig.Deliver("Carl <carl@y.org>", "The   weekly plan", "Please read  the attached plan.", "", file);
            Assert.Equal("To: 5551234@messaging.nextel.com\nSubject: FW: Th wkly pln\nX-Email-Responder-Mail: Autoforward\nAuto-Submitted: auto-replied\nAttachments: \n\nPls rd th attchd pln",
                Assert.Single(rig.Sent(), m => m.Contains("Autoforward")));

            // After ForwardOff, the same sender is no longer forwarded.
            rig.Tray.Call("ForwardOff");
            rig.Deliver("Carl <carl@y.org>", "Another plan");
            Assert.DoesNotContain(rig.Sent(), m => m.Contains("Autoforward"));
        }
    }

    /// <summary>Command mails, carried out by the tray program, answered with SUCCESS or ERROR.</summary>
    public class CommandMailTests : IClassFixture<MailRig>
    {
        readonly MailRig rig;
        public CommandMailTests(MailRig rig) { this.rig = rig; }

        [Fact]
        public void CommandWithThePasswordChangesTheStatus_OthersGetAnError()
        {
            // Starts from Free, so the change to Meeting can be seen.
            rig.Tray.Call("Status", "Free");
            // The password is the CmdPasswd that MailRig writes into the settings.
            rig.Deliver("Dan <dan@w.org>", "ChangeStatus \"Meeting\" \"secret\"");
            Assert.Equal("To: dan@w.org\nSubject: RE (SUCCESS): ChangeStatus \"Meeting\" \"secret\"\nX-Email-Responder-Mail: Command\nAuto-Submitted: auto-generated\nAttachments: \n\n"
                + "Hello Dan,\n\nEmail Responder has processed your command.\n\nThe status was changed to Meeting.\n\n", Assert.Single(rig.Sent(1)));
            // Waits until the tray reports the new active status before reading Active.
            rig.Tray.Expect("notif SH_ActiveStatusItemChanged Meeting ");
            Assert.Equal("Meeting", rig.Tray.Call("Active"));

            // Three failing commands: the password in the wrong case, a lowercase command without
            // a password, and a status that does not exist.
            rig.Deliver("Dan <dan@w.org>", "ChangeStatus \"Busy\" \"Secret\"");
            rig.Deliver("Dan <dan@w.org>", "changestatus \"Busy\"");
            rig.Deliver("Dan <dan@w.org>", "ChangeStatus \"Asleep\" \"secret\"");
            // Waits for all three replies and sorts them by text, so each one is checked at a
            // fixed index whatever order Sent returns.
            string[] sent = rig.Sent(3).OrderBy(m => m).ToArray();
            Assert.StartsWith("To: dan@w.org\nSubject: RE (ERROR): ChangeStatus \"Asleep\" \"secret\"\n", sent[0]);
            Assert.Contains("The status Asleep does not exist.", sent[0]);
            Assert.StartsWith("To: dan@w.org\nSubject: RE (ERROR): ChangeStatus \"Busy\" \"Secret\"\n", sent[1]);
            Assert.Contains("The password is wrong.", sent[1]);
            Assert.StartsWith("To: dan@w.org\nSubject: RE (ERROR): changestatus \"Busy\"\n", sent[2]);
            Assert.Contains("Write it as: ChangeStatus \"<status>\" \"<password>\"", sent[2]);
            // None of the failed commands changed the status.
            Assert.Equal("Meeting", rig.Tray.Call("Active"));
        }
    }

    /// <summary>The template folder: made from the tray program's default templates, kept in sync with Outlook.</summary>
    public class TemplateFolderTests : IClassFixture<MailRig>
    {
        readonly MailRig rig;
        public TemplateFolderTests(MailRig rig) { this.rig = rig; }

        /// <summary>
        /// The default Busy body with its placeholders unfilled, as the tray returns it.
        /// </summary>
        const string BusyText = "Hello %ToName%,\n\nI am busy at the moment and will answer your message as soon as I can.\n\n%UserName%";

        [Fact]
        public void DefaultTemplatesAreInTheFolder_TheTrayReadsAndOpensThem()
        {
            // One line per default template in the folder, in the form the add-in lists them.
            Assert.Equal(new[] { "Away v1 [Away] Away", "Busy v1 [Busy] Busy", "Free v1 [Free] Free", "Meeting v1 [Meeting] Meeting",
                "Offline v1 [Offline] Offline", "Online v1 [Online] Online", "Out Of Office v1 [Out Of Office] Out of Office",
                "Tentative v1 [Tentative] Tentative", "Vacation v1 [Vacation] Vacation", "Working Elsewhere v1 [Working Elsewhere] Working Elsewhere" },
                rig.Addin.Call("Templates").Split('\n'));
            Assert.Equal("Busy\n" + BusyText, rig.Tray.Call("Template", "Busy"));
            // Opening a template makes the add-in display it, which shows up in its output.
            Assert.Equal("True", rig.Tray.Call("OpenTemplate", "Out Of Office"));
            Assert.StartsWith("displayed: To: \nSubject: Out of Office\n", rig.Addin.Expect("displayed: "));
        }

        [Fact]
        public void EditedTemplateIsUsed_DeletedOneRestored_ResetGivesTheDefaults()
        {
            rig.Tray.Call("Status", "Busy");
            // An edit made in Outlook reaches the tray with the placeholder intact, and the reply
            // below fills it in.
            rig.Addin.Call("EditTemplate", "Busy", "Dear %ToName%, I am busy.");
            Assert.Equal("Busy\nDear %ToName%, I am busy.", rig.Tray.Call("Template", "Busy"));
            rig.Deliver("Eve <eve@v.org>", "Plans");
            Assert.Contains("\n\nDear Eve, I am busy.\n", Assert.Single(rig.Sent()));

            // Deleting the template mail is answered with restored, and the edited text survives.
            Assert.Equal("restored", rig.Addin.Call("DeleteTemplate", "Busy"));
            Assert.Equal("Busy\nDear %ToName%, I am busy.", rig.Tray.Call("Template", "Busy"));
            // a template mail gone from the store unnoticed is restored when a reply needs it
            File.Delete(Directory.GetFiles(Path.Combine(rig.Home, "mail", "folders", "Email Responder Templates"), "*.item")
                .Single(f => File.ReadAllText(f).Contains("BillingInformation=Busy\\r\\n")));
            // The Busy template's file was deleted from the store, yet Fay still gets the edited
            // text.
            rig.Deliver("Fay <fay@v.org>", "Plans");
            Assert.Contains("\n\nDear Fay, I am busy.\n", Assert.Single(rig.Sent(1)));

            // Reset brings back the default body and drops the edit.
            Assert.Equal("Executed", rig.Tray.Call("ResetTemplates"));
            Assert.Equal("Busy\n" + BusyText, rig.Tray.Call("Template", "Busy"));
        }
    }

    /// <summary>With FromCalendar active, the most severe busy state of the appointments now names the status.</summary>
    public class CalendarStatusTests : IClassFixture<MailRig>
    {
        readonly MailRig rig;
        public CalendarStatusTests(MailRig rig) { this.rig = rig; }

        [Fact]
        public void AppointmentsCoveringNowGiveTheirBusyState()
        {
            // FromCalendar with no appointment yet is reported as Free.
            rig.Tray.Call("Status", "FromCalendar");
            rig.Tray.Expect("notif SH_ActiveStatusItemChanged Free FromCalendar ");
            // busy states in rising severity: 4 Working Elsewhere, 1 Tentative, 2 Busy, 3 Out of Office
            foreach (string state in new[] { "4 Working Elsewhere", "1 Tentative", "2 Busy", "3 Out Of Office" })
            {
                // The first character is the busy-state digit passed to the add-in. The rest, from
                // index 2, is the status the tray must report.
                rig.Addin.Call("Appointment", state.Substring(0, 1));
                rig.Tray.Expect("notif SH_ActiveStatusItemChanged " + state.Substring(2) + " FromCalendar ");
            }
        }
    }

    /// <summary>The add-in's services for the tray program: address book, new mail, settings backup.</summary>
    public class TrayServiceTests : IClassFixture<MailRig>
    {
        readonly MailRig rig;
        public TrayServiceTests(MailRig rig) { this.rig = rig; }

        [Fact]
        public void AddressBookAnswersWithThePickedContact_OrNothing()
        {
            File.AppendAllText(Path.Combine(rig.Home, "mail", "addressbook.txt"), "Carl Jones <carl@y.org>\n");
            // Send instead of Call: the tray's answer comes only after Pick and is read with
            // Expect.
            rig.Tray.Send("AddressBook");
            // Picking entry 1 returns the dialog's text with the contact, and the tray's answer
            // after its "=> " prefix is 1: and the contact.
            Assert.Equal("Forward to: Carl Jones <carl@y.org>", Pick("1"));
            Assert.Equal("1: Carl Jones <carl@y.org>", rig.Tray.Expect("=> ").Substring(3));
            rig.Tray.Send("AddressBook");
            // Index -1 picks nothing, and the tray answers 0: with no contact.
            Pick("-1");
            Assert.Equal("0: ", rig.Tray.Expect("=> ").Substring(3));
        }

        /// <summary>The user's pick, once the add-in shows the address book.</summary>
        string Pick(string index)
        {
            // Polls PickAddress up to 100 times, 100 ms apart, until it answers non-empty. Returns
            // an empty string if it never does.
            string picked = "";
            for (int i = 0; i < 100 && picked == ""; i++, System.Threading.Thread.Sleep(100)) picked = rig.Addin.Call("PickAddress", index);
            return picked;
        }

        [Fact]
        public void NewMailIsOpenedWithItsAttachment()
        {
            // The mail is displayed, not sent: the marker and Auto-Submitted headers are empty,
            // and note.txt is attached at 6 bytes.
            Assert.Equal("Executed", rig.Tray.Call("NewMail", "eve@v.org", "Test", "Send this to yourself."));
            Assert.Equal("displayed: To: eve@v.org\nSubject: Test\nX-Email-Responder-Mail: \nAuto-Submitted: \nAttachments: note.txt (6)\n\nSend this to yourself.",
                rig.Addin.Expect("displayed: "));
        }

        [Fact]
        public void SettingsBackupGoesIntoOneMail_RestoreReadsItBack()
        {
            // Before any backup, Restore reports False with the not-found message.
            Assert.Equal("Executed False  No settings backup message was found.", rig.Tray.Call("Restore"));
            rig.Tray.Call("Backup");
            // Two backups in a row; the hash of the second is the second word of its answer.
            string hash = rig.Tray.Call("Backup").Split(' ')[1];
            // Restore finds the second backup's hash.
            Assert.Equal("Executed True " + hash + " ", rig.Tray.Call("Restore"));
            // After two backups, only one backup mail is in the folder.
            Assert.Single(rig.Addin.Call("Templates").Split('\n'), t => t.EndsWith("] Email Responder Settings Backup"));
            // That mail holds the hash and a settings.xml attachment.
            Assert.Equal(hash + " settings.xml", rig.Addin.Call("BackupMail"));
        }
    }

    /// <summary>Started while the tray program is down, the add-in launches ERService.exe and connects to it.</summary>
    [Collection("Tray")]
    public class LaunchTests
    {
        [Fact]
        public void AddinLaunchesTheTrayProgramAndConnects()
        {
            // With withTray false, only the add-in process starts, and the ERService log must
            // appear under the rig's home.
            using (var rig = new MailRig(false))
                Assert.True(File.Exists(Path.Combine(rig.Home, ".config", "braveBex", "EmailResponder", "ERService.log")));
        }
    }
}
