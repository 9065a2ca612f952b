/*
 * Data shapes for the GST rate amendment workflow. GstAmendmentUpsertDto carries an edit,
 * including evidence file content as Base64 text. GstAmendmentDto returns the stored record with
 * its review timeline and outlet progress, while the simulation, apply-result and decision types
 * carry the other steps. The remap types nest: a facts object sits inside a command with a
 * PayloadHash, and that command sits inside an application record with per-product before and
 * after tax values. Every class holds only auto-properties with defaults, so no validation or
 * state change happens here.
 */
using System;
using System.Collections.Generic;

namespace POS.Shared.Dtos
{
    public class GstAmendmentDto
    {
        public long Id { get; set; }
        public string RuleName { get; set; } = string.Empty;
        /// <summary>
        /// The default GST type is the literal "CGST + SGST", and the upsert DTO uses the same
        /// default.
        /// </summary>
        public string GstType { get; set; } = "CGST + SGST";
        public int? TaxRuleId { get; set; }
        public decimal GstPercent { get; set; }
        public decimal CessPercent { get; set; }
        /// <summary>
        /// DateTime.Today is read when each instance is constructed, so the default is the local
        /// date at midnight at that moment rather than a fixed value.
        /// </summary>
        public DateTime EffectiveFrom { get; set; } = DateTime.Today;
        public DateTime? EffectiveTo { get; set; }
        public string HsnSacScope { get; set; } = string.Empty;
        public string NotificationNumber { get; set; } = string.Empty;
        public DateTime NotificationDate { get; set; } = DateTime.Today;
        public string SourceUrl { get; set; } = string.Empty;
        public string EvidenceReference { get; set; } = string.Empty;
        public string EvidenceFileName { get; set; } = string.Empty;
        /// <summary>
        /// The read model exposes only the evidence file name and a SHA-256 string; the raw content
        /// appears only as EvidenceBase64 in the upsert DTO.
        /// </summary>
        public string EvidenceSha256 { get; set; } = string.Empty;
        public string ChangeSummary { get; set; } = string.Empty;
        /// <summary>
        /// Status is free text that starts at "Draft", and nothing in this class limits which
        /// values it may take.
        /// </summary>
        public string Status { get; set; } = "Draft";
        public int AffectedProductCount { get; set; }
        public DateTime CreatedAt { get; set; }
        public string CreatedBy { get; set; } = string.Empty;
        public DateTime? SubmittedAt { get; set; }
        public string SubmittedBy { get; set; } = string.Empty;
        public DateTime? ReviewedAt { get; set; }
        public string ReviewedBy { get; set; } = string.Empty;
        public string ReviewNote { get; set; } = string.Empty;
        public int? ActivatedTaxRuleId { get; set; }
        public int OutletCount { get; set; }
        public int AcknowledgedOutletCount { get; set; }
        public bool RequiresAttention { get; set; }
    }

    public class GstAmendmentUpsertDto
    {
        public long Id { get; set; }
        public string RuleName { get; set; } = string.Empty;
        public string GstType { get; set; } = "CGST + SGST";
        public int? TaxRuleId { get; set; }
        public decimal GstPercent { get; set; }
        public decimal CessPercent { get; set; }
        /// <summary>
        /// Unlike the read model, EffectiveFrom and NotificationDate are nullable here, so a caller
        /// can send null even though the default is today's date.
        /// </summary>
        public DateTime? EffectiveFrom { get; set; } = DateTime.Today;
        public DateTime? EffectiveTo { get; set; }
        public string HsnSacScope { get; set; } = string.Empty;
        public string NotificationNumber { get; set; } = string.Empty;
        public DateTime? NotificationDate { get; set; } = DateTime.Today;
        public string SourceUrl { get; set; } = string.Empty;
        public string EvidenceReference { get; set; } = string.Empty;
        public string EvidenceFileName { get; set; } = string.Empty;
        public string EvidenceContentType { get; set; } = string.Empty;
        /// <summary>
        /// Evidence content travels inline as Base64 next to its content type, and nothing in this
        /// class limits its length.
        /// </summary>
        public string EvidenceBase64 { get; set; } = string.Empty;
        public string ChangeSummary { get; set; } = string.Empty;
    }

