namespace Client
{
    /// <summary>
    /// Texts shown to the player.
    /// </summary>
    public static class GameLanguage
    {
        public static string LowGold = "You do not have enough gold.";
    }
}
