// Stand-in for the MaterialDesignThemes.Wpf library, which no package registry here serves.
// Only the members App calls: an icon control that carries its kind, and the button progress
// attached properties. It draws no icon and no progress.
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
	public enum PackIconKind
	{
		Folder = 2081,
		Document = 2767,
		Shortcut = 3825
	}

	public class PackIcon : Control
	{
		public PackIconKind Kind { get; set; }
	}

	public static class ButtonProgressAssist
	{
		public static readonly DependencyProperty OpacityProperty = DependencyProperty.RegisterAttached("Opacity", typeof(double), typeof(ButtonProgressAssist), new PropertyMetadata(0.0));

		public static readonly DependencyProperty ValueProperty = DependencyProperty.RegisterAttached("Value", typeof(double), typeof(ButtonProgressAssist), new PropertyMetadata(0.0));

		public static void SetOpacity(DependencyObject element, double value)
		{
			element.SetValue(OpacityProperty, value);
		}

		public static void SetValue(DependencyObject element, double value)
		{
			element.SetValue(ValueProperty, value);
		}
	}
}
