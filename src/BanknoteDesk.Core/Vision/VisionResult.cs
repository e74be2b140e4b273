namespace BanknoteDesk.Core.Vision;

/// <summary>
/// What a vision provider read from the photos; Error says why when Success is false.
/// </summary>
public class VisionResult
{
    public bool Success { get; set; }
    public string? Error { get; set; }
    public string? Authority { get; set; }
    public string? Denomination { get; set; }
    public string? Mint { get; set; }
    public string? Material { get; set; }
    public string? DateText { get; set; }
    public string? ObverseLegend { get; set; }
    public string? ReverseLegend { get; set; }
    public string? Confidence { get; set; }
    public string? Description { get; set; }
}
