using BanknoteDesk.Core;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.CompilerServices;
using static BanknoteDesk.Core.CatalogTerms;

namespace BanknoteDesk.Core.Entities
{
    /// <summary>
    /// Class BanknoteType.
    /// </summary>
    public class BanknoteType
    {
        /// <summary>Gets or sets the catalog code.</summary>
        /// <value>The catalog code.</value>
        public string CatalogCode { get; set; } = string.Empty;
        /// <summary>Gets or sets the unique identifier.</summary>
        /// <value>The unique identifier.</value>
        public Guid Id { get; set; } = Guid.NewGuid();
        /// <summary>Gets or sets the title.</summary>
        /// <value>The title.</value>
        public string Title { get; set; } = string.Empty;
        /// <summary>Gets or sets the country identifier.</summary>
        /// <value>The country identifier.</value>
        public Guid? CountryId { get; set; }
        /// <summary>Gets or sets the country.</summary>
        /// <value>The country.</value>
        public Country? Country { get; set; }
        /// <summary>Gets or sets the issuer identifier.</summary>
        /// <value>The issuer identifier.</value>
        public Guid? IssuerId { get; set; }
        /// <summary>Gets or sets the issuer.</summary>
        /// <value>The issuer.</value>
        public Issuer? Issuer { get; set; }
        /// <summary>Gets or sets the currency identifier.</summary>
        /// <value>The currency identifier.</value>
        public Guid? CurrencyId { get; set; }
        /// <summary>Gets or sets the currency.</summary>
        /// <value>The currency.</value>
        public Currency? Currency { get; set; }
        /// <summary>Gets or sets the historical period identifier.</summary>
        /// <value>The historical period identifier.</value>
        public Guid? HistoricalPeriodId { get; set; }
        /// <summary>Gets or sets the historical period.</summary>
        /// <value>The historical period.</value>
        public HistoricalPeriod? HistoricalPeriod { get; set; }
        /// <summary>Gets or sets the banknote category.</summary>
        /// <value>The banknote category.</value>
        public BanknoteCategory BanknoteCategory { get; set; } = BanknoteCategory.BanqueDeFrance;
        /// <summary>Gets or sets the denomination value.</summary>
        /// <value>The denomination value.</value>
        public decimal? DenominationValue { get; set; }
        /// <summary>Gets or sets the denomination display.</summary>
        /// <value>The denomination display.</value>
        public string? DenominationDisplay { get; set; }
        /// <summary>Gets or sets the subtitle.</summary>
        /// <value>The subtitle.</value>
        public string? Subtitle { get; set; }
        /// <summary>Gets or sets the name of the type.</summary>
        /// <value>The name of the type.</value>
        public string? TypeName { get; set; }
        /// <summary>Gets or sets the name of the series.</summary>
        /// <value>The name of the series.</value>
        public string? SeriesName { get; set; }
        /// <summary>Gets or sets the issue start date.</summary>
        /// <value>The issue start date.</value>
        public string? IssueStartDate { get; set; }
        /// <summary>Gets or sets the issue end date.</summary>
        /// <value>The issue end date.</value>
        public string? IssueEndDate { get; set; }
        /// <summary>Gets or sets the withdrawal date.</summary>
        /// <value>The withdrawal date.</value>
        public string? WithdrawalDate { get; set; }
        /// <summary>Gets or sets the demonetization date.</summary>
        /// <value>The demonetization date.</value>
        public string? DemonetizationDate { get; set; }
        /// <summary>Gets or sets the legal tender status.</summary>
        /// <value>The legal tender status.</value>
        public string? LegalTenderStatus { get; set; }
        /// <summary>Gets or sets the front description.</summary>
        /// <value>The front description.</value>
        public string? FrontDescription { get; set; }
        /// <summary>Gets or sets the back description.</summary>
        /// <value>The back description.</value>
        public string? BackDescription { get; set; }
        /// <summary>Gets or sets the primary subject.</summary>
        /// <value>The primary subject.</value>
        public string? PrimarySubject { get; set; }
        /// <summary>Gets or sets the width mm.</summary>
        /// <value>The width mm.</value>
        public int? WidthMm { get; set; }
        /// <summary>Gets or sets the height mm.</summary>
        /// <value>The height mm.</value>
        public int? HeightMm { get; set; }
        /// <summary>Gets or sets the dominant colors.</summary>
        /// <value>The dominant colors.</value>
        public string? DominantColors { get; set; }
        /// <summary>Gets or sets the material.</summary>
        /// <value>The material.</value>
        public string? Material { get; set; }
        /// <summary>Gets or sets the printing process.</summary>
        /// <value>The printing process.</value>
        public string? PrintingProcess { get; set; }
        /// <summary>Gets or sets the watermark description.</summary>
        /// <value>The watermark description.</value>
        public string? WatermarkDescription { get; set; }
        /// <summary>Gets or sets the security features.</summary>
        /// <value>The security features.</value>
        public string? SecurityFeatures { get; set; }
        /// <summary>Gets or sets the designer notes.</summary>
        /// <value>The designer notes.</value>
        public string? DesignerNotes { get; set; }
        /// <summary>Gets or sets the printer notes.</summary>
        /// <value>The printer notes.</value>
        public string? PrinterNotes { get; set; }
        /// <summary>Gets or sets the rarity level.</summary>
        /// <value>The rarity level.</value>
        public RarityLevel RarityLevel { get; set; }
        /// <summary>Gets or sets the data confidence.</summary>
        /// <value>The data confidence.</value>
        public DataConfidence DataConfidence { get; set; } = DataConfidence.Medium;
        /// <summary>Gets or sets the catalog summary.</summary>
        /// <value>The catalog summary.</value>
        public string? CatalogSummary { get; set; }
        /// <summary>Gets or sets the historical context.</summary>
        /// <value>The historical context.</value>
        public string? HistoricalContext { get; set; }
        /// <summary>Gets or sets the identification notes.</summary>
        /// <value>The identification notes.</value>
        public string? IdentificationNotes { get; set; }
        /// <summary>Gets or sets the collector notes.</summary>
        /// <value>The collector notes.</value>
        public string? CollectorNotes { get; set; }
        /// <summary>Gets or sets the review status.</summary>
        /// <value>The review status.</value>
        public ReviewStatus ReviewStatus { get; set; }
        /// <summary>Gets or sets a value indicating whether this instance is published.</summary>
        /// <value><c>true</c> if this instance is published; otherwise, <c>false</c>.</value>
        public bool IsPublished { get; set; }
        /// <summary>Gets or sets the created at.</summary>
        /// <value>The created at.</value>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        /// <summary>Gets or sets the updated at.</summary>
        /// <value>The updated at.</value>
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
        /// <summary>Gets or sets the variants.</summary>
        /// <value>The variants.</value>
        public List<BanknoteVariant> Variants { get; set; } = [];
        /// <summary>Gets or sets the people.</summary>
        /// <value>The people.</value>
        public List<BanknotePerson> People { get; set; } = [];
        /// <summary>Gets or sets the reference numbers.</summary>
        /// <value>The reference numbers.</value>
        public List<BanknoteReferenceNumber> ReferenceNumbers { get; set; } = [];
        /// <summary>Gets or sets the valuations.</summary>
        /// <value>The valuations.</value>
        public List<Valuation> Valuations { get; set; } = [];
        /// <summary>Gets or sets the media.</summary>
        /// <value>The media.</value>
        public List<MediaAsset> Media { get; set; } = [];
        /// <summary>Gets or sets the attributes.</summary>
        /// <value>The attributes.</value>
        public List<BanknoteAttribute> Attributes { get; set; } = [];

