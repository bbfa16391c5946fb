/*
 * Orders sheet items for a non-generic sort: first by group name, then within a group by number or
 * name, with digit runs zero-padded so numbers compare by value; other types compare equal.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using Autodesk.Revit.DB;
using System.Windows;
using prileren.Core.Services;
using prileren.UI.Features.BrowserManager.Models;
using Microsoft.Win32;
namespace prileren.UI.Features.BrowserManager.ViewModels;
public class CustomSheetSorter : System.Collections.IComparer
{
	private string _sortBy;

	private bool _asc;

	public CustomSheetSorter(string sortBy, bool asc)
	{
		_sortBy = sortBy;
		_asc = asc;
	}

	private static string PadNumbers(string input)
	{
		if (!string.IsNullOrEmpty(input))
		{
			// Each digit run is left-padded to ten characters, so "A2" becomes "A0000000002" and
			// sorts before "A0000000010".
			return Regex.Replace(input, "[0-9]+", (Match m) => m.Value.PadLeft(10, '0'));
		}

		return "";
	}

	public int Compare(object x, object y)
	{
		if (x is SheetItem first && y is SheetItem second)
		{
			int groupOrder = string.Compare(PadNumbers(first.GroupName), PadNumbers(second.GroupName));
			if (groupOrder != 0) return groupOrder;

			int order = _sortBy == "Number"
				? string.Compare(PadNumbers(first.Number), PadNumbers(second.Number))
				: string.Compare(first.Name, second.Name);
			// Only the within-group order is reversed; groups always stay ascending.
			if (!_asc) return -order;
			return order;
		}

		return 0;
	}
}
