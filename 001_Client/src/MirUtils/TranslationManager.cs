using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Net.Http;

namespace Client.MirUtils
{
    /// <summary>
    /// Static class for managing text translation using Google Translate API
    /// </summary>
    public static class TranslationManager
    {
        private static readonly HttpClient _httpClient = new HttpClient();
        /// <summary>
        /// Keys are "targetLanguage:text", so the same text is cached separately per language.
        /// Every access is made under _cacheLock.
        /// </summary>
        private static readonly Dictionary<string, string> _translationCache = new Dictionary<string, string>();
        private static readonly object _cacheLock = new object();
        private const int MAX_CACHE_SIZE_MB = 10; // Limit cache to 10MB
        /// <summary>
        /// 10 * 1024 * 1024 = 10,485,760 bytes.
        /// </summary>
        private const int MAX_CACHE_SIZE_BYTES = MAX_CACHE_SIZE_MB * 1024 * 1024;
        /// <summary>
        /// This is an estimate built from string lengths, not measured memory. It is reset to 0
        /// whenever the cache is cleared.
        /// </summary>
        private static int _cacheSizeBytes = 0;

        /// <summary>
        /// Translates text if translation is enabled and target language is set
        /// </summary>
        /// <param name="text">Text to translate</param>
        /// <param name="categoryEnabled">Whether this category's translation is enabled</param>
        /// <returns>Translated text or original text if translation fails/disabled</returns>
        public static string TranslateIfEnabled(string text, bool categoryEnabled)
        {
            if (string.IsNullOrWhiteSpace(text))
                return text;

            // Check if category translation is enabled
            if (!categoryEnabled)
                return text;

            // Check if target language is set
            if (string.IsNullOrWhiteSpace(Settings.TTSLanguage))
                return text;

            // If target language is English, don't translate
            if (Settings.TTSLanguage.StartsWith("en-", StringComparison.OrdinalIgnoreCase))
                return text;

            // Settings.TTSLanguage also serves as the translation target; any "en-" prefix returns
            // before a network request is made.
            return Translate(text, Settings.TTSLanguage);
        }

