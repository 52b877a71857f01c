using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Talrenia.Common.Models;
using Talrenia.Common.Helpers;
using Talrenia.Common.EFCore;
using Talrenia.Accounting.Data;

namespace Talrenia.Common.EFCore.FieldType {

	public interface IStringLengthAttribute {
		List<string> Fields { get; }
		int MaximumLength { get; }
		bool Unicode { get; }
	}
}
