/*
 * Turns a quest's info into one spoken string and passes it to the text-to-speech manager.
 * TrySpeak checks the settings and calls BuildSpeechText, which gathers lines according to the
 * QuestSpeechContent mode, strips colour markup and joins them. TrySpeak may then translate the
 * text before storing it in LastSpokenText and speaking it with the NPC dialog's current voice.
 * Repeat replays that stored text without rebuilding or translating it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Client.MirScenes;

namespace Client.MirSounds
{
    /// <summary>
    /// Provides quest-specific speech helpers around the shared TTS manager.
    /// </summary>
    public static class QuestSpeechHelper
    {
        /// <summary>
        /// A {text/colour} markup: no brace inside, so a {...} without '/' is left alone and two
        /// markups on one line match separately.
        /// </summary>
        private static readonly Regex ColourMarkup = new Regex("{([^{}/]*/[^{}]*)}", RegexOptions.Compiled);

        public static string LastSpokenText { get; private set; } = string.Empty;

        public static bool CanUseSpeech => Settings.QuestTextToSpeech && TextToSpeechManager.IsAvailable;

        public static void TrySpeak(ClientQuestProgress quest, uint currentNpcId, bool includeProgress)
        {
            // A null quest or null quest info stops here, because BuildSpeechText and its helpers
            // read QuestInfo without checking it.
            if (!CanUseSpeech || quest?.QuestInfo == null)
                return;

            var text = BuildSpeechText(quest, currentNpcId, includeProgress);
            if (string.IsNullOrWhiteSpace(text))
                return;

            // Translate if enabled and target is not English
            if (Settings.TranslateQuests && 
                !Settings.TTSLanguage.StartsWith("en-", StringComparison.OrdinalIgnoreCase))
            {
                // Runs only when the TTS language does not start with "en-"; Translate hands back
                // the input unchanged when translation fails.
                text = Client.MirUtils.TranslationManager.Translate(text, Settings.TTSLanguage);
            }

            // Stored after translation, so Repeat speaks the translated text without calling the
            // translator again.
            LastSpokenText = text;

            TextToSpeechVoiceHelper.ApplyVoice(Client.MirScenes.Dialogs.NPCDialog.CurrentTtsVoice);
            TextToSpeechManager.Speak(text, TextToSpeechManager.SpeechSource.Quest);
        }

        public static void Repeat()
        {
            // Unlike CanRepeat, this checks only the setting and not whether the speech manager is
            // available.
            if (!Settings.QuestTextToSpeech || string.IsNullOrWhiteSpace(LastSpokenText))
                return;

            TextToSpeechVoiceHelper.ApplyVoice(Client.MirScenes.Dialogs.NPCDialog.CurrentTtsVoice);
            TextToSpeechManager.Speak(LastSpokenText, TextToSpeechManager.SpeechSource.Quest);
        }

        public static bool CanRepeat => CanUseSpeech && !string.IsNullOrWhiteSpace(LastSpokenText);

        public static string BuildSpeechText(ClientQuestProgress quest, uint currentNpcId, bool includeProgress)
        {
            var lines = new List<string>();
            // True only when the quest is taken, finishes at a different NPC from the giver, has
            // completion text, and the current NPC is the finish NPC. In that case completion text
            // replaces the normal description.
            var showCompletion = quest.Taken &&
                                 !quest.QuestInfo.SameFinishNPC &&
                                 quest.QuestInfo.CompletionDescription.Count > 0 &&
                                 currentNpcId == quest.QuestInfo.FinishNPCIndex;

            var questName = quest.QuestInfo.Name ?? string.Empty;

            switch (Settings.QuestSpeechContent)
            {
                case QuestSpeechContentMode.DescriptionOnly:
                    if (!string.IsNullOrWhiteSpace(questName))
                        lines.Add(questName);
                    AddDescriptionLines(lines, quest, showCompletion);
                    break;

                case QuestSpeechContentMode.TasksOnly:
                    AddTaskLines(lines, quest, showCompletion, includeProgress);
                    break;

                case QuestSpeechContentMode.All:
                default:
                    if (!string.IsNullOrWhiteSpace(questName))
                        lines.Add(questName);
                    AddDescriptionLines(lines, quest, showCompletion);
                    AddAcquiredLines(lines, quest);
                    // When showCompletion is true, AddDescriptionLines has already added the
                    // completion lines, and AddTaskLines would add them a second time.
                    if (!showCompletion)
                        AddTaskLines(lines, quest, showCompletion, includeProgress);
                    break;
            }

            return CombineLines(lines);
        }

        private static void AddDescriptionLines(List<string> lines, ClientQuestProgress quest, bool showCompletion)
        {
            var source = showCompletion ? quest.QuestInfo.CompletionDescription : quest.QuestInfo.Description;
            foreach (var line in source)
                AddLine(lines, line);
        }

        private static void AddTaskLines(List<string> lines, ClientQuestProgress quest, bool showCompletion, bool includeProgress)
        {
            // In TasksOnly mode, this makes completion text stand in for the task, return and
            // progress lines.
            if (showCompletion)
            {
                foreach (var line in quest.QuestInfo.CompletionDescription)
                    AddLine(lines, line);
                return;
            }

            foreach (var line in quest.QuestInfo.TaskDescription)
                AddLine(lines, line);
            foreach (var line in quest.QuestInfo.ReturnDescription)
                AddLine(lines, line);

            // Live progress lines are spoken only when the caller asks for them and the quest has
            // been taken.
            if (includeProgress && quest.Taken && quest.TaskList.Count > 0)
            {
                foreach (var line in quest.TaskList)
                    AddLine(lines, line);
            }
        }

        private static void AddAcquiredLines(List<string> lines, ClientQuestProgress quest)
        {
            var giver = quest.QuestInfo.GiverNPCName ?? string.Empty;
            var finish = quest.QuestInfo.FinishNPCName ?? string.Empty;

            if (string.IsNullOrWhiteSpace(giver) && string.IsNullOrWhiteSpace(finish))
                return;

            if (!string.IsNullOrWhiteSpace(giver))
            {
                var giverMap = string.IsNullOrWhiteSpace(quest.QuestInfo.GiverMapName) ? string.Empty : quest.QuestInfo.GiverMapName;
                var giverPos = $"({quest.QuestInfo.GiverLocation.X}, {quest.QuestInfo.GiverLocation.Y})";
                // For a giver "Guard" on map "Town" at (100, 200), this gives "Guard - Town (100,
                // 200)"; with no map name it gives "Guard (100, 200)".
                var acquired = string.IsNullOrEmpty(giverMap)
                    ? $"{giver} {giverPos}"
                    : $"{giver} - {giverMap} {giverPos}";
                AddLine(lines, acquired);
            }

            if (!string.IsNullOrWhiteSpace(finish))
            {
                var finishMap = string.IsNullOrWhiteSpace(quest.QuestInfo.FinishMapName) ? string.Empty : quest.QuestInfo.FinishMapName;
                var finishPos = $"({quest.QuestInfo.FinishLocation.X}, {quest.QuestInfo.FinishLocation.Y})";
                var returnLine = string.IsNullOrEmpty(finishMap)
                    ? $"Return to {finish} {finishPos}"
                    : $"Return to {finish} - {finishMap} {finishPos}";
                AddLine(lines, returnLine);
            }
        }

        private static void AddLine(List<string> lines, string line)
        {
            if (string.IsNullOrWhiteSpace(line))
                return;

            lines.Add(StripMarkup(line));
        }

        private static string StripMarkup(string line)
        {
            if (string.IsNullOrEmpty(line))
                return line;

            // Each {text/colour} is replaced by the part before its first slash, so "Kill
            // {Hens/Red} now" becomes "Kill Hens now". The result is then trimmed.
            return ColourMarkup.Replace(line, m => m.Groups[1].Value.Split('/')[0]).Trim();
        }

        private static string CombineLines(List<string> lines)
        {
            if (lines.Count == 0)
                return string.Empty;

            var builder = new StringBuilder();
            foreach (var part in lines)
            {
                if (string.IsNullOrWhiteSpace(part))
                    continue;

                // Parts are joined with ". ", so "Quest" and "Go north" become "Quest. Go north".
                // A part that already ends in a full stop gets a second one.
                if (builder.Length > 0)
                    builder.Append(". ");

                builder.Append(part.Trim());
            }

            var result = builder.ToString();
            // Text is cut at 2000 characters and then "..." is appended, so the result can be up
            // to 2003 characters long.
            if (result.Length > 2000)
                result = result.Substring(0, 2000) + "...";

            return result;
        }
    }
}
