/*
 * Tests keyword discovery, keyword-study summaries, classic domain proposals and creative domain
 * generation. Each class builds fixed inputs, so every test changes just one setting against a
 * known baseline. The expected keywords and domains show how the engines combine the topic,
 * related topics, audience, location, brand and extensions into names.
 */
namespace CyroRen.Tests;

public class KeywordDiscoveryEngineTests
{
    /// <summary>
    /// The related topics "baños; ab" are split on the semicolon, and the two-letter "ab" is
    /// expected to be dropped.
    /// </summary>
    static List<KeywordDiscoveryEngine.Suggestion> Generate(string objective = "Equilibrado", int maximum = 200, bool questions = true, bool geo = true, string location = "Madrid") =>
        KeywordDiscoveryEngine.Generate(new("reformas de cocina", "baños; ab", "familias", location, objective, maximum, questions, geo));

    [Fact]
    public void Generate_DiscoversKeywordsFromTopicRelatedTopicsAudienceAndLocation()
    {
        var keywords = Generate().Select(x => x.Keyword).ToList();
        Assert.Contains("reformas de cocina", keywords);
        Assert.Contains("precio de baños", keywords);
        Assert.Contains("reformas de cocina y baños", keywords);
        Assert.Contains("reformas de cocina para familias", keywords);
        Assert.Contains("reformas de cocina en Madrid", keywords);
        Assert.Contains("qué es reformas de cocina", keywords);
        Assert.DoesNotContain(keywords, k => k.Contains(" ab"));
    }

    [Fact]
    public void Generate_LeavesOutQuestionsAndLocationUnlessAsked()
    {
        Assert.DoesNotContain(Generate(questions: false, geo: false), x => x.Keyword.StartsWith("qué es") || x.Keyword.Contains("Madrid"));
        // A one-letter location yields no suggestion with the Local intent.
        Assert.DoesNotContain(Generate(location: "M"), x => x.Intent == "Local");
    }

    [Fact]
    public void Generate_BoostsTheObjectivesIntentAndCutsToMaximum()
    {
        int Affinity(string objective, string keyword) => Generate(objective).Single(x => x.Keyword == keyword).Affinity;
        // The same price query scores 84 under Equilibrado and 96 under Ventas, so the objective
        // raises the affinity of the intent it favours; a service query under Ventas scores 82.
        Assert.Equal(84, Affinity("Equilibrado", "precio de reformas de cocina"));
        Assert.Equal(96, Affinity("Ventas", "precio de reformas de cocina"));
        Assert.Equal(82, Affinity("Ventas", "servicios de reformas de cocina"));

        var cut = Generate(maximum: 3);
        // A maximum of 3 still yields 10 suggestions, so the cut keeps at least ten, with the bare
        // topic first and the rest ordered by falling affinity.
        Assert.Equal(10, cut.Count);
        Assert.Equal("reformas de cocina", cut[0].Keyword);
        Assert.Equal(cut.OrderByDescending(x => x.Affinity).Select(x => x.Affinity), cut.Select(x => x.Affinity));
    }

    [Fact]
    public void Generate_RejectsATopicUnderThreeCharacters()
    {
        // The topic is trimmed before the length check, so "  ab  " counts as two characters.
        Assert.Throws<ArgumentException>(() => KeywordDiscoveryEngine.Generate(new("  ab  ", "", "", "", "Equilibrado", 50, true, true)));
    }
}

public class KeywordResearchTests
{
    /// <summary>
    /// The second row differs from the first only in case and a trailing space, so it counts as a
    /// repeat. The last row has neither search volume nor competition.
    /// </summary>
    static readonly KeywordRow[] Study =
    [
        new() { Keyword = "reformas de cocina", MonthlySearches = 1000, Competition = "Alta", HasSearchVolume = true },
        new() { Keyword = "Reformas de cocina ", MonthlySearches = 10, Competition = "Baja", HasSearchVolume = true },
        new() { Keyword = "muebles de cocina", MonthlySearches = 5000, Competition = "Media", HasSearchVolume = true },
        new() { Keyword = "cómo reformar una cocina", MonthlySearches = 3000, Competition = "Baja", HasSearchVolume = true },
        new() { Keyword = "alquiler de barcos", MonthlySearches = 2000 }
    ];

    [Fact]
    public void Summary_CountsRowsRepeatsAndMissingData()
    {
        // There are 5 rows. Case and surrounding spaces are ignored, which gives 4 distinct
        // keywords and 1 repeat. One row has no volume and one has no competition. An empty study
        // gives "Sin datos".
        Assert.Equal("5 filas · 4 keywords distintas · 1 repetidas · 1 sin volumen informado · 1 sin competencia", KeywordResearch.Summary(Study));
        Assert.Equal("Sin datos", KeywordResearch.Summary([]));
    }

