/*
 * Checks mail-side types directly, with no processes or UI involved. It covers contact parsing and
 * auto-forward sender matching, each compression level, command-mail parsing with its password
 * check, and macro replacement in reply bodies. Each test builds its inputs inline and asserts
 * exact outputs.
 */
using FendeLio.Contacts;
using FendeLio.Messages;
using Xunit;

namespace Tests.Core
{
    /// <summary>Sender matching of auto-forward rules, compression, command mails and reply bodies.</summary>
    public class MessageTests
    {
        [Fact]
        public void RuleMatchesSenderByAddressOrDomain()
        {
            // A bare domain parses to a DomainContact, a full address to a plain Contact, and any
            // other text to null.
            Assert.IsType<DomainContact>(Contact.NewFromEAddress("y.org"));
            Assert.IsType<Contact>(Contact.NewFromEAddress("john@x.com"));
            Assert.Null(Contact.NewFromEAddress("not an address"));
            Assert.Equal(new[] { "John Smith", "john@x.com" }, Contact.SplitNameAndEmail("John Smith <john@x.com>"));

            AutofwdRule rule = new AutofwdRule(new[] { Contact.NewFromEAddress("john@x.com"), Contact.NewFromEAddress("y.org") }, new Contact("boss@z.com"));
            // Address matching ignores case.
            Assert.True(rule.MatchSender("JOHN@X.com", null));
            // When the first argument is not an address, the second one is matched instead. Here
            // it is the SMTP address of an Exchange-style sender.
            Assert.True(rule.MatchSender("/o=Org/cn=john", "john@x.com"));
            Assert.True(rule.MatchSender("ann@y.org", null));
            // A domain entry matches only that exact domain, so a subdomain such as mail.y.org
            // does not match.
            Assert.False(rule.MatchSender("ann@mail.y.org", null));
            // An empty second argument gives no fallback match.
            Assert.False(rule.MatchSender("ann@x.com", ""));
            Assert.Equal("john@x.com; y.org", rule.SendersString("; ", true));

            // The clone is independent: turning AnySender on in the copy leaves the original off,
            // and afterwards the two no longer compare equal.
            AutofwdRule copy = (AutofwdRule)rule.Clone();
            copy.AnySender = true;
            Assert.True(copy.MatchSender("ann@x.com", null));
            Assert.False(rule.AnySender);
            Assert.NotEqual(rule, copy);
        }

        [Fact]
        public void CompressionLevelsShortenMoreAndMore()
        {
            string text = "Hello,   world!\r\n How are you?";
            // Level None returns the very same string instance.
            Assert.Same(text, MailCompression.None.Compress(text));
            // Each level keeps the effect of the one before it. Level 1 collapses runs of
            // whitespace and line breaks into one space. Level 2 also drops punctuation. Level 3
            // also drops the vowels after a word's first letter, so "Hello" becomes "Hll" and
            // "are" becomes "ar".
            Assert.Equal("Hello, world! How are you?", MailCompression.ConvertFrom(MailCompressionLevel.NoExtraSpace).Compress(text));
            Assert.Equal("Hello world How are you", MailCompression.ConvertFrom(2).Compress(text));
            Assert.Equal("Hll wrld Hw ar y", MailCompression.ConvertFrom(3).Compress(text));
            // A level outside the known range falls back to None.
            Assert.Same(MailCompression.None, MailCompression.ConvertFrom(7));
        }

        [Fact]
        public void CommandMailNeedsSyntaxAndPassword()
        {
            // The leading space is ignored. The quoted arguments are split out, and the last one
            // is the password, so CommandArguments holds only the status text.
            MailCommand cmd = new MailCommand(" ChangeStatus \"Out of office\" \"pass word\"");
            Assert.True(cmd.AppearsToBeCommandMail());
            Assert.Null(cmd.ValidateSyntax());
            Assert.Equal(MailCommands.ChangeStatus, cmd.Command);
            Assert.Equal(new[] { "Out of office" }, cmd.CommandArguments);
            Assert.Null(cmd.CheckPassword("pass word"));
            // The password check is case-sensitive. A wrong password and an empty one give
            // different messages.
            string wrong = cmd.CheckPassword("Pass word");
            Assert.NotNull(wrong);
            Assert.NotNull(cmd.CheckPassword(""));
            Assert.NotEqual(wrong, cmd.CheckPassword(""));

            // Command names match in any case. TurnOffOutlook takes only a password.
            Assert.Null(new MailCommand("turnoffoutlook secret").ValidateSyntax());
            // ChangeStatus needs both a status and a password, and TurnOffOutlook given an extra
            // argument fails the syntax check.
            Assert.NotNull(new MailCommand("ChangeStatus \"Busy\"").ValidateSyntax());
            Assert.NotNull(new MailCommand("TurnOffOutlook \"Busy\" \"secret\"").ValidateSyntax());
            // A "RE:" prefix stops the text from being treated as a command.
            MailCommand reply = new MailCommand("RE: ChangeStatus \"Busy\" \"secret\"");
            Assert.False(reply.AppearsToBeCommandMail());
            Assert.NotNull(reply.ValidateSyntax());
        }

        [Fact]
        public void ReplyBodyGetsMacrosAndLines()
        {
            // Macro names match in any case. Values are HTML-escaped in an HTML body ("&" becomes
            // "&amp;"), and %ToName% falls back to the address when no name is given.
            MailBody html = new MailBody("<html><BODY>Dear %ToName%,<br>%username% is away.</BODY></html>");
            html.ReplaceMacros("Ann & Co", null, "bob@x.com");
            html.AppendLine("-- Original --");
            Assert.True(html.IsHtml());
            // In HTML, AppendLine puts the text and a <br> line break just before the closing BODY
            // tag.
            Assert.Equal("<html><BODY>Dear bob@x.com,<br>Ann &amp; Co is away.-- Original --<br>\r\n</BODY></html>", html.ToString());

            // In plain text no escaping is needed, and AppendNewLine adds CRLF at the end.
            MailBody plain = new MailBody("Hi %TONAME% <%ToEmail%>");
            plain.ReplaceMacros("Ann", "Bob", "bob@x.com");
            plain.AppendNewLine();
            Assert.False(plain.IsHtml());
            Assert.Equal("Hi Bob <bob@x.com>\r\n", plain.ToString());
        }
    }
}
