using BanknoteDesk.Core.Entities;
using Microsoft.EntityFrameworkCore;

namespace BanknoteDesk.Data;

/// <summary>
/// User mapping shared by UserDbContext and BanknoteDeskDbContext; it holds no catalogue table.
/// </summary>
public static class UserModel
{
    public static void Configure(ModelBuilder b)
    {
        // One override per catalogue type (the same index AppDatabaseInitializer creates).
        b.Entity<CatalogTypeOverride>().HasIndex(o => o.CatalogItemId).IsUnique();
        b.Entity<CollectionItem>().HasIndex(c => c.CatalogItemId);
        b.Entity<WishlistItem>().HasIndex(w => w.CatalogItemId);
    }
}
