using BanknoteDesk.Core.Entities;
using Microsoft.EntityFrameworkCore;

namespace BanknoteDesk.Data;

/// <summary>
/// User-side context: the collector's own data only (collection, wishlist, storage, media,
/// transactions, tags, custom fields, catalogue overrides). Catalogue rows are read through
/// CatalogDbContext and linked by plain ids.
/// </summary>
public class UserDbContext : DbContext
{
    public UserDbContext(DbContextOptions<UserDbContext> options)
        : base(options) { }

    public DbSet<CollectionItem> CollectionItems => Set<CollectionItem>();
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
        base.OnModelCreating(b);
        UserModel.Configure(b);
    }

    protected override void ConfigureConventions(ModelConfigurationBuilder b)
    {
        // Same decimal convention as the catalogue context.
        b.Properties<decimal>().HaveConversion<double>();
    }
}
