// Placeholder until issue 10's branch lands; the merge deletes this file.
using System;
using System.Text.RegularExpressions;

public static class Functions
{
    public static string PrintTimeSpanFromMilliSeconds(double milliSeconds)
    {
        TimeSpan t = TimeSpan.FromMilliseconds(milliSeconds);
        return t.TotalDays >= 1 ? $"{(int)t.TotalDays}d {t.Hours}h {t.Minutes}m" : t.TotalHours >= 1 ? $"{t.Hours}h {t.Minutes}m {t.Seconds}s" : $"{t.Minutes}m {t.Seconds}s";
    }

    public static string AddSpacesToSentence(this string text, bool preserveAcronyms = false)
    {
        return Regex.Replace(text ?? string.Empty, preserveAcronyms ? "(?<=[a-z])(?=[A-Z])" : "(?<=.)(?=[A-Z])", " ");
    }
}
