/*
 * Turns staging rows into catalog entities. It makes one pass over the type rows, then separate
 * passes over the variant, media, attribute and definition rows. Each accepted type row becomes a
 * BanknoteType linked to shared Country, Issuer, Currency, HistoricalPeriod and CatalogReference
 * objects, which per-call dictionaries create once per name, ignoring case. Every id comes from
 * StableGuid over a prefixed natural key, so the same input gives the same ids on each run. Later
 * passes find parents through the code-to-type dictionary filled by the first pass. Row problems
 * go into the report as anomalies, and the row is then skipped or kept with defaults.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using BanknoteDesk.Core;
using BanknoteDesk.Core.Entities;

namespace BanknoteDesk.Import.Staging;

/// <summary>
/// Transforms staging rows into the curated catalog model. Performs Country/Issuer/Currency/etc.
/// resolution, identifier normalization and standardized enum inference (best-effort).
/// </summary>
public class BanknoteImporter
{
    // Stable GUIDs derived from SHA-1 of natural keys, so re-imports yield identical ids.
    private static readonly byte[] GuidNamespace = new Guid("b7d1a5e2-6c34-4f8a-9e21-0a2b3c4d5e6f").ToByteArray();

    /// <summary>
    /// Only typeRows is required; any other source may be null and is then skipped. The
    /// dictionaries below live for one call, so two calls share no entity objects, though their ids
    /// still match because they are hashed from names.
    /// </summary>
    public ImportResult Import(
        IEnumerable<BanknoteTypeRow> typeRows,
        IEnumerable<BanknoteVariantRow>? variantRows = null,
        IEnumerable<BanknoteMediaRow>? mediaRows = null,
        IEnumerable<BanknoteAttributeRow>? attributeRows = null,
        IEnumerable<AttributeDefinitionRow>? definitionRows = null)
    {
        var result = new ImportResult();
        // These caches match names ignoring case and keep the first trimmed spelling seen, both as
        // the display name and in the hashed id, so "france" after "France" reuses the France
        // entity.
        var countriesByName = new Dictionary<string, Country>(StringComparer.OrdinalIgnoreCase);
        var issuersByName = new Dictionary<string, Issuer>(StringComparer.OrdinalIgnoreCase);
        var currenciesByName = new Dictionary<string, Currency>(StringComparer.OrdinalIgnoreCase);
        var periodsByName = new Dictionary<string, HistoricalPeriod>(StringComparer.OrdinalIgnoreCase);
        var references = new Dictionary<string, CatalogReference>(StringComparer.OrdinalIgnoreCase);
        // Catalog code -> recto type, for attaching variants/media afterwards.
        var typesByCode = new Dictionary<string, BanknoteType>(StringComparer.OrdinalIgnoreCase);

        foreach (var row in typeRows)
        {
            // Each row leaves by exactly one of the four paths below (rejected, duplicate,
            // excluded, imported), so at the end RecordsRead equals their sum; a missing title
            // only adds an anomaly.
            result.Report.RecordsRead++;
            string? typeCode = row.CatalogCode?.Trim();
            if (string.IsNullOrWhiteSpace(typeCode))
            {
                result.Report.RecordsRejected++;
                result.Report.AddAnomaly(row.Title ?? "(sans titre)", "catalog_code manquant");
                continue;
            }

            // Only imported codes are in typesByCode, so a code whose earlier row was excluded as
            // essay/specimen is not counted as a duplicate on a later row; "F-12" and "f-12" do
            // collide, and the first one wins.
            if (typesByCode.ContainsKey(typeCode))
            {
                result.Report.Duplicates++;
                result.Report.AddAnomaly(typeCode, "catalog_code en double (ignoré)");
                continue;
            }
            if (string.IsNullOrWhiteSpace(row.Title))
            {
                result.Report.AddAnomaly(typeCode, "title manquant");
            }

            var category = ParseCategory(row.BanknoteCategory, row.Issuer);
            // EssaySpecimen can only come from an explicit category value, since inference never
            // returns it; such rows are neither imported nor stored for later attachment.
            if (category == BanknoteCategory.EssaySpecimen)
            {
                result.Report.Excluded++;
                result.Report.AddAnomaly(typeCode, "jamais émis (essai/spécimen) — exclu du catalogue");
                continue;
            }

            // The id hashes "type:" plus the trimmed code as written, and a blank title falls back
            // to the code; an unparseable denomination or dimension becomes null rather than
            // rejecting the row.
            var bt = new BanknoteType
            {
                Id = StableGuid("type:" + typeCode),
                CatalogCode = typeCode,
                Title = string.IsNullOrWhiteSpace(row.Title) ? typeCode : row.Title.Trim(),
                TypeName = row.TypeName,
                SeriesName = row.SeriesName,
                DenominationValue = ParseDecimal(row.DenominationValue),
                DenominationDisplay = row.DenominationDisplay,
                IssueStartDate = row.IssueStartDate,
                IssueEndDate = row.IssueEndDate,
                WidthMm = ParseInt(row.WidthMm),
                HeightMm = ParseInt(row.HeightMm),
                Material = row.Material,
                DominantColors = row.DominantColors,
                FrontDescription = row.FrontDescription,
                BackDescription = row.BackDescription,
                WatermarkDescription = row.WatermarkDescription,
                SecurityFeatures = row.SecurityFeatures,
                PrimarySubject = row.PrimarySubject,
                PrintingProcess = row.PrintingProcess,
                WithdrawalDate = row.WithdrawalDate,
                DemonetizationDate = row.DemonetizationDate,
                LegalTenderStatus = row.LegalTenderStatus,
                DesignerNotes = row.Designer,
                PrinterNotes = row.Printer,
                CatalogSummary = row.CatalogSummary,
                HistoricalContext = row.HistoricalContext,
                IdentificationNotes = row.IdentificationNotes,
                CollectorNotes = row.CollectorNotes,

                // Standardized enums, inferred from the archival source.
                BanknoteCategory = category,
                RarityLevel = ParseEnum(row.RarityLevel, RarityLevel.Unknown),
                ReviewStatus = ParseEnum(row.ReviewStatus, ReviewStatus.NeedsReview),
                DataConfidence = ParseEnum(row.DataConfidence, DataConfidence.Medium),
            };

            // Resolve dimension entities by name (creates them once, then reuses).
            var country = Resolve(row.Country, countriesByName, n => new Country { Id = StableGuid("country:" + n), NameFr = n });
            // Entities are resolved only after the rejection and exclusion checks, so names that
            // appear only on skipped rows never produce a Country, Issuer or other entity.
            if (country is not null) { bt.CountryId = country.Id; bt.Country = country; }

            // The issuer type is inferred only when the issuer is first created; later rows with
            // the same name reuse it unchanged.
            var issuer = Resolve(row.Issuer, issuersByName, n => new Issuer { Id = StableGuid("issuer:" + n), Name = n, IssuerType = InferIssuerType(n) });
            if (issuer is not null) { bt.IssuerId = issuer.Id; bt.Issuer = issuer; }

            var currency = Resolve(row.Currency, currenciesByName, n => new Currency { Id = StableGuid("currency:" + n), Name = n });
            if (currency is not null) { bt.CurrencyId = currency.Id; bt.Currency = currency; }

            var period = Resolve(row.HistoricalPeriod, periodsByName, n => new HistoricalPeriod { Id = StableGuid("period:" + n), NameFr = n });
            if (period is not null) { bt.HistoricalPeriodId = period.Id; bt.HistoricalPeriod = period; }

            // Standardized multi-catalog numbers (Pick, Numista, Kolsky, primary reference).
            AddRefNumber(row.PrimaryReferenceName, row.PrimaryReferenceNumber, bt, typeCode, references);
            AddRefNumber("Pick", row.PickNumber, bt, typeCode, references);
            AddRefNumber("Numista", row.NumistaNumber, bt, typeCode, references);
            AddRefNumber("Kolsky", row.KolskyNumber, bt, typeCode, references);

            // Source provenance (URL / note when supplied).
            if (!string.IsNullOrWhiteSpace(row.SourceUrl) || !string.IsNullOrWhiteSpace(row.SourceNote))
            {
                // Source and link ids hash the type code, so each imported type has at most one
                // source, and Title prefers the note over the URL.
                var source = new Source
                {
                    Id = StableGuid("source:" + typeCode),
                    SourceType = SourceType.Archive,
                    Title = row.SourceNote ?? row.SourceUrl,
                    Url = row.SourceUrl,
                    Notes = row.SourceNote,
                };
                result.Sources.Add(source);
                result.SourceLinks.Add(new SourceLink
                {
                    Id = StableGuid("sourcelink:" + typeCode),
                    SourceId = source.Id,
                    EntityType = "banknote_type",
                    EntityId = bt.Id,
                });
            }

            // Registered only after every check passes, so the attach passes below can reach
            // accepted types only and treat rows for rejected or excluded codes as orphans.
            typesByCode[typeCode] = bt;
            result.Types.Add(bt);
            result.Report.RecordsImported++;
        }

        // Attach variants, media and structured attributes to their parent types (rows whose parent code is unknown are anomalies; orphans skipped).
        AttachVariants(variantRows, typesByCode, result.Report);
        // Attributes come after variants because AttachAttributes resolves VariantCode against the
        // variants already attached; media depend on neither.
        AttachMedia(mediaRows, typesByCode, result.Report);
        AttachAttributes(attributeRows, typesByCode, result.Report);
        // Runs before the ordering below, so a country named only by a definition is created here
        // and then sorted as inactive.
        BuildAttributeDefinitions(definitionRows, countriesByName, result);

        // Curated display order: countries that have catalogue types first, then by name.
        var activeCountryIds = result.Types
            .Where(t => t.CountryId.HasValue)
            .Select(t => t.CountryId!.Value)
            .ToHashSet();
        // Example: France has types and Algérie has none, so France gets SortOrder 0 and IsActive
        // true, and Algérie gets 1 and false; within each group, names sort ignoring case.
        int order = 0;
        foreach (var country in countriesByName.Values
            .OrderByDescending(c => activeCountryIds.Contains(c.Id))
            .ThenBy(c => c.NameFr, StringComparer.OrdinalIgnoreCase))
        {
            country.IsActive = activeCountryIds.Contains(country.Id);
            country.SortOrder = order++;
        }

        result.Countries.AddRange(countriesByName.Values);
        result.Issuers.AddRange(issuersByName.Values);
        result.Currencies.AddRange(currenciesByName.Values);
        result.Periods.AddRange(periodsByName.Values);
        result.References.AddRange(references.Values);
        return result;
    }

    /// <summary>Attach structured attribute rows to their parent recto types; orphans are reported as anomalies.</summary>
    private static void AttachAttributes(IEnumerable<BanknoteAttributeRow>? rows, IDictionary<string, BanknoteType> typesByCode, ImportReport report)
    {
        // Each row needs a known parent code and a non-blank key; a row missing either adds an
        // anomaly and is dropped.
        if (rows is null) return;
        foreach (var row in rows)
        {
            string? code = row.CatalogCode?.Trim();
            string? key = row.Key?.Trim();
            if (string.IsNullOrWhiteSpace(code) || !typesByCode.TryGetValue(code, out var bt))
            {
                report.AddAnomaly(code ?? "(sans code)", "attribut : catalog_code parent introuvable");
                continue;
            }
            if (string.IsNullOrWhiteSpace(key))
            {
                report.AddAnomaly(code, "attribut : clé manquante");
                continue;
            }

            // Resolve the optional variant link by its code (within the recto subtree).
            Guid? variantId = null;
            // A VariantCode with no match on the parent leaves VariantId null, and the attribute
            // is still added to the type.
            if (!string.IsNullOrWhiteSpace(row.VariantCode))
            {
                variantId = bt.Variants.FirstOrDefault(v =>
                    string.Equals(v.VariantCode, row.VariantCode!.Trim(), StringComparison.OrdinalIgnoreCase))?.Id;
            }

            // The id hashes the code, the trimmed key and the VariantCode as given, so the same
            // key on another variant gets a different id.
            bt.Attributes.Add(new BanknoteAttribute
            {
                Id = StableGuid($"attr:{code}:{key}:{row.VariantCode}"),
                BanknoteTypeId = bt.Id,
                VariantId = variantId,
                Key = key!,
                Value = row.Value,
            });
        }
    }

    /// <summary>Build the controlled attribute vocabulary (definitions), deduplicated by (key, country).</summary>
    private static void BuildAttributeDefinitions(IEnumerable<AttributeDefinitionRow>? rows, Dictionary<string, Country> countries, ImportResult result)
    {
        if (rows is null) return;
        // The dedup key is the trimmed key plus the country id. A missing country leaves the id
        // part empty, so "color|" is a global definition distinct from a per-country one. Later
        // duplicates are skipped without an anomaly.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var row in rows)
        {
            string? key = row.Key?.Trim();
            if (string.IsNullOrWhiteSpace(key))
            {
                result.Report.AddAnomaly("(définition)", "clé d'attribut manquante");
                continue;
            }
            // Uses the same country cache as the types, so a country named only here also ends up
            // in result.Countries.
            var country = Resolve(row.Country, countries, n => new Country { Id = StableGuid("country:" + n), NameFr = n });
            string dedupe = key + "|" + country?.Id;
            if (!seen.Add(dedupe)) continue;

            result.AttributeDefinitions.Add(new AttributeDefinition
            {
                Id = StableGuid("attrdef:" + dedupe),
                Key = key!,
                LabelFr = string.IsNullOrWhiteSpace(row.LabelFr) ? key! : row.LabelFr!.Trim(),
                LabelEn = row.LabelEn,
                DataType = ParseEnum(row.DataType, AttributeDataType.Text),
                CountryId = country?.Id,
                IsFilterable = ParseBool(row.IsFilterable, defaultValue: false),
                IsSearchable = ParseBool(row.IsSearchable, defaultValue: false),
                IsVisible = ParseBool(row.IsVisible, defaultValue: true),
                SortOrder = ParseInt(row.SortOrder) ?? 0,
                AllowedValues = row.AllowedValues,
            });
        }
    }

    /// <summary>Attach variant rows to their parent recto type; orphans are reported as anomalies.</summary>
    private static void AttachVariants(IEnumerable<BanknoteVariantRow>? rows, IDictionary<string, BanknoteType> typesByCode, ImportReport report)
    {
        if (rows is null) return;
        foreach (var row in rows)
        {
            string? code = row.CatalogCode?.Trim();
            if (string.IsNullOrWhiteSpace(code) || !typesByCode.TryGetValue(code, out var bt))
            {
                report.AddAnomaly(code ?? "(sans code)", "variante : catalog_code parent introuvable");
                continue;
            }
            // The id falls back from VariantCode to VariantName to PrintedYear, then to "?" plus
            // the number of variants already on the type, e.g. "variant:F-12:?2" for the third
            // unnamed one. Because + binds before ??, the count joins only that last fallback.
            var variant = new BanknoteVariant
            {
                Id = StableGuid("variant:" + code + ":" + (row.VariantCode ?? row.VariantName ?? row.PrintedYear ?? "?" + bt.Variants.Count)),
                BanknoteTypeId = bt.Id,
                VariantCode = row.VariantCode,
                VariantName = row.VariantName,
                IssueDate = row.IssueDate,
                PrintedYear = ParseInt(row.PrintedYear),
                AlphabetStart = row.AlphabetStart,
                AlphabetEnd = row.AlphabetEnd,
                SpecimenStatus = ParseEnum(row.SpecimenStatus, SpecimenStatus.Issued),
                RarityLevel = ParseEnum(row.RarityLevel, RarityLevel.Unknown),
                IdentificationNotes = row.IdentificationNotes,
            };
            bt.Variants.Add(variant);
        }
    }

    /// <summary>Attach media rows (images, BCD plates) to their parent recto type with rights metadata.</summary>
    private static void AttachMedia(IEnumerable<BanknoteMediaRow>? rows, IDictionary<string, BanknoteType> typesByCode, ImportReport report)
    {
        if (rows is null) return;
        foreach (var row in rows)
        {
            string? code = row.CatalogCode?.Trim();
            if (string.IsNullOrWhiteSpace(code) || !typesByCode.TryGetValue(code, out var bt))
            {
                report.AddAnomaly(code ?? "(sans code)", "média : catalog_code parent introuvable");
                continue;
            }
            if (string.IsNullOrWhiteSpace(row.File))
            {
                report.AddAnomaly(code, "média : fichier manquant");
                continue;
            }
            // Only the word true, ignoring case and spaces, allows publication; "oui" or "1",
            // which ParseBool would accept, count as false here.
            bool publish = string.Equals(row.PublicationAllowed?.Trim(), "true", StringComparison.OrdinalIgnoreCase);
            // FilePath keeps only the file name, so "scans/front/F12.jpg" becomes
            // "reference/F12.jpg". An explicit RightsStatus overrides the Approved or Candidate
            // default that comes from the publish flag.
            bt.Media.Add(new MediaAsset
            {
                Id = StableGuid("media:" + code + ":" + (row.Side ?? "Front") + ":" + Path.GetFileName(row.File!.Trim())),
                BanknoteTypeId = bt.Id,
                Side = ParseEnum(row.Side, BanknoteSide.Front),
                FilePath = "reference/" + Path.GetFileName(row.File!.Trim()),
                CopyrightHolder = row.CopyrightHolder,
                LicenseType = row.LicenseType,
                AttributionText = row.Attribution,
                PublicationAllowed = publish,
                RightsStatus = ParseEnum(row.RightsStatus, publish ? MediaRightsStatus.Approved : MediaRightsStatus.Candidate),
            });
        }
    }

    /// <summary>
    /// Hashes the namespace bytes followed by the UTF-8 key with SHA-1, keeps the first 16 of the
    /// 20 hash bytes and stamps the version and variant bits. Keys are case-sensitive, so
    /// "country:France" and "country:FRANCE" give different ids.
    /// </summary>
    private static Guid StableGuid(string key)
    {
        var inputBytes = Encoding.UTF8.GetBytes(key);
        var combined = new byte[GuidNamespace.Length + inputBytes.Length];
        Buffer.BlockCopy(GuidNamespace, 0, combined, 0, GuidNamespace.Length);
        Buffer.BlockCopy(inputBytes, 0, combined, GuidNamespace.Length, inputBytes.Length);
        byte[] hash = SHA1.HashData(combined);
        var guidBytes = new byte[16];
        Array.Copy(hash, guidBytes, 16);
        guidBytes[6] = (byte)((guidBytes[6] & 0x0F) | 0x50); // version 5
        guidBytes[8] = (byte)((guidBytes[8] & 0x3F) | 0x80); // RFC 4122 variant
        return new Guid(guidBytes);
    }

    /// <summary>
    /// A blank name returns null without touching the cache. Otherwise the name is trimmed and the
    /// factory runs once per name, ignoring case, so "  Franc " then "franc" yield one entity named
    /// "Franc".
    /// </summary>
    private static T? Resolve<T>(string? name, Dictionary<string, T> cache, Func<string, T> factory)
        where T : class
    {
        if (string.IsNullOrWhiteSpace(name)) return null;
        string key = name.Trim();
        if (!cache.TryGetValue(key, out var value)) { value = factory(key); cache[key] = value; }
        return value;
    }

    /// <summary>
    /// Checks run in order and the first match wins: "Trésor de la République" is Treasury, "Banque
    /// d'État" is State, and a name with none of the keywords falls back to Bank.
    /// </summary>
    private static IssuerType InferIssuerType(string name)
    {
        var n = name.ToLowerInvariant();
        if (n.Contains("banque de france") || n.Contains("banque centrale")) return IssuerType.CentralBank;
        if (n.Contains("trésor") || n.Contains("tresor")) return IssuerType.Treasury;
        if (n.Contains("assignat") || n.Contains("révolutionnaire") || n.Contains("republique") || n.Contains("république")) return IssuerType.Revolutionary;
        if (n.Contains("état") || n.Contains("etat")) return IssuerType.State;
        return IssuerType.Bank;
    }

    /// <summary>Parse an explicit category, else infer from the issuer name.</summary>
    private static BanknoteCategory ParseCategory(string? raw, string? issuer)
    {
        // An explicit valid value wins even when the issuer suggests another category; with a
        // blank category, "Trésor public" gives Tresor.
        if (!string.IsNullOrWhiteSpace(raw) && TryParseEnum<BanknoteCategory>(raw, out var parsed))
            return parsed;
        // Inference runs only when the category is blank or unparseable; an issuer outside these
        // keywords gives Unknown.
        var i = (issuer ?? "").ToLowerInvariant();
        if (i.Contains("banque de france")) return BanknoteCategory.BanqueDeFrance;
        if (i.Contains("trésor") || i.Contains("tresor")) return BanknoteCategory.Tresor;
        if (i.Contains("assignat")) return BanknoteCategory.Assignat;
        return BanknoteCategory.Unknown;
    }

    /// <summary>Best-effort enum parsing: trims, case-insensitive by name or integer; returns fallback on failure.</summary>
    private static T ParseEnum<T>(string? raw, T fallback) where T : struct, Enum =>
        TryParseEnum<T>(raw, out var value) ? value : fallback;

    /// <summary>
    /// Leaves value at default whenever it returns false, and ParseEnum then replaces that with its
    /// fallback.
    /// </summary>
    private static bool TryParseEnum<T>(string? raw, out T value) where T : struct, Enum
    {
        value = default;
        if (string.IsNullOrWhiteSpace(raw)) return false;
        // Enum.TryParse also accepts numeric strings, so only a defined member counts.
        if (Enum.TryParse<T>(raw.Trim(), ignoreCase: true, out value) && Enum.IsDefined(value)) return true;
        if (int.TryParse(raw.Trim(), out int i) && Enum.IsDefined(typeof(T), i)) { value = (T)(object)i; return true; }
        return false;
    }

    /// <summary>
    /// Commas become dots before invariant parsing, so "2,50" gives 2.50, while "1.000,50" becomes
    /// "1.000.50" and yields null.
    /// </summary>
    private static decimal? ParseDecimal(string? raw) =>
        string.IsNullOrWhiteSpace(raw) ? null
            : decimal.TryParse(raw.Trim().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out var v) ? v : null;

    /// <summary>
    /// Invariant NumberStyles.Any accepts a grouping comma, so "1,200" gives 1200; unparseable text
    /// gives null.
    /// </summary>
    private static int? ParseInt(string? raw) =>
        string.IsNullOrWhiteSpace(raw) ? null
            : int.TryParse(raw.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out var v) ? v : null;

    private static bool ParseBool(string? raw, bool defaultValue = false)
    {
        if (string.IsNullOrWhiteSpace(raw)) return defaultValue;
        var r = raw.Trim().ToLowerInvariant();
        // Only these five words count as true; any other non-blank text gives false, even where
        // defaultValue is true, because the default applies only to blank input.
        return r == "true" || r == "1" || r == "yes" || r == "oui" || r == "vrai";
    }

    /// <summary>
    /// Both name and number must be non-blank. The catalog is resolved ignoring case, and a number
    /// already on this type for that catalog, compared exactly after trimming, is skipped, so a
    /// primary reference named "pick" with the same number as PickNumber is stored once.
    /// </summary>
    private static void AddRefNumber(string? refName, string? refNumber, BanknoteType bt, string typeCode, Dictionary<string, CatalogReference> references)
    {
        if (string.IsNullOrWhiteSpace(refName) || string.IsNullOrWhiteSpace(refNumber)) return;
        var refCatalog = Resolve(refName, references, n => new CatalogReference { Id = StableGuid("catref:" + n), Name = n })!;
        var num = refNumber.Trim();
        if (bt.ReferenceNumbers.Any(r => r.CatalogReferenceId == refCatalog.Id && r.ReferenceNumber == num)) return;

        // The id embeds the catalog's first-seen spelling rather than refName, keeping it stable
        // across case variants within one import.
        bt.ReferenceNumbers.Add(new BanknoteReferenceNumber
        {
            Id = StableGuid("refnum:" + typeCode + ":" + refCatalog.Name + ":" + num),
            BanknoteTypeId = bt.Id,
            CatalogReferenceId = refCatalog.Id,
            ReferenceNumber = num,
        });
    }
}
