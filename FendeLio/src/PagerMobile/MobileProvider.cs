/*
 * Provider property selectors and provider kinds; Undefined has the same value as NotInStore.
 */
namespace FendeLio.PagerMobile
{
    public enum Prop { Name, Domain };
    public enum ProviderType { NotInStore, Pager, Mobile, Undefined = NotInStore };
}
