// Plain stand-in for the translation web service that the client's TranslationManager asks
// (GET <url>translate_a/single?client=gtx&sl=<source>&tl=<target>&dt=t&q=<text>). It knows no language:
// it answers in the service's reply format, one segment per sentence,
//   [[["<translated>","<source sentence>",null,null,1],...],null,"<sl>"]
// where the "translation" is the text marked with the target language: "[tl] " in front and the vowels
// accented, so it plainly differs from the source. Each request is printed on stdout.
//
// Usage: mono Translate.exe [url]    (default http://127.0.0.1:7080/, the client's [Translation] Url)
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Translate
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://127.0.0.1:7080/");
            listener.Start();
            Console.Error.WriteLine("Listening on " + listener.Prefixes.First());

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string target = context.Request.QueryString["tl"] ?? string.Empty;
                string source = context.Request.QueryString["sl"] ?? "auto";
                string text = context.Request.QueryString["q"] ?? string.Empty;
                Console.WriteLine($"{target} \"{text}\"");

                byte[] body = Encoding.UTF8.GetBytes(Reply(text, source, target));
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private static string Reply(string text, string source, string target)
        {
            StringBuilder reply = new StringBuilder("[[");
            bool first = true;
            foreach (Match sentence in Regex.Matches(text, @"[^.!?]+[.!?]*\s*|[.!?]+\s*"))
            {
                string marked = (first ? "[" + target + "] " : string.Empty) + Accent(sentence.Value);
                if (!first) reply.Append(',');
                reply.Append("[\"").Append(Escape(marked)).Append("\",\"").Append(Escape(sentence.Value)).Append("\",null,null,1]");
                first = false;
            }
            return reply.Append("],null,\"").Append(Escape(source)).Append("\"]").ToString();
        }

        private static string Accent(string text)
        {
            const string plain = "aeiouAEIOU", accented = "áéíóúÁÉÍÓÚ";
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                int at = plain.IndexOf(chars[i]);
                if (at >= 0) chars[i] = accented[at];
            }
            return new string(chars);
        }

        private static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
        }
    }
}
