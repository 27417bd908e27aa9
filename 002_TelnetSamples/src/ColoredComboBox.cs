/*
 * Shows a drop-down list in which each entry is drawn as a filled colour swatch followed by its
 * name. Setting Colors replaces the items with the pair names, and OnDrawItem takes the pair at
 * the drawn index to paint the swatch in the left third of the row and the label after it. The
 * constructor's owner-draw mode makes the control call OnDrawItem for every row.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace TelnetSamples
{
	class ColoredComboBox : System.Windows.Forms.ComboBox
	{
		private const int ItemMargin = 2;
		private const int ItemBoxWidth = 3;

		private List<KeyValuePair<string, Color>> _colors;
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public List<KeyValuePair<string, Color>> Colors
		{
			get
			{
				return _colors;
			}
			set
			{
				_colors = value;
				// Items holds only the names, while OnDrawItem indexes _colors by item index, so
				// both lists must keep the same order and length.
				Items.Clear();
				foreach (KeyValuePair<string, Color> c in _colors)
				{
					Items.Add(c.Key);
				}
			}
		}

		public ColoredComboBox()
		{
			this.DrawMode = DrawMode.OwnerDrawFixed;
			this.DropDownStyle = ComboBoxStyle.DropDownList;
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			base.OnDrawItem(e);

			// The edit area of the closed box gets no background fill; list rows do.
			if ((e.State & DrawItemState.ComboBoxEdit) != DrawItemState.ComboBoxEdit)
			{
				e.DrawBackground();
			}

			Graphics g = e.Graphics;

			// Index is -1 when there is no item to draw, such as when nothing is selected, so only
			// the background is painted.
			if (e.Index == -1)
				return;

			KeyValuePair<string, Color> o = _colors[e.Index];

			string text = o.Key;
			Color color = o.Value;

			// draw color box and label
			using (SolidBrush brush = new SolidBrush(color))
				g.FillRectangle(brush, e.Bounds.X + ItemMargin, e.Bounds.Y + ItemMargin, e.Bounds.Width / ItemBoxWidth - 2 * ItemMargin, e.Bounds.Height - 2 * ItemMargin);
			// For a row 120 pixels wide at X 0, the swatch starts 2 pixels in and is 120 / 3 - 4 =
			// 36 wide, and the label starts at 40 + 10 = 50.
			g.DrawRectangle(Pens.Black, e.Bounds.X + ItemMargin, e.Bounds.Y + ItemMargin, e.Bounds.Width / ItemBoxWidth - 2 * ItemMargin, e.Bounds.Height - 2 * ItemMargin);
			using (SolidBrush brush = new SolidBrush(ForeColor))
				g.DrawString(text, e.Font, brush, e.Bounds.Width / ItemBoxWidth + 5 * ItemMargin, e.Bounds.Y);
		}	
	}
}
