/*
 * Tests the JSON portfolio store and its HTML report. The store tests run against the real store
 * directory, which the constructor empties so that each test starts from nothing. The tests cover
 * domain-name normalization, saving with a backup, format checks while parsing, and merging of
 * ideas and registry results. They also cover deadline grouping, escaping and quote ordering in
 * the report.
 */
namespace CyroRen.Tests;

public class PortfolioStoreTests
{
    public PortfolioStoreTests()
    {
        // The directory is deleted only after confirming it lies under the test's XDG_DATA_HOME.
        Assert.StartsWith(Environment.GetEnvironmentVariable("XDG_DATA_HOME")!, PortfolioStore.DirectoryPath);
        if (Directory.Exists(PortfolioStore.DirectoryPath)) Directory.Delete(PortfolioStore.DirectoryPath, true);
    }

    static DomainResult Result(string domain, string status) =>
        new() { Domain = domain, Status = status, Confidence = "Confirmado RDAP", Url = "https://rdap.example/" + domain, CheckedAt = "2026-12-01 10:30:00" };

    [Fact]
    public void Normalize_ConvertsAccentedNamesAndRejectsInvalidOnes()
    {
        // Names are trimmed, lower-cased and stripped of the trailing dot, and accented labels are
        // converted to their IDNA ASCII form.
        Assert.Equal("xn--espaa-rta.es", PortfolioStore.Normalize(" España.ES. "));
        // Each of these is rejected: a name with no dot, a space, a slash, a leading hyphen, an
        // empty label, or a label longer than 63 characters.
        foreach (var bad in new[] { "ejemplo", "a b.es", "ruta/x.es", "-guion.es", "a..es", new string('a', 64) + ".es" })
            Assert.Throws<ArgumentException>(() => PortfolioStore.Normalize(bad));
    }

    [Fact]
    public void Save_ThenLoad_KeepsTheEntriesAndABackupOfThePreviousFile()
    {
        PortfolioStore.Save([new PortfolioDomain { Domain = "b.es", Quotes = { new RegistrarQuote { Registrar = "R", FirstYear = 9.99m, RenewalYear = 14.5m } } }, new PortfolioDomain { Domain = "a.es" }]);
        // The first save has no previous file, so no backup exists yet; the second save creates
        // the .bak.
        Assert.False(File.Exists(PortfolioStore.FilePath + ".bak"));
        PortfolioStore.Save(PortfolioStore.Load());
        var loaded = PortfolioStore.Load();
        // Loaded entries come back sorted by domain.
        Assert.Equal(["a.es", "b.es"], loaded.Select(x => x.Domain));
        // The three-year cost is 9.99 plus twice 14.5, which is 38.99.
        Assert.Equal(38.99m, loaded[1].Quotes.Single().ThreeYears);
        Assert.True(File.Exists(PortfolioStore.FilePath + ".bak"));
        Assert.False(File.Exists(PortfolioStore.FilePath + ".tmp"));
    }

    [Fact]
    public void Parse_RefusesOtherVersionsDuplicatesAndNegativePrices()
    {
        // Only format version 1 is read. "A.es" and "a.es." normalize to the same name and so
        // count as duplicates.
        Assert.Throws<InvalidDataException>(() => PortfolioStore.Parse("""{"formatVersion":2,"items":[]}"""));
        Assert.Throws<InvalidDataException>(() => PortfolioStore.Parse("""{"formatVersion":1,"items":[{"domain":"A.es"},{"domain":"a.es."}]}"""));
        Assert.Throws<InvalidDataException>(() => PortfolioStore.Parse("""{"formatVersion":1,"items":[{"domain":"a.es","quotes":[{"firstYear":-1}]}]}"""));
        // A reminder of 400 days is capped at 365 rather than rejected.
        Assert.Equal(365, PortfolioStore.Parse("""{"formatVersion":1,"items":[{"domain":"a.es","reminderDays":400}]}""").Items[0].ReminderDays);
    }

    [Fact]
    public void MergeIdeas_AddsOnlyNewNames()
    {
        var ideas = new[] { new DomainIdea { Domain = "reformas.es", Keyword = "reformas", Score = 80, Reason = "Motivo" }, new DomainIdea { Domain = "Reformas.es" } };
        // The two ideas differ only in case, so one is added; the second call adds only
        // cocinas.com.
        Assert.Equal(1, PortfolioStore.MergeIdeas(ideas));
        Assert.Equal(1, PortfolioStore.MergeIdeas([new DomainIdea { Domain = "cocinas.com" }, ideas[0]]));
        var saved = PortfolioStore.Load();
        Assert.Equal(["cocinas.com", "reformas.es"], saved.Select(x => x.Domain));
        // The idea's score and reason are kept, and its registry status starts as "Sin consultar".
        Assert.Equal((80, "Motivo", "Sin consultar"), (saved[1].IdeaScore!.Value, saved[1].Rationale, saved[1].RegistryStatus));
    }

