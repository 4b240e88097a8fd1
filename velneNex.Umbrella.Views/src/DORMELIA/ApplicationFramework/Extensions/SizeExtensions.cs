/*
 * Shrinks or grows WPF sizes and rectangles by the summed opposite edges of a Thickness, to
 * convert between outer and inner layout areas. Size results pass through CreateSize, and the Rect
 * overload applies the same floor, so no result gets a negative width or height.
 */
using System;
using System.Windows;

namespace DORMELIA.ApplicationFramework.Extensions
{
    public static class SizeExtensions
    {
        public static Size RemoveInnerMargin(this Size originalSize, Thickness innerMarginToApply)
        {
            // Example: width 100 with left 10 and right 15 gives 75, while a margin wider than the
            // size gives a negative value that CreateSize raises to 0.
            var requiredWidth = originalSize.Width - (innerMarginToApply.Left + innerMarginToApply.Right);
            var requiredHeight = originalSize.Height - (innerMarginToApply.Top + innerMarginToApply.Bottom);

            return CreateSize(requiredWidth, requiredHeight);
        }

        public static Size AddMargin(this Size originalSize, Thickness marginToApply)
        {
            var requiredWidth = originalSize.Width + (marginToApply.Left + marginToApply.Right);
            var requiredHeight = originalSize.Height + (marginToApply.Top + marginToApply.Bottom);

            return CreateSize(requiredWidth, requiredHeight);
        }

        public static Rect RemoveInnerMargin(this Rect originalRect, Thickness innerMarginToApply)
        {
            // The origin moves right by the left margin and down by the top margin, while the
            // width and height lose both opposite edges.
            return new Rect(
                originalRect.X + innerMarginToApply.Left,
                originalRect.Y + innerMarginToApply.Top,
                Math.Max(originalRect.Width - (innerMarginToApply.Left + innerMarginToApply.Right), 0),
                Math.Max(originalRect.Height - (innerMarginToApply.Top + innerMarginToApply.Bottom), 0));
        }

        private static Size CreateSize(double width, double height)
        {
            // The floor is needed because the Size constructor throws on a negative width or
            // height.
            return new Size(Math.Max(width, 0), Math.Max(height, 0));
        }
    }
}
