/*
 * Records where information came from, with a reliability level that defaults to Medium. A
 * SourceLink attaches a source to any entity by a type-name string and an id, optionally to one
 * field. It therefore has no typed foreign key to its target.
 */
namespace BanknoteDesk.Core.Entities;

public class Source
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Title { get; set; } = string.Empty;
    public SourceType SourceType { get; set; }
    public string? AuthorOrOrganization { get; set; }
    public string? Url { get; set; }
    public string? PublicationDate { get; set; }
    public string? AccessedAt { get; set; }
    public ReliabilityLevel ReliabilityLevel { get; set; } = ReliabilityLevel.Medium;
    public string? LicenseOrRights { get; set; }
    public string? Notes { get; set; }
}

public class SourceLink
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid SourceId { get; set; }
    public Source? Source { get; set; }
    public string EntityType { get; set; } = string.Empty;
    public Guid EntityId { get; set; }
    public string? FieldName { get; set; }
    public string? CitationNote { get; set; }
}
