/*
 * Range and membership tests for any IComparable, judged only by CompareTo.
 */
using System;

public static class IComparableExtensions
{
    /// <summary>
    /// Bit 16 includes the left border and bit 1 the right; IncludeBorders sets both. For example,
    /// 5.InBetween(1, 5) is false, but with IncludeRightBorder it is true.
    /// </summary>
    public enum CompareMode { ExcludeBorders = 0b0_0000, IncludeLeftBorder = 0b1_0000, IncludeRightBorder = 0b0_0001, IncludeBorders = 0b1_0001 }

    public static bool InBetween<T>(this T x, T a, T b, CompareMode compareMode = CompareMode.ExcludeBorders) where T : IComparable
    {
        return
            ((compareMode & CompareMode.IncludeLeftBorder) == CompareMode.IncludeLeftBorder ? x.CompareTo(a) >= 0 : x.CompareTo(a) > 0) && // left border check
            ((compareMode & CompareMode.IncludeRightBorder) == CompareMode.IncludeRightBorder ? x.CompareTo(b) <= 0 : x.CompareTo(b) < 0); // right border check
    }

    public static bool In<T>(this T x, params T[] elements) where T : IComparable
    {
		// An empty list gives false.
		foreach(T element in elements)
			if(x.CompareTo(element) == 0)
				return true;
		return false;
    }
}