    [Fact]
    public void Propose_BuildsDomainsForTheCategoryOrderedByScore()
    {
        // Extensions are trimmed, lower-cased and stripped of a leading dot, so " .COM" becomes
        // "com". Only keywords in the "cocina" category produce names.
        var ideas = KeywordResearch.Propose(Study, "cocina", "es, .COM");
        var domains = ideas.Select(x => x.Domain).ToList();
        Assert.Contains("reformascocina.es", domains);
        Assert.Contains("reformascocina.com", domains);
        Assert.Contains("mueblesdecocina.es", domains);
        Assert.DoesNotContain(domains, d => d.Contains("barcos") || d.Contains("reformar"));
        // The highest-volume keyword, at 5000 searches, comes first.
        Assert.Equal("muebles de cocina", ideas[0].Keyword);
        Assert.Equal(ideas.OrderByDescending(x => x.Score).Select(x => x.Score), ideas.Select(x => x.Score));
        // The repeated keyword keeps the 1000 searches of its first row, not the 10 of its
        // duplicate.
        Assert.Equal(1000, ideas.First(x => x.Domain == "reformascocina.es").Searches);
    }

    [Fact]
    public void Propose_FallsBackToEsAndComWithoutAValidExtension()
    {
        // Neither "!!" nor "x" is accepted, so every idea falls back to .es and .com; the suffix
        // is read after the first dot.
        var suffixes = KeywordResearch.Propose(Study, "", "!!, x").Select(x => x.Domain[(x.Domain.IndexOf('.') + 1)..]).Distinct().Order();
        Assert.Equal(["com", "es"], suffixes);
    }
}

public class CreativeDomainGeneratorTests
{
    /// <summary>
    /// The question keyword "qué es una reforma" is expected to produce no names.
    /// </summary>
    static readonly KeywordRow[] Study =
    [
        new() { Keyword = "reformas de cocina", MonthlySearches = 1000, HasSearchVolume = true },
        new() { Keyword = "presupuesto reformas baño", MonthlySearches = 500, HasSearchVolume = true },
        new() { Keyword = "qué es una reforma", MonthlySearches = 900, HasSearchVolume = true }
    ];

    static List<DomainIdea> Generate(string style, string brand = "", string location = "", string extensions = "es", int maximum = 150) =>
        CreativeDomainGenerator.Generate(Study, new("", style, extensions, brand, location, maximum));

    [Fact]
    public void Generate_ProposesBrandAndLocationNamesInTheBalancedStyle()
    {
        // The brand "Cyro Ren" is lower-cased and loses its space. It is joined with "reformas" in
        // both orders and also with the location.
        var ideas = Generate("Equilibrado", "Cyro Ren", "Sevilla");
        var domains = ideas.Select(x => x.Domain).ToList();
        Assert.Contains("cyrorenreformas.es", domains);
        Assert.Contains("reformascyroren.es", domains);
        Assert.Contains("cyrorensevilla.es", domains);
        Assert.Contains("reformassevilla.es", domains);
        Assert.Contains("reformascocina.es", domains);
        Assert.DoesNotContain(ideas, x => x.Keyword.StartsWith("qué"));
        // New ideas always start with the registry status "Sin consultar".
        Assert.All(ideas, x => Assert.Equal("Sin consultar", x.RegistryStatus));
    }

    [Fact]
    public void Generate_RunsOnlyTheChosenStylesPatterns()
    {
        // Each style runs only its own name patterns, and an unknown style produces nothing.
        Assert.All(Generate("Descriptivo", location: "Sevilla"), x => Assert.Contains(x.Type, new[] { "Descriptivo", "Corto", "Geográfico" }));
        Assert.All(Generate("Comercial"), x => Assert.Equal("Comercial", x.Type));
        Assert.Equal(["Comunidad", "Evocador"], Generate("Marca").Select(x => x.Type).Distinct().Order());
        Assert.Empty(Generate("Otro"));
    }

    [Fact]
    public void Generate_KeepsTheExtensionsOfOneNameTogetherUpToTheCap()
    {
        // The extensions may be separated by spaces. A cap of 10 over three extensions gives three
        // complete names and one extra entry, so only the groups starting at 0, 3 and 6 are
        // checked.
        var ideas = Generate("Equilibrado", extensions: ".es com net", maximum: 10);
        Assert.Equal(10, ideas.Count);
        for (int i = 0; i < 9; i += 3)
        {
            var stem = ideas[i].Domain.Split('.')[0];
            Assert.Equal([stem + ".es", stem + ".com", stem + ".net"], ideas.Skip(i).Take(3).Select(x => x.Domain));
        }
    }
}
