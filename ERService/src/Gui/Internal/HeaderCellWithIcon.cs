/*
 * Paints a bitmap over a DataGridView column header. The base cell is drawn first, and the icon
 * follows only when the background is part of the paint request. The icon is scaled to fit along
 * whichever axis overflows the cell more, or drawn centered at its own size.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ERService.Gui.Internal
{
	internal class HeaderCellWithIcon : DataGridViewColumnHeaderCell
	{
		private Bitmap icon;

		public HeaderCellWithIcon(Bitmap icon)
		{
			this.icon = icon;
			// An empty string is set so the base paint draws no header text beneath the icon.
			this.Value = String.Empty;
		}

		protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates dataGridViewElementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
		{
			base.Paint(
				graphics, clipBounds, cellBounds, rowIndex,
				dataGridViewElementState, value, formattedValue,
				errorText, cellStyle, advancedBorderStyle, paintParts);

			// Draw icon in header cell
			if ((paintParts & DataGridViewPaintParts.Background) ==
				DataGridViewPaintParts.Background)
			{
				//** Calculate icon area
				Rectangle iconRect = new Rectangle();
				
				int overflowHeight =
					(icon.Size.Height > cellBounds.Height) ?
						icon.Size.Height - cellBounds.Height : 0;
				int overflowWidth =
					(icon.Size.Width > cellBounds.Width) ?
						icon.Size.Width - cellBounds.Width : 0;

				// Example: a 40x20 icon in a 30x16 cell overflows 4 vertically and 10
				// horizontally, so the horizontal branch scales it to 30x15.
				if (overflowHeight > overflowWidth)
				{
					//** Priority = vertical
					//** Zoom icon with proportions
					iconRect.Width = icon.Size.Width * cellBounds.Height / icon.Size.Height;
					iconRect.Height = cellBounds.Height;
					iconRect.X = cellBounds.X;
					iconRect.Y = cellBounds.Y;
				}
				else if (overflowWidth > overflowHeight)
				{
					//** Prioriry = horizontal
					//** Zoom icon with proportions
					iconRect.Height = icon.Size.Height * cellBounds.Width / icon.Size.Width;
					iconRect.Width = cellBounds.Width;
					iconRect.X = cellBounds.X;
					iconRect.Y = cellBounds.Y;
				}
				else
				{
					// Center the icon in the cell
					iconRect.Height = icon.Size.Height;
					// Integer halving: a 16-high icon in a 21-high cell gets offset 2, leaving the
					// odd pixel below.
					iconRect.Y = cellBounds.Y +
						((cellBounds.Height - icon.Size.Height) / 2);
					iconRect.Width = icon.Size.Width;
					iconRect.X = cellBounds.X +
						((cellBounds.Width - icon.Size.Width) / 2);
				}

				// Draw icon on graph
				graphics.DrawImage(icon, iconRect);
			}
		}
	}
}
