/*
 * Links a banknote type to a person in a given role, with optional notes, as its own entity.
 */
namespace BanknoteDesk.Core.Entities;

public class BanknotePerson
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid BanknoteTypeId { get; set; }
    public BanknoteType? BanknoteType { get; set; }
    public Guid PersonId { get; set; }
    public Person? Person { get; set; }
    public PersonRole Role { get; set; }
    public string? Notes { get; set; }
}
