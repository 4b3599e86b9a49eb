/*
 * Turns keyword research rows into ranked domain-name ideas, and summarises row counts. Propose
 * fills a shared ProposalContext with the category filter, up to eight extensions and a candidate
 * map keyed by domain. Each distinct keyword is screened by FitsCategory and a list of
 * question-like prefixes, then passed to Build twice: once as it is, and once with short
 * connective words removed. Build scores the slugged name and keeps only the best-scoring idea per
 * domain.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace CyroRen;

public static class KeywordResearch
{
    static readonly string[] IgnoreInformational =
    {
        "como ", "como se ", "que es ", "que son ", "por que ", "cuando ", "donde ", "definicion de ", "tutorial de "
    };

    static string Ascii(string value)
    {
        // FormD splits accented letters into base letter plus combining mark, so dropping
        // NonSpacingMark turns "canción" into "cancion".
        var s = value.Normalize(NormalizationForm.FormD);
        var builder = new StringBuilder(s.Length);
        foreach (var c in s)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
            {
                builder.Append(char.ToLowerInvariant(c));
            }
        }
        return builder.ToString().Normalize(NormalizationForm.FormC);
    }

    /// <summary>
    /// Keeps only a-z and 0-9, so "Diseño Web" becomes "disenoweb"; letters that do not decompose
    /// are removed.
    /// </summary>
    static string Slug(string value) => Regex.Replace(Ascii(value), "[^a-z0-9]", "");

    public static string Summary(IReadOnlyList<KeywordRow> entries)
    {
        if (entries.Count == 0) return "Sin datos";
        // Rows "seo", "SEO " and "web" give 2 distinct keywords and 1 repeated.
        var unique = entries.Select(x => x.Keyword.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).Count();
        var noVolume = entries.Count(x => !x.HasSearchVolume);
        var noCompetition = entries.Count(x => string.IsNullOrWhiteSpace(x.Competition));
        return $"{entries.Count:N0} filas · {unique:N0} keywords distintas · {entries.Count - unique:N0} repetidas · {noVolume:N0} sin volumen informado · {noCompetition:N0} sin competencia";
    }

    static int FitsCategory(string keyword, ref ProposalContext context)
    {
        var k = Ascii(keyword);
        // An empty category gives every keyword a neutral 10. Otherwise it gives 30 if any term
        // longer than one character appears in the keyword, else -100, which Propose treats as
        // rejection.
        if (string.IsNullOrWhiteSpace(context.category)) return 10;
        var terms = context.category.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(Ascii).Where(x => x.Length > 1);
        return terms.Any(term => k.Contains(term, StringComparison.OrdinalIgnoreCase)) ? 30 : -100;
    }

    static void Build(string name, KeywordRow source, string explanation, int bonus, ref ProposalContext context)
    {
        var baseName = Slug(name);
        // Slugs shorter than 7 or longer than 27 characters, or made only of digits, yield no
        // candidates.
        if (baseName.Length is < 7 or > 27 || baseName.All(char.IsDigit)) return;
        var searches = source.MonthlySearches;
        var lengthBonus = baseName.Length <= 15 ? 8 : 0;
        // Example: 999 searches, a category match, bonus 0 and a 12-character slug give 18 + 36 +
        // 30 + 8 = 92. Each character beyond 18 costs 2 points.
        var score = Math.Clamp((int)Math.Round(18 + 12 * Math.Log10(searches + 1) + FitsCategory(source.Keyword, ref context) + bonus + lengthBonus - Math.Max(0, baseName.Length - 18) * 2), 1, 100);
        foreach (var suffix in context.suffixes)
        {
            var domain = baseName + "." + suffix;
            var line = explanation + ". ";
            if (source.HasSearchVolume)
            {
                line += "Volumen en el estudio: " + searches.ToString("N0") + "/mes.";
            }
            else
            {
                line += "Volumen sin medir.";
            }
            var candidate = new DomainIdea { Domain = domain, Keyword = source.Keyword, Searches = searches, Competition = source.Competition, Score = score, Reason = line + " La competencia, si existe, es publicitaria, no dificultad SEO. Disponibilidad sin comprobar." };
            // On a tie the earlier candidate stays. Because Propose visits keywords by descending
            // volume, that candidate has at least as many searches.
            if (!context.candidates.TryGetValue(domain, out var previous) || previous.Score < score) context.candidates[domain] = candidate;
        }
    }

    /// <summary>
    /// Passed by ref so FitsCategory and Build work on Propose's single instance.
    /// </summary>
    struct ProposalContext
    {
        public string category;
        public List<string> suffixes;
        public Dictionary<string, DomainIdea> candidates;
    }

    public static List<DomainIdea> Propose(IReadOnlyList<KeywordRow> entries, string category, string extensions, int maximum = 100)
    {
        // Extensions lose any leading dots and are lowercased. Only those of 2–24 letters, digits
        // or hyphens are kept.
        var context = new ProposalContext
        {
            category = category,
            suffixes = extensions.Split(new[] { ',', ';', ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(x => x.Trim().TrimStart('.').ToLowerInvariant())
                .Where(x => Regex.IsMatch(x, "^[a-z0-9-]{2,24}$"))
                .Distinct()
                .Take(8)
                .ToList()
        };
        if (context.suffixes.Count == 0) context.suffixes.AddRange(new[] { "es", "com" });

        // One row per trimmed keyword, ignoring case, keeping the highest-volume row.
        var distinct = entries.GroupBy(x => x.Keyword.Trim(), StringComparer.OrdinalIgnoreCase).Select(g => g.OrderByDescending(x => x.MonthlySearches).First()).ToList();
        context.candidates = new Dictionary<string, DomainIdea>(StringComparer.OrdinalIgnoreCase);
        foreach (var source in distinct.OrderByDescending(x => x.MonthlySearches))
        {
            var normal = Ascii(source.Keyword).Trim();
            var fit = FitsCategory(normal, ref context);
            // Each prefix ends in a space, so a bare "como" is not skipped.
            if (fit < 0 || IgnoreInformational.Any(x => normal.StartsWith(Ascii(x), StringComparison.OrdinalIgnoreCase))) continue;
            if (normal.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length > 5) continue;
            Build(source.Keyword, source, "Coincide con una palabra clave del estudio", 0, ref context);
            // "tienda de ropa" becomes "tienda   ropa", whose slug "tiendaropa" differs from the
            // original and so is built with a -4 bonus.
            var compact = Regex.Replace(normal, "\\b(de|del|la|las|los|el|en|para|con)\\b", " ");
            if (Slug(compact) != Slug(source.Keyword)) Build(compact, source, "Versión más compacta de una keyword real", -4, ref context);
        }

        // maximum is clamped, so a request for 5 still returns up to 10 ideas.
        return context.candidates.Values.OrderByDescending(x => x.Score).ThenByDescending(x => x.Searches).ThenBy(x => x.Domain).Take(Math.Clamp(maximum, 10, 300)).ToList();
    }
}
