using System.Collections.Generic;
using System.IO;
using System.Linq;
using Client.MirGraphics;
using Client.MirObjects;
using Library;
using Shared;
using Shared.Data;

namespace Client.MirScenes.Dialogs
{
    internal sealed partial class PityMonsterPortrait
    {
        // The monster list the client keeps in CacheLoader's format; read on first use.
        public const string MonsterCachePath = @"Data\MonsterCache.bin";
        private static List<MonsterCacheItem> _monsters;
        private static readonly Dictionary<Monster, MLibrary> BodyLibraries = new Dictionary<Monster, MLibrary>();

        /// <summary>
        /// Finds the monster by its index and gives its body library (Data\Monster\NNN.Lib by its
        /// image) and its standing frames. False when the monster is not in the cache.
        /// </summary>
        private static bool TryResolve(int monsterIndex, out MLibrary bodyLibrary, out FrameSet frames, out MirAction action)
        {
            if (_monsters == null)
                _monsters = File.Exists(MonsterCachePath) ? CacheLoader.LoadCache<MonsterCacheItem>(MonsterCachePath) : new List<MonsterCacheItem>();

            bodyLibrary = null;
            frames = FrameSet.Monster;
            action = MirAction.Standing;

            MonsterCacheItem monster = _monsters.FirstOrDefault(m => m.Index == monsterIndex);
            if (monster == null) return false;

            if (!BodyLibraries.TryGetValue(monster.Image, out bodyLibrary))
                BodyLibraries[monster.Image] = bodyLibrary = new MLibrary(string.Format(@"Data\Monster\{0:000}.Lib", (int)monster.Image));
            return true;
        }
    }
}
