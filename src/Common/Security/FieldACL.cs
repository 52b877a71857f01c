/*
 * Property attribute carrying one AclType. AllowMultiple lets a property carry several, and
 * Company.CreditLimit uses Denied.
 */
using System;

namespace Talrenia.Common.Security
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class FieldACL : Attribute
    {
        public AclType Access { get; }

        public FieldACL(AclType access)
        {
            Access = access;
        }
    }
}
