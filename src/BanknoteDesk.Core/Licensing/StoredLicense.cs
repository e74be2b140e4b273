/*
 * Keeps the raw license token string and when it was last validated, if ever.
 */
namespace BanknoteDesk.Core.Licensing;

public class StoredLicense
{
    public string RawToken { get; set; } = "";
    public DateTime? LastValidationAt { get; set; }
}
