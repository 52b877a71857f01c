/*
 * Holds one column name in a settable string property.
 */
namespace Talrenia.Common.EFCore;

public class SysColumn
{
    public string name { get; set; }
}
