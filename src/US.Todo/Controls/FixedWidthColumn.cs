/*
 * Keeps a grid view column's Width pinned to its FixedWidth property, so any width assigned to the
 * column, including one from dragging its header, is coerced back to FixedWidth. FixedWidth
 * defaults to NaN, which a GridViewColumn treats as auto-size, and each change to it re-runs the
 * coercion.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace US.Todo.Controls
{
    public class FixedWidthColumn : GridViewColumn
    {
        public static readonly DependencyProperty FixedWidthProperty = DependencyProperty.Register(
            "FixedWidth",
            typeof(Double),
            typeof(FixedWidthColumn),
            new FrameworkPropertyMetadata(Double.NaN, OnFixedWidthChanged));

        static FixedWidthColumn()
        {
            // The override adds a coerce callback to Width only for this subclass; ordinary
            // GridViewColumn instances keep the stock behavior.
            WidthProperty.OverrideMetadata(
                typeof(FixedWidthColumn),
                new FrameworkPropertyMetadata(null, OnCoerceWidth));
        }

        private static object OnCoerceWidth(DependencyObject o, object baseValue)
        {
            FixedWidthColumn fwc = o as FixedWidthColumn;
            if (fwc != null)
            {
                return fwc.FixedWidth;
            }
            return baseValue;
        }

        public double FixedWidth
        {
            get { return (Double)GetValue(FixedWidthProperty); }
            set { SetValue(FixedWidthProperty, value); }
        }

        private static void OnFixedWidthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FixedWidthColumn fwc = o as FixedWidthColumn;
            if (fwc != null)
            {
                // Without this call, Width would keep its old coerced value until something else
                // set Width again.
                fwc.CoerceValue(WidthProperty);
            }
        }
    }
}
