/*
 * Wraps the I2 localization manager: it merges extra CSV files from a Translations folder beside
 * the data folder into the first source, and looks up terms, falling back to the text after the
 * last slash. LocalizedTerm caches a term's translation with the language it was made for, and
 * LocalizedComplexString records only the language. Valid on either turns false once the current
 * language changes, telling the holder to rebuild.
 */
using UnityEngine;
using System.IO;
using I2.Loc;

public static class LocalizationUtilities
{
    public static void LoadTranslationsFromFile()
    {
        string dataPath = string.Format("{0}/../Translations", Application.dataPath);

        if (!Directory.Exists(dataPath))
        {
            // The default directory doesn't exist
            return;
        }

        string[] files = Directory.GetFiles(dataPath, "*.csv");

        // Every CSV is merged into source 0, which must already exist, in the order GetFiles
        // returns them.
        for (int i = 0; i < files.Length; i++)
        {
            // Read the csv
            string data = LocalizationReader.ReadCSVfile(files[i]);

            // Import, merging terms.
            LocalizationManager.Sources[0].Import_CSV(string.Empty, data, eSpreadsheetUpdateMode.Merge, ',');
        }
    }

    public static string TryTranslation(string term)
    {
        if (string.IsNullOrEmpty(term))
        {
            return string.Empty;
        }
        string translation;
        if (!LocalizationManager.TryGetTermTranslation(term, out translation))
        {
            // An untranslated term falls back to its last path segment, so "Items/Axe" gives
            // "Axe".
            translation = LocalizationUtilities.CleanUp(term);
        }

        return translation;
    }

    public static string CleanUp(string s) {
        if (string.IsNullOrEmpty(s)) {
            // Unlike TryTranslation, empty input gives null here rather than an empty string.
            return null;
        }
        int index = s.LastIndexOf('/');
        if (index < 0) {
            return s;
        }
        return s.Substring(index + 1);
    }
}
public struct LocalizedTerm
{
    public string String;

    private string _term;
    public string Language;

    public LocalizedTerm(string term = "")
    {
        _term = term;
        String = null;
        Language = LocalizationManager.CurrentLanguage;

        Recalculate();
    }

    /// <summary>
    /// As this is a struct, setting Term on a copy recomputes only that copy.
    /// </summary>
    public string Term
    {
        get
        {
            return _term;
        }
        set
        {
            _term = value;
            Recalculate();    
        }
    }

    public bool Valid
    {
        get
        {
            // Invalid when the language changed since the last successful lookup, or when a
            // non-empty term has no cached string.
            if (Language != LocalizationManager.CurrentLanguage || (string.IsNullOrEmpty(String) && !string.IsNullOrEmpty(Term)))
            {
                return false;
            }
            return true;
        }
    }

    public void Recalculate()
    {
        if (string.IsNullOrEmpty(Term))
        {
            return;
        }
        // On a miss String holds the raw term and Language is left unchanged, so after a language
        // switch a term with no translation stays invalid however often this runs.
        if (!LocalizationManager.TryGetTermTranslation(Term, out String))
        {
            String = Term;
        }
        else
        {
            Language = LocalizationManager.CurrentLanguage;
        }
    }
}

public struct LocalizedComplexString
{
    public string String;
    public string Language;

    public LocalizedComplexString(string s)
    {
        String = s;
        Language = LocalizationManager.CurrentLanguage;
    }

    public bool Valid
    {
        get
        {
            if (Language != LocalizationManager.CurrentLanguage)
            {
                return false;
            }
            return true;
        }
    }
}
