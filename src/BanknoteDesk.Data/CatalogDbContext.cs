using BanknoteDesk.Core.Entities;
using Microsoft.EntityFrameworkCore;
using System.Threading;
using System.Threading.Tasks;

namespace BanknoteDesk.Data;

/// <summary>
/// Catalogue-side context: the reference entities only (countries,
/// issuers, types, variants, people, signatures, catalogue numbers,
/// values, sources, images, attributes).
/// </summary>
public class CatalogDbContext : DbContext
{
    /// <summary>
    /// Holds only the catalogue sets; user-domain entities are not mapped here, so queries for
    /// holdings or wishlist go through UserDbContext.
    /// </summary>
    public CatalogDbContext(DbContextOptions<CatalogDbContext> options)
        : base(options) { }

    public DbSet<Country> Countries => Set<Country>();
    public DbSet<Issuer> Issuers => Set<Issuer>();
    public DbSet<Currency> Currencies => Set<Currency>();
    public DbSet<HistoricalPeriod> HistoricalPeriods => Set<HistoricalPeriod>();
    public DbSet<BanknoteType> BanknoteTypes => Set<BanknoteType>();
    public DbSet<BanknoteVariant> BanknoteVariants => Set<BanknoteVariant>();
    public DbSet<Person> People => Set<Person>();
    public DbSet<BanknotePerson> BanknotePeople => Set<BanknotePerson>();
    public DbSet<Signature> Signatures => Set<Signature>();
    public DbSet<SignatureCombination> SignatureCombinations => Set<SignatureCombination>();
    public DbSet<SignatureCombinationMember> SignatureCombinationMembers => Set<SignatureCombinationMember>();
    public DbSet<CatalogReference> CatalogReferences => Set<CatalogReference>();
    public DbSet<BanknoteReferenceNumber> BanknoteReferenceNumbers => Set<BanknoteReferenceNumber>();
    public DbSet<Valuation> Valuations => Set<Valuation>();
    public DbSet<Source> Sources => Set<Source>();
    public DbSet<SourceLink> SourceLinks => Set<SourceLink>();
    public DbSet<MediaAsset> MediaAssets => Set<MediaAsset>();
    public DbSet<AttributeDefinition> AttributeDefinitions => Set<AttributeDefinition>();
    public DbSet<BanknoteAttribute> BanknoteAttributes => Set<BanknoteAttribute>();

    protected override void OnModelCreating(ModelBuilder b)
    {
        base.OnModelCreating(b);
        // Uses the same catalogue mapping as the combined context so both produce the same schema
        // for these tables.
        CatalogModel.Configure(b);
    }

    protected override void ConfigureConventions(ModelConfigurationBuilder b)
    {
        // Kept identical to the combined context, otherwise the same column could be read with a
        // different type.
        b.Properties<decimal>().HaveConversion<double>();
    }

    public override int SaveChanges(bool acceptAllChangesOnSuccess)
    {
        // The count is captured before the checkpoint so a failed checkpoint never changes what
        // the caller sees.
        var n = base.SaveChanges(acceptAllChangesOnSuccess);
        // Fold the WAL into the main database file so the catalogue stays
        // a single file.
        try { Database.ExecuteSqlRaw("PRAGMA wal_checkpoint(TRUNCATE);"); } catch { }
        return n;
    }

    public override async Task<int> SaveChangesAsync(
        bool acceptAllChangesOnSuccess, CancellationToken ct = default)
    {
        var n = await base.SaveChangesAsync(acceptAllChangesOnSuccess, ct);
        // The checkpoint runs only after a successful save, and any failure, such as a busy
        // database, is swallowed, so the WAL file may remain until a later save; cancellation
        // during the checkpoint is also swallowed.
        try { await Database.ExecuteSqlRawAsync("PRAGMA wal_checkpoint(TRUNCATE);", ct); } catch { }
        return n;
    }
}
