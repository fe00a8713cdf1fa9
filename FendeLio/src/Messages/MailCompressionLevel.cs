/*
 * Four named compression levels for mail text, numbered from None upward.
 */
namespace FendeLio.Messages
{
    public enum MailCompressionLevel { None, NoExtraSpace, NoPunctuations, NoVowels }
}
