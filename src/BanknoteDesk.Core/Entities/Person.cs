/*
 * A named person with optional birth and death dates kept as strings, a biography and a website.
 */
namespace BanknoteDesk.Core.Entities;

public class Person
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string DisplayName { get; set; } = string.Empty;
    public string? BirthDate { get; set; }
    public string? DeathDate { get; set; }
    public string? Biography { get; set; }
    public string? Website { get; set; }
}
