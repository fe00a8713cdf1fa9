using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace FendeLio.Messages
{
    /// <summary>
    /// A way to shorten a forwarded text (for mobile and pager gateways), by level. There is one
    /// instance per level, so instances compare by reference.
    /// </summary>
    public class MailCompression
    {
        private static readonly MailCompression[] levels = {
            new MailCompression(MailCompressionLevel.None),
            new MailCompression(MailCompressionLevel.NoExtraSpace),
            new MailCompression(MailCompressionLevel.NoPunctuations),
            new MailCompression(MailCompressionLevel.NoVowels)
        };

        private readonly MailCompressionLevel level;

        private MailCompression(MailCompressionLevel level)
        {
            this.level = level;
        }

        public static MailCompression None { get { return levels[0]; } }
        public static IList<MailCompression> Compressions { get { return Array.AsReadOnly(levels); } }
        public static MailCompression ConvertFrom(MailCompressionLevel level) { return ConvertFrom((int)level); }

        /// <summary>Out-of-range values give None.</summary>
        public static MailCompression ConvertFrom(int level)
        {
            return (level >= 0 && level < levels.Length) ? levels[level] : None;
        }

        public static MailCompression ConvertFrom(int? level) { return ConvertFrom(level ?? 0); }
        public static explicit operator int(MailCompression c) { return (int)c.level; }

        /// <summary>The level's name for lists and grids.</summary>
        public string String { get { return Globals.Lang["LID_MAILCOMPRESSION_" + level.ToString().ToUpper()]; } }
        public MailCompressionLevel Level { get { return level; } }

        /// <summary>
        /// Each level also does what the ones before it do: NoExtraSpace puts the text on one line
        /// with single spaces, NoPunctuations drops punctuation, NoVowels drops the vowels that do
        /// not begin a word.
        /// </summary>
        public string Compress(string text)
        {
            if (string.IsNullOrEmpty(text) || level == MailCompressionLevel.None)
                return text;
            if (level >= MailCompressionLevel.NoPunctuations)
                text = Regex.Replace(text, @"[\p{P}]", "");
            if (level >= MailCompressionLevel.NoVowels)
                text = Regex.Replace(text, @"(?<=\w)[aeiouAEIOU]", "");
            return Regex.Replace(text, @"\s+", " ").Trim();
        }

        public override string ToString() { return String; }
    }
}
