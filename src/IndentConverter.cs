/*
 * Converts a TreeViewItem into a left indent width for WPF bindings. It counts how many
 * TreeViewItem ancestors the item has in the visual tree and multiplies that count by a fixed step
 * of 19. Any other input gives 0.0, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace FileTimeChanger
{
    /// <summary>
    /// TreeViewのインデントレベルを計算するコンバーター
    /// TreeViewItemの階層レベルに基づいて左マージンを設定
    /// </summary>
    public class IndentConverter : IValueConverter
    {
        private const double IndentSize = 19; // TreeViewの標準インデントサイズ

        public static readonly IndentConverter Instance = new IndentConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is TreeViewItem treeViewItem)
            {
                // An item nested under two other items has depth 2 and gets an indent of 38.0.
                return GetDepth(treeViewItem) * IndentSize;
            }
            return 0.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static int GetDepth(TreeViewItem item)
        {
            int depth = 0;
            TreeViewItem parent;
            while ((parent = GetParent(item)) != null)
            {
                depth++;
                item = parent;
            }
            return depth;
        }

        /// <summary>
        /// Skips any visuals that are not TreeViewItems between an item and the next item above it,
        /// and returns null once the top of the visual tree is reached, which ends the count in
        /// GetDepth.
        /// </summary>
        private static TreeViewItem GetParent(TreeViewItem item)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(item);
            while (parent != null && !(parent is TreeViewItem))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as TreeViewItem;
        }
    }
}
