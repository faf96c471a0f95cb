/*
 * Compares two screeners for a sorted list: IsActive by its bool value, Id or otherwise the
 * password as case-insensitive ordinal text, with the sign flipped for descending order.
 */
using System;
using System.Collections;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.Modules.Configuration.ViewModels
{
	/// <summary>
	/// Orders screeners in the list view by the chosen column; text compares case-insensitively.
	/// </summary>
	internal class ScreenerSorter : IComparer
	{
		public ScreenerSortProperty Property { get; set; }

		public SortOrder SortOrder { get; set; }

		public int Compare(object x, object y)
		{
			// A non-Screener item makes the cast throw, so the list must hold only screeners.
			var a = (Screener)x;
			var b = (Screener)y;
			var result = Property == ScreenerSortProperty.IsActive
				? a.IsActive.CompareTo(b.IsActive)
				: string.Compare(Property == ScreenerSortProperty.Id ? a.Id : a.Password,
					Property == ScreenerSortProperty.Id ? b.Id : b.Password, StringComparison.OrdinalIgnoreCase);
			return SortOrder == SortOrder.Ascending ? result : -result;
		}
	}
}
