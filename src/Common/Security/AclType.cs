/*
 * Two field access levels; Open is first, so default(AclType) is Open.
 */
namespace Talrenia.Common.Security
{
    public enum AclType
    {
        Open,
        Denied
    }
}
