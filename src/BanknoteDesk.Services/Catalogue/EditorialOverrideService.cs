/*
 * Stores user edits to catalogue banknote types as sparse override rows in the user database and
 * overlays them onto loaded types when they are read. SaveAsync compares the edited type with a
 * fresh no-tracking copy of the catalogue row, keeps only the fields and image choices that
 * differ, and deletes the row once nothing is left. ApplyAsync and ApplyOneAsync fetch override
 * rows by type id and copy their non-null fields onto the given in-memory types, and ResetAsync
 * deletes a row outright. The catalogue context is only ever read.
 */
using BanknoteDesk.Core;
using BanknoteDesk.Core.Entities;
using BanknoteDesk.Data;
using BanknoteDesk.Core.Catalogue;
using Microsoft.EntityFrameworkCore;

namespace BanknoteDesk.Services.Catalogue
{
    /// <summary>
    /// Live overlay of <see cref="CatalogTypeOverride"/> onto the loaded attested definition.
    /// Never mutates the catalogue DB and never touches collection snapshot rows.
    /// </summary>
    public class EditorialOverrideService : IEditorialOverrideService
    {
        /// <summary>
        /// Holds the override rows; the only context this service saves.
        /// </summary>
        private readonly UserDbContext _user;
        /// <summary>
        /// Read only by SaveAsync, to get the unedited values to diff against.
        /// </summary>
        private readonly CatalogDbContext _catalog;

        public EditorialOverrideService(UserDbContext user, CatalogDbContext catalog)
        {
            _user = user;
            _catalog = catalog;
        }

        public async Task SaveAsync(BanknoteType edited, string? obverseImagePath, string? reverseImagePath,
                                    bool clearObverse = false, bool clearReverse = false,
                                    CancellationToken ct = default)
        {
            // Only the fields that differ from the attested definition are stored (null = inherit).
            var orig = await _catalog.BanknoteTypes.AsNoTracking().Include(x => x.ReferenceNumbers).FirstOrDefaultAsync(x => x.Id == edited.Id, ct);

            // Loaded with tracking, so changes to an existing row's fields are saved by
            // SaveChangesAsync without an explicit update call.
            var ov = await _user.CatalogTypeOverrides.FirstOrDefaultAsync(x => x.CatalogItemId == edited.Id, ct);
            var isNew = ov is null;
            // A new row is not added yet; whether it is added depends on the IsEmpty check below.
            ov ??= new CatalogTypeOverride { CatalogItemId = edited.Id };

            // If the catalogue row is missing, orig is null and every edited value differs, so all
            // of them are stored; for example, edited Title "10 Dollars" against a null original
            // is kept as "10 Dollars".
            ov.Title = Diff(edited.Title, orig?.Title);
            ov.Subtitle = Diff(edited.Subtitle, orig?.Subtitle);
            ov.DenominationDisplay = Diff(edited.DenominationDisplay, orig?.DenominationDisplay);
            ov.Material = Diff(edited.Material, orig?.Material);
            ov.SeriesName = Diff(edited.SeriesName, orig?.SeriesName);
            ov.TypeName = Diff(edited.TypeName, orig?.TypeName);
            ov.PrimarySubject = Diff(edited.PrimarySubject, orig?.PrimarySubject);
            // Dimensions are compared as nullable numbers: original 150 and edited 155 stores 155,
            // edited 150 stores null, and an edited null also stores null, which inherits the
            // catalogue value.
            ov.WidthMm = edited.WidthMm != orig?.WidthMm ? edited.WidthMm : null;
            ov.HeightMm = edited.HeightMm != orig?.HeightMm ? edited.HeightMm : null;
            ov.WatermarkDescription = Diff(edited.WatermarkDescription, orig?.WatermarkDescription);
            ov.IssueStartDate = Diff(edited.IssueStartDate, orig?.IssueStartDate);
            ov.IssueEndDate = Diff(edited.IssueEndDate, orig?.IssueEndDate);
            ov.CatalogSummary = Diff(edited.CatalogSummary, orig?.CatalogSummary);
            ov.FrontDescription = Diff(edited.FrontDescription, orig?.FrontDescription);
            ov.BackDescription = Diff(edited.BackDescription, orig?.BackDescription);
            ov.CollectorNotes = Diff(edited.CollectorNotes, orig?.CollectorNotes);
            // Only the first reference number is compared; when the edited type has none, the
            // stored reference is null and the catalogue value is inherited.
            ov.ReferenceNumber = edited.ReferenceNumbers.FirstOrDefault()?.ReferenceNumber is { } reference
                ? Diff(reference, orig?.ReferenceNumbers.FirstOrDefault()?.ReferenceNumber) : null;

            // A new path wins over the clear flag, and each sets the other's state back; when
            // neither is given, an existing row keeps its earlier image choice for that side.
            if (!string.IsNullOrWhiteSpace(obverseImagePath)) { ov.ObverseImagePath = obverseImagePath; ov.ObverseImageCleared = false; }
            else if (clearObverse) { ov.ObverseImagePath = null; ov.ObverseImageCleared = true; }

            if (!string.IsNullOrWhiteSpace(reverseImagePath)) { ov.ReverseImagePath = reverseImagePath; ov.ReverseImageCleared = false; }
            else if (clearReverse) { ov.ReverseImagePath = null; ov.ReverseImageCleared = true; }
            // UpdatedAt is set before the emptiness check, and IsEmpty ignores it, so a timestamp
            // alone never keeps a row alive.
            ov.UpdatedAt = DateTime.UtcNow;

            // An empty new row is never added and an empty existing row is deleted, so editing
            // every field back to the catalogue values removes the override; SaveChangesAsync runs
            // in all three cases.
            if (IsEmpty(ov))
            {
                if (!isNew) _user.CatalogTypeOverrides.Remove(ov);
            }
            else if (isNew)
            {
                _user.CatalogTypeOverrides.Add(ov);
            }
            await _user.SaveChangesAsync(ct);
        }

