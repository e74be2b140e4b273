/*
 * Records a note issuer with its type, optional country, short name, string dates, description and
 * website.
 */
using System.ComponentModel.DataAnnotations.Schema;
using BanknoteDesk.Core;

namespace BanknoteDesk.Core.Entities;

public class Issuer
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    [NotMapped]
    public string NameLocalized => CatalogTerms.Issuer(Name) ?? Name;
    /// <summary>
    /// New issuers default to CentralBank.
    /// </summary>
    public IssuerType IssuerType { get; set; } = IssuerType.CentralBank;
    public Guid? CountryId { get; set; }
    public Country? Country { get; set; }
    public string? ShortName { get; set; }
    public string? StartDate { get; set; }
    public string? EndDate { get; set; }
    public string? Description { get; set; }
    public string? OfficialWebsite { get; set; }
}
