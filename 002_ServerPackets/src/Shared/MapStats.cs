/*
 * Keeps lifetime and per-session play statistics for one map, derives rates, ratings and display
 * strings from them, and stores them in a fixed binary layout. The counters are plain settable
 * properties. Nothing in this class increments them; it only computes values from them.
 * ResetSession zeroes the Session-prefixed mirrors of many lifetime fields and leaves lifetime
 * totals and best-session records alone. Save writes the stored fields in one order, and the
 * BinaryReader constructor reads the same order inside nested try blocks, so a stream that ends
 * early still loads, with its later fields set to defaults. OnPlayerLogin and OnPlayerLogout track
 * session time separately by moving a last-active mark and adding the elapsed spans.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Shared
{
    /// <summary>
    /// Derived properties are recomputed on every read and are never stored; only the fields
    /// written in Save survive a save and load.
    /// </summary>
    public class MapStats
    {
        public int MapIndex { get; set; }
        /// <summary>
        /// CaveName, FloorDesignation and FloorOrder split this on underscores. It starts out empty
        /// so those properties do not see null unless a caller assigns null.
        /// </summary>
        public string MapName { get; set; } = string.Empty;

        public int StepsTaken { get; set; }
        public DateTime LastVisited { get; set; }
        public DateTime FirstVisited { get; set; }
        public bool IsFavorite { get; set; }

        public int DeathsFromMonsters { get; set; }
        public int DeathsFromPlayers { get; set; }
        public int DamageDealt { get; set; }
        public int DamageTaken { get; set; }

        public int LegendaryKilled { get; set; }
        public int PlayerKills { get; set; }
        public int CriticalHits { get; set; }
        public int SessionCriticalHits { get; set; }
        /// <summary>
        /// Kill counts keyed by monster name. Their sum is TotalMonsterKills, which is the base for
        /// the encounter and critical-hit rates and the Hunter achievement.
        /// </summary>
        public Dictionary<string, int> MonsterKills { get; set; } = new Dictionary<string, int>();

        public int ItemsFound { get; set; }
        public int ItemsLost { get; set; }
        public int ItemsDropped { get; set; }

        /// <summary>
        /// Lifetime seconds spent on this map. Most per-minute and per-hour rates divide by it and
        /// return zero while it is zero, and both ratings report No Data below 60.
        /// </summary>
        public long TimeSpentSeconds { get; set; }

        public long GoldGained { get; set; }
        public long GoldLost { get; set; }
        public long ExperienceGained { get; set; }
        public int QuestsCompleted { get; set; }
        public int BossesKilled { get; set; }
        public int SubBossesKilled { get; set; }
        public int RareItemsFound { get; set; }
        public int LegendaryItemsFound { get; set; }
        public int MythicalItemsFound { get; set; }
        public int GodlyItemsFound { get; set; }
        public int AncientItemsFound { get; set; }
        public int TeleportsUsed { get; set; }
        public int PotionsUsed { get; set; }

        public int TownTeleportsUsed { get; set; }
        public int SessionTownTeleportsUsed { get; set; }

        public int RandomTeleportsUsed { get; set; }
        public int SessionRandomTeleportsUsed { get; set; }

        public int BenedictionOilsUsed { get; set; }
        public int SessionBenedictionOilsUsed { get; set; }

        public int GlobalTownTeleportsUsed { get; set; }
        public int SessionGlobalTownTeleportsUsed { get; set; }

        public int GlobalRandomTeleportsUsed { get; set; }
        public int SessionGlobalRandomTeleportsUsed { get; set; }

        public int GlobalBooksUsed { get; set; }
        public int SessionGlobalBooksUsed { get; set; }

        public int GlobalCardsUsed { get; set; }
        public int SessionGlobalCardsUsed { get; set; }

        public int GlobalBenedictionOilsUsed { get; set; }
        public int SessionGlobalBenedictionOilsUsed { get; set; }

        public int GlobalPotionsUsed { get; set; }
        public int SessionGlobalPotionsUsed { get; set; }


        public int TotalVisits { get; set; }

        /// <summary>
        /// The initializer and the parameterless constructor both stamp the current local time; the
        /// loading constructor overwrites it with the stored value.
        /// </summary>
        public DateTime SessionStartTime { get; set; } = DateTime.Now;
        public DateTime SessionLastActiveTime { get; set; } = DateTime.Now;
        /// <summary>
        /// Only OnPlayerLogout adds to this, and it is stored as ticks. SessionTimeSpent does not
        /// read it, so it is kept apart from SessionTimeSpentSeconds.
        /// </summary>
        public TimeSpan SessionAccumulatedTime { get; set; } = TimeSpan.Zero;
        public long SessionTimeSpentSeconds { get; set; }
        public int SessionSteps { get; set; }
        /// <summary>
        /// Save does not write this, so a loaded instance always starts with it empty, and
        /// SessionTotalMonsterKills and the session rates read zero until it is filled again.
        /// </summary>
        public Dictionary<string, int> SessionMonsterKills { get; set; } = new Dictionary<string, int>();
        public int SessionLegendaryKilled { get; set; }
        public int SessionPlayerKills { get; set; }
        public Dictionary<string, int> ItemTypesFound { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, int> SessionItemTypesFound { get; set; } = new Dictionary<string, int>();

        public int SessionDeathsFromMonsters { get; set; }
        public int SessionDeathsFromPlayers { get; set; }
        public long SessionGoldGained { get; set; }
        public long SessionGoldLost { get; set; }
        public long SessionExperienceGained { get; set; }
        public int SessionItemsFound { get; set; }
        public int SessionItemsDropped { get; set; }
        public int SessionBossesKilled { get; set; }
        public int SessionSubBossesKilled { get; set; }
        public int SessionRareItemsFound { get; set; }
        public int SessionLegendaryItemsFound { get; set; }
        public int SessionMythicalItemsFound { get; set; }
        public int SessionGodlyItemsFound { get; set; }
        public int SessionAncientItemsFound { get; set; }
        public int SessionQuestsCompleted { get; set; }
        public int SessionPotionsUsed { get; set; }
        public int SessionDamageDealt { get; set; }
        public int SessionDamageTaken { get; set; }

        /// <summary>
        /// MapCompletionPercentage uses only the number of entries here, not the stored values; a
        /// key counts once however often it is set.
        /// </summary>
        public Dictionary<string, int> VisitedRegions { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, int> SessionVisitedRegions { get; set; } = new Dictionary<string, int>();

        /// <summary>
        /// The number of distinct visited regions as a percentage of TotalWalkableRegions: 30 of
        /// 120 gives 25.0. The result is capped at 100 if more regions are recorded than the total,
        /// and is 0 while the total is zero or the dictionary is null.
        /// </summary>
        public double MapCompletionPercentage =>
            TotalWalkableRegions > 0 && VisitedRegions != null
                ? Math.Min(((double)VisitedRegions.Count / TotalWalkableRegions) * 100, 100)
                : 0;
        public int TotalDeaths => DeathsFromMonsters + DeathsFromPlayers;
        /// <summary>
        /// A null MonsterKills counts as zero kills instead of throwing.
        /// </summary>
        public int TotalMonsterKills => MonsterKills?.Values.Sum() ?? 0;
        /// <summary>
        /// Adds found and dropped items only; ItemsLost is not part of this total.
        /// </summary>
        public int TotalItems => ItemsFound + ItemsDropped;
        public TimeSpan TimeSpent => TimeSpan.FromSeconds(TimeSpentSeconds);
        public string KillDeathRatio => GetKillDeathRatio();
        /// <summary>
        /// Legendary kills as a percentage of all monster kills: 4 of 200 gives 2.0. Zero kills
        /// gives 0, which avoids the division.
        /// </summary>
        public double LegendaryEncounterRate => TotalMonsterKills > 0 ? (double)LegendaryKilled / TotalMonsterKills * 100 : 0;
        public double SessionLegendaryEncounterRate => SessionTotalMonsterKills > 0 ? (double)SessionLegendaryKilled / SessionTotalMonsterKills * 100 : 0;
        /// <summary>
        /// Critical hits per monster kill as a percentage, capped at 100: 30 critical hits over 200
        /// kills give 15.0, and 250 over 200 give 100.
        /// </summary>
        public double CriticalHitRate => TotalMonsterKills > 0 ? Math.Min((double)CriticalHits / TotalMonsterKills * 100, 100) : 0;
        public double SessionCriticalHitRate => SessionTotalMonsterKills > 0 ? Math.Min((double)SessionCriticalHits / SessionTotalMonsterKills * 100, 100) : 0;

        /// <summary>
        /// Skill name mapped to SkillStats. All six skill dictionaries are stored as a name, an
        /// Int32 usage count and an Int64 total damage.
        /// </summary>
        public Dictionary<string, SkillStats> SkillUsage { get; set; } = new Dictionary<string, SkillStats>();
        public Dictionary<string, SkillStats> SessionSkillUsage { get; set; } = new Dictionary<string, SkillStats>();
        public Dictionary<string, SkillStats> SkillUsageVsMonsters { get; set; } = new Dictionary<string, SkillStats>();
        public Dictionary<string, SkillStats> SkillUsageVsPlayers { get; set; } = new Dictionary<string, SkillStats>();
        public Dictionary<string, SkillStats> SessionSkillUsageVsMonsters { get; set; } = new Dictionary<string, SkillStats>();
        public Dictionary<string, SkillStats> SessionSkillUsageVsPlayers { get; set; } = new Dictionary<string, SkillStats>();
        /// <summary>
        /// These three name-to-count maps are saved and loaded, but nothing in this class derives a
        /// value from them.
        /// </summary>
        public Dictionary<string, int> KilledByPlayers { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, int> KilledPlayers { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, int> DeathsFromSpecificMonsters { get; set; } = new Dictionary<string, int>();

        public long TotalItemValue { get; set; }
        public long SessionItemValue { get; set; }
        public long BestItemValue { get; set; }
        public long SessionBestItemValue { get; set; }
        public long RepairCosts { get; set; }
        public long SessionRepairCosts { get; set; }
        public long TimeToFirstDeathSeconds { get; set; }
        public int LongestSurvivalStreak { get; set; }
        public int SessionLongestSurvivalStreak { get; set; }
        public long AFKTimeSeconds { get; set; }
        public long SessionAFKTimeSeconds { get; set; }

        /// <summary>
        /// The divisor of MapCompletionPercentage; the default of zero makes completion read 0.
        /// </summary>
        public int TotalWalkableRegions { get; set; }
        public long BestSessionGold { get; set; }
        public long BestSessionExp { get; set; }
        /// <summary>
        /// The parameterless constructor starts these three best-session timestamps at
        /// DateTime.MinValue rather than at the current time.
        /// </summary>
        public DateTime BestSessionDate { get; set; }
        public DateTime BestSessionStartTime { get; set; }
        public DateTime BestSessionEndTime { get; set; }
        public int BestSessionKills { get; set; }

        /// <summary>
        /// Item value per minute: a value of 90,000 over 1,800 seconds is 90,000 / 30 = 3,000. It
        /// is 0 while no time is recorded.
        /// </summary>
        public double ItemValueEfficiency => TimeSpentSeconds > 0 ? TotalItemValue / (TimeSpentSeconds / 60.0) : 0;

        /// <summary>
        /// Goes negative when repairs cost more than the items were worth.
        /// </summary>
        public long NetItemValue => TotalItemValue - RepairCosts;

        /// <summary>
        /// AFK seconds as a percentage of total seconds: 300 of 3,600 gives about 8.3.
        /// </summary>
        public double AFKPercentage => TimeSpentSeconds > 0 ? (double)AFKTimeSeconds / TimeSpentSeconds * 100 : 0;
        public double SessionAFKPercentage => SessionTimeSpentSeconds > 0 ? (double)SessionAFKTimeSeconds / SessionTimeSpentSeconds * 100 : 0;

        /// <summary>
        /// Builds one string with a monster half and a player half. Each half reads kills/deaths =
        /// ratio, with one decimal in the current culture. With no deaths, the raw kill count
        /// stands in for the ratio, so 45 kills and 6 monster deaths with no player activity give
        /// "M: 45/6 = 7.5 | P: 0/0 = 0".
        /// </summary>
        public string GetKillDeathRatio()
        {
            var monsterKills = TotalMonsterKills;
            var playerKills = PlayerKills;
            var monsterDeaths = DeathsFromMonsters;
            var playerDeaths = DeathsFromPlayers;

            string monsterKDR;
            if (monsterDeaths > 0)
            {
                double ratio = (double)monsterKills / monsterDeaths;
                monsterKDR = $"{monsterKills}/{monsterDeaths} = {ratio:F1}";
            }
            else
            {
                // Zero deaths skips the division, so 45 kills print as "45/0 = 45", and zero kills
                // print as "0/0 = 0" through the same format.
                monsterKDR = $"{monsterKills}/0 = {monsterKills}";
            }

            // The player half produces the same texts as the monster half, with one extra branch
            // that returns a fixed text when there are neither kills nor deaths.
            string playerKDR;
            if (playerDeaths > 0)
            {
                double ratio = (double)playerKills / playerDeaths;
                playerKDR = $"{playerKills}/{playerDeaths} = {ratio:F1}";
            }
            else if (playerKills > 0)
            {
                playerKDR = $"{playerKills}/0 = {playerKills}";
            }
            else
            {
                playerKDR = "0/0 = 0";
            }

            return $"M: {monsterKDR} | P: {playerKDR}";
        }

        /// <summary>
        /// The same text as the monster half of GetKillDeathRatio without the prefix: 12 kills and
        /// 4 deaths give "12/4 = 3.0".
        /// </summary>
        public string GetMonsterKillDeathRatio()
        {
            var kills = TotalMonsterKills;
            var deaths = DeathsFromMonsters;

            if (deaths > 0)
            {
                double ratio = (double)kills / deaths;
                return $"{kills}/{deaths} = {ratio:F1}";
            }

            return $"{kills}/0 = {kills}";
        }

        /// <summary>
        /// The same text as the player half of GetKillDeathRatio: 3 kills and no deaths give "3/0 =
        /// 3".
        /// </summary>
        public string GetPlayerKillDeathRatio()
        {
            var kills = PlayerKills;
            var deaths = DeathsFromPlayers;

            if (deaths > 0)
            {
                double ratio = (double)kills / deaths;
                return $"{kills}/{deaths} = {ratio:F1}";
            }

            return kills > 0 ? $"{kills}/0 = {kills}" : "0/0 = 0";
        }

        /// <summary>
        /// The session counterpart of GetKillDeathRatio, with the same formatting. Its monster half
        /// reads SessionMonsterKills, which is empty right after loading, so it shows 0 kills until
        /// that dictionary is filled.
        /// </summary>
        public string GetSessionKillDeathRatio()
        {
            var monsterKills = SessionTotalMonsterKills;
            var playerKills = SessionPlayerKills;
            var monsterDeaths = SessionDeathsFromMonsters;
            var playerDeaths = SessionDeathsFromPlayers;

            string monsterKDR;
            if (monsterDeaths > 0)
            {
                double ratio = (double)monsterKills / monsterDeaths;
                monsterKDR = $"{monsterKills}/{monsterDeaths} = {ratio:F1}";
            }
            else
            {
                monsterKDR = $"{monsterKills}/0 = {monsterKills}";
            }

            string playerKDR;
            if (playerDeaths > 0)
            {
                double ratio = (double)playerKills / playerDeaths;
                playerKDR = $"{playerKills}/{playerDeaths} = {ratio:F1}";
            }
            else if (playerKills > 0)
            {
                playerKDR = $"{playerKills}/0 = {playerKills}";
            }
            else
            {
                playerKDR = "0/0 = 0";
            }

            return $"M: {monsterKDR} | P: {playerKDR}";
        }

        /// <summary>
        /// The session counterpart of GetMonsterKillDeathRatio.
        /// </summary>
        public string GetSessionMonsterKillDeathRatio()
        {
            var kills = SessionTotalMonsterKills;
            var deaths = SessionDeathsFromMonsters;

            if (deaths > 0)
            {
                double ratio = (double)kills / deaths;
                return $"{kills}/{deaths} = {ratio:F1}";
            }

            return $"{kills}/0 = {kills}";
        }

        /// <summary>
        /// The session counterpart of GetPlayerKillDeathRatio.
        /// </summary>
        public string GetSessionPlayerKillDeathRatio()
        {
            var kills = SessionPlayerKills;
            var deaths = SessionDeathsFromPlayers;

            if (deaths > 0)
            {
                double ratio = (double)kills / deaths;
                return $"{kills}/{deaths} = {ratio:F1}";
            }

            return kills > 0 ? $"{kills}/0 = {kills}" : "0/0 = 0";
        }

        /// <summary>
        /// Minutes come from TimeSpentSeconds: 60,000 experience over 1,200 seconds is 60,000 / 20
        /// = 3,000 per minute.
        /// </summary>
        public double ExpPerMinute => TimeSpentSeconds > 0 ? ExperienceGained / (TimeSpentSeconds / 60.0) : 0;
        /// <summary>
        /// Uses net gold, so the rate is negative when more gold was lost than gained.
        /// </summary>
        public double GoldPerMinute => TimeSpentSeconds > 0 ? (GoldGained - GoldLost) / (TimeSpentSeconds / 60.0) : 0;
        public double StepsPerMinute => TimeSpentSeconds > 0 ? StepsTaken / (TimeSpentSeconds / 60.0) : 0;
        /// <summary>
        /// Deaths per hour: 4 deaths over 7,200 seconds give 2.0.
        /// </summary>
        public double DeathsPerHour => TimeSpentSeconds > 0 ? TotalDeaths / (TimeSpentSeconds / 3600.0) : 0;
        public long NetGold => GoldGained - GoldLost;

        /// <summary>
        /// Not a ratio: each death takes 5 points off 100, with a floor of 0, so 3 deaths give 85
        /// and 20 or more give 0. It stays at 100 while StepsTaken is 0, whatever the death count.
        /// </summary>
        public double SurvivalRate => StepsTaken > 0 ? Math.Max(0, 100 - (TotalDeaths * 5)) : 100;
        /// <summary>
        /// Checked from top to bottom: less than a minute of data gives No Data, then a net loss or
        /// zero gives Loss, then GoldPerMinute falls into bands split at 500, 1,500, 3,000 and
        /// 5,000. For example, 12,000 net gold over 600 seconds is 1,200 per minute, which rates
        /// Fair.
        /// </summary>
        public string ProfitabilityRating =>
            TimeSpentSeconds < 60 ? "No Data" :
            NetGold <= 0 ? "💸 Loss" :
            GoldPerMinute < 500 ? "💰 Poor" :
            GoldPerMinute < 1500 ? "💰 Fair" :
            GoldPerMinute < 3000 ? "💰 Good" :
            GoldPerMinute < 5000 ? "💰 Great" : "💰 Excellent";

        public int SessionTotalDeaths => SessionDeathsFromMonsters + SessionDeathsFromPlayers;
        public int SessionTotalMonsterKills => SessionMonsterKills?.Values.Sum() ?? 0;
        public long SessionNetGold => SessionGoldGained - SessionGoldLost;
        /// <summary>
        /// Unlike NetItemValue, this subtracts no repair cost.
        /// </summary>
        public long SessionNetItemValue => SessionItemValue;
        /// <summary>
        /// Session rates divide by the minutes of SessionTimeSpent and return 0 while that is zero.
        /// </summary>
        public double SessionExpPerMinute => SessionTimeSpent.TotalMinutes > 0 ? SessionExperienceGained / SessionTimeSpent.TotalMinutes : 0;
        public double SessionGoldPerMinute => SessionTimeSpent.TotalMinutes > 0 ? SessionNetGold / SessionTimeSpent.TotalMinutes : 0;
        public double SessionItemValuePerMinute => SessionTimeSpent.TotalMinutes > 0 ? SessionItemValue / SessionTimeSpent.TotalMinutes : 0;
        /// <summary>
        /// Built only from SessionTimeSpentSeconds; SessionAccumulatedTime and the session
        /// timestamps play no part.
        /// </summary>
        public TimeSpan SessionTimeSpent
        {
            get
            {
                return TimeSpan.FromSeconds(SessionTimeSpentSeconds);
            }
        }

        /// <summary>
        /// The achievement thresholds are 50 visits, 500 monster kills, 10 rare items and 5 bosses,
        /// each inclusive.
        /// </summary>
        public bool IsExplorer => TotalVisits >= 50;
        public bool IsHunter => TotalMonsterKills >= 500;
        public bool IsTreasureHunter => RareItemsFound >= 10;
        public bool IsBossSlayer => BossesKilled >= 5;

        /// <summary>
        /// Builds a new list on every read, in a fixed order, with one emoji label per threshold
        /// met; the list is empty when none are met.
        /// </summary>
        public List<string> Achievements
        {
            get
            {
                var achievements = new List<string>();
                if (IsExplorer) achievements.Add("🗺\uFE0F Explorer");
                if (IsHunter) achievements.Add("⚔\uFE0F Hunter");
                if (IsTreasureHunter) achievements.Add("💎 Treasure Hunter");
                if (IsBossSlayer) achievements.Add("👑 Boss Slayer");
                return achievements;
            }
        }

        /// <summary>
        /// Returns the part before the first underscore when the name has one, so "Mine_2F" gives
        /// "Mine". A name without an underscore comes back unchanged.
        /// </summary>
        public string CaveName
        {
            get
            {
                var parts = MapName.Split('_');
                return parts.Length > 1 ? parts[0] : MapName;
            }
        }

        /// <summary>
        /// Reads only the part after the last underscore. "KR" becomes King Room. A part ending in
        /// F has every F removed and is shown as a floor, so "3F" gives "Floor 3". Any other part
        /// is returned as it is, and a name with no underscore is Ground Level.
        /// </summary>
        public string FloorDesignation
        {
            get
            {
                var parts = MapName.Split('_');
                if (parts.Length > 1)
                {
                    var floor = parts[parts.Length - 1];
                    if (floor == "KR")
                        return "King Room";
                    if (floor.EndsWith("F"))
                        return $"Floor {floor.Replace("F", "")}";
                    return floor;
                }
                return "Ground Level";
            }
        }

        /// <summary>
        /// A sort key that matches FloorDesignation: King Room gives 999, and a numeric floor such
        /// as "3F" gives 3. A name with no underscore, or a part that does not parse, gives 0, so
        /// ground-level names sort first and King Room sorts after any floor below 999.
        /// </summary>
        public int FloorOrder
        {
            get
            {
                var parts = MapName.Split('_');
                if (parts.Length > 1)
                {
                    var floor = parts[parts.Length - 1];
                    if (floor == "KR")
                        return 999;
                    if (floor.EndsWith("F") && int.TryParse(floor.Replace("F", ""), out int floorNum))
                        return floorNum;
                }
                return 0;
            }
        }

        /// <summary>
        /// Deaths per hour sorted into labels: 5 deaths over 7,200 seconds is 2.5 per hour, which
        /// rates Moderate. Zero deaths is Peaceful, and under 60 seconds of data returns No Data
        /// before any division.
        /// </summary>
        public string DifficultyRating
        {
            get
            {
                if (TimeSpentSeconds < 60) return "No Data";
                // The divisor has a floor of 0.01 hours, so this division never divides by zero.
                double deathsPerHour = TotalDeaths / (Math.Max(0.01, TimeSpentSeconds / 3600.0));
                if (deathsPerHour == 0) return "Peaceful";
                if (deathsPerHour < 1) return "Easy";
                if (deathsPerHour < 3) return "Moderate";
                if (deathsPerHour < 6) return "Hard";
                if (deathsPerHour < 10) return "Dangerous";
                return "Deadly";
            }
        }

        /// <summary>
        /// Stamps the first, last and session-start times with the current local time; the
        /// best-session timestamps start at DateTime.MinValue instead. The skill dictionaries are
        /// replaced with fresh empty ones on top of what the initializers created.
        /// </summary>
        public MapStats()
        {
            FirstVisited = DateTime.Now;
            LastVisited = DateTime.Now;
            SessionStartTime = DateTime.Now;
            TotalWalkableRegions = 0;
            BestSessionGold = 0;
            BestSessionExp = 0;
            BestSessionDate = DateTime.MinValue;
            BestSessionStartTime = DateTime.MinValue;
            BestSessionEndTime = DateTime.MinValue;
            BestSessionKills = 0;
            CriticalHits = 0;
            SessionCriticalHits = 0;
            SkillUsage = new Dictionary<string, SkillStats>();
            SessionSkillUsage = new Dictionary<string, SkillStats>();
            SkillUsageVsMonsters = new Dictionary<string, SkillStats>();
            SkillUsageVsPlayers = new Dictionary<string, SkillStats>();
            SessionSkillUsageVsMonsters = new Dictionary<string, SkillStats>();
            SessionSkillUsageVsPlayers = new Dictionary<string, SkillStats>();
            TotalItemValue = 0;
            SessionItemValue = 0;
            BestItemValue = 0;
            SessionBestItemValue = 0;
            RepairCosts = 0;
            SessionRepairCosts = 0;
            TimeToFirstDeathSeconds = 0;
            LongestSurvivalStreak = 0;
            SessionLongestSurvivalStreak = 0;
            AFKTimeSeconds = 0;
            SessionAFKTimeSeconds = 0;
        }

        /// <summary>
        /// Zeroes the session counters and empties the session dictionaries with Clear, so any code
        /// holding those same instances sees them empty. Lifetime totals and the BestSession
        /// records stay as they are. The cleared dictionaries must not be null.
        /// </summary>
        public void ResetSession()
        {
            // Restarting both time marks means the next OnPlayerLogout measures from this reset.
            SessionStartTime = DateTime.Now;
            SessionLastActiveTime = DateTime.Now;
            SessionAccumulatedTime = TimeSpan.Zero;
            SessionTimeSpentSeconds = 0;
            SessionSteps = 0;
            SessionMonsterKills.Clear();
            SessionLegendaryKilled = 0;
            SessionPlayerKills = 0;
            SessionItemTypesFound.Clear();
            SessionDeathsFromMonsters = 0;
            SessionDeathsFromPlayers = 0;
            SessionGoldGained = 0;
            SessionGoldLost = 0;
            SessionExperienceGained = 0;
            SessionItemsFound = 0;
            SessionItemsDropped = 0;
            SessionBossesKilled = 0;
            SessionSubBossesKilled = 0;
            SessionRareItemsFound = 0;
            SessionLegendaryItemsFound = 0;
            SessionMythicalItemsFound = 0;
            SessionGodlyItemsFound = 0;
            SessionAncientItemsFound = 0;
            SessionQuestsCompleted = 0;
            SessionPotionsUsed = 0;
            SessionDamageDealt = 0;
            SessionDamageTaken = 0;
            SessionTownTeleportsUsed = 0;
            SessionRandomTeleportsUsed = 0;
            SessionBenedictionOilsUsed = 0;
            SessionGlobalTownTeleportsUsed = 0;
            SessionGlobalRandomTeleportsUsed = 0;
            SessionGlobalBooksUsed = 0;
            SessionGlobalCardsUsed = 0;
            SessionGlobalBenedictionOilsUsed = 0;
            SessionGlobalPotionsUsed = 0;
            SessionVisitedRegions.Clear();
            SessionCriticalHits = 0;
            SessionSkillUsage.Clear();
            SessionSkillUsageVsMonsters.Clear();
            SessionSkillUsageVsPlayers.Clear();
            SessionItemValue = 0;
            SessionBestItemValue = 0;
            SessionRepairCosts = 0;
            SessionLongestSurvivalStreak = 0;
            SessionAFKTimeSeconds = 0;
        }

        /// <summary>
        /// Sets the moment from which the next OnPlayerLogout counts; by itself it adds nothing to
        /// SessionAccumulatedTime.
        /// </summary>
        public void OnPlayerLogin()
        {
            SessionLastActiveTime = DateTime.Now;
        }

        /// <summary>
        /// Adds the span since SessionLastActiveTime, so a login at 10:00 and a logout at 10:30 add
        /// 30 minutes. The mark then moves to now, so a second logout without a login in between
        /// adds only the time since the first.
        /// </summary>
        public void OnPlayerLogout()
        {
            SessionAccumulatedTime += DateTime.Now - SessionLastActiveTime;
            SessionLastActiveTime = DateTime.Now;
        }

        /// <summary>
        /// Reads the fields in the order Save writes them, in four nested layers. An
        /// EndOfStreamException inside a layer goes to that layer's handler, which sets fields of
        /// that layer and later ones to defaults and keeps what the earlier layers read. Any other
        /// exception, or a stream that ends within the first four fields, reaches the outer
        /// handler, which replaces everything with defaults.
        /// </summary>
        public MapStats(BinaryReader reader)
        {
            try
            {
                MapIndex = reader.ReadInt32();
                MapName = reader.ReadString();
                StepsTaken = reader.ReadInt32();
                // FromBinary restores both the ticks and the DateTime kind that ToBinary packed
                // into the long.
                LastVisited = DateTime.FromBinary(reader.ReadInt64());

                try
                {
                    FirstVisited = DateTime.FromBinary(reader.ReadInt64());
                    IsFavorite = reader.ReadBoolean();

                    // Second break point. Streams that end after the favourite flag fall back to
                    // the legacy handler, which keeps the single death count read first.
                    try
                    {
                        DeathsFromMonsters = reader.ReadInt32();
                        DeathsFromPlayers = reader.ReadInt32();
                        DamageDealt = reader.ReadInt32();
                        DamageTaken = reader.ReadInt32();
                        LegendaryKilled = reader.ReadInt32();
                        PlayerKills = reader.ReadInt32();
                        CriticalHits = reader.ReadInt32();
                        LongestSurvivalStreak = reader.ReadInt32();
                        BestSessionKills = reader.ReadInt32();
                        TimeToFirstDeathSeconds = reader.ReadInt64();
                        TotalWalkableRegions = reader.ReadInt32();
                        BestSessionGold = reader.ReadInt64();
                        BestSessionExp = reader.ReadInt64();
                        BestSessionDate = DateTime.FromBinary(reader.ReadInt64());
                        BestSessionStartTime = DateTime.FromBinary(reader.ReadInt64());
                        BestSessionEndTime = DateTime.FromBinary(reader.ReadInt64());
                        TotalItemValue = reader.ReadInt64();
                        BestItemValue = reader.ReadInt64();
                        RepairCosts = reader.ReadInt64();
                        AFKTimeSeconds = reader.ReadInt64();

                        // Each dictionary arrives as an Int32 entry count followed by that many
                        // entries; each skill entry is a string name, an Int32 count and an Int64
                        // damage. A repeated key overwrites the earlier entry.
                        int skillCount = reader.ReadInt32();
                        SkillUsage = new Dictionary<string, SkillStats>();
                        for (int i = 0; i < skillCount; i++)
                        {
                            string skill = reader.ReadString();
                            int count = reader.ReadInt32();
                            long damage = reader.ReadInt64();
                            SkillUsage[skill] = new SkillStats(count, damage);
                        }

                        int sessionSkillCount = reader.ReadInt32();
                        SessionSkillUsage = new Dictionary<string, SkillStats>();
                        for (int i = 0; i < sessionSkillCount; i++)
                        {
                            string skill = reader.ReadString();
                            int count = reader.ReadInt32();
                            long damage = reader.ReadInt64();
                            SessionSkillUsage[skill] = new SkillStats(count, damage);
                        }

                        int skillVsMonsterCount = reader.ReadInt32();
                        SkillUsageVsMonsters = new Dictionary<string, SkillStats>();
                        for (int i = 0; i < skillVsMonsterCount; i++)
                        {
                            string skill = reader.ReadString();
                            int count = reader.ReadInt32();
                            long damage = reader.ReadInt64();
                            SkillUsageVsMonsters[skill] = new SkillStats(count, damage);
                        }

                        int skillVsPlayerCount = reader.ReadInt32();
                        SkillUsageVsPlayers = new Dictionary<string, SkillStats>();
                        for (int i = 0; i < skillVsPlayerCount; i++)
                        {
                            string skill = reader.ReadString();
                            int count = reader.ReadInt32();
                            long damage = reader.ReadInt64();
                            SkillUsageVsPlayers[skill] = new SkillStats(count, damage);
                        }

                        int sessionSkillVsMonsterCount = reader.ReadInt32();
                        SessionSkillUsageVsMonsters = new Dictionary<string, SkillStats>();
                        for (int i = 0; i < sessionSkillVsMonsterCount; i++)
                        {
                            string skill = reader.ReadString();
                            int count = reader.ReadInt32();
                            long damage = reader.ReadInt64();
                            SessionSkillUsageVsMonsters[skill] = new SkillStats(count, damage);
                        }

                        int sessionSkillVsPlayerCount = reader.ReadInt32();
                        SessionSkillUsageVsPlayers = new Dictionary<string, SkillStats>();
                        for (int i = 0; i < sessionSkillVsPlayerCount; i++)
                        {
                            string skill = reader.ReadString();
                            int count = reader.ReadInt32();
                            long damage = reader.ReadInt64();
                            SessionSkillUsageVsPlayers[skill] = new SkillStats(count, damage);
                        }

                        // Monster and player name maps use the same count-then-entries form, with
                        // one Int32 value per name.
                        int killCount = reader.ReadInt32();
                        MonsterKills = new Dictionary<string, int>();
                        for (int i = 0; i < killCount; i++)
                        {
                            string monster = reader.ReadString();
                            int count = reader.ReadInt32();
                            MonsterKills[monster] = count;
                        }

                        int killedByPlayersCount = reader.ReadInt32();
                        KilledByPlayers = new Dictionary<string, int>();
                        for (int i = 0; i < killedByPlayersCount; i++)
                        {
                            string playerName = reader.ReadString();
                            int count = reader.ReadInt32();
                            KilledByPlayers[playerName] = count;
                        }

                        int killedPlayersCount = reader.ReadInt32();
                        KilledPlayers = new Dictionary<string, int>();
                        for (int i = 0; i < killedPlayersCount; i++)
                        {
                            string playerName = reader.ReadString();
                            int count = reader.ReadInt32();
                            KilledPlayers[playerName] = count;
                        }

                        int deathsFromMonstersCount = reader.ReadInt32();
                        DeathsFromSpecificMonsters = new Dictionary<string, int>();
                        for (int i = 0; i < deathsFromMonstersCount; i++)
                        {
                            string monsterName = reader.ReadString();
                            int count = reader.ReadInt32();
                            DeathsFromSpecificMonsters[monsterName] = count;
                        }

                        ItemsFound = reader.ReadInt32();
                        ItemsLost = reader.ReadInt32();
                        ItemsDropped = reader.ReadInt32();
                        TimeSpentSeconds = reader.ReadInt64();

                        // The innermost layer holds the economy, item-tier and consumable totals,
                        // then the session counters, then the item-type and region maps.
                        try
                        {
                            GoldGained = reader.ReadInt64();
                            GoldLost = reader.ReadInt64();
                            ExperienceGained = reader.ReadInt64();
                            QuestsCompleted = reader.ReadInt32();
                            BossesKilled = reader.ReadInt32();
                            SubBossesKilled = reader.ReadInt32();
                            RareItemsFound = reader.ReadInt32();
                            LegendaryItemsFound = reader.ReadInt32();
                            MythicalItemsFound = reader.ReadInt32();
                            GodlyItemsFound = reader.ReadInt32();
                            AncientItemsFound = reader.ReadInt32();
                            TeleportsUsed = reader.ReadInt32();
                            PotionsUsed = reader.ReadInt32();
                            TownTeleportsUsed = reader.ReadInt32();
                            RandomTeleportsUsed = reader.ReadInt32();
                            BenedictionOilsUsed = reader.ReadInt32();
                            GlobalTownTeleportsUsed = reader.ReadInt32();
                            GlobalRandomTeleportsUsed = reader.ReadInt32();
                            GlobalBooksUsed = reader.ReadInt32();
                            GlobalCardsUsed = reader.ReadInt32();
                            GlobalBenedictionOilsUsed = reader.ReadInt32();
                            GlobalPotionsUsed = reader.ReadInt32();
                            TotalVisits = reader.ReadInt32();
                            // The stored session time marks replace the current time that the
                            // initializers stamped; the accumulated span comes back from ticks.
                            SessionStartTime = DateTime.FromBinary(reader.ReadInt64());
                            SessionLastActiveTime = DateTime.FromBinary(reader.ReadInt64());
                            SessionAccumulatedTime = TimeSpan.FromTicks(reader.ReadInt64());
                            SessionTimeSpentSeconds = reader.ReadInt64();
                            SessionSteps = reader.ReadInt32();
                            SessionLegendaryKilled = reader.ReadInt32();
                            SessionPlayerKills = reader.ReadInt32();
                            SessionDeathsFromMonsters = reader.ReadInt32();
                            SessionDeathsFromPlayers = reader.ReadInt32();
                            SessionGoldGained = reader.ReadInt64();
                            SessionGoldLost = reader.ReadInt64();
                            SessionExperienceGained = reader.ReadInt64();
                            SessionItemsFound = reader.ReadInt32();
                            SessionItemsDropped = reader.ReadInt32();
                            SessionBossesKilled = reader.ReadInt32();
                            SessionSubBossesKilled = reader.ReadInt32();
                            SessionRareItemsFound = reader.ReadInt32();
                            SessionLegendaryItemsFound = reader.ReadInt32();
                            SessionMythicalItemsFound = reader.ReadInt32();
                            SessionGodlyItemsFound = reader.ReadInt32();
                            SessionAncientItemsFound = reader.ReadInt32();
                            SessionQuestsCompleted = reader.ReadInt32();
                            SessionPotionsUsed = reader.ReadInt32();
                            SessionDamageDealt = reader.ReadInt32();
                            SessionDamageTaken = reader.ReadInt32();
                            SessionTownTeleportsUsed = reader.ReadInt32();
                            SessionRandomTeleportsUsed = reader.ReadInt32();
                            SessionBenedictionOilsUsed = reader.ReadInt32();
                            SessionGlobalTownTeleportsUsed = reader.ReadInt32();
                            SessionGlobalRandomTeleportsUsed = reader.ReadInt32();
                            SessionGlobalBooksUsed = reader.ReadInt32();
                            SessionGlobalCardsUsed = reader.ReadInt32();
                            SessionGlobalBenedictionOilsUsed = reader.ReadInt32();
                            SessionGlobalPotionsUsed = reader.ReadInt32();
                            int itemTypesCount = reader.ReadInt32();
                            ItemTypesFound = new Dictionary<string, int>();
                            for (int i = 0; i < itemTypesCount; i++)
                            {
                                string itemType = reader.ReadString();
                                int count = reader.ReadInt32();
                                ItemTypesFound[itemType] = count;
                            }

                            int sessionItemTypesCount = reader.ReadInt32();
                            SessionItemTypesFound = new Dictionary<string, int>();
                            for (int i = 0; i < sessionItemTypesCount; i++)
                            {
                                string itemType = reader.ReadString();
                                int count = reader.ReadInt32();
                                SessionItemTypesFound[itemType] = count;
                            }

                            // The number of entries in VisitedRegions becomes the numerator of
                            // MapCompletionPercentage once loaded.
                            int visitedRegionsCount = reader.ReadInt32();
                            VisitedRegions = new Dictionary<string, int>();
                            for (int i = 0; i < visitedRegionsCount; i++)
                            {
                                string regionKey = reader.ReadString();
                                int stepNumber = reader.ReadInt32();
                                VisitedRegions[regionKey] = stepNumber;
                            }

                            int sessionVisitedRegionsCount = reader.ReadInt32();
                            SessionVisitedRegions = new Dictionary<string, int>();
                            for (int i = 0; i < sessionVisitedRegionsCount; i++)
                            {
                                string regionKey = reader.ReadString();
                                int stepNumber = reader.ReadInt32();
                                SessionVisitedRegions[regionKey] = stepNumber;
                            }
                        }
                        catch (EndOfStreamException)
                        {
                            // The stream ended inside the innermost layer. Gold, experience and
                            // the session counters listed here go back to zero, and
                            // SessionStartTime goes back to now. Values read by the earlier layers
                            // are kept, including the skill and kill maps and TimeSpentSeconds.
                            GoldGained = 0;
                            GoldLost = 0;
                            ExperienceGained = 0;
                            QuestsCompleted = 0;
                            BossesKilled = 0;
                            RareItemsFound = 0;
                            TeleportsUsed = 0;
                            PotionsUsed = 0;
                            TotalVisits = 0;
                            SessionStartTime = DateTime.Now;
                            SessionSteps = 0;
                            SessionMonsterKills = new Dictionary<string, int>();
                            SessionLegendaryKilled = 0;
                            SessionDeathsFromMonsters = 0;
                            SessionDeathsFromPlayers = 0;
                            SessionGoldGained = 0;
                            SessionGoldLost = 0;
                            SessionExperienceGained = 0;
                            SessionItemsFound = 0;
                            SessionItemsDropped = 0;
                            SessionBossesKilled = 0;
                            SessionSubBossesKilled = 0;
                            SessionRareItemsFound = 0;
                            SessionQuestsCompleted = 0;
                            SessionPotionsUsed = 0;
                            SessionDamageDealt = 0;
                            SessionDamageTaken = 0;
                            SessionTownTeleportsUsed = 0;
                            SessionRandomTeleportsUsed = 0;
                            SessionBenedictionOilsUsed = 0;
                            SessionGlobalTownTeleportsUsed = 0;
                            SessionGlobalRandomTeleportsUsed = 0;
                            SessionGlobalBooksUsed = 0;
                            SessionGlobalCardsUsed = 0;
                            SessionGlobalBenedictionOilsUsed = 0;
                            SessionGlobalPotionsUsed = 0;
                        }
                    }
                    catch (EndOfStreamException)
                    {
                        // Fallback for the shortest stream that still has a favourite flag. Its one
                        // Int32, a combined death count, was read above as DeathsFromMonsters (which
                        // stays zero when the stream ends before it), so it is booked entirely as
                        // monster deaths.
                        DeathsFromPlayers = 0;

                        // Every field after the death count is set to a default, including the
                        // gold and session counters of the innermost layer, because the stream
                        // ended before this layer was complete.
                        DamageDealt = 0;
                        DamageTaken = 0;
                        LegendaryKilled = 0;
                        PlayerKills = 0;
                        CriticalHits = 0;
                        LongestSurvivalStreak = 0;
                        BestSessionKills = 0;
                        TimeToFirstDeathSeconds = 0;
                        TotalWalkableRegions = 0;
                        BestSessionGold = 0;
                        BestSessionExp = 0;
                        BestSessionDate = DateTime.MinValue;
                        BestSessionStartTime = DateTime.MinValue;
                        BestSessionEndTime = DateTime.MinValue;
                        TotalItemValue = 0;
                        BestItemValue = 0;
                        RepairCosts = 0;
                        AFKTimeSeconds = 0;
                        SkillUsage = new Dictionary<string, SkillStats>();
                        MonsterKills = new Dictionary<string, int>();
                        ItemsFound = 0;
                        ItemsLost = 0;
                        ItemsDropped = 0;
                        TimeSpentSeconds = 0;
                        GoldGained = 0;
                        GoldLost = 0;
                        ExperienceGained = 0;
                        QuestsCompleted = 0;
                        BossesKilled = 0;
                        RareItemsFound = 0;
                        TeleportsUsed = 0;
                        PotionsUsed = 0;
                        TotalVisits = 0;
                        SessionStartTime = DateTime.Now;
                        SessionSteps = 0;
                        SessionMonsterKills = new Dictionary<string, int>();
                        SessionLegendaryKilled = 0;
                        SessionDeathsFromMonsters = 0;
                        SessionDeathsFromPlayers = 0;
                        SessionGoldGained = 0;
                        SessionGoldLost = 0;
                        SessionExperienceGained = 0;
                        SessionItemsFound = 0;
                        SessionItemsDropped = 0;
                        SessionBossesKilled = 0;
                        SessionRareItemsFound = 0;
                        SessionQuestsCompleted = 0;
                        SessionPotionsUsed = 0;
                        SessionDamageDealt = 0;
                        SessionDamageTaken = 0;
                        SessionTownTeleportsUsed = 0;
                        SessionRandomTeleportsUsed = 0;
                        SessionBenedictionOilsUsed = 0;
                        SessionGlobalTownTeleportsUsed = 0;
                        SessionGlobalRandomTeleportsUsed = 0;
                        SessionGlobalBooksUsed = 0;
                        SessionGlobalCardsUsed = 0;
                        SessionGlobalBenedictionOilsUsed = 0;
                        SessionGlobalPotionsUsed = 0;
                    }
                }
                catch (EndOfStreamException)
                {
                    // The stream ended after LastVisited, so FirstVisited copies it and the
                    // favourite flag is cleared. The remaining counters and maps, the region and
                    // item-type maps included, go to defaults.
                    FirstVisited = LastVisited;
                    IsFavorite = false;
                    DeathsFromMonsters = 0;
                    DeathsFromPlayers = 0;
                    DamageDealt = 0;
                    DamageTaken = 0;
                    LegendaryKilled = 0;
                    PlayerKills = 0;
                    CriticalHits = 0;
                    LongestSurvivalStreak = 0;
                    BestSessionKills = 0;
                    TimeToFirstDeathSeconds = 0;
                    TotalWalkableRegions = 0;
                    BestSessionGold = 0;
                    BestSessionExp = 0;
                    BestSessionDate = DateTime.MinValue;
                    TotalItemValue = 0;
                    BestItemValue = 0;
                    RepairCosts = 0;
                    AFKTimeSeconds = 0;
                    SkillUsage = new Dictionary<string, SkillStats>();
                    SkillUsageVsMonsters = new Dictionary<string, SkillStats>();
                    SkillUsageVsPlayers = new Dictionary<string, SkillStats>();
                    SessionSkillUsageVsMonsters = new Dictionary<string, SkillStats>();
                    SessionSkillUsageVsPlayers = new Dictionary<string, SkillStats>();
                    MonsterKills = new Dictionary<string, int>();
                    ItemsFound = 0;
                    ItemsLost = 0;
                    ItemsDropped = 0;
                    TimeSpentSeconds = 0;
                    GoldGained = 0;
                    GoldLost = 0;
                    ExperienceGained = 0;
                    QuestsCompleted = 0;
                    BossesKilled = 0;
                    RareItemsFound = 0;
                    TeleportsUsed = 0;
                    PotionsUsed = 0;
                    TotalVisits = 0;
                    SessionStartTime = DateTime.Now;
                    SessionSteps = 0;
                    SessionMonsterKills = new Dictionary<string, int>();
                    SessionLegendaryKilled = 0;
                    SessionDeathsFromMonsters = 0;
                    SessionDeathsFromPlayers = 0;
                    SessionGoldGained = 0;
                    SessionGoldLost = 0;
                    SessionExperienceGained = 0;
                    SessionItemsFound = 0;
                    SessionItemsDropped = 0;
                    SessionBossesKilled = 0;
                    SessionRareItemsFound = 0;
                    SessionQuestsCompleted = 0;
                    SessionPotionsUsed = 0;
                    SessionDamageDealt = 0;
                    SessionDamageTaken = 0;
                    SessionTownTeleportsUsed = 0;
                    SessionRandomTeleportsUsed = 0;
                    SessionBenedictionOilsUsed = 0;
                    SessionGlobalTownTeleportsUsed = 0;
                    SessionGlobalRandomTeleportsUsed = 0;
                    SessionGlobalBooksUsed = 0;
                    SessionGlobalCardsUsed = 0;
                    SessionGlobalBenedictionOilsUsed = 0;
                    SessionGlobalPotionsUsed = 0;
                    ItemTypesFound = new Dictionary<string, int>();
                    SessionItemTypesFound = new Dictionary<string, int>();
                    VisitedRegions = new Dictionary<string, int>();
                    SessionVisitedRegions = new Dictionary<string, int>();
                }
            }
            catch (Exception)
            {
                // The outer fallback for any failure not handled above: a placeholder map with
                // index 0 and the name Unknown, both visit times set to now, and counters at zero.
                MapIndex = 0;
                MapName = "Unknown";
                StepsTaken = 0;
                LastVisited = DateTime.Now;
                FirstVisited = DateTime.Now;
                IsFavorite = false;
                DeathsFromMonsters = 0;
                DeathsFromPlayers = 0;
                DamageDealt = 0;
                DamageTaken = 0;
                LegendaryKilled = 0;
                PlayerKills = 0;
                CriticalHits = 0;
                LongestSurvivalStreak = 0;
                BestSessionKills = 0;
                TimeToFirstDeathSeconds = 0;
                TotalWalkableRegions = 0;
                BestSessionGold = 0;
                BestSessionExp = 0;
                BestSessionDate = DateTime.MinValue;
                TotalItemValue = 0;
                BestItemValue = 0;
                RepairCosts = 0;
                AFKTimeSeconds = 0;
                SkillUsage = new Dictionary<string, SkillStats>();
                MonsterKills = new Dictionary<string, int>();
                ItemsFound = 0;
                ItemsLost = 0;
                ItemsDropped = 0;
                TimeSpentSeconds = 0;
                GoldGained = 0;
                GoldLost = 0;
                ExperienceGained = 0;
                QuestsCompleted = 0;
                BossesKilled = 0;
                RareItemsFound = 0;
                TeleportsUsed = 0;
                PotionsUsed = 0;
                TotalVisits = 0;
                SessionStartTime = DateTime.Now;
                SessionSteps = 0;
                SessionMonsterKills = new Dictionary<string, int>();
                SessionLegendaryKilled = 0;
                SessionDeathsFromMonsters = 0;
                SessionDeathsFromPlayers = 0;
                SessionGoldGained = 0;
                SessionGoldLost = 0;
                SessionExperienceGained = 0;
                SessionItemsFound = 0;
                SessionItemsDropped = 0;
                SessionBossesKilled = 0;
                SessionRareItemsFound = 0;
                SessionQuestsCompleted = 0;
                SessionPotionsUsed = 0;
                SessionDamageDealt = 0;
                SessionDamageTaken = 0;
                SessionTownTeleportsUsed = 0;
                SessionRandomTeleportsUsed = 0;
                SessionBenedictionOilsUsed = 0;
                SessionGlobalTownTeleportsUsed = 0;
                SessionGlobalRandomTeleportsUsed = 0;
                SessionGlobalBooksUsed = 0;
                SessionGlobalCardsUsed = 0;
                SessionGlobalBenedictionOilsUsed = 0;
                SessionGlobalPotionsUsed = 0;
                ItemTypesFound = new Dictionary<string, int>();
                SessionItemTypesFound = new Dictionary<string, int>();
                VisitedRegions = new Dictionary<string, int>();
                SessionVisitedRegions = new Dictionary<string, int>();
            }
        }

        /// <summary>
        /// Writes each stored field in the exact order the loading constructor reads them, so any
        /// change here needs the same change there; new fields go at the end so that older, shorter
        /// streams keep loading. Strings use BinaryWriter's length-prefixed form, so MapName and
        /// every dictionary written must be non-null. SessionMonsterKills is not written.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(MapIndex);
            writer.Write(MapName);
            writer.Write(StepsTaken);
            // Dates go out as ToBinary longs, so DateTime.FromBinary in the reader restores both
            // the ticks and the kind.
            writer.Write(LastVisited.ToBinary());
            writer.Write(FirstVisited.ToBinary());
            writer.Write(IsFavorite);
            writer.Write(DeathsFromMonsters);
            writer.Write(DeathsFromPlayers);
            writer.Write(DamageDealt);
            writer.Write(DamageTaken);
            writer.Write(LegendaryKilled);
            writer.Write(PlayerKills);
            writer.Write(CriticalHits);
            writer.Write(LongestSurvivalStreak);
            writer.Write(BestSessionKills);
            writer.Write(TimeToFirstDeathSeconds);
            writer.Write(TotalWalkableRegions);
            writer.Write(BestSessionGold);
            writer.Write(BestSessionExp);
            writer.Write(BestSessionDate.ToBinary());
            writer.Write(BestSessionStartTime.ToBinary());
            writer.Write(BestSessionEndTime.ToBinary());
            writer.Write(TotalItemValue);
            writer.Write(BestItemValue);
            writer.Write(RepairCosts);
            writer.Write(AFKTimeSeconds);

            // Each skill entry is a name, a usage count and a total damage. The reader takes the
            // last two as Int32 and Int64, so the written values must keep those widths.
            writer.Write(SkillUsage.Count);
            foreach (var skill in SkillUsage)
            {
                writer.Write(skill.Key);
                writer.Write(skill.Value.UsageCount);
                writer.Write(skill.Value.TotalDamage);
            }

            writer.Write(SessionSkillUsage.Count);
            foreach (var skill in SessionSkillUsage)
            {
                writer.Write(skill.Key);
                writer.Write(skill.Value.UsageCount);
                writer.Write(skill.Value.TotalDamage);
            }

            writer.Write(SkillUsageVsMonsters.Count);
            foreach (var skill in SkillUsageVsMonsters)
            {
                writer.Write(skill.Key);
                writer.Write(skill.Value.UsageCount);
                writer.Write(skill.Value.TotalDamage);
            }

            writer.Write(SkillUsageVsPlayers.Count);
            foreach (var skill in SkillUsageVsPlayers)
            {
                writer.Write(skill.Key);
                writer.Write(skill.Value.UsageCount);
                writer.Write(skill.Value.TotalDamage);
            }

            writer.Write(SessionSkillUsageVsMonsters.Count);
            foreach (var skill in SessionSkillUsageVsMonsters)
            {
                writer.Write(skill.Key);
                writer.Write(skill.Value.UsageCount);
                writer.Write(skill.Value.TotalDamage);
            }

            writer.Write(SessionSkillUsageVsPlayers.Count);
            foreach (var skill in SessionSkillUsageVsPlayers)
            {
                writer.Write(skill.Key);
                writer.Write(skill.Value.UsageCount);
                writer.Write(skill.Value.TotalDamage);
            }

            writer.Write(MonsterKills.Count);
            foreach (var kill in MonsterKills)
            {
                writer.Write(kill.Key);
                writer.Write(kill.Value);
            }

            writer.Write(KilledByPlayers.Count);
            foreach (var kill in KilledByPlayers)
            {
                writer.Write(kill.Key);
                writer.Write(kill.Value);
            }

            writer.Write(KilledPlayers.Count);
            foreach (var kill in KilledPlayers)
            {
                writer.Write(kill.Key);
                writer.Write(kill.Value);
            }

            writer.Write(DeathsFromSpecificMonsters.Count);
            foreach (var kill in DeathsFromSpecificMonsters)
            {
                writer.Write(kill.Key);
                writer.Write(kill.Value);
            }

            // ItemsFound through TimeSpentSeconds close the reader's third layer; GoldGained
            // onward makes up its innermost layer.
            writer.Write(ItemsFound);
            writer.Write(ItemsLost);
            writer.Write(ItemsDropped);
            writer.Write(TimeSpentSeconds);
            writer.Write(GoldGained);
            writer.Write(GoldLost);
            writer.Write(ExperienceGained);
            writer.Write(QuestsCompleted);
            writer.Write(BossesKilled);
            writer.Write(SubBossesKilled);
            writer.Write(RareItemsFound);
            writer.Write(LegendaryItemsFound);
            writer.Write(MythicalItemsFound);
            writer.Write(GodlyItemsFound);
            writer.Write(AncientItemsFound);
            writer.Write(TeleportsUsed);
            writer.Write(PotionsUsed);
            writer.Write(TownTeleportsUsed);
            writer.Write(RandomTeleportsUsed);
            writer.Write(BenedictionOilsUsed);
            writer.Write(GlobalTownTeleportsUsed);
            writer.Write(GlobalRandomTeleportsUsed);
            writer.Write(GlobalBooksUsed);
            writer.Write(GlobalCardsUsed);
            writer.Write(GlobalBenedictionOilsUsed);
            writer.Write(GlobalPotionsUsed);
            writer.Write(TotalVisits);
            // Session timestamps and the accumulated span, stored as ticks, are saved so a loaded
            // instance carries the same session time marks.
            writer.Write(SessionStartTime.ToBinary());
            writer.Write(SessionLastActiveTime.ToBinary());
            writer.Write(SessionAccumulatedTime.Ticks);
            writer.Write(SessionTimeSpentSeconds);
            writer.Write(SessionSteps);
            writer.Write(SessionLegendaryKilled);
            writer.Write(SessionPlayerKills);
            writer.Write(SessionDeathsFromMonsters);
            writer.Write(SessionDeathsFromPlayers);
            writer.Write(SessionGoldGained);
            writer.Write(SessionGoldLost);
            writer.Write(SessionExperienceGained);
            writer.Write(SessionItemsFound);
            writer.Write(SessionItemsDropped);
            writer.Write(SessionBossesKilled);
            writer.Write(SessionSubBossesKilled);
            writer.Write(SessionRareItemsFound);
            writer.Write(SessionLegendaryItemsFound);
            writer.Write(SessionMythicalItemsFound);
            writer.Write(SessionGodlyItemsFound);
            writer.Write(SessionAncientItemsFound);
            writer.Write(SessionQuestsCompleted);
            writer.Write(SessionPotionsUsed);
            writer.Write(SessionDamageDealt);
            writer.Write(SessionDamageTaken);
            writer.Write(SessionTownTeleportsUsed);
            writer.Write(SessionRandomTeleportsUsed);
            writer.Write(SessionBenedictionOilsUsed);
            writer.Write(SessionGlobalTownTeleportsUsed);
            writer.Write(SessionGlobalRandomTeleportsUsed);
            writer.Write(SessionGlobalBooksUsed);
            writer.Write(SessionGlobalCardsUsed);
            writer.Write(SessionGlobalBenedictionOilsUsed);
            writer.Write(SessionGlobalPotionsUsed);

            writer.Write(ItemTypesFound.Count);
            foreach (var item in ItemTypesFound)
            {
                writer.Write(item.Key);
                writer.Write(item.Value);
            }

            writer.Write(SessionItemTypesFound.Count);
            foreach (var item in SessionItemTypesFound)
            {
                writer.Write(item.Key);
                writer.Write(item.Value);
            }

            // The region maps come last, and the reader's final loop expects SessionVisitedRegions
            // as the closing entries of the stream.
            writer.Write(VisitedRegions.Count);
            foreach (var region in VisitedRegions)
            {
                writer.Write(region.Key);
                writer.Write(region.Value);
            }

            writer.Write(SessionVisitedRegions.Count);
            foreach (var region in SessionVisitedRegions)
            {
                writer.Write(region.Key);
                writer.Write(region.Value);
            }
        }
    }
}
