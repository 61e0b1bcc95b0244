// Stand-in for the ICSharpCode.AvalonEdit library, which no package registry here serves.
// TextEditor is a plain multi-line text box with only the members App calls; its margins and
// element generators are kept in lists and draw nothing.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit
{
	public class TextEditor : TextBox
	{
		private bool showLineNumbers;

		public TextEditor()
		{
			AcceptsReturn = true;
			AcceptsTab = true;
		}

		public TextEditorOptions Options { get; } = new TextEditorOptions();

		public TextArea TextArea { get; } = new TextArea();

		public Brush LineNumbersForeground { get; set; }

		public bool WordWrap
		{
			get { return TextWrapping != TextWrapping.NoWrap; }
			set { TextWrapping = value ? TextWrapping.Wrap : TextWrapping.NoWrap; }
		}

		// Turning line numbers on adds two left margins: the numbers at 0 and a separator at 1.
		public bool ShowLineNumbers
		{
			get { return showLineNumbers; }
			set
			{
				if (value && !showLineNumbers)
				{
					TextArea.LeftMargins.Insert(0, new TextBlock());
					TextArea.LeftMargins.Insert(1, new Separator());
				}
				showLineNumbers = value;
			}
		}
	}

	public class TextEditorOptions
	{
		public bool EnableEmailHyperlinks { get; set; }

		public bool EnableHyperlinks { get; set; }

		public bool AllowScrollBelowDocument { get; set; }
	}

	public class TextArea
	{
		public ObservableCollection<UIElement> LeftMargins { get; } = new ObservableCollection<UIElement>();

		public TextView TextView { get; } = new TextView();
	}
}

namespace ICSharpCode.AvalonEdit.Rendering
{
	public class TextView
	{
		public IList<VisualLineElementGenerator> ElementGenerators { get; } = new List<VisualLineElementGenerator>();
	}

	public abstract class VisualLineElementGenerator
	{
	}
}
