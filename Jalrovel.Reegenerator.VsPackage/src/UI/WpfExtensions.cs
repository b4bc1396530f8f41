using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Jalrovel.Reegenerator.VsPackage.UI
{
    /// <summary> Walks of WPF element trees, and column sizing. </summary>
    internal static class WpfExtensions
    {
        /// <summary> The nearest ancestor of type <typeparamref name="T"/>: visual parents, else logical ones. </summary>
        public static T FindParent<T>(this DependencyObject element) where T : DependencyObject
        {
            DependencyObject parent = Parent(element);
            while (parent != null && !(parent is T))
            {
                parent = Parent(parent);
            }
            return (T)parent;
        }

        private static DependencyObject Parent(DependencyObject element)
        {
            DependencyObject parent = element is Visual ? VisualTreeHelper.GetParent(element) : null;
            return parent ?? LogicalTreeHelper.GetParent(element);
        }

        /// <summary> Every visual descendant of type <typeparamref name="T"/>, depth first. </summary>
        public static IEnumerable<T> GetOffsprings<T>(this DependencyObject element) where T : DependencyObject
        {
            foreach (DependencyObject child in VisualChildren(element))
            {
                if (child is T)
                {
                    yield return (T)child;
                }
                foreach (T offspring in child.GetOffsprings<T>())
                {
                    yield return offspring;
                }
            }
        }

        /// <summary> Every visual descendant of type <typeparamref name="T"/>, nearest first (level by level). </summary>
        public static IEnumerable<T> GetChildren<T>(this DependencyObject element) where T : DependencyObject
        {
            var level = new List<DependencyObject> { element };
            while (level.Count > 0)
            {
                level = level.SelectMany(VisualChildren).ToList();
                foreach (T child in level.OfType<T>())
                {
                    yield return child;
                }
            }
        }

        private static IEnumerable<DependencyObject> VisualChildren(DependencyObject element)
        {
            if (!(element is Visual))
            {
                yield break;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                yield return VisualTreeHelper.GetChild(element, i);
            }
        }

        /// <summary> Sizes the grid view column headed <paramref name="header"/> to its content. </summary>
        public static void AutosizeColumn(this ListView listView, string header)
        {
            var gridView = listView.View as GridView;
            GridViewColumn column = gridView == null ? null : gridView.Columns.FirstOrDefault(c => header.Equals(c.Header));
            if (column != null)
            {
                // Width NaN means "fit the content", but only a change of Width makes the column measure again.
                column.Width = column.ActualWidth;
                column.Width = double.NaN;
            }
        }
    }
}
