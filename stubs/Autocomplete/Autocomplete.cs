// Stand-in for the autocomplete menu and code text box control that
// Framework/Basis/Components/AutocompleteItems.cs builds on (a third-party WinForms control,
// not here). Plain classes: a line-based text model (list of lines, selection of two places)
// with only the members that file calls.
using System;
using System.Collections.Generic;

namespace NorriZo.Framework.Basis.Components
{
    /// <summary>
    /// How an item matches the typed fragment.
    /// </summary>
    public enum CompareResult
    {
        Hidden,
        Visible,
        VisibleAndSelected
    }

    /// <summary>
    /// A position in the text: character index in the line and line index, both 0-based.
    /// </summary>
    public struct Place
    {
        public int iChar;
        public int iLine;

        public Place(int iChar, int iLine)
        {
            this.iChar = iChar;
            this.iLine = iLine;
        }

        internal static bool Before(Place a, Place b)
        {
            return a.iLine < b.iLine || (a.iLine == b.iLine && a.iChar < b.iChar);
        }
    }

    /// <summary>
    /// An entry of the autocomplete menu.
    /// </summary>
    public class AutocompleteItem
    {
        public AutocompleteItem()
        {
            ImageIndex = -1;
        }

        public AutocompleteItem(string text)
            : this()
        {
            Text = text;
        }

        public AutocompleteItem(string text, int imageIndex)
            : this(text)
        {
            ImageIndex = imageIndex;
        }

        public string Text { get; set; }

        public int ImageIndex { get; set; }

        public string MenuText { get; set; }

        public string ToolTipTitle { get; set; }

        public string ToolTipText { get; set; }

        /// <summary>
        /// The text that replaces the fragment when the item is chosen.
        /// </summary>
        public virtual string GetTextForReplace()
        {
            return Text;
        }

        /// <summary>
        /// Shown when the item's text starts with the fragment (ignoring case).
        /// </summary>
        public virtual CompareResult Compare(string fragmentText)
        {
            if (Text != null && Text.StartsWith(fragmentText, StringComparison.InvariantCultureIgnoreCase))
                return CompareResult.VisibleAndSelected;
            return CompareResult.Hidden;
        }

        /// <summary>
        /// Called after the item's text was inserted.
        /// </summary>
        public virtual void OnSelected(AutocompleteMenu popupMenu, SelectedEventArgs e)
        {
        }
    }

    /// <summary>
    /// The menu; <see cref="Fragment"/> is the range of typed text that the chosen item replaced.
    /// </summary>
    public class AutocompleteMenu
    {
        public TextRange Fragment { get; set; }
    }

    /// <summary>
    /// Arguments of <see cref="AutocompleteItem.OnSelected"/>.
    /// </summary>
    public class SelectedEventArgs : EventArgs
    {
        public AutocompleteItem Item { get; set; }

        public AutocompleteTextBox Tb { get; set; }
    }

    /// <summary>
    /// A range of the text box's text from <see cref="Start"/> to <see cref="End"/> (either order).
    /// </summary>
    public class TextRange
    {
        private readonly AutocompleteTextBox tb;
        private Place start;
        private int updating;

        public TextRange(AutocompleteTextBox tb, Place start, Place end)
        {
            this.tb = tb;
            this.start = tb.Clamp(start);
            End = tb.Clamp(end);
        }

        /// <summary>
        /// Setting it collapses the range to the new place.
        /// </summary>
        public Place Start
        {
            get { return start; }
            set
            {
                start = tb.Clamp(value);
                End = start;
            }
        }

        public Place End { get; internal set; }

        public bool IsUpdating
        {
            get { return updating > 0; }
        }

        /// <summary>
        /// The character before <see cref="Start"/>; '\n' at the start of a line.
        /// </summary>
        public char CharBeforeStart
        {
            get { return start.iChar > 0 ? tb.Lines[start.iLine][start.iChar - 1] : '\n'; }
        }

        public void BeginUpdate()
        {
            updating++;
        }

        public void EndUpdate()
        {
            if (updating == 0)
                throw new InvalidOperationException("EndUpdate without BeginUpdate.");
            updating--;
        }

