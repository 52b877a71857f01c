/*
 * Minimal context contract that exposes only SaveChanges and its int result.
 */
namespace Talrenia.Common.EFCore;

public interface IDbContext
{
	int SaveChanges();
}
