/*
 * Draws a scrollable list of status items and turns key presses, clicks and wheel turns into
 * selection, scrolling and link events. Layout is done ahead of painting: BuildTemplates runs Flow
 * over each item's screen name and text to place every word, and stores rows with absolute tops
 * that painting and hit-testing shift by the scroll offset. The rows array is replaced whole
 * rather than edited, and painting, hit-testing and ScrollToSelection copy the reference into a
 * local first, so each pass sees one consistent layout. Assigning Items, resizing, changing the
 * font and deleting all rebuild the layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using TinyTwitter.Data;

namespace TinyTwitter.Controls
{
	/// <summary>
	/// Owner-drawn list of status items. BuildTemplates lays every row out for the current width
	/// (profile image, bold screen name, wrapped text, timestamp and source); painting and
	/// hit-testing use those rows, so a list changed by a worker thread since then is painted up
	/// to the smaller of both counts.
	/// </summary>
	public class ItemList : System.Windows.Forms.Control
	{
		public delegate void SelectedIndexChangedEventHandler(object source, int newIndex);
		public delegate void UrlSelectionEventHandler(object source, string url);
		public event SelectedIndexChangedEventHandler SelectedIndexChanged;
		public event UrlSelectionEventHandler UrlSelection;

		/// <summary>
		/// The profile image is drawn as a 32-pixel square at x 3, so it spans x 3 to 35 and text
		/// starts at TEXT_LEFT, which is 38.
		/// </summary>
		private const int IMAGE_SIZE = 32;
		private const int TEXT_LEFT = IMAGE_SIZE + 6;
		/// <summary>
		/// Matches a token that is exactly a bracketed number, such as "[2]"; Flow uses the digit
		/// group to pick the link.
		/// </summary>
		private static readonly Regex marker = new Regex(@"^\[(\d+)\]$");

		/// <summary>
		/// One laid-out word; Rect is in content coordinates before scrolling, and Link is a
		/// zero-based index into the item's Links, or -1 for plain text.
		/// </summary>
		private class Word
		{
			public string Text;
			public RectangleF Rect;
			public Font Font;
			public int Link;
		}

		/// <summary>
		/// Top and Height are in content coordinates; Info is the y where the timestamp line
		/// starts, below the wrapped text.
		/// </summary>
		private class Row
		{
			public StatusItem Item;
			public int Top, Height, Info;
			public List<Word> Words = new List<Word>();
		}

		private StatusList items;
		/// <summary>
		/// Starts as an empty array rather than null, so readers can take Length before the first
		/// layout.
		/// </summary>
		private Row[] rows = new Row[0];
		private int selectedIndex = -1;
		/// <summary>
		/// Pixels scrolled from the top of the content; ScrollTo keeps it between 0 and
		/// ContentHeight minus Height.
		/// </summary>
		private int offset;
		private int cacheSize;
		private Color backGroundColor = Color.White;
		private Font nameFont, infoFont;
		/// <summary>
		/// A graphics object on a 1x1 bitmap, so words can be measured outside a paint event, for
		/// example during a resize or when Items is set.
		/// </summary>
		private readonly Graphics measure = Graphics.FromImage(new Bitmap(1, 1));
		/// <summary>
		/// GenericTypographic drops the padding the default format adds, so the widths of
		/// neighbouring words add up. MeasureTrailingSpaces, set in the constructor, gives the
		/// measured " " a real width instead of zero.
		/// </summary>
		private readonly StringFormat wordFormat = (StringFormat)StringFormat.GenericTypographic.Clone();
		private readonly StringFormat lineFormat = new StringFormat(StringFormatFlags.NoWrap);
		private readonly Color textColor = Color.FromArgb(62, 62, 62);
		private readonly Color linkColor = Color.FromArgb(99, 146, 206);
		private readonly Color selectedColor = Color.FromArgb(206, 227, 255);

		public ItemList()
		{
			// Double buffering with all painting in WM_PAINT avoids flicker, and ResizeRedraw
			// repaints on a resize. Selectable together with TabStop lets the control take focus
			// for the arrow keys.
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			TabStop = true;
			wordFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
			lineFormat.Trimming = StringTrimming.EllipsisCharacter;
		}

		public StatusList Items
		{
			get { return items; }
			set
			{
				// Rows are built only here and in the other rebuild paths, so a list changed in
				// place later needs BuildTemplates called again.
				items = value;
				BuildTemplates();
			}
		}

		public int CacheSize
		{
			get { return cacheSize; }
			set { cacheSize = value; }
		}

		public Color BackGroundColor
		{
			get { return backGroundColor; }
			set
			{
				backGroundColor = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Clamped to the list; -1 is no selection. A change scrolls the row into view and raises
		/// SelectedIndexChanged.
		/// </summary>
		public int SelectedIndex
		{
			get { return selectedIndex; }
			set
			{
				// With 5 items, a value of 9 becomes 4 and -3 becomes -1; with no items, any value
				// ends at -1.
				int count = items == null ? 0 : items.Count;
				if (value >= count)
					value = count - 1;
				if (value < -1)
					value = -1;
				if (value == selectedIndex)
					return;

				selectedIndex = value;
				ScrollToSelection();
				Invalidate();
				if (SelectedIndexChanged != null)
					SelectedIndexChanged(this, value);
			}
		}

		public StatusItem SelectedItem
		{
			get
			{
				// Local copies keep the bounds check and the indexer working on the same list and
				// index, even if another thread changes the fields in between.
				StatusList list = items;
				int index = selectedIndex;
				if (list == null || index < 0 || index >= list.Count)
					return null;
				return list[index];
			}
			set { SelectedIndex = (value == null || items == null) ? -1 : items.IndexOf(value); }
		}

		/// <summary>
		/// Lays out every row for the current width and repaints; selects the first row when items
		/// are there and nothing is selected.
		/// </summary>
		public void BuildTemplates()
		{
			// The derived fonts are created once and reused until OnFontChanged clears nameFont.
			// The info font is 80% of the base size with a floor of 6: a size of 9 gives 7.2, and
			// a size of 7 gives 6.
			if (nameFont == null)
			{
				nameFont = new Font(Font.FontFamily, Font.Size, FontStyle.Bold);
				infoFont = new Font(Font.FontFamily, Math.Max(6F, Font.Size * 0.8F), FontStyle.Regular);
			}

			List<Row> built = new List<Row>();
			// Text wraps 6 pixels short of the control's right edge.
			float right = Width - 6;
			int top = 1;
			for (int i = 0; items != null && i < items.Count; i++)
			{
				Row row = new Row();
				row.Item = items[i];
				row.Top = top;
				// The screen name starts 2 pixels below the row top, and the text continues on the
				// line after it, because Flow returns the y below its last line.
				float y = Flow(row.Words, row.Item.ScreenName, nameFont, top + 2, right);
				y = Flow(row.Words, row.Item.Text, Font, y, right);
				row.Info = (int)y;
				// One info line for the timestamp, and a second when there is a source.
				y += infoFont.Height * (string.IsNullOrEmpty(row.Item.Source) ? 1 : 2);
				// For example, with top 1: the name starts at 3 and, at a font height of 13, ends
				// at 16; two text lines reach 42, so Info is 42; two info lines of 11 reach 64;
				// Height is 64 + 2 - 1 = 65. A short row is still 36 high, so the image fits.
				row.Height = Math.Max((int)y + 2 - top, IMAGE_SIZE + 4);
				built.Add(row);
				// A one-pixel gap between rows, where the background shows through.
				top += row.Height + 1;
			}
			rows = built.ToArray();

			// After a shorter list, the selection moves to the new last row. Setting the field
			// directly raises no SelectedIndexChanged.
			if (selectedIndex >= rows.Length)
				selectedIndex = rows.Length - 1;
			// Selecting through the property raises the event and scrolls; otherwise
			// ScrollToSelection still re-clamps the offset to the new content height.
			if (selectedIndex < 0 && rows.Length > 0)
				SelectedIndex = 0;
			else
				ScrollToSelection();
			Invalidate();
		}

		/// <summary>
		/// Removes the item; the selection stays on the same position (or the new last row).
		/// </summary>
		public void Delete(int index)
		{
			if (items == null || index < 0 || index >= items.Count)
				return;

			items.RemoveAt(index);
			// With rows 0 to 4 and 3 selected, deleting 1 moves the selection to 2, so the same
			// item stays selected. Deleting 3 keeps index 3, which is now the next item. Deleting
			// the selected last row selects the new last row.
			if (selectedIndex > index || selectedIndex >= items.Count)
				selectedIndex--;
			BuildTemplates();
		}

		public void DeleteAll()
		{
			if (items != null)
				items.Clear();
			// The fields are set directly, so no SelectedIndexChanged is raised, and the empty
			// list starts at the top.
			selectedIndex = -1;
			offset = 0;
			BuildTemplates();
		}

		/// <summary>
		/// Wraps text word by word from TEXT_LEFT to right, starting at y; "[n]" markers become
		/// words of their own that link to the item's Links[n-1]. Returns the y below the last line.
		/// </summary>
		private float Flow(List<Word> words, string text, Font font, float y, float right)
		{
			float x = TEXT_LEFT;
			// Any run of whitespace, line breaks included, advances x by exactly one space of this
			// font.
			float space = measure.MeasureString(" ", font, PointF.Empty, wordFormat).Width;
			// The capturing group makes Split keep markers and whitespace as tokens: "see [1] now"
			// gives "see", " ", "", "[1]", "", " ", "now", and the empty pieces between adjacent
			// matches are skipped.
			foreach (string token in Regex.Split(text ?? string.Empty, @"(\[\d+\]|\s+)"))
			{
				if (token.Length == 0)
					continue;
				if (char.IsWhiteSpace(token[0]))
				{
					x += space;
					continue;
				}

				float width = measure.MeasureString(token, font, PointF.Empty, wordFormat).Width;
				// A word wraps only when x is past the left edge, so a single word wider than the
				// line is placed anyway and runs past right.
				if (x + width > right && x > TEXT_LEFT)
				{
					x = TEXT_LEFT;
					y += font.Height;
				}

				Word word = new Word();
				word.Text = token;
				word.Font = font;
				word.Rect = new RectangleF(x, y, width, font.Height);
				Match match = marker.Match(token);
				// "[2]" links to Links[1]; "[0]" gives -1 and is drawn as plain text.
				word.Link = match.Success ? int.Parse(match.Groups[1].Value) - 1 : -1;
				words.Add(word);
				x += width;
			}
			return y + font.Height;
		}

		private int ContentHeight
		{
			get { return rows.Length == 0 ? 0 : rows[rows.Length - 1].Top + rows[rows.Length - 1].Height + 1; }
		}

		private void ScrollTo(int newOffset)
		{
			// With content 500 and height 200, the offset stays within 0 to 300. When the content
			// is shorter than the control the upper bound is negative, and Max gives 0.
			offset = Math.Max(0, Math.Min(newOffset, ContentHeight - Height));
			Invalidate();
		}

		private void ScrollToSelection()
		{
			Row[] current = rows;
			int newOffset = offset;
			if (selectedIndex >= 0 && selectedIndex < current.Length)
			{
				Row row = current[selectedIndex];
				// Scrolls down just enough to show the row's bottom, then up to its top; a row
				// taller than the control ends up aligned at its top because the second check
				// wins.
				if (row.Top + row.Height > newOffset + Height)
					newOffset = row.Top + row.Height - Height;
				if (row.Top < newOffset)
					newOffset = row.Top;
			}
			ScrollTo(newOffset);
		}

		protected override bool IsInputKey(Keys keyData)
		{
			// Claiming these keys keeps them from moving focus, so they reach OnKeyDown.
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
				case Keys.Return:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Up stops at the first row, Down past the last is clamped by the setter, and Down
			// with no selection selects row 0.
			if (e.KeyCode == Keys.Up && selectedIndex > 0)
				SelectedIndex = selectedIndex - 1;
			else if (e.KeyCode == Keys.Down)
				SelectedIndex = selectedIndex + 1;
			base.OnKeyDown(e);
		}

		/// <summary>
		/// Selects the row under the pointer; on a "[n]" marker it also raises UrlSelection.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			Row[] current = rows;
			// Converts the pointer y to content coordinates, to match Row.Top and Word.Rect.
			int y = e.Y + offset;
			for (int i = 0; i < current.Length; i++)
			{
				Row row = current[i];
				if (y < row.Top || y >= row.Top + row.Height)
					continue;

				SelectedIndex = i;
				foreach (Word word in row.Words)
				{
					// The index is checked against the item's Links, so a marker without a
					// matching link only selects the row.
					if (word.Link >= 0 && word.Link < row.Item.Links.Count && word.Rect.Contains(e.X, y))
					{
						if (UrlSelection != null)
							UrlSelection(this, row.Item.Links[word.Link]);
						break;
					}
				}
				break;
			}
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			// One standard wheel notch, a Delta of 120, scrolls 30 pixels; a positive delta
			// scrolls up.
			ScrollTo(offset - e.Delta / 4);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			BuildTemplates();
		}

		protected override void OnFontChanged(EventArgs e)
		{
			// Clearing nameFont makes BuildTemplates derive new fonts from the changed Font.
			nameFont = null;
			base.OnFontChanged(e);
			BuildTemplates();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.Clear(backGroundColor);
			Row[] current = rows;
			StatusList list = items;
			int count = list == null ? 0 : Math.Min(current.Length, list.Count);
			int width = Width - 4;

			try
			{
				using (SolidBrush back = new SolidBrush(Color.White), selected = new SolidBrush(selectedColor), text = new SolidBrush(textColor), link = new SolidBrush(linkColor))
				{
					for (int i = 0; i < count; i++)
					{
						Row row = current[i];
						int top = row.Top - offset;
						// Rows are stacked in order, so the loop stops at the first row below the
						// view and skips the rows above it.
						if (top > Height)
							break;
						if (top + row.Height < 0)
							continue;

						g.FillRectangle(i == selectedIndex ? selected : back, 1, top, width - 1, row.Height);
						if (row.Item.Image != null)
							g.DrawImage(row.Item.Image, new Rectangle(3, top + 2, IMAGE_SIZE, IMAGE_SIZE));
						foreach (Word word in row.Words)
							g.DrawString(word.Text, word.Font, word.Link >= 0 ? link : text, word.Rect.X, word.Rect.Y - offset, wordFormat);

						RectangleF line = new RectangleF(TEXT_LEFT, row.Info - offset, width - TEXT_LEFT, infoFont.Height);
						g.DrawString(row.Item.GetTimestamp(), infoFont, text, line, lineFormat);
						if (!string.IsNullOrEmpty(row.Item.Source))
						{
							line.Offset(0, infoFont.Height);
							g.DrawString("from " + row.Item.Source, infoFont, text, line, lineFormat);
						}
					}

					// a slim scroll thumb at the right edge when the rows do not fit
					int contentHeight = ContentHeight;
					if (contentHeight > Height)
						g.FillRectangle(text, Width - 3, offset * Height / contentHeight, 3, Math.Max(8, Height * Height / contentHeight));
				}
			}
			catch
			{
				// the list may change under a worker thread; the next paint catches up
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				measure.Dispose();
				// infoFont is always created together with nameFont, so one check covers both.
				if (nameFont != null)
				{
					nameFont.Dispose();
					infoFont.Dispose();
				}
			}
			base.Dispose(disposing);
		}
	}
}
