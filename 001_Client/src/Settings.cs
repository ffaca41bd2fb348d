/*
 * Holds the client's options as static fields that start at built-in defaults, and copies them to
 * and from Mir2Config.ini through InIReader. Program.Main calls Load before the main window is
 * created, so other code reads fields that are already filled. Save writes every key that Load
 * reads, under the same section and key names, so a save followed by a load restores the same
 * values. Each read passes the field's current value as its fallback. The paragon arrays use
 * ParagonHelper's per-stat keys, and the ability-point ints are found by reflection from two name
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;

namespace Client
{
    /// <summary>
    /// Chooses which part of a quest is spoken. Load parses it by its case-sensitive member name,
    /// so renaming a member sends saved values back to the current mode.
    /// </summary>
    public enum QuestSpeechContentMode
    {
        All,
        DescriptionOnly,
        TasksOnly
    }

    /// <summary>
    /// Client options, kept in Mir2Config.ini (the same file and [ChatColour] keys that
    /// ChatOptionDialog writes). The ability-point costs and the paragon tables have one key per
    /// stat in their own sections.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// The path is relative to the process's working directory, not the executable's folder, so
        /// starting from another directory reads and writes a different file.
        /// </summary>
        public const string ConfigPath = @".\Mir2Config.ini";

        //Graphics
        public static int ScreenWidth = 1024, ScreenHeight = 768;
        public static string FontName = "Tahoma", FontName1 = "Arial";
        public static float FontSize = 8F;

        //Network
        public static string IPAddress = "127.0.0.1";
        public static int Port = 7000;

        //Sound
        public static byte Volume = 100;
        /// <summary>
        /// These are saved as SoundOverLap and CleanMinutes under [Sound], so the second key does
        /// not match its field's name.
        /// </summary>
        public static int SoundOverLap = 3, SoundCleanMinutes = 5;

        //Game
        public static bool ShowWardrobe = true;
        public static int BingoDabberStyle = 0;
        /// <summary>
        /// Each location starts at (-1, -1) and changes only when a saved [Game] point is read over
        /// it.
        /// </summary>
        public static Point CharDialogLocation = new Point(-1, -1), LfmApplicantDialogLocation = new Point(-1, -1), LootRollDialogLocation = new Point(-1, -1);

        //Group
        public static bool HideGroupSummaryDialog = false;
        /// <summary>
        /// Saved under [Group] as ShowLevel, ShowClass, ShowLocation, ShowHP and ShowMP, with
        /// HideGroupSummaryDialog saved as HideSummary, so these key names differ from the field
        /// names.
        /// </summary>
        public static bool ShowGroupSummaryLevel = true, ShowGroupSummaryClass = true, ShowGroupSummaryLocation = true, ShowGroupSummaryHP = true, ShowGroupSummaryMP = true;
        /// <summary>
        /// A readonly set whose contents Load clears and refills. The HashSet drops duplicate
        /// names, and Save writes them comma-joined in the set's enumeration order.
        /// </summary>
        public static readonly HashSet<string> HiddenGroupSummaryPlayers = new HashSet<string>();

        //Chat
        public static int ChatBubbleAvatar = 0;
        /// <summary>
        /// ChatBubbleAvatar is stored under [Chat], but this colour is stored under [ChatColour]
        /// with the channel colours.
        /// </summary>
        public static Color ChatBubbleColour = Color.White;
        /// <summary>
        /// Each channel has a fore colour and a back colour, saved as separate [ChatColour] keys
        /// named exactly like the fields.
        /// </summary>
        public static Color MainForeColor = Color.White, MainBackColor = Color.Black;
        public static Color HintForeColor = Color.White, HintBackColor = Color.DarkOrange;
        public static Color GroupForeColor = Color.White, GroupBackColor = Color.Plum;
        public static Color WhisperOutForeColor = Color.CornflowerBlue, WhisperOutBackColor = Color.White;
        public static Color WhisperInForeColor = Color.CornflowerBlue, WhisperInBackColor = Color.White;
        public static Color GuildForeColor = Color.White, GuildBackColor = Color.LimeGreen;
        public static Color RelationshipForeColor = Color.Blue, RelationshipBackColor = Color.HotPink;
        public static Color MentorForeColor = Color.White, MentorBackColor = Color.Purple;

        //TextToSpeech; TTSLanguage is also the translation target
        public static string TTSLanguage = "en-US";
        /// <summary>
        /// Read and saved as a plain int; nothing in this class limits it to a range.
        /// </summary>
        public static int TTSVolume = 100;
        /// <summary>
        /// Saved as Quests and QuestStopOnClose under [TextToSpeech].
        /// </summary>
        public static bool QuestTextToSpeech = false, QuestStopSpeechOnClose = false;
        /// <summary>
        /// Stored in the file as the member's name text, not its number.
        /// </summary>
        public static QuestSpeechContentMode QuestSpeechContent = QuestSpeechContentMode.All;

        //Translation
        public static string TranslationUrl = "https://translate.googleapis.com/";
        /// <summary>
        /// Each translation switch is its own [Translation] key, named without the Translate
        /// prefix.
        /// </summary>
        public static bool TranslateMapNames = false, TranslateOtherDialogs = false, TranslateAchievements = false, TranslateCodex = false;
        public static bool TranslateLotto = false, TranslateWardrobe = false, TranslateQuests = false;

        //Paragon, one entry per ParagonStat
        public static ushort[] ParagonCost = ParagonHelper.CreateUShortDefaults(1);
        /// <summary>
        /// The Cost, Max and Value entries at one index describe the same stat. Load and Save put
        /// each into its own section, all three under the same key.
        /// </summary>
        public static ushort[] ParagonMax = ParagonHelper.CreateUShortDefaults(100);
        public static float[] ParagonValue = ParagonHelper.CreateFloatDefaults(1F);

        //AbilityPoints: cost = <Stat>Cost + (current / <Stat>Increment) * <Stat>Increase
        private static readonly string[] AbilityStats =
        {
            "Health", "Mana", "AC", "MAC", "DC", "MC", "SC", "CritRate", "CritDamage", "ASpeed", "Accuracy", "Agility", "Luck",
            "BagWeight", "ArmourWeight", "HandWeight", "MR", "PR", "HealthRecovery", "ManaRecovery", "PoisonRecovery",
            "Holy", "Frost", "Poison", "Ice", "Fire", "Force", "MinAC", "MinMAC", "MinDC", "MinMC", "MinSC"
        };
        /// <summary>
        /// These suffixes are joined to each AbilityStats name to form a field name, for example
        /// Health + Increment = HealthIncrement.
        /// </summary>
        private static readonly string[] AbilityParts = { "Cost", "Increment", "Increase" };

        /// <summary>
        /// Each field name must stay a stat name plus Cost, Increment or Increase, and the field
        /// must stay public, static and int, because AbilityFields looks it up by name and Load
        /// casts it to int. With these defaults, the formula above gives a stat at 20 a cost of 1 +
        /// (20 / 10) × 1 = 3 points.
        /// </summary>
        public static int HealthCost = 1, HealthIncrement = 10, HealthIncrease = 1;
        public static int ManaCost = 1, ManaIncrement = 10, ManaIncrease = 1;
        public static int ACCost = 1, ACIncrement = 10, ACIncrease = 1;
        public static int MACCost = 1, MACIncrement = 10, MACIncrease = 1;
        public static int DCCost = 1, DCIncrement = 10, DCIncrease = 1;
        public static int MCCost = 1, MCIncrement = 10, MCIncrease = 1;
        public static int SCCost = 1, SCIncrement = 10, SCIncrease = 1;
        public static int CritRateCost = 1, CritRateIncrement = 10, CritRateIncrease = 1;
        public static int CritDamageCost = 1, CritDamageIncrement = 10, CritDamageIncrease = 1;
        public static int ASpeedCost = 1, ASpeedIncrement = 10, ASpeedIncrease = 1;
        public static int AccuracyCost = 1, AccuracyIncrement = 10, AccuracyIncrease = 1;
        public static int AgilityCost = 1, AgilityIncrement = 10, AgilityIncrease = 1;
        public static int LuckCost = 1, LuckIncrement = 10, LuckIncrease = 1;
        public static int BagWeightCost = 1, BagWeightIncrement = 10, BagWeightIncrease = 1;
        public static int ArmourWeightCost = 1, ArmourWeightIncrement = 10, ArmourWeightIncrease = 1;
        public static int HandWeightCost = 1, HandWeightIncrement = 10, HandWeightIncrease = 1;
        public static int MRCost = 1, MRIncrement = 10, MRIncrease = 1;
        public static int PRCost = 1, PRIncrement = 10, PRIncrease = 1;
        public static int HealthRecoveryCost = 1, HealthRecoveryIncrement = 10, HealthRecoveryIncrease = 1;
        public static int ManaRecoveryCost = 1, ManaRecoveryIncrement = 10, ManaRecoveryIncrease = 1;
        public static int PoisonRecoveryCost = 1, PoisonRecoveryIncrement = 10, PoisonRecoveryIncrease = 1;
        public static int HolyCost = 1, HolyIncrement = 10, HolyIncrease = 1;
        public static int FrostCost = 1, FrostIncrement = 10, FrostIncrease = 1;
        public static int PoisonCost = 1, PoisonIncrement = 10, PoisonIncrease = 1;
        public static int IceCost = 1, IceIncrement = 10, IceIncrease = 1;
        public static int FireCost = 1, FireIncrement = 10, FireIncrease = 1;
        public static int ForceCost = 1, ForceIncrement = 10, ForceIncrease = 1;
        public static int MinACCost = 1, MinACIncrement = 10, MinACIncrease = 1;
        public static int MinMACCost = 1, MinMACIncrement = 10, MinMACIncrease = 1;
        public static int MinDCCost = 1, MinDCIncrement = 10, MinDCIncrease = 1;
        public static int MinMCCost = 1, MinMCIncrement = 10, MinMCIncrease = 1;
        public static int MinSCCost = 1, MinSCIncrement = 10, MinSCIncrease = 1;

        /// <summary>
        /// Overwrites each field with what the reader returns for its key, passing the field's
        /// current value as the fallback. Call it before anything reads the settings.
        /// </summary>
        public static void Load()
        {
            // A new reader is made on each call, so Load and Save share nothing but the path.
            InIReader Reader = new InIReader(ConfigPath);

            ScreenWidth = Reader.ReadInt32("Graphics", "ScreenWidth", ScreenWidth);
            ScreenHeight = Reader.ReadInt32("Graphics", "ScreenHeight", ScreenHeight);
            FontName = Reader.ReadString("Graphics", "FontName", FontName);
            FontName1 = Reader.ReadString("Graphics", "FontName1", FontName1);
            FontSize = Reader.ReadSingle("Graphics", "FontSize", FontSize);

            IPAddress = Reader.ReadString("Network", "IPAddress", IPAddress);
            Port = Reader.ReadInt32("Network", "Port", Port);

            Volume = Reader.ReadByte("Sound", "Volume", Volume);
            SoundOverLap = Reader.ReadInt32("Sound", "SoundOverLap", SoundOverLap);
            SoundCleanMinutes = Reader.ReadInt32("Sound", "CleanMinutes", SoundCleanMinutes);

            ShowWardrobe = Reader.ReadBoolean("Game", "ShowWardrobe", ShowWardrobe);
            BingoDabberStyle = Reader.ReadInt32("Game", "BingoDabberStyle", BingoDabberStyle);
            CharDialogLocation = Reader.ReadPoint("Game", "CharDialogLocation", CharDialogLocation);
            LfmApplicantDialogLocation = Reader.ReadPoint("Game", "LfmApplicantDialogLocation", LfmApplicantDialogLocation);
            LootRollDialogLocation = Reader.ReadPoint("Game", "LootRollDialogLocation", LootRollDialogLocation);

            HideGroupSummaryDialog = Reader.ReadBoolean("Group", "HideSummary", HideGroupSummaryDialog);
            ShowGroupSummaryLevel = Reader.ReadBoolean("Group", "ShowLevel", ShowGroupSummaryLevel);
            ShowGroupSummaryClass = Reader.ReadBoolean("Group", "ShowClass", ShowGroupSummaryClass);
            ShowGroupSummaryLocation = Reader.ReadBoolean("Group", "ShowLocation", ShowGroupSummaryLocation);
            ShowGroupSummaryHP = Reader.ReadBoolean("Group", "ShowHP", ShowGroupSummaryHP);
            ShowGroupSummaryMP = Reader.ReadBoolean("Group", "ShowMP", ShowGroupSummaryMP);
            // Clearing first makes a second Load replace the hidden names rather than merge new
            // ones into them.
            HiddenGroupSummaryPlayers.Clear();
            // RemoveEmptyEntries means an empty value, or doubled commas such as "a,,b", adds no
            // blank name.
            HiddenGroupSummaryPlayers.UnionWith(Reader.ReadString("Group", "HiddenPlayers", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

            ChatBubbleAvatar = Reader.ReadInt32("Chat", "ChatBubbleAvatar", ChatBubbleAvatar);
            ChatBubbleColour = Reader.ReadColor("ChatColour", "ChatBubbleColour", ChatBubbleColour);
            MainForeColor = Reader.ReadColor("ChatColour", "MainForeColor", MainForeColor);
            MainBackColor = Reader.ReadColor("ChatColour", "MainBackColor", MainBackColor);
            HintForeColor = Reader.ReadColor("ChatColour", "HintForeColor", HintForeColor);
            HintBackColor = Reader.ReadColor("ChatColour", "HintBackColor", HintBackColor);
            GroupForeColor = Reader.ReadColor("ChatColour", "GroupForeColor", GroupForeColor);
            GroupBackColor = Reader.ReadColor("ChatColour", "GroupBackColor", GroupBackColor);
            WhisperOutForeColor = Reader.ReadColor("ChatColour", "WhisperOutForeColor", WhisperOutForeColor);
            WhisperOutBackColor = Reader.ReadColor("ChatColour", "WhisperOutBackColor", WhisperOutBackColor);
            WhisperInForeColor = Reader.ReadColor("ChatColour", "WhisperInForeColor", WhisperInForeColor);
            WhisperInBackColor = Reader.ReadColor("ChatColour", "WhisperInBackColor", WhisperInBackColor);
            GuildForeColor = Reader.ReadColor("ChatColour", "GuildForeColor", GuildForeColor);
            GuildBackColor = Reader.ReadColor("ChatColour", "GuildBackColor", GuildBackColor);
            RelationshipForeColor = Reader.ReadColor("ChatColour", "RelationshipForeColor", RelationshipForeColor);
            RelationshipBackColor = Reader.ReadColor("ChatColour", "RelationshipBackColor", RelationshipBackColor);
            MentorForeColor = Reader.ReadColor("ChatColour", "MentorForeColor", MentorForeColor);
            MentorBackColor = Reader.ReadColor("ChatColour", "MentorBackColor", MentorBackColor);

            TTSLanguage = Reader.ReadString("TextToSpeech", "Language", TTSLanguage);
            TTSVolume = Reader.ReadInt32("TextToSpeech", "Volume", TTSVolume);
            QuestTextToSpeech = Reader.ReadBoolean("TextToSpeech", "Quests", QuestTextToSpeech);
            QuestStopSpeechOnClose = Reader.ReadBoolean("TextToSpeech", "QuestStopOnClose", QuestStopSpeechOnClose);
            // The current mode's name is passed as the fallback text, so that fallback parses back
            // to the same mode. Text that fails to parse leaves QuestSpeechContent unchanged.
            if (Enum.TryParse(Reader.ReadString("TextToSpeech", "QuestContent", QuestSpeechContent.ToString()), out QuestSpeechContentMode content))
                QuestSpeechContent = content;

            TranslationUrl = Reader.ReadString("Translation", "Url", TranslationUrl);
            TranslateMapNames = Reader.ReadBoolean("Translation", "MapNames", TranslateMapNames);
            TranslateOtherDialogs = Reader.ReadBoolean("Translation", "OtherDialogs", TranslateOtherDialogs);
            TranslateAchievements = Reader.ReadBoolean("Translation", "Achievements", TranslateAchievements);
            TranslateCodex = Reader.ReadBoolean("Translation", "Codex", TranslateCodex);
            TranslateLotto = Reader.ReadBoolean("Translation", "Lotto", TranslateLotto);
            TranslateWardrobe = Reader.ReadBoolean("Translation", "Wardrobe", TranslateWardrobe);
            TranslateQuests = Reader.ReadBoolean("Translation", "Quests", TranslateQuests);

            // Index i is cast to ParagonStat to get its key, so the arrays are laid out in
            // ParagonStat order from 0 up to StatCount - 1.
            for (int i = 0; i < ParagonHelper.StatCount; i++)
            {
                string key = ParagonHelper.GetConfigKey((ParagonStat)i);
                ParagonCost[i] = Reader.ReadUInt16("ParagonCost", key, ParagonCost[i]);
                ParagonMax[i] = Reader.ReadUInt16("ParagonMax", key, ParagonMax[i]);
                ParagonValue[i] = Reader.ReadSingle("ParagonValue", key, ParagonValue[i]);
            }

            // Reflection sets each ability field, passing the field's current boxed value, unboxed
            // to int, as the fallback for its [AbilityPoints] key.
            foreach (FieldInfo field in AbilityFields())
                field.SetValue(null, Reader.ReadInt32("AbilityPoints", field.Name, (int)field.GetValue(null)));
        }

        /// <summary>
        /// Writes every setting back in the same sections and keys Load uses. It does not read the
        /// file first, so values in memory overwrite whatever the file holds.
        /// </summary>
        public static void Save()
        {
            InIReader Reader = new InIReader(ConfigPath);

            Reader.Write("Graphics", "ScreenWidth", ScreenWidth);
            Reader.Write("Graphics", "ScreenHeight", ScreenHeight);
            Reader.Write("Graphics", "FontName", FontName);
            Reader.Write("Graphics", "FontName1", FontName1);
            Reader.Write("Graphics", "FontSize", FontSize);

            Reader.Write("Network", "IPAddress", IPAddress);
            Reader.Write("Network", "Port", Port);

            Reader.Write("Sound", "Volume", Volume);
            Reader.Write("Sound", "SoundOverLap", SoundOverLap);
            Reader.Write("Sound", "CleanMinutes", SoundCleanMinutes);

            Reader.Write("Game", "ShowWardrobe", ShowWardrobe);
            Reader.Write("Game", "BingoDabberStyle", BingoDabberStyle);
            Reader.Write("Game", "CharDialogLocation", CharDialogLocation);
            Reader.Write("Game", "LfmApplicantDialogLocation", LfmApplicantDialogLocation);
            Reader.Write("Game", "LootRollDialogLocation", LootRollDialogLocation);

            Reader.Write("Group", "HideSummary", HideGroupSummaryDialog);
            Reader.Write("Group", "ShowLevel", ShowGroupSummaryLevel);
            Reader.Write("Group", "ShowClass", ShowGroupSummaryClass);
            Reader.Write("Group", "ShowLocation", ShowGroupSummaryLocation);
            Reader.Write("Group", "ShowHP", ShowGroupSummaryHP);
            Reader.Write("Group", "ShowMP", ShowGroupSummaryMP);
            // Comma-joined to match the split in Load; an empty set writes an empty value.
            Reader.Write("Group", "HiddenPlayers", string.Join(",", HiddenGroupSummaryPlayers));

            Reader.Write("Chat", "ChatBubbleAvatar", ChatBubbleAvatar);
            Reader.Write("ChatColour", "ChatBubbleColour", ChatBubbleColour);
            Reader.Write("ChatColour", "MainForeColor", MainForeColor);
            Reader.Write("ChatColour", "MainBackColor", MainBackColor);
            Reader.Write("ChatColour", "HintForeColor", HintForeColor);
            Reader.Write("ChatColour", "HintBackColor", HintBackColor);
            Reader.Write("ChatColour", "GroupForeColor", GroupForeColor);
            Reader.Write("ChatColour", "GroupBackColor", GroupBackColor);
            Reader.Write("ChatColour", "WhisperOutForeColor", WhisperOutForeColor);
            Reader.Write("ChatColour", "WhisperOutBackColor", WhisperOutBackColor);
            Reader.Write("ChatColour", "WhisperInForeColor", WhisperInForeColor);
            Reader.Write("ChatColour", "WhisperInBackColor", WhisperInBackColor);
            Reader.Write("ChatColour", "GuildForeColor", GuildForeColor);
            Reader.Write("ChatColour", "GuildBackColor", GuildBackColor);
            Reader.Write("ChatColour", "RelationshipForeColor", RelationshipForeColor);
            Reader.Write("ChatColour", "RelationshipBackColor", RelationshipBackColor);
            Reader.Write("ChatColour", "MentorForeColor", MentorForeColor);
            Reader.Write("ChatColour", "MentorBackColor", MentorBackColor);

            Reader.Write("TextToSpeech", "Language", TTSLanguage);
            Reader.Write("TextToSpeech", "Volume", TTSVolume);
            Reader.Write("TextToSpeech", "Quests", QuestTextToSpeech);
            Reader.Write("TextToSpeech", "QuestStopOnClose", QuestStopSpeechOnClose);
            // Written as the enum's name so that Load's Enum.TryParse can read it back.
            Reader.Write("TextToSpeech", "QuestContent", QuestSpeechContent.ToString());

            Reader.Write("Translation", "Url", TranslationUrl);
            Reader.Write("Translation", "MapNames", TranslateMapNames);
            Reader.Write("Translation", "OtherDialogs", TranslateOtherDialogs);
            Reader.Write("Translation", "Achievements", TranslateAchievements);
            Reader.Write("Translation", "Codex", TranslateCodex);
            Reader.Write("Translation", "Lotto", TranslateLotto);
            Reader.Write("Translation", "Wardrobe", TranslateWardrobe);
            Reader.Write("Translation", "Quests", TranslateQuests);

            // Uses the same loop and keys as Load, so each of the three sections gets one entry
            // per stat index.
            for (int i = 0; i < ParagonHelper.StatCount; i++)
            {
                string key = ParagonHelper.GetConfigKey((ParagonStat)i);
                Reader.Write("ParagonCost", key, ParagonCost[i]);
                Reader.Write("ParagonMax", key, ParagonMax[i]);
                Reader.Write("ParagonValue", key, ParagonValue[i]);
            }

            // Uses the same reflected fields as Load, each keyed by its field name under
            // [AbilityPoints].
            foreach (FieldInfo field in AbilityFields())
                Reader.Write("AbilityPoints", field.Name, (int)field.GetValue(null));
        }

        /// <summary>
        /// The 96 ability-point fields, found by name (HealthCost, HealthIncrement, HealthIncrease, ...).
        /// </summary>
        private static IEnumerable<FieldInfo> AbilityFields()
        {
            // Yields in stat-major order: HealthCost, HealthIncrement, HealthIncrease, then
            // ManaCost and so on. GetField returns null for a name with no public static field,
            // and Load and Save both use the result directly, so every stat and part pair must
            // name a real field.
            foreach (string stat in AbilityStats)
                foreach (string part in AbilityParts)
                    yield return typeof(Settings).GetField(stat + part);
        }
    }
}
