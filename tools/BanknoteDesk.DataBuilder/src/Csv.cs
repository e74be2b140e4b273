/*
 * Reads CSV files into typed staging rows. Parse splits the raw text into records with a
 * quote-aware state machine. Read then takes the first record as the header, maps each column to a
 * property, and fills a new row from each non-blank record.
 */
using System.Reflection;
using System.Text;

namespace BanknoteDesk.DataBuilder;

/// <summary>CSV (RFC 4180, UTF-8) read into staging rows: snake_case headers name the row properties.</summary>
public static class Csv
{
    public static List<T> Read<T>(string path) where T : new()
    {
        var records = Parse(File.ReadAllText(path));
        if (records.Count == 0) return new();
        // A header such as "catalog_code" becomes "catalogcode" and matches CatalogCode regardless
        // of case. An unknown column throws and names the file. Cells are assigned as strings, so
        // a non-string property makes SetValue throw.
        var props = records[0].Select(h => typeof(T).GetProperty(h.Trim().Replace("_", ""),
                BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance)
            ?? throw new InvalidDataException($"{Path.GetFileName(path)}: unknown column '{h}'")).ToArray();
        var rows = new List<T>();
        // Blank lines are skipped; empty cells stay null.
        foreach (var record in records.Skip(1).Where(r => r.Any(f => f.Length > 0)))
        {
            var row = new T();
            // A short record leaves the remaining properties null; extra fields beyond the header
            // are ignored.
            for (int i = 0; i < props.Length && i < record.Count; i++)
                if (record[i].Length > 0) props[i].SetValue(row, record[i]);
            rows.Add(row);
        }
        return rows;
    }

    /// <summary>Splits text into records of fields: quoted fields may hold commas, doubled quotes and line breaks.</summary>
    public static List<List<string>> Parse(string text)
    {
        var records = new List<List<string>>();
        var record = new List<string>();
        var field = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quoted)
            {
                // Inside quotes, "" becomes a single quote and a lone quote ends the quoted
                // section; a quote that appears in the middle of an unquoted field also starts
                // quoting.
                if (c != '"') field.Append(c);
                else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                else quoted = false;
            }
            else if (c == '"') quoted = true;
            else if (c == ',') { record.Add(field.ToString()); field.Clear(); }
            else if (c is '\r' or '\n')
            {
                // CRLF is consumed as one line break, so Windows files do not produce empty
                // records.
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                record.Add(field.ToString()); field.Clear();
                records.Add(record); record = new();
            }
            else field.Append(c);
        }
        // Keeps a final record that has no trailing newline: "a,b" and "a,b\n" both give [[a, b]],
        // while "a," gives [a, ""].
        if (field.Length > 0 || record.Count > 0) { record.Add(field.ToString()); records.Add(record); }
        return records;
    }
}
