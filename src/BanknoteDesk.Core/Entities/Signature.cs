/*
 * Models signatures and the ordered sets in which they appear together. A Signature may point to a
 * Person and carries a role title and a date span as strings. A SignatureCombination groups
 * signatures through SignatureCombinationMember rows, whose SortOrder gives each signature's
 * position in the set.
 */
namespace BanknoteDesk.Core.Entities;

public class Signature
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid? PersonId { get; set; }
    public Person? Person { get; set; }
    public string? RoleTitle { get; set; }
    public string? StartDate { get; set; }
    public string? EndDate { get; set; }
    public string? SignatureImagePath { get; set; }
    public string? Notes { get; set; }
}

public class SignatureCombination
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string? CombinationCode { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    /// <summary>
    /// Starts empty and holds member rows, not Signature objects directly.
    /// </summary>
    public List<SignatureCombinationMember> Members { get; set; } = [];
    public string? StartDate { get; set; }
    public string? EndDate { get; set; }
    public string? Notes { get; set; }
}

public class SignatureCombinationMember
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid SignatureCombinationId { get; set; }
    public SignatureCombination? SignatureCombination { get; set; }
    public Guid SignatureId { get; set; }
    public Signature? Signature { get; set; }
    public int SortOrder { get; set; }
}
