/*
 * Holds the interface's image libraries as static fields, each an MLibrary bound to a path under
 * Data. Constructing one only records the path, so no file is read until a library is first drawn
 * from or counted.
 */
namespace Client.MirGraphics
{
    /// <summary>
    /// The image libraries the interface draws from, each a Data\&lt;Name&gt;.Lib file.
    /// </summary>
    public static class Libraries
    {
        public static readonly MLibrary
            Prguse = new MLibrary(@"Data\Prguse.Lib"),
            Prguse2 = new MLibrary(@"Data\Prguse2.Lib"),
            Prguse3 = new MLibrary(@"Data\Prguse3.Lib"),
            Title = new MLibrary(@"Data\Title.Lib"),
            AchievementUI = new MLibrary(@"Data\AchievementUI.Lib"),
            Items = new MLibrary(@"Data\Items.Lib"),
            CustomUI = new MLibrary(@"Data\CustomUI.Lib"),
            StateItems = new MLibrary(@"Data\StateItems.Lib"),
            SeasonPassLib = new MLibrary(@"Data\SeasonPass.Lib"),
            GUIGame = new MLibrary(@"Data\GUIGame.Lib"),
            ChestLib = new MLibrary(@"Data\Chest.Lib"),
            CardDeck = new MLibrary(@"Data\CardDeck.Lib"),
            MagIcon = new MLibrary(@"Data\MagIcon.Lib"),
            CardAnimation = new MLibrary(@"Data\CardAnimation.Lib");

        // Indexed by an effect number, which is a byte.
        public static readonly MLibrary[] WeaponEffectLibrary = CreateSet(@"Data\WeaponEffect\{0:00}.Lib", 256);
        public static readonly MLibrary[] WingEffectLibrary = CreateSet(@"Data\WingEffect\{0:00}.Lib", 256);

        /// <summary>
        /// Builds count libraries whose paths format the index with at least two digits: index 5
        /// gives Data\WeaponEffect\05.Lib and index 200 gives Data\WeaponEffect\200.Lib.
        /// </summary>
        private static MLibrary[] CreateSet(string format, int count)
        {
            MLibrary[] set = new MLibrary[count];
            for (int i = 0; i < count; i++)
                set[i] = new MLibrary(string.Format(format, i));
            return set;
        }
    }
}
