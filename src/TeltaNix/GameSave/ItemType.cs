/*
 * Eight item categories; FREE is zero, so an unset ItemType reads as FREE.
 */
namespace TeltaNix.GameSave
{
    public enum ItemType {
        FREE,
        MAIN_PROGRESS,
        STARS,
        USER_PREF,
        LOGINS,
        IAP,
        CURRENCY1,
        CURRENCY2
    }
}