        public async Task ApplyAsync(IReadOnlyCollection<BanknoteType> types, CancellationToken ct = default)
        {
            // Both early returns skip the dictionary work and leave the types untouched, and the
            // first also skips the query.
            if (types.Count == 0) return;
            var ids = types.Select(t => t.Id).ToList();
            var overrides = await _user.CatalogTypeOverrides.AsNoTracking()
                .Where(o => ids.Contains(o.CatalogItemId)).ToListAsync(ct);
            if (overrides.Count == 0) return;

            // Assumes at most one override row per type id, since ToDictionary throws on a
            // repeated key.
            var byType = overrides.ToDictionary(o => o.CatalogItemId);
            // Types are changed in place, so callers see the overlay on the instances they passed
            // in.
            foreach (var t in types)
                if (byType.TryGetValue(t.Id, out var o))
                    Overlay(t, o);
        }

        public async Task ApplyOneAsync(BanknoteType? type, CancellationToken ct = default)
        {
            if (type is null) return;
            var o = await _user.CatalogTypeOverrides.AsNoTracking()
                .FirstOrDefaultAsync(x => x.CatalogItemId == type.Id, ct);
            // No row means the type is returned exactly as loaded from the catalogue.
            if (o is not null) Overlay(type, o);
        }

        public async Task ResetAsync(Guid catalogItemId, CancellationToken ct = default)
        {
            // Loaded with tracking so Remove can delete it; a missing row returns without calling
            // SaveChangesAsync.
            var o = await _user.CatalogTypeOverrides.FirstOrDefaultAsync(x => x.CatalogItemId == catalogItemId, ct);
            if (o is null) return;
            _user.CatalogTypeOverrides.Remove(o);
            await _user.SaveChangesAsync(ct);
        }

        public Task<bool> HasOverrideAsync(Guid catalogItemId, CancellationToken ct = default)
            => _user.CatalogTypeOverrides.AsNoTracking().AnyAsync(x => x.CatalogItemId == catalogItemId, ct);

