/*
 * Three product kinds; NON_CONSUMABLE is zero, so an unset value reads as it.
 */
namespace TeltaNix.Bridge
{
    public enum ProductType
    {
        NON_CONSUMABLE,
        CONSUMABLE,
        SUBSCRIPTION,
    }
}
