// Replacement for the NGUI UI kit: localized texts loaded from a CSV (KEY column, then one column a language).
using System;
using System.Collections.Generic;
using System.Text;

public static class Localization
{
    static string[] mLanguages = new string[0];
    static Dictionary<string, string[]> mDictionary = new Dictionary<string, string[]>();
    static string mLanguage;
    static int mIndex = -1;

    /// <summary>The language whose column Get reads.</summary>
    public static string language
    {
        get { return mLanguage; }
        set { mLanguage = value; mIndex = Array.IndexOf(mLanguages, value); }
    }

    /// <summary>First row "KEY" and the language names, then a key and its texts a row. Quoted fields may hold commas, "" and line breaks.</summary>
    public static bool LoadCSV(byte[] bytes)
    {
        if (bytes == null) return false;
        List<List<string>> rows = Parse(Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'));
        if (rows.Count == 0 || rows[0].Count < 2 || rows[0][0] != "KEY") return false;
        mLanguages = rows[0].GetRange(1, rows[0].Count - 1).ToArray();
        mDictionary = new Dictionary<string, string[]>();
        for (int i = 1; i < rows.Count; i++)
        {
            List<string> row = rows[i];
            if (row[0].Length > 0) mDictionary[row[0]] = row.GetRange(1, row.Count - 1).ToArray();
        }
        mIndex = Array.IndexOf(mLanguages, mLanguage);
        if (mIndex < 0)
        {
            mIndex = 0;
            mLanguage = mLanguages[0];
        }
        return true;
    }

    static List<List<string>> Parse(string text)
    {
        text = text.Replace("\r\n", "\n");
        List<List<string>> rows = new List<List<string>>();
        List<string> row = new List<string>();
        StringBuilder sb = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quoted)
            {
                if (c != '"') sb.Append(c);
                else if (i + 1 < text.Length && text[i + 1] == '"') { sb.Append('"'); i++; }
                else quoted = false;
            }
            else if (c == '"') quoted = true;
            else if (c == ',') { row.Add(sb.ToString()); sb.Clear(); }
            else if (c == '\n')
            {
                row.Add(sb.ToString());
                sb.Clear();
                rows.Add(row);
                row = new List<string>();
            }
            else sb.Append(c);
        }
        if (sb.Length > 0 || row.Count > 0)
        {
            row.Add(sb.ToString());
            rows.Add(row);
        }
        return rows;
    }

    /// <summary>The text of key in the current language, or the key itself when there is none.</summary>
    public static string Get(string key)
    {
        string[] vals;
        if (key != null && mDictionary.TryGetValue(key, out vals) && mIndex >= 0 && mIndex < vals.Length) return vals[mIndex];
        return key;
    }
}