    [Fact]
    public void UpdateKnownResults_WritesOnlyRegisteredOrProbableResults()
    {
        // With an empty portfolio nothing is updated and no entry is created.
        Assert.Equal(0, PortfolioStore.UpdateKnownResults([Result("a.es", "Registrado")]));
        PortfolioStore.Save([new PortfolioDomain { Domain = "a.es" }, new PortfolioDomain { Domain = "b.es" }, new PortfolioDomain { Domain = "c.es" }]);
        // Only "Registrado" and "Posiblemente libre" are written, and only for names already held:
        // b.es keeps its old status and d.es is not added, which gives a count of 2.
        Assert.Equal(2, PortfolioStore.UpdateKnownResults([Result("a.es", "Registrado"), Result("b.es", "Error de consulta"), Result("c.es", "Posiblemente libre"), Result("d.es", "Registrado")]));
        var saved = PortfolioStore.Load();
        Assert.Equal(["Registrado", "Sin consultar", "Posiblemente libre"], saved.Select(x => x.RegistryStatus));
        // The CheckedAt text is parsed into the stored date.
        Assert.Equal(new DateTime(2026, 12, 1, 10, 30, 0), saved[0].RegistryCheckedAt);
    }

    [Fact]
    public void MergeRegistryResult_CreatesOrUpdatesOneEntry()
    {
        // The call returns true when it creates an entry and false when it updates one. The name
        // is normalized, and the result's Url becomes RegistrySource.
        Assert.True(PortfolioStore.MergeRegistryResult(Result("Nuevo.es", "Error de consulta")));
        Assert.False(PortfolioStore.MergeRegistryResult(Result("nuevo.es", "Registrado")));
        var entry = Assert.Single(PortfolioStore.Load());
        Assert.Equal(("nuevo.es", "Registrado", "https://rdap.example/nuevo.es"), (entry.Domain, entry.RegistryStatus, entry.RegistrySource));
    }
}

public class PortfolioReportTests
{
    static PortfolioDomain Owned(string domain, int days) =>
        new() { Domain = domain, Stage = "Contratado", ExpiresOn = DateTime.Today.AddDays(days), ReminderDays = 30 };

    [Fact]
    public void Create_ListsDeadlinesEscapesUserTextAndOrdersQuotes()
    {
        var items = new List<PortfolioDomain>
        {
            Owned("pronto.es", 5), Owned("caducado.es", -3), Owned("lejano.es", 90),
            new() { Domain = "propuesto.es", ExpiresOn = DateTime.Today.AddDays(2), Keyword = "<script>alert(1)</script>",
                    Quotes = { new RegistrarQuote { Registrar = "Caro", FirstYear = 1, RenewalYear = 20 }, new RegistrarQuote { Registrar = "Barato", FirstYear = 10, RenewalYear = 10 } } }
        };
        var html = PortfolioReport.Create(items);

        Assert.DoesNotContain("<script>", html);
        Assert.Contains("&lt;script&gt;alert(1)&lt;/script&gt;", html);
        // Three entries are owned. With a 30-day reminder, pronto.es (5 days) and caducado.es
        // (expired) are due. lejano.es (90 days) is not, and propuesto.es is not owned, so it is
        // left out despite its 2-day deadline.
        Assert.Contains("<b>3</b> contratados, <b>2</b> próximos a vencer o vencidos", html);
        var deadlines = html[html.IndexOf("Vencimientos que requieren atención")..html.IndexOf("Relación de dominios")];
        // The expired name is listed before the upcoming one.
        Assert.True(deadlines.IndexOf("caducado.es") is > 0 and var expired && expired < deadlines.IndexOf("pronto.es"));
        Assert.DoesNotContain("lejano.es", deadlines);
        Assert.DoesNotContain("propuesto.es", deadlines);
        // Quotes are ordered by their three-year cost. Barato costs 10 + 2×10 = 30 and Caro costs
        // 1 + 2×20 = 41, shown as "41,00 €".
        Assert.True(html.IndexOf("Barato") < html.IndexOf("Caro"));
        Assert.Contains("41,00 €", html);
    }
}
