/*
 * Property attribute whose MaximumLength is fixed at -1; it carries a list of field names and a
 * Unicode flag that defaults to true.
 */
namespace Talrenia.Common.EFCore.FieldType {

	[AttributeUsage(AttributeTargets.Property)]
	public class StringLengthMaxAttribute : Attribute, IStringLengthAttribute {
		public List<string> Fields { get; } = new List<string>();
		public int MaximumLength => -1;
		public bool Unicode { get; set; } = true;
	}
}