        /// <summary>
        /// Translates text to the specified target language
        /// </summary>
        /// <param name="text">Text to translate</param>
        /// <param name="targetLanguage">Target language code (e.g., "fr-FR", "es-ES")</param>
        /// <returns>Translated text or original text if translation fails</returns>
        public static string Translate(string text, string targetLanguage)
        {
            if (string.IsNullOrWhiteSpace(text))
                return text;

            // If target is English, don't translate
            if (targetLanguage.StartsWith("en-", StringComparison.OrdinalIgnoreCase))
                return text;

            // Check cache first
            string cacheKey = $"{targetLanguage}:{text}";
            // The lock covers only the lookup, not the network call. Two threads can translate the
            // same text at once, and the later cache write replaces the earlier one.
            lock (_cacheLock)
            {
                if (_translationCache.TryGetValue(cacheKey, out string cachedTranslation))
                {
                    return cachedTranslation;
                }
            }

            // Any exception ends in returning the original text. Failures are never cached, so the
            // same text is requested again on the next call.
            try
            {
                // Translate synchronously (for immediate display)
                string translatedText = TranslateTextSync(text, targetLanguage);

                // If translation failed or returned the same text, try retry with sentence splitting
                if (string.IsNullOrWhiteSpace(translatedText) || 
                    translatedText == text || 
                    (translatedText.Length < text.Length / 4 && !translatedText.Any(c => c > 127))) // No accented chars in a very short translation
                {
                    // Split into sentences and translate each separately
                    string[] sentences = System.Text.RegularExpressions.Regex.Split(text, @"(?<=[.!?])\s+");
                    // The text is split after . ! or ? plus whitespace. Only 2 to 10 sentences are
                    // retried one by one, capping the extra requests at ten. Longer text keeps the
                    // first-pass result. The first pass counts as failed if it is shorter than a
                    // quarter of the source and all ASCII; for example, a 40-char source with a
                    // 9-char ASCII result fails.
                    if (sentences.Length > 1 && sentences.Length <= 10)
                    {
                        var translatedSentences = new List<string>();
                        bool hasSuccessfulTranslation = false;
                        
                        foreach (string sentence in sentences)
                        {
                            string trimmedSentence = sentence.Trim();
                            // Fragments of 2 chars or fewer are kept untranslated without sending
                            // a request.
                            if (!string.IsNullOrWhiteSpace(trimmedSentence) && trimmedSentence.Length > 2)
                            {
                                string translatedSentence = TranslateTextSync(trimmedSentence, targetLanguage);
                                // Each sentence gets the same acceptance test as the whole text:
                                // non-blank, changed, and at least a quarter of the length or
                                // containing a char above 127.
                                if (!string.IsNullOrWhiteSpace(translatedSentence) && 
                                    translatedSentence != trimmedSentence &&
                                    (translatedSentence.Length >= trimmedSentence.Length / 4 || translatedSentence.Any(c => c > 127)))
                                {
                                    translatedSentences.Add(translatedSentence);
                                    hasSuccessfulTranslation = true;
                                }
                                else
                                {
                                    // Keep original for this sentence
                                    translatedSentences.Add(trimmedSentence);
                                }
                            }
                            else if (!string.IsNullOrWhiteSpace(trimmedSentence))
                            {
                                translatedSentences.Add(trimmedSentence);
                            }
                        }
                        
                        // The result is replaced only if at least one sentence was translated;
                        // otherwise the first-pass result goes on to the final check. Whitespace
                        // between sentences becomes a single space.
                        if (hasSuccessfulTranslation && translatedSentences.Count > 0)
                        {
                            // Join with single space
                            translatedText = string.Join(" ", translatedSentences);
                        }
                    }
                    else if (sentences.Length == 1)
                    {
                        // Single sentence, try translating the exact text again
                        string retryTranslation = TranslateTextSync(text, targetLanguage);
                        // The same request is repeated once. Math.Max(1, ...) means that for a
                        // source under 4 chars, any non-empty changed result passes the length
                        // test.
                        if (!string.IsNullOrWhiteSpace(retryTranslation) && retryTranslation != text &&
                            (retryTranslation.Length >= Math.Max(1, text.Length / 4) || retryTranslation.Any(c => c > 127)))
                        {
                            translatedText = retryTranslation;
                        }
                    }
                }

                // Only use translation if it's meaningfully different
                if (!string.IsNullOrWhiteSpace(translatedText) && translatedText != text)
                {
                    // Check if translation has reasonable length compared to original
                    // For some languages, translation might be shorter, but not drastically
                    if (translatedText.Length >= Math.Max(1, text.Length / 4) || translatedText.Any(c => c > 127))
                    {
                        // Cache the translation with size tracking
                        lock (_cacheLock)
                        {
                            // Estimate size: key + value (~2 bytes per char for UTF-16)
                            int estimatedSize = (cacheKey.Length + translatedText.Length) * 2;
                            
                            // If adding this would exceed limit, clear cache first
                            if (_cacheSizeBytes + estimatedSize > MAX_CACHE_SIZE_BYTES && _translationCache.Count > 100)
                            {
                                // The whole cache is dropped rather than single entries. This
                                // happens only once it holds more than 100 entries; with 100 or
                                // fewer, the running size can pass the limit.
                                _translationCache.Clear();
                                _cacheSizeBytes = 0;
                            }
                            
                            // The key "fr-FR:Hello" (11 chars) with "Bonjour" (7 chars) adds (11 +
                            // 7) * 2 = 36 bytes to the estimate.
                            _translationCache[cacheKey] = translatedText;
                            _cacheSizeBytes += estimatedSize;
                        }

                        return translatedText;
                    }
                }
            }
            catch
            {
                // If translation fails, return original text
            }

            return text; // Return original if translation fails
        }

