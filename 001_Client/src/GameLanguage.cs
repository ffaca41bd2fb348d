/*
 * Keeps the player-facing messages in public static fields, which can be reassigned at run time
 * because they are not constants.
 */
namespace Client
{
    /// <summary>
    /// Texts shown to the player.
    /// </summary>
    public static class GameLanguage
    {
        public static string GroupAddEnterName = "Enter the name of the player you want to invite.";
        public static string GroupRemoveEnterName = "Enter the name of the player you want to remove.";
        public static string LowGold = "You do not have enough gold.";
    }
}
