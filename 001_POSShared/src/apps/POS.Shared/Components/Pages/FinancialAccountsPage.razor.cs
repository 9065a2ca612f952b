/*
 * Holds state for an authorized Blazor page routed at /accounts: loaded accounting, report and
 * governance data, selected tabs and views, list page positions, busy flags, form request objects,
 * and date and filter inputs.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;
namespace POS.Shared.Components.Pages;
[Authorize]
[Route("/accounts")]
public partial class FinancialAccountsPage : ComponentBase
{
    private bool _loading;
    /// <summary>
    /// These three results are nullable, so anything that renders before they are set must cope
    /// with their absence.
    /// </summary>
    private AccountingWorkspaceDto? _workspace;
    private FinancialReportDto? _reports;
    private FinancialGovernanceDto? _governance;
    private string _tab;
    private string _reportTab;
    private string? _operationsView;
    private bool _isSuperAdmin;
    private int? _outletId;
    private int? _clientTenantId;
    private List<ClientTenantDto> _clientOptions;
    private int _accountPage;
    private int _mappingPage;
    private int _periodPage;
    private const int AccountPageSize = 10;
    private const int ListPageSize = 8;
    private FinancialJournalPageDto? _cashbook;
    private bool _cashbookBusy;
    private bool _cashbookExportBusy;
    private bool _governanceBusy;
    private bool _reportsBusy;
    private bool _collectionBusy;
    private bool _supplierPaymentBusy;
    /// <summary>
    /// Request objects for form input; they are declared non-nullable, so each needs a value before
    /// it is read.
    /// </summary>
    private FinancialTransferRequestDto _transfer;
    private ManualJournalRequestDto _journal;
    private BankReconciliationSaveDto _reconcile;
    private AccountingPeriodUpsertDto _period;
    private SupplierPaymentRequestDto _supplierPayment;
    private OpeningBalanceRequestDto _opening;
    private BankStatementImportDto _statement;
    /// <summary>
    /// Nullable DateTime fields let each date input stay blank rather than hold a default date.
    /// </summary>
    private DateTime? _from;
    private DateTime? _to;
    private DateTime? _reconcileDate;
    private DateTime? _supplierPaymentDate;
    private DateTime? _periodStart;
    private DateTime? _periodEnd;
    private DateTime? _openingDate;
    private DateTime? _statementDate;
    private int? _cashbookAccountId;
    private string? _statementCsv;
    private string? _cashbookPaymentMethod;
    /// <summary>
    /// A third page size of 20, separate from the 10 and 8 declared above.
    /// </summary>
    private const int OutstandingPageSize = 20;
    private int _outstandingPage;
    private int? _expandedCustomerId;
    private string? _outstandingSearch;
    private string? _outstandingRisk;
    private string? _outstandingSort;
    private string? _borrowView;
}