    public class GstAmendmentSimulationDto
    {
        public long AmendmentId { get; set; }
        public int AffectedProductCount { get; set; }
        /// <summary>
        /// Starts as an empty list, so it is non-null after construction even when no sample
        /// products are reported.
        /// </summary>
        public List<string> SampleProducts { get; set; } = new();
        public decimal CurrentTaxOnSample { get; set; }
        public decimal ProposedTaxOnSample { get; set; }
        public decimal Difference { get; set; }
    }

    public class GstAmendmentApplyResultDto
    {
        public long AmendmentId { get; set; }
        public int UpdatedProductCount { get; set; }
        public int CompletedOutletCount { get; set; }
        public int PendingOutletCount { get; set; }
        public string StatusMessage { get; set; } = string.Empty;
    }

    /// <summary>
    /// Facts for one remap command: the source rule with its existence flag and rates, and the
    /// target type, rates, HSN/SAC scope and effective date. It is keyed by CommandId and scoped to
    /// one tenant and outlet.
    /// </summary>
    public sealed class GstProductRemapCommandFactsDto
    {
        public Guid CommandId { get; set; }
        public long AmendmentId { get; set; }
        public int ClientTenantId { get; set; }
        public int OutletId { get; set; }
        public int? SourceTaxRuleId { get; set; }
        /// <summary>
        /// SourceTaxRuleExists is carried apart from the nullable SourceTaxRuleId, so a command can
        /// name a rule id and still flag it as absent.
        /// </summary>
        public bool SourceTaxRuleExists { get; set; }
        public decimal SourceTaxRate { get; set; }
        public decimal SourceCessRate { get; set; }
        public int? ActivatedTaxRuleId { get; set; }
        public string HsnSacScope { get; set; } = string.Empty;
        public string GstType { get; set; } = string.Empty;
        public decimal TaxRate { get; set; }
        public decimal CessRate { get; set; }
        public DateTime EffectiveFrom { get; set; }
        public string NotificationNumber { get; set; } = string.Empty;
    }

    public sealed class GstProductRemapCommandDto
    {
        public GstProductRemapCommandFactsDto Command { get; set; } = new();
        /// <summary>
        /// PayloadHash is a plain string next to the facts; nothing here computes it or compares it
        /// with Command.
        /// </summary>
        public string PayloadHash { get; set; } = string.Empty;
    }

    /// <summary>
    /// One row pairs a product's before and after type, rates and update times, with the product
    /// identified by a Guid sync id rather than an int key.
    /// </summary>
    public sealed class GstProductRemapProductDto
    {
        public Guid ProductSyncId { get; set; }
        public string HsnCode { get; set; } = string.Empty;
        public string BeforeGstType { get; set; } = string.Empty;
        public decimal BeforeTaxRate { get; set; }
        public decimal BeforeCessRate { get; set; }
        public DateTime BeforeUpdatedAt { get; set; }
        public string AfterGstType { get; set; } = string.Empty;
        public decimal AfterTaxRate { get; set; }
        public decimal AfterCessRate { get; set; }
        public DateTime AfterUpdatedAt { get; set; }
    }

    public sealed class GstProductRemapApplicationDto
    {
        /// <summary>
        /// Embeds the whole approved command with its hash, not just an id, together with the list
        /// of products it changed.
        /// </summary>
        public GstProductRemapCommandDto ApprovedCommand { get; set; } = new();
        public DateTime AppliedAtUtc { get; set; }
        public List<GstProductRemapProductDto> Products { get; set; } = new();
    }

    /// <summary>
    /// Carries only the amendment id and a free-text note; any approve or reject choice is not
    /// stored in this object.
    /// </summary>
    public class GstAmendmentDecisionDto
    {
        public long Id { get; set; }
        public string Note { get; set; } = string.Empty;
    }
}
