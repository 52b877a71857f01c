/*
 * Defines the accounting data context as a contract of entity sets, each typed by an entity
 * interface rather than a concrete class, so callers can query receivables, sales and purchase
 * orders, items, ledger, cash and work-order data without knowing the implementing types. Through
 * its base interfaces an implementer must also supply every company and workflow set, and every
 * set whose entity type takes a key uses the same struct key type TKey.
 */
using Talrenia.Company.Data;
using Talrenia.Workflow.Data;
using Talrenia.Common.EFCore;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Data;

/// <summary>
/// TKey must be a value type that supports equality checks. The same argument flows to the company
/// and workflow bases, so one context uses a single key type throughout.
/// </summary>
public interface IAccountingDbContext<TKey> : IDbContext, IDisposable, ICompanyDbContext<TKey>, IWorkflowDbContext<TKey>
	where TKey : struct, IEquatable<TKey>
{
	GenericDbSet<IARHeader<TKey>> ARHeader { get; }
	GenericDbSet<IARDetail<TKey>> ARDetail { get; }

	GenericDbSet<ISOHeader<TKey>> SOHeader { get; }
	GenericDbSet<ISODetail<TKey>> SODetail { get; }
	GenericDbSet<IPODetail<TKey>> PODetail { get; }
	GenericDbSet<IItemMaster<TKey>> ItemMaster { get; }
	GenericDbSet<IItemLotSerial<TKey>> ItemLotSerial { get; }
	GenericDbSet<IGLHeader<TKey>> GLHeader { get; }
	GenericDbSet<IGLDetail<TKey>> GLDetail { get; }
	GenericDbSet<IItemLocation<TKey>> ItemLocation { get; }
	GenericDbSet<IItemBOM<TKey>> ItemBOM { get; }
	GenericDbSet<IItemPhysicalDetail<TKey>> ItemPhysicalDetail { get; }
	GenericDbSet<IApplicationDefault<TKey>> ApplicationDefault { get; }
	GenericDbSet<IItemTransaction<TKey>> ItemTransaction { get; }

	GenericDbSet<ICashReceiptHeader<TKey>> CashReceiptHeader { get; }
	GenericDbSet<ICashReceiptDetail<TKey>> CashReceiptDetail { get; }

	GenericDbSet<IGLAccount<TKey>> GLAccount { get; }

	GenericDbSet<IAPHeader<TKey>> APHeader { get; }
	GenericDbSet<IAPApproval<TKey>> APApproval { get; }
	GenericDbSet<IAPPOLink<TKey>> APPOLink { get; }

	/// <summary>
	/// All of these lookup sets share the ISysCode type and carry no TKey, so only the property
	/// name tells them apart.
	/// </summary>
	GenericDbSet<ISysCode> SysARHeaderType { get; }
	GenericDbSet<ISysCode> SysARHeaderStatus { get; }
	GenericDbSet<ISysCode> SysCashPaymentHeaderType { get; }
	GenericDbSet<ISysCode> SysGLCategory { get; }
	GenericDbSet<ISysCode> SysGLDetailType { get; }
	GenericDbSet<ISysCode> SysGLHeaderStatus { get; }
	GenericDbSet<ISysCode> SysItemTransactionType { get; }
	GenericDbSet<ISysCode> SysSODetailType { get; }
	GenericDbSet<ISysCode> SysSOHeaderStatus { get; }
	GenericDbSet<ISysCode> SysSOHeaderType { get; }

	GenericDbSet<ICodeGLSubcategory> CodeGLSubcategory { get; }
	
	GenericDbSet<IPOHeader<TKey>> POHeader { get; }

	GenericDbSet<ICashPaymentHeader<TKey>> CashPaymentHeader { get; }
	GenericDbSet<ICashPaymentDetail<TKey>> CashPaymentDetail { get; }

	GenericDbSet<ISalesRep<TKey>> SalesRep { get; }
	GenericDbSet<ISysCode> SysLotSerialType { get; }

	/// <summary>
	/// Like the ISysCode sets, these share the ICode type, so the property name, not the type,
	/// distinguishes them.
	/// </summary>
	GenericDbSet<ICode> CodeItemType { get; }
	GenericDbSet<ICode> CodeUnitOfMeasure { get; }
	GenericDbSet<ICode> CodeItemGroup { get; }
	GenericDbSet<ICode> CodeLocation { get; }
	GenericDbSet<IGLChecking<TKey>> GLChecking { get; }
	GenericDbSet<IGLBankReconcile<TKey>> GLBankReconcile { get; }
	GenericDbSet<IGLDistributionHeader<TKey>> GLDistributionHeader { get; }
	GenericDbSet<IGLDistributionDetail<TKey>> GLDistributionDetail { get; }
	GenericDbSet<IGLPeriod<TKey>> GLPeriod { get; }

	GenericDbSet<IWorkOrderHeader<TKey>> WorkOrderHeader { get; }
	GenericDbSet<IWorkOrderItem<TKey>> WorkOrderItem { get; }
	GenericDbSet<IPaymentTerm<TKey>> PaymentTerm { get; }
}
