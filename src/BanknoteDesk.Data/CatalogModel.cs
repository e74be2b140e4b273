using BanknoteDesk.Core.Entities;
using Microsoft.EntityFrameworkCore;

namespace BanknoteDesk.Data;

/// <summary>
/// Catalogue mapping shared by CatalogDbContext and BanknoteDeskDbContext: what conventions miss.
/// </summary>
public static class CatalogModel
{
    public static void Configure(ModelBuilder b)
    {
        // Printer is a Person reached through PrinterId, with no collection on the other side.
        b.Entity<BanknoteVariant>()
            .HasOne(v => v.Printer).WithMany().HasForeignKey(v => v.PrinterId);
        b.Entity<BanknoteType>().HasIndex(t => t.CatalogCode);
        b.Entity<BanknoteAttribute>().HasIndex(a => new { a.Key, a.Value });
        b.Entity<AttributeDefinition>().HasIndex(d => d.Key);
        b.Entity<SourceLink>().HasIndex(l => new { l.EntityType, l.EntityId });
    }
}