        /// <summary>
        /// Null override fields leave the catalogue value as is, and non-null ones replace it; a
        /// reference number overwrites the first entry, or is added as a new entry when the list is
        /// empty.
        /// </summary>
        private static void Overlay(BanknoteType t, CatalogTypeOverride o)
        {
            if (o.Title is not null) t.Title = o.Title;
            if (o.Subtitle is not null) t.Subtitle = o.Subtitle;
            if (o.DenominationDisplay is not null) t.DenominationDisplay = o.DenominationDisplay;
            if (o.Material is not null) t.Material = o.Material;
            if (o.SeriesName is not null) t.SeriesName = o.SeriesName;
            if (o.TypeName is not null) t.TypeName = o.TypeName;
            if (o.PrimarySubject is not null) t.PrimarySubject = o.PrimarySubject;
            if (o.WidthMm.HasValue) t.WidthMm = o.WidthMm;
            if (o.HeightMm.HasValue) t.HeightMm = o.HeightMm;
            if (o.WatermarkDescription is not null) t.WatermarkDescription = o.WatermarkDescription;
            if (o.IssueStartDate is not null) t.IssueStartDate = o.IssueStartDate;
            if (o.IssueEndDate is not null) t.IssueEndDate = o.IssueEndDate;
            if (o.CatalogSummary is not null) t.CatalogSummary = o.CatalogSummary;
            if (o.FrontDescription is not null) t.FrontDescription = o.FrontDescription;
            if (o.BackDescription is not null) t.BackDescription = o.BackDescription;
            if (o.CollectorNotes is not null) t.CollectorNotes = o.CollectorNotes;
            if (o.ReferenceNumber is not null)
            {
                if (t.ReferenceNumbers.FirstOrDefault() is { } first) first.ReferenceNumber = o.ReferenceNumber;
                else t.ReferenceNumbers.Add(new BanknoteReferenceNumber { BanknoteTypeId = t.Id, ReferenceNumber = o.ReferenceNumber });
            }

            // A dedicated uploaded image replaces the obverse/reverse media views for this type.
            if (o.ObverseImageCleared) t.Media.RemoveAll(m => m.Side == BanknoteSide.Front);
            else if (!string.IsNullOrWhiteSpace(o.ObverseImagePath)) SetMedia(t, BanknoteSide.Front, o.ObverseImagePath!);
            // The clear flag is checked before the path, so a side that is both cleared and given
            // a path ends up with no media for that side.
            if (o.ReverseImageCleared) t.Media.RemoveAll(m => m.Side == BanknoteSide.Back);
            else if (!string.IsNullOrWhiteSpace(o.ReverseImagePath)) SetMedia(t, BanknoteSide.Back, o.ReverseImagePath!);
        }

        /// <summary>
        /// Every existing asset for the side is removed first, so the side ends up with exactly one
        /// uploaded image, marked not publishable and with rights still to check.
        /// </summary>
        private static void SetMedia(BanknoteType t, BanknoteSide side, string path)
        {
            t.Media.RemoveAll(m => m.Side == side);
            t.Media.Add(new MediaAsset
            {
                BanknoteTypeId = t.Id,
                Side = side,
                FilePath = path,
                PublicationAllowed = false,
                RightsStatus = MediaRightsStatus.RightsToCheck,
            });
        }

        /// <summary>Null when the edited value matches the original, so it inherits.</summary>
        private static string? Diff(string edited, string? original)
            => string.Equals(edited, original, StringComparison.Ordinal) ? null : edited;

        /// <summary>
        /// Whitespace-only image paths count as empty, and CatalogItemId and UpdatedAt play no
        /// part, so a row holding only those is treated as empty.
        /// </summary>
        private static bool IsEmpty(CatalogTypeOverride o) =>
            o.Title is null && o.Subtitle is null && o.DenominationDisplay is null && o.Material is null
            && o.SeriesName is null && o.TypeName is null && o.PrimarySubject is null
            && o.WidthMm is null && o.HeightMm is null && o.WatermarkDescription is null
            && o.IssueStartDate is null && o.IssueEndDate is null && o.CatalogSummary is null
            && o.FrontDescription is null && o.BackDescription is null && o.CollectorNotes is null && o.ReferenceNumber is null
            && string.IsNullOrWhiteSpace(o.ObverseImagePath) && string.IsNullOrWhiteSpace(o.ReverseImagePath)
            && !o.ObverseImageCleared && !o.ReverseImageCleared;
    }
}