        /// <summary>Gets the title localized.</summary>
        /// <value>The title localized.</value>
        [NotMapped] public string? TitleLocalized => Text(Title, Country?.NameFr) ?? Title;
        /// <summary>Gets the subtitle localized.</summary>
        /// <value>The subtitle localized.</value>
        [NotMapped] public string? SubtitleLocalized => Text(Subtitle, Country?.NameFr);
        /// <summary>Gets the denomination localized.</summary>
        /// <value>The denomination localized.</value>
        [NotMapped] public string? DenominationLocalized => Text(DenominationDisplay, Country?.NameFr);
        /// <summary>Gets the country localized.</summary>
        /// <value>The country localized.</value>
        [NotMapped] public string? CountryLocalized => Country?.NameLocalized;
        /// <summary>Gets the issuer localized.</summary>
        /// <value>The issuer localized.</value>
        [NotMapped] public string? IssuerLocalized => Issuer?.NameLocalized;
        /// <summary>Gets the period localized.</summary>
        /// <value>The period localized.</value>
        [NotMapped] public string? PeriodLocalized => HistoricalPeriod?.NameLocalized;
        /// <summary>Gets the material localized.</summary>
        /// <value>The material localized.</value>
        [NotMapped] public string? MaterialLocalized => CatalogTerms.Material(Material);
        /// <summary>Gets the colors localized.</summary>
        /// <value>The colors localized.</value>
        [NotMapped] public string? ColorsLocalized => Text(DominantColors, null);
        /// <summary>Gets the legal tender localized.</summary>
        /// <value>The legal tender localized.</value>
        [NotMapped] public string? LegalTenderLocalized => Text(LegalTenderStatus, null);
        /// <summary>Gets the series localized.</summary>
        /// <value>The series localized.</value>
        [NotMapped] public string? SeriesLocalized => Text(SeriesName, Country?.NameFr);
        /// <summary>Gets the name of the type localized.</summary>
        /// <value>The name of the type localized.</value>
        [NotMapped] public string? TypeNameLocalized => Text(TypeName, Country?.NameFr);
        /// <summary>Gets the category label.</summary>
        /// <value>The category label.</value>
        [NotMapped] public string CategoryLabel => Category(BanknoteCategory);
    }
}
