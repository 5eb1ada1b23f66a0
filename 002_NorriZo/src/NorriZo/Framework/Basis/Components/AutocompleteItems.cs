using System;
using System.Windows.Forms;

namespace NorriZo.Framework.Basis.Components
{
	/// <summary>
	/// Autocomplete item for snippets
	/// </summary>
	/// <remarks>This item appear when you print letter sequence and MinFragmentLength chars is entered</remarks>
	public class SnippetAutocompleteItem : AutocompleteItem
	{
		public SnippetAutocompleteItem(string snippet)
		{
			// The ^ mark stays in Text: OnSelected puts the caret there and removes it.
			Text = snippet;
			this.ToolTipTitle = @"Snippet:";
			this.ToolTipText = Text;
		}

		public override string ToString()
		{
			return MenuText ?? Text.Replace(@"^", "\n").Replace(@"|", "");
		}

		public override string GetTextForReplace()
		{
			return Text;
		}

		/// <summary>
		/// Called when item is selected
		/// </summary>
		public override void OnSelected(AutocompleteMenu popupMenu, SelectedEventArgs e)
		{
			// These Begin/EndUpdate pairs suspend redraw while lines are re-indented and the caret
			// moves. They must stay balanced.
			e.Tb.BeginUpdate();
			e.Tb.Selection.BeginUpdate();
			//remember places
			var fromLine = popupMenu.Fragment.Start;
			var toLine = e.Tb.Selection.Start;
			//do autoindent for each line
			if (e.Tb.AutoIndent)
				for (int iLine = fromLine.iLine + 1; iLine <= toLine.iLine; iLine++)
				{
					e.Tb.Selection.Start = new Place(0, iLine);
					e.Tb.DoAutoIndent(iLine);
				}
			//restore places
			e.Tb.Selection.Start = fromLine;
			// Moves right until the character before the caret is ^, or stops when the caret can
			// move no further.
			while (e.Tb.Selection.CharBeforeStart != '^')
				if (!e.Tb.Selection.GoRightThroughFolded())
					break;
			e.Tb.Selection.GoLeft(true);
			//replace text of menu
			e.Tb.InsertText(@"");
			e.Tb.Selection.EndUpdate();
			e.Tb.EndUpdate();
		}

		public override CompareResult Compare(string fragmentText)
		{
			// Hidden once the fragment equals the whole text, so a fully typed snippet does not
			// keep the menu open.
			if (Text.StartsWith(fragmentText, StringComparison.InvariantCultureIgnoreCase) && Text != fragmentText)
				return CompareResult.Visible;
			return CompareResult.Hidden;
		}
	}

	/// <summary>
	/// Autocomplete item for code (example: Dispose() or _sqlHistoryLog)
	/// </summary>
	/// <remarks>This item appear when you print letter sequence and MinFragmentLength chars is entered</remarks>
	public class MethodAutocompleteItem : AutocompleteItem
	{
		string firstPart;
		string lowercaseText;

		public MethodAutocompleteItem(string text)
			: base(text)
		{
			lowercaseText = Text.ToLower();
		}

		public override CompareResult Compare(string fragmentText)
		{
			// Only fragments containing a dot match. The text before the last dot is kept for
			// GetTextForReplace: fragment obj.Dis with item Dispose() gives obj.Dispose().
			int i = fragmentText.LastIndexOf('.');

			if (i < 0)
				return CompareResult.Hidden;
            
            string lastPart = fragmentText.Substring(i + 1);
            // firstPart holds state from the last Compare call, so GetTextForReplace depends on
            // Compare having run for the current fragment.
            firstPart = fragmentText.Substring(0, i);

			if (lastPart == "")
				return CompareResult.Visible;
            else
                if (Text.StartsWith(lastPart, StringComparison.InvariantCultureIgnoreCase))
                    return CompareResult.VisibleAndSelected;
                else if (lowercaseText.Contains(lastPart.ToLower()))
					return CompareResult.Visible;

			return CompareResult.Hidden;
		}

		public override string GetTextForReplace()
		{
			return firstPart + "." + Text;
		}


	}

	/// <summary>
	/// This Item appears on ZalsalorScript-v3 pressed by the developer 
	/// using formating and code completion operations
	/// </summary>
	public class SuggestItem : AutocompleteItem
	{
		public SuggestItem(string text, int imageIndex)
			: base(text, imageIndex)
		{
		}

		public override CompareResult Compare(string fragmentText)
		{
			// no filterting always show
			return CompareResult.Visible;
		}
	}



}
