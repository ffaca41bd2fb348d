/*
 * Speaks text through whichever system speech engine can be created by reflection: first a WinRT
 * SpeechSynthesizer type, and failing that a COM SAPI SpVoice. EnsureInitialized runs once, under
 * a double-checked lock, the first time IsAvailable is read. After that each public method checks
 * IsAvailable and drives the single _synthesizer object late-bound, using IsSapi to pick the SAPI
 * code path. Speak records the source and the text, so that Repeat can replay the text and
 * StopIfAllowed can decide whether a quest line may be cut off. Exceptions are swallowed
 * throughout, so a failed call leaves the engine's state as it was and raises nothing.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

namespace Client.MirSounds
{
    public static class TextToSpeechManager
    {
        public enum SpeechSource
        {
            None = 0,
            Npc = 1,
            Quest = 2
        }

        /// <summary>
        /// Written by Speak and reset to None by Stop. StopIfAllowed reads it, and Repeat passes it
        /// back into Speak.
        /// </summary>
        public static SpeechSource LastSource { get; private set; } = SpeechSource.None;
        /// <summary>
        /// Only updated on the paths that call a Speak member. The SynthesizeTextToStreamAsync
        /// branch leaves it holding the previous text.
        /// </summary>
        private static string _lastSpokenText = string.Empty;
        /// <summary>
        /// Set in a finally block, so initialization is attempted only once even when every engine
        /// fails.
        /// </summary>
        private static bool _initialized = false;
        private static bool _available = false;
        /// <summary>
        /// Holds either the WinRT synthesizer or the COM SpVoice. It is typed object because both
        /// engines are reached only through reflection.
        /// </summary>
        private static object _synthesizer = null;
        /// <summary>
        /// Guards initialization only. Later calls on _synthesizer are not locked.
        /// </summary>
        private static readonly object _lock = new object();
       
        public static bool IsAvailable
        {
            get
            {
                // Reading this property is what triggers engine creation, so every public entry
                // point that checks it also initializes lazily.
                EnsureInitialized();
                return _available;
            }
        }

        private static void EnsureInitialized()
        {
            // Fast path that skips the lock once initialization has finished.
            if (_initialized) return;
            
            lock (_lock)
            {
                // Second check inside the lock, so two threads that both passed the first check do
                // not each create a synthesizer.
                if (_initialized) return;
                
                try
                {
                    try
                    {
                        // First try WinRT TTS (Windows 10/11)
                        Type synthesizerType = Type.GetType("Windows.Media.SpeechSynthesis.SpeechSynthesizer, Windows, ContentType=WindowsRuntime");
                        
                        // Type.GetType returns null instead of throwing when the
                        // assembly-qualified name cannot be resolved. In that case the "Windows"
                        // assembly is loaded directly; a load failure throws into the catch below,
                        // which falls back to SAPI.
                        if (synthesizerType == null)
                        {
                            var windowsAssembly = System.Reflection.Assembly.Load("Windows");
                            synthesizerType = windowsAssembly?.GetType("Windows.Media.SpeechSynthesis.SpeechSynthesizer");
                        }

                        if (synthesizerType != null)
                        {
                            // If creating the instance throws, the inner catch still tries SAPI.
                            // _available only becomes true here once an object actually exists.
                            _synthesizer = Activator.CreateInstance(synthesizerType);
                            _available = true;
                        }
                        else
                        {
                            // If WinRT TTS is not available, try SAPI as fallback for Windows 7/8
                            _available = TryInitializeSAPI();
                        }
                    }
                    catch (Exception)
                    {
                        // If WinRT TTS fails, try SAPI as fallback
                        _available = TryInitializeSAPI();
                    }
                }
                catch (Exception)
                {
                    // Clears both fields if anything escapes the inner attempts, so public methods
                    // see the engine as unavailable.
                    _available = false;
                    _synthesizer = null;
                }
                finally
                {
                    _initialized = true;
                }
            }
        }

        /// <summary>
        /// Returns true only when a SpVoice instance was created and stored in _synthesizer. An
        /// unregistered ProgID makes GetTypeFromProgID return null, and any exception yields false.
        /// </summary>
        private static bool TryInitializeSAPI()
        {
            try
            {
                // Try to create SAPI SpVoice object using COM
                // Use Type.GetTypeFromProgID for COM objects
                Type sapiType = Type.GetTypeFromProgID("SAPI.SpVoice");
                
                if (sapiType != null)
                {
                    _synthesizer = Activator.CreateInstance(sapiType);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// SAPI's SpVoice is driven late-bound, by member name: a COM object (System.__ComObject) or
        /// any other engine without the WinRT synthesizer's SynthesizeTextToStreamAsync.
        /// </summary>
        private static bool IsSapi(Type synthesizerType)
        {
            // GetMethod finds only public methods by that exact name, so any engine type lacking
            // one takes the SAPI branches in the callers.
            return synthesizerType.GetMethod("SynthesizeTextToStreamAsync") == null;
        }

        /// <summary>
        /// Does nothing for a blank name or a non-SAPI engine. It walks the SAPI voice list in
        /// index order and assigns the first voice that matches by description, then by Id, then by
        /// name fragments, and stops there.
        /// </summary>
        public static void SetVoice(string voiceName)
        {
            if (!IsAvailable || string.IsNullOrWhiteSpace(voiceName))
                return;

            try
            {
                if (_synthesizer == null)
                    return;

                Type synthesizerType = _synthesizer.GetType();
                
                // Check for SAPI first (more common on Windows 7/8)
                // IsSapi is the only thing that separates the SAPI engine from the WinRT one here.
                if (IsSapi(synthesizerType))
                {
                    try
                    {
                        // SAPI uses Voices collection
                        object voices = null;
                        try
                        {
                            // SpVoice.GetVoices takes required and optional attribute filters; two
                            // empty strings apply no filter, so every installed voice is returned.
                            voices = synthesizerType.InvokeMember("GetVoices", 
                                System.Reflection.BindingFlags.InvokeMethod,
                                null, _synthesizer, new object[] { "", "" });
                        }
                        catch (Exception)
                        {
                            // Rethrows to the outer catch, which abandons SetVoice without
                            // changing the voice.
                            throw;
                        }
                        
                        if (voices != null)
                        {
                            Type voicesType = voices.GetType();
                            
                            // Try to get Count property
                            int voiceCount = 0;
                            try
                            {
                                // Count is read as a dispatch property first, with a reflected
                                // property as the fallback. If both fail, voiceCount stays 0 and
                                // the loop below does not run.
                                var countResult = voicesType.InvokeMember("Count",
                                    System.Reflection.BindingFlags.GetProperty,
                                    null, voices, null);
                                if (countResult != null)
                                    voiceCount = Convert.ToInt32(countResult);
                            }
                            catch (Exception)
                            {
                                // Try as field
                                try
                                {
                                    var countProp = voicesType.GetProperty("Count");
                                    if (countProp != null)
                                    {
                                        var countValue = countProp.GetValue(voices);
                                        if (countValue != null)
                                            voiceCount = Convert.ToInt32(countValue);
                                    }
                                }
                                catch { }
                            }
                            
                            for (int i = 0; i < voiceCount; i++)
                            {
                                // Each voice is wrapped in its own try, so one unreadable voice
                                // only skips that voice.
                                try
                                {
                                    object voice = null;
                                    try
                                    {
                                        // Three ways of reading the indexed Item are tried in
                                        // turn: method or property, then property only, then a
                                        // reflected int indexer. The first one that succeeds
                                        // supplies the voice.
                                        voice = voicesType.InvokeMember("Item",
                                            System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.GetProperty,
                                            null, voices, new object[] { i });
                                    }
                                    catch (Exception)
                                    {
                                        try
                                        {
                                            voice = voicesType.InvokeMember("Item",
                                                System.Reflection.BindingFlags.GetProperty,
                                                null, voices, new object[] { i });
                                        }
                                        catch (Exception)
                                        {
                                            // Try as property with parameters
                                            try
                                            {
                                                var itemProp = voicesType.GetProperty("Item", new Type[] { typeof(int) });
                                                if (itemProp != null)
                                                    voice = itemProp.GetValue(voices, new object[] { i });
                                            }
                                            catch { }
                                        }
                                    }
                                    
                                    if (voice != null)
                                    {
                                        Type voiceType = voice.GetType();
                                        
                                        // SAPI voice properties: Id (e.g., "TTS_MS_ZH-CN_HUIHUI_11.0")
                                        string voiceId = "";
                                        try
                                        {
                                            voiceId = voiceType.InvokeMember("Id",
                                                System.Reflection.BindingFlags.GetProperty,
                                                null, voice, null)?.ToString() ?? "";
                                        }
                                        catch { }
                                        
                                        // SAPI: Get name from GetDescription() method
                                        string voiceDesc = "";
                                        try
                                        {
                                            // The description is the human-readable voice name.
                                            // GetAttribute("Name") is only consulted when this
                                            // yields nothing.
                                            var getDescResult = voiceType.InvokeMember("GetDescription",
                                                System.Reflection.BindingFlags.InvokeMethod,
                                                null, voice, null);
                                            if (getDescResult != null)
                                                voiceDesc = getDescResult.ToString();
                                        }
                                        catch { }
                                        
                                        // If GetDescription() failed, try GetAttribute("Name")
                                        if (string.IsNullOrEmpty(voiceDesc))
                                        {
                                            try
                                            {
                                                var getAttrResult = voiceType.InvokeMember("GetAttribute",
                                                    System.Reflection.BindingFlags.InvokeMethod,
                                                    null, voice, new object[] { "Name" });
                                                if (getAttrResult != null)
                                                    voiceDesc = getAttrResult.ToString();
                                            }
                                            catch { }
                                        }
                                        
                                        // Check if this voice matches (prioritize name/description match)
                                        bool matches = false;
                                        
                                        // First priority: exact or partial match with voice name/description
                                        if (!string.IsNullOrEmpty(voiceDesc))
                                        {
                                            // The equality and prefix tests are both covered by
                                            // the IndexOf test, so any description containing
                                            // voiceName counts. For example, "Huihui" matches a
                                            // description "Microsoft Huihui Desktop".
                                            if (voiceDesc.Equals(voiceName, StringComparison.OrdinalIgnoreCase))
                                            {
                                                matches = true;
                                            }
                                            else if (voiceDesc.StartsWith(voiceName, StringComparison.OrdinalIgnoreCase))
                                            {
                                                matches = true;
                                            }
                                            else if (voiceDesc.IndexOf(voiceName, StringComparison.OrdinalIgnoreCase) >= 0)
                                            {
                                                matches = true;
                                            }
                                        }
                                        
                                        // Second priority: match with voice ID (e.g., "TTS_MS_ZH-CN_HUIHUI_11.0" contains "HUIHUI")
                                        if (!matches)
                                        {
                                            // Check if ID exactly matches (for cases like "TTS_MS_ZH-CN_HUIHUI_11.0")
                                            if (voiceId.Equals(voiceName, StringComparison.OrdinalIgnoreCase))
                                            {
                                                matches = true;
                                            }
                                            // Check if ID contains the voice name (case-insensitive)
                                            else if (voiceId.IndexOf(voiceName, StringComparison.OrdinalIgnoreCase) >= 0)
                                            {
                                                matches = true;
                                            }
                                        }
                                        
                                        // Third priority: extract and match name from ID (e.g., "TTS_MS_ZH-CN_HUIHUI_11.0" -> "HUIHUI")
                                        if (!matches && !string.IsNullOrEmpty(voiceName))
                                        {
                                            // Split voice name into parts (e.g., "Microsoft Huihui Desktop" -> ["Huihui"])
                                            var nameParts = voiceName.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                            
                                            foreach (var namePart in nameParts)
                                            {
                                                // Skip common words
                                                if (namePart.Equals("Microsoft", StringComparison.OrdinalIgnoreCase) || 
                                                    namePart.Equals("Desktop", StringComparison.OrdinalIgnoreCase) ||
                                                    namePart.Length <= 2)
                                                    continue;
                                                
                                                // Check if ID contains this name part
                                                if (voiceId.ToUpper().Contains(namePart.ToUpper()))
                                                {
                                                    matches = true;
                                                    break;
                                                }
                                            }
                                            
                                            // Also try extracting from ID pattern (TTS_MS_ZH-CN_HUIHUI_11.0 -> HUIHUI)
                                            if (!matches && voiceId.Contains("TTS_MS_"))
                                            {
                                                try
                                                {
                                                    var tts_ms_index = voiceId.IndexOf("TTS_MS_");
                                                    if (tts_ms_index >= 0)
                                                    {
                                                        // 7 is the length of "TTS_MS_", so the remainder
                                                        // starts at the locale. Splitting it on '_' puts the
                                                        // locale in parts[0] and the voice name in parts[1].
                                                        var afterPrefix = voiceId.Substring(tts_ms_index + 7);
                                                        var parts = afterPrefix.Split('_');
                                                        if (parts.Length >= 2)
                                                        {
                                                            string extractedName = parts[1]; // e.g., "HUIHUI" from "TTS_MS_ZH-CN_HUIHUI_11.0"
                                                            foreach (var namePart in nameParts)
                                                            {
                                                                if (namePart.Length > 2 && 
                                                                    extractedName.Equals(namePart, StringComparison.OrdinalIgnoreCase))
                                                                {
                                                                    matches = true;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                catch { }
                                            }
                                        }
                                        
                                        // Assigns the COM voice token to SpVoice.Voice and
                                        // returns, so voices after the first match are never
                                        // examined.
                                        if (matches)
                                        {
                                            synthesizerType.InvokeMember("Voice",
                                                System.Reflection.BindingFlags.SetProperty,
                                                null, _synthesizer, new object[] { voice });
                                            return;
                                        }
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                    catch { }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// For SAPI, picks a voice for a culture name. For example, "zh-CN" gives twoLetterName
        /// "zh" and underscoreLang "zh_CN". An unknown or null code makes the CultureInfo
        /// constructor throw, and the catch leaves the current voice unchanged.
        /// </summary>
        public static void SetLanguage(string languageCode)
        {
            if (!IsAvailable)
                return;

            try
            {
                if (_synthesizer == null)
                    return;
                
                Type synthesizerType = _synthesizer.GetType();
                
                // SAPI doesn't support language selection directly, voices are already language-specific
                if (IsSapi(synthesizerType))
                {
                    try
                    {
                        // For SAPI, try to find a voice that matches the language
                        var voices = synthesizerType.InvokeMember("GetVoices",
                            System.Reflection.BindingFlags.InvokeMethod,
                            null, _synthesizer, new object[] { "", "" });
                        
                        if (voices != null)
                        {
                            Type voicesType = voices.GetType();
                            // Count is read late-bound. When it comes back null it is 0 and
                            // nothing is changed.
                            int voiceCount = Convert.ToInt32(voicesType.InvokeMember("Count",
                                System.Reflection.BindingFlags.GetProperty,
                                null, voices, null) ?? 0);
                            
                            var cultureInfo = new CultureInfo(languageCode);
                            var twoLetterName = cultureInfo.TwoLetterISOLanguageName;
                            string underscoreLang = languageCode.Replace("-", "_"); // TTS_MS_ZH_CN
                            
                            object matchingVoice = null;
                            
                            // A voice whose Language attribute matches is taken at once and ends
                            // the loop. Otherwise the first voice whose upper-cased Id contains
                            // the two-letter code or the underscore form is remembered, but a
                            // later attribute match still replaces it.
                            for (int i = 0; i < voiceCount; i++)
                            {
                                try
                                {
                                    var voice = voicesType.InvokeMember("Item",
                                        System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.GetProperty,
                                        null, voices, new object[] { i });
                                    if (voice != null)
                                    {
                                        Type voiceType = voice.GetType();
                                        string voiceId = voiceType.InvokeMember("Id",
                                            System.Reflection.BindingFlags.GetProperty,
                                            null, voice, null)?.ToString() ?? "";
                                        
                                        // Try to get Language attribute from SAPI voice
                                        string voiceLang = "";
                                        try
                                        {
                                            voiceLang = voiceType.InvokeMember("GetAttribute",
                                                System.Reflection.BindingFlags.InvokeMethod,
                                                null, voice, new object[] { "Language" })?.ToString() ?? "";
                                        }
                                        catch { }
                                        
                                        // Check if this voice matches the language
                                        if (!string.IsNullOrEmpty(voiceLang))
                                        {
                                            if (voiceLang.Equals(languageCode, StringComparison.OrdinalIgnoreCase) ||
                                                voiceLang.StartsWith(twoLetterName + "-", StringComparison.OrdinalIgnoreCase) ||
                                                voiceLang.StartsWith(twoLetterName + "_", StringComparison.OrdinalIgnoreCase))
                                            {
                                                matchingVoice = voice;
                                                break;
                                            }
                                        }
                                        
                                        // Fallback: check voice ID for language code
                                        if (matchingVoice == null)
                                        {
                                            var idUpper = voiceId.ToUpper();
                                            if (idUpper.Contains(twoLetterName.ToUpper()) || 
                                                idUpper.Contains(underscoreLang.ToUpper()))
                                            {
                                                matchingVoice = voice;
                                            }
                                        }
                                    }
                                }
                                catch { }
                            }
                            
                            // If no voice matched, the current voice is left as it was.
                            if (matchingVoice != null)
                            {
                                synthesizerType.InvokeMember("Voice",
                                    System.Reflection.BindingFlags.SetProperty,
                                    null, _synthesizer, new object[] { matchingVoice });
                            }
                        }
                    }
                    catch { }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns SAPI voice token Ids, not descriptions, skipping any empty Id. The list is empty
        /// for a WinRT engine or on failure, and a voice that throws is simply left out. These Ids
        /// match exactly in SetVoice's Id comparison.
        /// </summary>
        public static List<string> GetAvailableVoices()
        {
            var voices = new List<string>();
            if (!IsAvailable)
                return voices;

            try
            {
                if (_synthesizer == null)
                    return voices;
                
                Type synthesizerType = _synthesizer.GetType();
                
                // Check if it's SAPI
                if (IsSapi(synthesizerType))
                {
                    try
                    {
                        // SAPI: Get voices using GetVoices method
                        var voicesResult = synthesizerType.InvokeMember("GetVoices",
                            System.Reflection.BindingFlags.InvokeMethod,
                            null, _synthesizer, new object[] { "", "" });
                        
                        if (voicesResult != null)
                        {
                            Type voicesType = voicesResult.GetType();
                            int count = Convert.ToInt32(voicesType.InvokeMember("Count",
                                System.Reflection.BindingFlags.GetProperty,
                                null, voicesResult, null) ?? 0);
                            
                            for (int i = 0; i < count; i++)
                            {
                                try
                                {
                                    var voice = voicesType.InvokeMember("Item",
                                        System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.GetProperty,
                                        null, voicesResult, new object[] { i });
                                    if (voice != null)
                                    {
                                        string voiceId = voice.GetType().InvokeMember("Id",
                                            System.Reflection.BindingFlags.GetProperty,
                                            null, voice, null)?.ToString() ?? "";
                                        if (!string.IsNullOrEmpty(voiceId))
                                        {
                                            voices.Add(voiceId);
                                        }
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                    catch { }
                }
            }
            catch
            {
            }
            
            return voices;
        }

        public static void Speak(string text)
        {
            // Speech with no stated source is treated as NPC speech, so StopIfAllowed may always
            // stop it.
            Speak(text, SpeechSource.Npc);
        }

        public static void Speak(string text, SpeechSource source)
        {
            if (!IsAvailable || string.IsNullOrWhiteSpace(text))
                return;

            // Recorded before anything is spoken, so the source is kept even if the engine call
            // below fails.
            LastSource = source;

            try
            {
                if (_synthesizer == null)
                    return;

                Type synthesizerType = _synthesizer.GetType();
                
                // Check for SAPI first (more common on Windows 7/8)
                if (IsSapi(synthesizerType))
                {
                    // SAPI uses Speak method with text and flags (1 = async/non-blocking)
                    // Set volume before speaking
                    SetVolume();
                    
                    // Stop any current speech before starting new one
                    try
                    {
                        // Skip current speech (Percent parameter only accepts "Sentence")
                        synthesizerType.InvokeMember("Skip",
                            System.Reflection.BindingFlags.InvokeMethod,
                            null, _synthesizer, new object[] { "Sentence", int.MaxValue });
                    }
                    catch { }
                    
                    _lastSpokenText = text; // Remember for Repeat button
                    // Flag 1 returns at once without waiting for the speech to finish, which keeps
                    // the caller from blocking.
                    synthesizerType.InvokeMember("Speak",
                        System.Reflection.BindingFlags.InvokeMethod,
                        null, _synthesizer, new object[] { text, 1 });
                }
                else
                {
                    // Try to find SynthesizeTextToStreamAsync method (WinRT)
                    var synthesizeMethod = synthesizerType.GetMethod("SynthesizeTextToStreamAsync");
                    
                    if (synthesizeMethod != null)
                    {
                        synthesizeMethod.Invoke(_synthesizer, new object[] { text });
                    }
                    else
                    {
                        // Try alternative: some implementations use Speak method
                        var speakMethod = synthesizerType.GetMethod("Speak", new Type[] { typeof(string), typeof(int) });
                        if (speakMethod == null)
                        {
                            speakMethod = synthesizerType.GetMethod("Speak", new Type[] { typeof(string) });
                        }
                        
                        if (speakMethod != null)
                        {
                            _lastSpokenText = text; // Remember for Repeat button
                            // The arguments are chosen by the parameter count of whichever
                            // overload was found.
                            if (speakMethod.GetParameters().Length == 2)
                            {
                                // Use async mode (1) to ensure stop flags work properly
                                speakMethod.Invoke(_synthesizer, new object[] { text, 1 });
                            }
                            else
                            {
                                speakMethod.Invoke(_synthesizer, new object[] { text });
                            }
                        }
                    }
                }
            }
            catch
            {
                // Failed to speak, silently fail
            }
        }

        public static void Repeat()
        {
            if (!string.IsNullOrWhiteSpace(_lastSpokenText))
            {
                // Reuses the original source, so a repeated quest line still follows the quest
                // stop setting.
                Speak(_lastSpokenText, LastSource);
            }
        }

        public static void StopIfAllowed()
        {
            // If the last speech came from a quest and the setting prevents stopping, do nothing
            if (LastSource == SpeechSource.Quest && !Settings.QuestStopSpeechOnClose)
                return;

            Stop();
        }

        public static void Stop()
        {
            // Reset last source
            LastSource = SpeechSource.None;
            if (!IsAvailable)
                return;

            try
            {
                if (_synthesizer == null)
                    return;

                Type synthesizerType = _synthesizer.GetType();
                
                // An engine that exposes CancelAll is stopped through it. Otherwise SAPI is
                // skipped forward, and any other engine gets a reflected Skip(string, int) if one
                // exists.
                var stopMethod = synthesizerType.GetMethod("CancelAll");
                if (stopMethod != null)
                {
                    stopMethod.Invoke(_synthesizer, null);
                }
                else if (IsSapi(synthesizerType))
                {
                    // SAPI uses Skip method with Percent parameter (only "Sentence" is valid)
                    try
                    {
                        synthesizerType.InvokeMember("Skip",
                            System.Reflection.BindingFlags.InvokeMethod,
                            null, _synthesizer, new object[] { "Sentence", int.MaxValue });
                    }
                    catch { }
                }
                else
                {
                    // Try Skip method with string parameter (for WinRT)
                    stopMethod = synthesizerType.GetMethod("Skip", new Type[] { typeof(string), typeof(int) });
                    if (stopMethod != null)
                    {
                        stopMethod.Invoke(_synthesizer, new object[] { "Sentence", int.MaxValue });
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads Settings.TTSVolume, falling back to 100 if reading it throws, and clamps the value
        /// into 0..100; for example 150 becomes 100 and -5 becomes 0. Only the SAPI engine is given
        /// the value.
        /// </summary>
        public static void SetVolume()
        {
            if (!IsAvailable || _synthesizer == null)
                return;

            try
            {
                // Read current setting with defensive fallback
                int volume = 100;
                try { volume = Settings.TTSVolume; } catch { volume = 100; }
                if (volume < 0) volume = 0;
                if (volume > 100) volume = 100;

                Type synthesizerType = _synthesizer.GetType();

                // Handle COM object (classic SAPI SpVoice)
                if (IsSapi(synthesizerType))
                {
                    // For SAPI: set named property 'Volume' (0-100)
                    synthesizerType.InvokeMember("Volume", System.Reflection.BindingFlags.SetProperty, null, _synthesizer, new object[] { volume });
                    try
                    {
                        // read-back to ensure COM accepted the value
                        synthesizerType.InvokeMember("Volume", System.Reflection.BindingFlags.GetProperty, null, _synthesizer, null);
                    }
                    catch { }
                    return;
                }

            }
            catch
            {
            }
        }
    }
}
