/*
 * Empty marker interfaces for accounting, sales, purchasing, inventory, cash, payables and
 * work-order entities. Each one is generic in a key that must be a value type equatable to itself,
 * such as Guid. As Program shows with ICompany<Guid>, such markers can serve as the element type
 * of a GenericDbSet over an entity class.
 */
namespace Talrenia.Common.Models;

/// <summary>
/// Header and detail markers are paired by name only; neither one declares members or refers to the
/// other.
/// </summary>
public interface IARHeader<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IARDetail<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface ISOHeader<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface ISODetail<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IPOHeader<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IPODetail<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

/// <summary>
/// Inventory markers run from here to the transaction marker, all under the same key constraint.
/// </summary>
public interface IItemMaster<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IItemLotSerial<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IItemLocation<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IItemBOM<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IItemPhysicalDetail<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IItemTransaction<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IApplicationDefault<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

/// <summary>
/// General-ledger markers cover headers, details, accounts, checking, bank reconciliation,
/// distributions and periods.
/// </summary>
public interface IGLHeader<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IGLDetail<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IGLAccount<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IGLChecking<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IGLBankReconcile<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IGLDistributionHeader<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IGLDistributionDetail<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IGLPeriod<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface ICashReceiptHeader<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface ICashReceiptDetail<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface ICashPaymentHeader<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface ICashPaymentDetail<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IAPHeader<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IAPApproval<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IAPPOLink<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface ISalesRep<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IWorkOrderHeader<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IWorkOrderItem<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

public interface IPaymentTerm<TKey>
	where TKey : struct, IEquatable<TKey>
{
}

/// <summary>
/// The only marker in this group with no key type parameter.
/// </summary>
public interface ICodeGLSubcategory
{
}
