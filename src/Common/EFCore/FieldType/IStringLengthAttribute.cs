/*
 * Groups several field names under one shared maximum length and Unicode setting.
 */
namespace Talrenia.Common.EFCore.FieldType {

	public interface IStringLengthAttribute {
		List<string> Fields { get; }
		int MaximumLength { get; }
		bool Unicode { get; }
	}
}
