using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TelnetSamples
{
	// A fixed dialog with OK and Cancel at the bottom; OK applies what was entered.
	class Dialog : Form
	{
		private readonly FlowLayoutPanel _buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };

		protected Dialog(string title, int height)
		{
			Text = title;
			ClientSize = new Size(370, height + 34);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			Controls.Add(_buttons);
			CancelButton = AddButton("Cancel", DialogResult.Cancel, null);
			AcceptButton = AddButton("OK", DialogResult.OK, (s, e) => Apply());
		}

		protected virtual void Apply()
		{
		}

		protected Button AddButton(string text, DialogResult result, EventHandler click)
		{
			var button = new Button { Text = text, DialogResult = result };
			button.Click += click;
			_buttons.Controls.Add(button);
			return button;
		}

		// Adds fields, given as pairs of label and field, below those already on parent.
		internal static void AddFields(Control parent, params object[] fields)
		{
			for (int i = 0; i < fields.Length; i += 2)
			{
				int y = parent.Controls.OfType<Label>().Count() * 27 + 10;
				parent.Controls.Add(new Label { Text = (string)fields[i], Location = new Point(10, y + 3), AutoSize = true });
				((Control)fields[i + 1]).SetBounds(150, y, 200, 21);
				parent.Controls.Add((Control)fields[i + 1]);
			}
		}

		// A drop-down list of the members of the enum T.
		internal static ComboBox List<T>()
		{
			var list = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
			foreach (object value in Enum.GetValues(typeof(T)))
			{
				list.Items.Add(value);
			}
			return list;
		}
	}
}
