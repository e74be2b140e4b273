/*
 * An Entity Framework Core context that maps the catalogue entities and the user-domain entities
 * together in one model. Model setup is delegated to CatalogModel.Configure and then
 * UserModel.Configure on the same builder, so the catalogue part matches CatalogDbContext, which
 * runs only the catalogue configuration. A convention turns every decimal property into a double
 * column.
 */
using BanknoteDesk.Core.Entities;
using Microsoft.EntityFrameworkCore;

namespace BanknoteDesk.Data;

public class BanknoteDeskDbContext : DbContext
{
    /// <summary>
    /// The generic options type lets this context be configured separately from CatalogDbContext.
    /// </summary>
    public BanknoteDeskDbContext(DbContextOptions<BanknoteDeskDbContext> options)
        : base(options) { }

    // ---- Catalog core ----
    public DbSet<Country> Countries => Set<Country>();
    /// <summary>
    /// Each set calls Set&lt;T&gt;() on every access instead of storing an instance, so no setters
    /// are needed.
    /// </summary>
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

    // ---- User domain ----
    public DbSet<CollectionItem> CollectionItems => Set<CollectionItem>();
    /// <summary>
    /// These user-domain sets exist only in this context, so a query touching both holdings and
    /// catalogue rows has to use this one.
    /// </summary>
    public DbSet<WishlistItem> WishlistItems => Set<WishlistItem>();
    public DbSet<StorageLocation> StorageLocations => Set<StorageLocation>();
    public DbSet<UserMedia> UserMedia => Set<UserMedia>();
    public DbSet<Transaction> Transactions => Set<Transaction>();
    public DbSet<SaleRecord> SaleRecords => Set<SaleRecord>();
    public DbSet<Tag> Tags => Set<Tag>();
    public DbSet<CollectionItemTag> CollectionItemTags => Set<CollectionItemTag>();
    public DbSet<CustomField> CustomFields => Set<CustomField>();
    public DbSet<CustomFieldValue> CustomFieldValues => Set<CustomFieldValue>();
    public DbSet<CatalogTypeOverride> CatalogTypeOverrides => Set<CatalogTypeOverride>();

    protected override void OnModelCreating(ModelBuilder b)
    {
        // UserModel runs after CatalogModel on the same builder, so it sees entities the catalogue
        // part has already configured.
        base.OnModelCreating(b);
        CatalogModel.Configure(b);
        UserModel.Configure(b);
    }

    /// SQLite has no native decimal type — store decimal properties
    /// as double.
    protected override void ConfigureConventions(ModelConfigurationBuilder b)
    {
        // The conversion covers every decimal property in both model parts; a price of 12.34m
        // round-trips as the double 12.34, and values needing more precision than a double holds
        // come back rounded.
        b.Properties<decimal>().HaveConversion<double>();
    }
}
