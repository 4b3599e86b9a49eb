/*
 * Loads per-language string tables from embedded JSON resources, picks a language from a saved
 * preference or the OS UI culture, and turns keys into text for code and for WPF elements.
 * Initialize must run first: it fills the tables and sets Current, which T, F and the Loc attached
 * property read. Select changes the preference, saves it to idioma.json under local application
 * data, pushes new text to every registered element through Loc.RefreshAll, then raises Changed.
 * Loc records elements weakly when their key is set and writes the translation into the property
 * that fits the element's type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;

namespace CyroRen;

/// <summary>Translations loaded from the embedded Languages/*.json, with English
/// fallback for any missing key. Language follows the OS and can be overridden in
/// Settings > Idioma. Everything is looked up by key, in code.</summary>
public static class Localization
{
    private static readonly Dictionary<string, Dictionary<string, string>> Tables =
        new(System.StringComparer.OrdinalIgnoreCase);

    private static readonly HashSet<string> Supported = new(System.StringComparer.OrdinalIgnoreCase)
    { "es", "en", "fr", "de", "pt", "it", "ca", "gl", "eu", "zh", "ja" };

    public static event System.Action? Changed;

    public static string Preference { get; private set; } = "auto";
    /// <summary>
    /// Until Initialize runs, lookups use the Spanish table, which is still empty then, so T
    /// returns the key itself.
    /// </summary>
    public static string Current { get; private set; } = "es";

    private static string SettingsPath =>
        Path.Combine(System.Environment.GetFolderPath(
            System.Environment.SpecialFolder.LocalApplicationData), "CyroRen", "idioma.json");

    private static string SystemLanguage()
    {
        string sys = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        return Supported.Contains(sys) ? sys : "en";
    }

    public static void Initialize()
    {
        foreach (var lang in Supported)
        {
            var res = $"CyroRen.Languages.{lang}.json";
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(res);
            // A missing resource or unreadable JSON leaves an empty table, so lookups for that
            // language fall through to the English and Spanish tables.
            if (stream == null) { Tables[lang] = new(); continue; }
            try
            {
                Tables[lang] = System.Text.Json.JsonSerializer
                    .Deserialize<Dictionary<string, string>>(stream) ?? new();
            }
            catch { Tables[lang] = new(); }
        }
        try
        {
            if (File.Exists(SettingsPath))
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(SettingsPath));
                string pref = doc.RootElement.GetProperty("language").GetString() ?? "auto";
                // An unsupported saved code keeps the default "auto", and any read or parse
                // failure also resets to "auto", so startup never fails on a bad settings file.
                if (pref == "auto" || Supported.Contains(pref))
                    Preference = pref;
            }
        }
        catch { Preference = "auto"; }
        Current = Preference == "auto" ? SystemLanguage() : Preference;
    }

    /// <summary>Translation for a key: current → English → Spanish → the key.</summary>
    public static string T(string key)
    {
        // Blank text in the current language counts as missing, but the English and Spanish
        // fallbacks accept any stored value, even an empty one.
        if (Tables.TryGetValue(Current, out var cur) &&
            cur.TryGetValue(key, out var v) && !string.IsNullOrWhiteSpace(v))
            return v;
        if (Tables.TryGetValue("en", out var en) && en.TryGetValue(key, out var e))
            return e;
        if (Tables.TryGetValue("es", out var es) && es.TryGetValue(key, out var s))
            return s;
        return key;
    }

    /// <summary>Formats the translation for a key with the given values, using the
    /// current culture.</summary>
    public static string F(string key, params object[] values)
        => string.Format(CultureInfo.CurrentCulture, T(key), values);

    /// <summary>Switch language ("auto" = follow the OS), persist, apply live.</summary>
    public static void Select(string value)
    {
        // Unknown codes are ignored without changing state or raising Changed.
        if (value != "auto" && !Supported.Contains(value)) return;
        Preference = value;
        Current = value == "auto" ? SystemLanguage() : value;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
            File.WriteAllText(SettingsPath,
                System.Text.Json.JsonSerializer.Serialize(new { language = Preference }));
        }
        catch { }
        Loc.RefreshAll();
        Changed?.Invoke();
    }
}

/// <summary>Attached property Loc.Key: registers the element as a language target
/// (Window/TextBlock/DataGrid column/header/content) and sets its translated text;
/// RefreshAll updates every live target.</summary>
public static class Loc
{
    public static readonly DependencyProperty KeyProperty =
        DependencyProperty.RegisterAttached("Key", typeof(string), typeof(Loc),
            new PropertyMetadata(null, OnKeyChanged));

    /// <summary>
    /// Weak references let closed windows and their elements be collected instead of being held by
    /// this list.
    /// </summary>
    private static readonly List<WeakReference<DependencyObject>> Targets = new();

    public static string GetKey(DependencyObject obj) => (string)obj.GetValue(KeyProperty);
    public static void SetKey(DependencyObject obj, string value) => obj.SetValue(KeyProperty, value);

    private static void OnKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
    {
        // Clearing the key to null registers nothing and leaves the current text in place.
        if (args.NewValue is not string) return;
        Targets.Add(new WeakReference<DependencyObject>(d));
        Apply(d);
    }

    private static void Apply(DependencyObject d)
    {
        string key = GetKey(d);
        if (string.IsNullOrEmpty(key)) return;
        string t = Localization.T(key);
        switch (d)
        {
            case Window w: w.Title = t; break;
            case TextBlock tb: tb.Text = t; break;
            case DataGridColumn c: c.Header = t; break;
            // This case must stay above ContentControl: HeaderedContentControl derives from
            // ContentControl, so the later case would otherwise catch it and set Content instead
            // of Header.
            case HeaderedContentControl h: h.Header = t; break;   // GroupBox, Expander, TabItem
            case ContentControl cc: cc.Content = t; break;
        }
    }

    public static void RefreshAll()
    {
        // The loop runs backwards so RemoveAt on collected entries does not shift the indexes
        // still to visit.
        for (int i = Targets.Count - 1; i >= 0; i--)
        {
            if (!Targets[i].TryGetTarget(out var d)) { Targets.RemoveAt(i); continue; }
            Apply(d);
        }
    }
}