        /// <summary>
        /// Synchronously translates text using Google Translate API
        /// </summary>
        private static string TranslateTextSync(string text, string targetLanguage)
        {
            try
            {
                // "auto" lets the service detect the source language.
                string sourceLanguage = "auto";
                string targetLang = GetLanguageCode(targetLanguage);
                // GetLanguageCode returns null only for blank input.
                if (string.IsNullOrEmpty(targetLang)) return text;

                // The text goes percent-escaped into the query string.
                string url = $"{Settings.TranslationUrl}translate_a/single?client=gtx&sl={sourceLanguage}&tl={targetLang}&dt=t&q={Uri.EscapeDataString(text)}";

                using (var client = new System.Net.Http.HttpClient())
                {
                    // The caller thread blocks for up to 10 seconds per request, so one Translate
                    // call can wait through as many as 11 requests. A timeout surfaces as
                    // TaskCanceledException, which is caught below.
                    client.Timeout = TimeSpan.FromSeconds(10);
                    // Block on the request so the caller gets the result immediately
                    var response = client.GetStringAsync(url).ConfigureAwait(false).GetAwaiter().GetResult();

                    if (string.IsNullOrWhiteSpace(response))
                        return text;

                    // Parse the response - Google Translate returns JSON array
                    // Format: [[["translated_text","original_text",null,null,1]],[["original_text","original_text",null,null,1]],...]
                    // We need to extract ALL translated_text parts (there may be multiple)
                    if (response.StartsWith("[[["))
                    {
                        // Use regex to match complete strings including escaped quotes
                        // This pattern matches: ["string" where any backslash escape, \" included, stays inside
                        var matches = System.Text.RegularExpressions.Regex.Matches(response, 
                            @"\[""((?:[^""\\]|\\.)*)""", 
                            System.Text.RegularExpressions.RegexOptions.None);
                        
                        // Only a string that directly follows "[" is captured, which is the first
                        // element of each inner array; strings that follow a comma inside an array
                        // are not captured.
                        var translatedParts = new List<string>();
                        
                        foreach (System.Text.RegularExpressions.Match match in matches)
                        {
                            if (match.Groups.Count > 1)
                            {
                                // The double backslash is masked with a placeholder first, so an
                                // escaped backslash followed by n, r or t is not read as a newline
                                // or tab. Any other escape stays as literal text.
                                string extracted = match.Groups[1].Value;
                                // Unescape the string (handles \" -> ", \\ -> \, etc.)
                                // Order matters: handle \\ first, then \" to avoid double-processing
                                extracted = extracted
                                    .Replace("\\\\", "\\TEMP_BACKSLASH\\")
                                    .Replace("\\\"", "\"")
                                    .Replace("\\n", "\n")
                                    .Replace("\\r", "\r")
                                    .Replace("\\t", "\t")
                                    .Replace("\\TEMP_BACKSLASH\\", "\\");
                                
                                // Blank parts, the literal null and the detected-language code "en"
                                // are skipped. The remaining parts are joined with no separator, in
                                // response order.
                                if (!string.IsNullOrWhiteSpace(extracted) && 
                                    extracted != "null" && 
                                    !extracted.Equals("en", StringComparison.OrdinalIgnoreCase) &&
                                    extracted.Length > 0)
                                {
                                    translatedParts.Add(extracted);
                                }
                            }
                        }
                        
                        // Join all translated parts together
                        string result = string.Join("", translatedParts);
                        
                        if (!string.IsNullOrWhiteSpace(result) && result.Length > 0)
                        {
                            // Store original for fallback
                            string originalResult = result;
                            
                            // Remove hex, long digit and long letter-and-digit patterns first (these are clearly
                            // garbage); a long word of letters only stays
                            result = System.Text.RegularExpressions.Regex.Replace(result, @"[0-9a-fA-F]{10,}", "");
                            result = System.Text.RegularExpressions.Regex.Replace(result, @"\d{15,}", "");
                            result = System.Text.RegularExpressions.Regex.Replace(result, @"(?=[a-zA-Z]*[0-9])[a-zA-Z0-9]{15,}", "");
                            
                            // Text with characters above 127 keeps those, letters, punctuation, whitespace and digits
                            if (result.Any(c => c > 127))
                            {
                                var cleanedChars = new System.Text.StringBuilder();
                                foreach (char c in result)
                                {
                                    if (c > 127)
                                    {
                                        cleanedChars.Append(c);
                                    }
                                    else if (char.IsPunctuation(c) || char.IsWhiteSpace(c))
                                    {
                                        cleanedChars.Append(c);
                                    }
                                    else if (char.IsLetterOrDigit(c))
                                    {
                                        cleanedChars.Append(c);
                                    }
                                }
                                
                                string cleaned = cleanedChars.ToString();
                                
                                // Clean up any remaining patterns
                                cleaned = System.Text.RegularExpressions.Regex.Replace(cleaned, @"[0-9a-fA-F]{10,}", "");
                                cleaned = System.Text.RegularExpressions.Regex.Replace(cleaned, @"\d{15,}", "");
                                cleaned = System.Text.RegularExpressions.Regex.Replace(cleaned, @"(?=[a-zA-Z]*[0-9])[a-zA-Z0-9]{15,}", "");
                                
                                // Clean up multiple spaces
                                while (cleaned.Contains("  "))
                                    cleaned = cleaned.Replace("  ", " ");
                                cleaned = cleaned.Trim();
                                
                                // If result is acceptable, use it
                                if (!string.IsNullOrWhiteSpace(cleaned) && cleaned.Length >= Math.Max(1, text.Length / 4))
                                {
                                    // Kept only if it is at least a quarter of the source length;
                                    // a 40-char source needs 10 chars. Otherwise the unfiltered
                                    // fallback below is tried.
                                    result = cleaned;
                                }
                                else
                                {
                                    // Too short after cleanup, try again from the unfiltered result
                                    if (!string.IsNullOrWhiteSpace(originalResult) && originalResult.Any(c => c > 127))
                                    {
                                        // Strip only obvious garbage patterns
                                        string cleaned2 = System.Text.RegularExpressions.Regex.Replace(originalResult, @"[0-9a-fA-F]{10,}", "");
                                        cleaned2 = System.Text.RegularExpressions.Regex.Replace(cleaned2, @"\d{15,}", "");
                                        cleaned2 = System.Text.RegularExpressions.Regex.Replace(cleaned2, @"(?=[a-zA-Z]*[0-9])[a-zA-Z0-9]{15,}", "");
                                        
                                        var cleaned2Chars = new System.Text.StringBuilder();
                                        foreach (char c in cleaned2)
                                        {
                                            if (c > 127 || char.IsPunctuation(c) || char.IsWhiteSpace(c) || char.IsLetterOrDigit(c))
                                            {
                                                cleaned2Chars.Append(c);
                                            }
                                        }
                                        string cleaned2Result = cleaned2Chars.ToString().Trim();
                                        while (cleaned2Result.Contains("  "))
                                            cleaned2Result = cleaned2Result.Replace("  ", " ");
                                        
                                        // If this also fails the length check, result stays as the
                                        // pattern-stripped text from above.
                                        if (!string.IsNullOrWhiteSpace(cleaned2Result) && cleaned2Result.Length >= Math.Max(1, text.Length / 4))
                                            result = cleaned2Result;
                                    }
                                }
                            }
                            else
                            {
                                // Final cleanup
                                while (result.Contains("  "))
                                    result = result.Replace("  ", " ");
                                // An all-ASCII result only has its spacing normalised.
                                result = result.Trim();
                            }
                            
                            // A result equal to the source, or one containing the source in any
                            // case, counts as no translation.
                            if (!string.IsNullOrWhiteSpace(result) && result != text && result.IndexOf(text, StringComparison.OrdinalIgnoreCase) < 0)
                            {
                                // Verify the translation contains actual readable text
                                // If it contains accented characters, it's likely valid
                                if (result.Any(c => c > 127))
                                {
                                    // With any char above 127, a result of any length is accepted.
                                    return result;
                                }
                                // Otherwise, check if it's reasonably readable (not just random chars)
                                else if (result.Length >= Math.Max(1, text.Length / 4))
                                {
                                    // An all-ASCII result needs at least a quarter of the source
                                    // length, and at least one char for sources under 4 chars.
                                    return result;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                // Timeout - return original text
            }
            catch (System.Net.Http.HttpRequestException)
            {
                // Network error - return original text
            }
            catch
            {
                // Any other error - return original text
            }

            // Returning the input unchanged makes Translate treat the attempt as failed.
            return text; // Return original if translation fails
        }


        /// <summary>
        /// Converts language code to Google Translate language code
        /// </summary>
        private static string GetLanguageCode(string languageCode)
        {
            if (string.IsNullOrWhiteSpace(languageCode))
                return null;

            // Extract language code (e.g., "fr-FR" -> "fr")
            string code = languageCode.Split('-')[0].ToLower();

            // Google Translate uses ISO 639-1 codes
            // Map common codes if needed
            return code switch
            {
                "fr" => "fr",
                "es" => "es",
                "zh" => "zh-CN",
                "de" => "de",
                "it" => "it",
                "pt" => "pt",
                "ru" => "ru",
                "ja" => "ja",
                "ko" => "ko",
                _ => code
            };
        }

        /// <summary>
        /// Clears the translation cache
        /// </summary>
        public static void ClearCache()
        {
            lock (_cacheLock)
            {
                _translationCache.Clear();
                // The size is reset together with the entries so the estimate stays in step with
                // the cache.
                _cacheSizeBytes = 0;
            }
        }

        /// <summary>
        /// Gets the number of cached translations and approximate size in MB
        /// </summary>
        public static (int Count, int SizeMB) GetCacheStats()
        {
            lock (_cacheLock)
            {
                // Integer division truncates: below 1 MiB this reports 0, and 1,572,864 bytes
                // reports 1.
                return (_translationCache.Count, _cacheSizeBytes / (1024 * 1024));
            }
        }
    }
}
