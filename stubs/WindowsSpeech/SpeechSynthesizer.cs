// Plain stand-in for the Windows speech engine that the client's TextToSpeechManager finds by reflection
// (assembly "Windows", type Windows.Media.SpeechSynthesis.SpeechSynthesizer). It has only the members the
// manager calls, in the shape of the SAPI voice it drives late-bound, and speaks nothing: each line it is
// asked to say is printed on stdout with the volume and the voice, and each cut-off as a stop line.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Windows.Media.SpeechSynthesis
{
    public class SpeechSynthesizer
    {
        private bool _speaking;

        public int Volume { get; set; } = 100;
        public VoiceToken Voice { get; set; }

        public VoiceTokens GetVoices(string requiredAttributes, string optionalAttributes)
        {
            return new VoiceTokens();
        }

        /// <summary>
        /// flags 1 asks not to wait for the speech to end; nothing here waits either way.
        /// </summary>
        public void Speak(string text, int flags)
        {
            _speaking = true;
            Console.WriteLine($"[speech] say \"{text}\" volume {Volume} voice \"{Voice?.GetDescription() ?? "default"}\"");
        }

        /// <summary>
        /// Skipping any number of sentences ends what is being spoken.
        /// </summary>
        public void Skip(string type, int count)
        {
            if (!_speaking) return;
            _speaking = false;
            Console.WriteLine("[speech] stop");
        }
    }

    /// <summary>
    /// One voice for each specific culture this machine knows.
    /// </summary>
    public class VoiceTokens
    {
        private readonly List<VoiceToken> _voices = new List<VoiceToken>();

        public VoiceTokens()
        {
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
                _voices.Add(new VoiceToken(culture));
        }

        public int Count => _voices.Count;
        public VoiceToken this[int index] => _voices[index];
    }

    public class VoiceToken
    {
        private readonly CultureInfo _culture;

        public VoiceToken(CultureInfo culture)
        {
            _culture = culture;
        }

        public string Id => "STANDIN_" + _culture.Name;

        public string GetDescription()
        {
            return "Stand-in " + _culture.EnglishName;
        }

        public string GetAttribute(string name)
        {
            switch (name)
            {
                case "Name": return GetDescription();
                case "Language": return _culture.Name;
                default: return string.Empty;
            }
        }
    }
}
