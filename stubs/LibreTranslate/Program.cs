// Stands in for a LibreTranslate server (an outside service): answers the form that
// LibreTranslateService posts to /translate, from a small word table.
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace LibreTranslateStub
{
    public class Program
    {
        /// <summary>
        /// Czech to English; the English to Czech table is its reverse.
        /// </summary>
        private static readonly Dictionary<string, string> csEn = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["dobrý"] = "good",
            ["den"] = "day",
            ["ahoj"] = "hello",
            ["svět"] = "world",
            ["stránka"] = "page",
            ["domů"] = "home",
            ["jazyk"] = "language",
            ["kontakt"] = "contact"
        };

        private static readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>>
        {
            ["cs:en"] = csEn,
            ["en:cs"] = csEn.ToDictionary(it => it.Value, it => it.Key, StringComparer.OrdinalIgnoreCase)
        };

        // In HTML, tags are matched first so only the text between them is translated.
        private static readonly Regex htmlTokens = new Regex(@"<[^>]*>|\p{L}+");
        private static readonly Regex textTokens = new Regex(@"\p{L}+");

        public static void Main(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();

            app.MapPost("/translate", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                string source = form["source"], target = form["target"];
                if (!tables.TryGetValue(source + ":" + target, out var table))
                    return Results.Json(new { error = $"Language pair {source}-{target} is not supported" });

                var tokens = form["format"] == "html" ? htmlTokens : textTokens;
                var text = tokens.Replace(form["q"].ToString(), m => translate(m.Value, table));
                return Results.Json(new { translatedText = text });
            });

            app.Run();
        }

        /// <summary>
        /// The word from the table, capitalized like the original; tags and unknown words stay.
        /// </summary>
        private static string translate(string word, Dictionary<string, string> table)
        {
            if (!table.TryGetValue(word, out var translated))
                return word;
            return char.IsUpper(word[0]) ? char.ToUpper(translated[0]) + translated.Substring(1) : translated;
        }
    }
}
