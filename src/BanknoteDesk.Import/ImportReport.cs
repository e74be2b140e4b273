/*
 * Accumulates the counters and per-record anomalies of one import run, then renders them as a text
 * summary or as a CSV. Callers set Source and raise the counters themselves. Nothing here checks
 * that the imported, rejected, duplicate and excluded counts add up to RecordsRead.
 */
namespace BanknoteDesk.Import;

public class ImportReport
{
    public string Source { get; set; } = "";

    public int RecordsRead { get; set; }
    public int RecordsImported { get; set; }
    public int RecordsRejected { get; set; }
    public int Duplicates { get; set; }
    public int Excluded { get; set; }

    public int MissingDenomination { get; set; }
    public int MissingMint { get; set; }
    public int MissingDates { get; set; }
    public int MissingAuthority { get; set; }

    /// <summary>
    /// Keeps anomalies in the order they were added, and repeated ids are allowed.
    /// </summary>
    public List<(string Id, string Reason)> Anomalies { get; } = new();

    public void AddAnomaly(string id, string reason) =>
        Anomalies.Add((id, reason));

    /// <summary>
    /// Labels are padded with spaces so the values line up in one column. Missing authority is
    /// printed before denomination, unlike the property order.
    /// </summary>
    public string ToSummary()
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"{Source}");
        sb.AppendLine();
        sb.AppendLine($"Records read          {RecordsRead}");
        sb.AppendLine($"Records imported      {RecordsImported}");
        sb.AppendLine($"Records rejected      {RecordsRejected}");
        sb.AppendLine($"Duplicates            {Duplicates}");
        sb.AppendLine($"Excluded (non émis)   {Excluded}");
        sb.AppendLine($"Missing authority     {MissingAuthority}");
        sb.AppendLine($"Missing denomination  {MissingDenomination}");
        sb.AppendLine($"Missing mint          {MissingMint}");
        sb.AppendLine($"Missing dates         {MissingDates}");
        return sb.ToString();
    }

    public string ToAnomaliesCsv()
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("id,reason");
        foreach (var (id, reason) in Anomalies)
            sb.AppendLine($"\"{id.Replace("\"", "\"\"")}\",\"{reason.Replace("\"", "\"\"")}\"");
        return sb.ToString();
    }
}
