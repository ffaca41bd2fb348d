namespace Client.MirSounds
{
    public static class TextToSpeechVoiceHelper
    {
        /// <summary>
        /// Picks a voice of the speech language, then the named voice (an NPC's) where one is given.
        /// </summary>
        public static void ApplyVoice(string voiceName)
        {
            TextToSpeechManager.SetLanguage(Settings.TTSLanguage);
            TextToSpeechManager.SetVoice(voiceName);
        }
    }
}
