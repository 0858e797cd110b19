/*
 * A WPF Decorator that lays out its single child inside a padding. MeasureOverride and
 * ArrangeOverride both read EffectivePadding. Measure shrinks the constraint by the padding,
 * measures the child and adds the padding back. Arrange offsets the child by the left and top
 * padding. Both properties are registered with AffectsMeasure, so changing either one starts a new
 * layout pass.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ixnevia.Utils
{
    /// <summary>
    /// The window's frame: holds one child inset by Padding, or by PaddingOverride while that is set.
    /// </summary>
    public class NinePatch : Decorator
    {
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register(
            "Padding", typeof(Thickness), typeof(NinePatch),
            new FrameworkPropertyMetadata(new Thickness(0), FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// This is nullable so that null, the default, means no override; setting it back to null
        /// returns the layout to Padding.
        /// </summary>
        public static readonly DependencyProperty PaddingOverrideProperty = DependencyProperty.Register(
            "PaddingOverride", typeof(Thickness?), typeof(NinePatch),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        public Thickness? PaddingOverride
        {
            get { return (Thickness?)GetValue(PaddingOverrideProperty); }
            set { SetValue(PaddingOverrideProperty, value); }
        }

        private Thickness EffectivePadding
        {
            get { return PaddingOverride ?? Padding; }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Thickness p = EffectivePadding;
            // An inset larger than the space clamps to 0. For example, width 100 with Left and
            // Right of 60 each gives 0, not -20. An unbounded constraint stays unbounded, because
            // Infinity minus the padding is still Infinity.
            Size inner = new Size(Math.Max(0, constraint.Width - p.Left - p.Right), Math.Max(0, constraint.Height - p.Top - p.Bottom));
            Size child = new Size();
            if (Child != null)
            {
                Child.Measure(inner);
                child = Child.DesiredSize;
            }
            // With no child only the padding is reported. For a child wanting 40x20 with padding
            // 10 on every side, the result is 60x40. The result can be larger than the constraint
            // when the padding alone exceeds it.
            return new Size(child.Width + p.Left + p.Right, child.Height + p.Top + p.Bottom);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            Thickness p = EffectivePadding;
            if (Child != null)
            {
                // For arrangeSize 200x100 and padding 10,5,10,5, the child gets the rectangle
                // (10,5) of size 180x90.
                Child.Arrange(new Rect(p.Left, p.Top,
                    Math.Max(0, arrangeSize.Width - p.Left - p.Right), Math.Max(0, arrangeSize.Height - p.Top - p.Bottom)));
            }
            return arrangeSize;
        }
    }
}
