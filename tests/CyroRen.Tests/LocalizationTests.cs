/*
 * Tests language selection. A preference file is written under XDG_DATA_HOME and Localization is
 * initialized again. The test then reads the display texts of registry results and portfolio
 * entries, in Spanish and in English. It also checks that every key the code looks up has a
 * translation, and that an empty preference follows the system culture.
 */
using System.Globalization;

namespace CyroRen.Tests;

public class LocalizationTests
{
    /// <summary>
    /// XDG_DATA_HOME must be set for the tests; the preference lives in CyroRen/idioma.json beneath
    /// it.
    /// </summary>
    static readonly string PreferenceFile = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME")!, "CyroRen", "idioma.json");

    /// <summary>
    /// The fixed keys are joined by the guide keys title, description, action and warning, each
    /// numbered 0 to 4, which adds 20 keys.
    /// </summary>
    static readonly string[] Keys =
        ("code.status_reg code.status_possible code.status_dns code.status_unknown code.status_nordap code.status_es code.status_limit " +
         "code.status_failure code.status_timeout code.status_whois code.status_whois_unknown code.status_unexpected code.conf_rdap " +
         "code.conf_notfinal code.conf_dns code.conf_unknown code.conf_whois method.registry method.rdap method.whois " +
         "portfolio.stage.proposed portfolio.stage.shortlisted portfolio.stage.pending portfolio.stage.purchased portfolio.stage.rejected " +
         "portfolio.not_checked portfolio.today portfolio.days portfolio.expired guide.step guide.next guide.restart guide.warning_prefix")
        .Split(' ').Concat(from part in new[] { "title", "description", "action", "warning" } from i in Enumerable.Range(0, 5) select $"guide.{part}.{i}").ToArray();

    /// <summary>
    /// The file is written before Initialize runs, because Initialize is what reads the preference.
    /// </summary>
    static void Start(string preference)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(PreferenceFile)!);
        File.WriteAllText(PreferenceFile, preference);
        Localization.Initialize();
    }

    static string Texts()
    {
        var result = new DomainResult { Status = "Posiblemente libre", Confidence = "RDAP 404, no definitivo", Method = "RDAP oficial" };
        var soon = new PortfolioDomain { Stage = "Contratado", ExpiresOn = DateTime.Today.AddDays(3) };
        var expired = new PortfolioDomain { Stage = "Contratado", ExpiresOn = DateTime.Today.AddDays(-2) };
        // The deadlines are relative to today, so one entry has 3 days left and the other expired
        // 2 days ago.
        return string.Join(" | ", result.StatusDisplay, result.ConfidenceDisplay, result.MethodDisplay, soon.StageDisplay, new PortfolioDomain().RegistryStatusDisplay, soon.DeadlineText, expired.DeadlineText);
    }

    [Fact]
    public void Initialize_ShowsTheTextsOfThePreferredLanguage()
    {
        Start("""{"language":"es"}""");
        Assert.Equal("Posiblemente libre | RDAP 404, no definitivo | RDAP oficial | Contratado | Sin consultar | Quedan 3 días | Vencido hace 2 días", Texts());
        Start("""{"language":"en"}""");
        Assert.Equal("Possibly available | RDAP 404, not final | Official RDAP | Purchased | Not checked | 3 days left | Expired 2 days ago", Texts());
    }

    [Theory]
    [InlineData("es")]
    [InlineData("en")]
    public void T_ResolvesEveryKeyTheCodeLooksUp(string language)
    {
        Start($$"""{"language":"{{language}}"}""");
        Assert.Equal(language, Localization.Current);
        // A key counts as resolved when its text differs from the key itself; an unknown key comes
        // back unchanged.
        Assert.All(Keys, key => Assert.NotEqual(key, Localization.T(key)));
        Assert.Equal("clave.inexistente", Localization.T("clave.inexistente"));
    }

    [Fact]
    public void Initialize_FollowsTheSystemWithoutALanguagePreference()
    {
        var previous = CultureInfo.CurrentUICulture;
        try
        {
            CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
            Start("""{"language":"es"}""");
            // With no language field, the preference becomes "auto" and the current language
            // follows the UI culture "de". Status texts then show in English. The culture is
            // static, so the finally block restores it.
            Start("{}");
            Assert.Equal(("auto", "de"), (Localization.Preference, Localization.Current));
            Assert.Equal("Possibly available", new DomainResult { Status = "Posiblemente libre" }.StatusDisplay);
        }
        finally { CultureInfo.CurrentUICulture = previous; }
    }
}