        /// <summary>
        /// Moves the caret one character right (across line ends); false at the end of the text.
        /// </summary>
        public bool GoRightThroughFolded()
        {
            if (start.iChar < tb.Lines[start.iLine].Length)
                start.iChar++;
            else if (start.iLine < tb.Lines.Count - 1)
                start = new Place(0, start.iLine + 1);
            else
                return false;
            End = start;
            return true;
        }

        /// <summary>
        /// Moves the start one character left (across line ends); with shift the end stays, so
        /// the range takes in that character. False at the start of the text.
        /// </summary>
        public bool GoLeft(bool shift)
        {
            bool moved = true;
            if (start.iChar > 0)
                start.iChar--;
            else if (start.iLine > 0)
                start = new Place(tb.Lines[start.iLine - 1].Length, start.iLine - 1);
            else
                moved = false;
            if (!shift)
                End = start;
            return moved;
        }
    }

    /// <summary>
    /// The text box: its lines and the selection.
    /// </summary>
    public class AutocompleteTextBox
    {
        /// <summary>
        /// Spaces added per indent level.
        /// </summary>
        public const int TabLength = 4;

        private int updating;

        public AutocompleteTextBox(string text)
        {
            Lines = new List<string>((text ?? "").Replace("\r\n", "\n").Split('\n'));
            AutoIndent = true;
            Selection = new TextRange(this, new Place(0, 0), new Place(0, 0));
        }

        public List<string> Lines { get; private set; }

        public string Text
        {
            get { return string.Join("\n", Lines); }
        }

        public TextRange Selection { get; private set; }

        public bool AutoIndent { get; set; }

        public bool IsUpdating
        {
            get { return updating > 0; }
        }

        public void BeginUpdate()
        {
            updating++;
        }

        public void EndUpdate()
        {
            if (updating == 0)
                throw new InvalidOperationException("EndUpdate without BeginUpdate.");
            updating--;
        }

        /// <summary>
        /// Indents the line like the last non-blank line above it, one level deeper after a line
        /// ending in '{', one level less for a line starting with '}'. A selection on the line
        /// shifts with its text.
        /// </summary>
        public void DoAutoIndent(int iLine)
        {
            string line = Lines[iLine];
            string body = line.TrimStart(' ', '\t');
            int indent = 0;
            for (int i = iLine - 1; i >= 0; i--)
            {
                string above = Lines[i].TrimEnd();
                if (above.Trim().Length == 0)
                    continue;
                indent = above.Length - above.TrimStart(' ', '\t').Length;
                if (above.EndsWith("{"))
                    indent += TabLength;
                break;
            }
            if (body.StartsWith("}"))
                indent = Math.Max(0, indent - TabLength);
            Lines[iLine] = new string(' ', indent) + body;

            int shift = Lines[iLine].Length - line.Length;
            Selection.Start = ShiftOnLine(Selection.Start, iLine, shift);
        }

        /// <summary>
        /// Replaces the selected text with the given text; the caret goes after it.
        /// </summary>
        public void InsertText(string text)
        {
            Place from = Place.Before(Selection.End, Selection.Start) ? Selection.End : Selection.Start;
            Place to = Place.Before(Selection.End, Selection.Start) ? Selection.Start : Selection.End;
            string head = Lines[from.iLine].Substring(0, from.iChar);
            string tail = Lines[to.iLine].Substring(to.iChar);
            string[] parts = (text ?? "").Replace("\r\n", "\n").Split('\n');

            Lines.RemoveRange(from.iLine, to.iLine - from.iLine + 1);
            parts[0] = head + parts[0];
            int last = parts.Length - 1;
            int caret = parts[last].Length;
            parts[last] += tail;
            Lines.InsertRange(from.iLine, parts);
            Selection.Start = new Place(caret, from.iLine + last);
        }

        internal Place Clamp(Place place)
        {
            int line = Math.Max(0, Math.Min(place.iLine, Lines.Count - 1));
            return new Place(Math.Max(0, Math.Min(place.iChar, Lines[line].Length)), line);
        }

        private static Place ShiftOnLine(Place place, int iLine, int shift)
        {
            return place.iLine == iLine ? new Place(Math.Max(0, place.iChar + shift), iLine) : place;
        }
    }
}
