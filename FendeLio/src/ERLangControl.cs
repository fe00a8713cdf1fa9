/*
 * Holds a table of localised strings, entered as "key = value" lines and parsed into a dictionary
 * that the indexer reads. Assigning UnparsedTexts rebuilds the whole map and colours the control
 * white on success or red on failure. The control starts hidden; when painted it lists its entries
 * with aligned keys, shifted by TextOffset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace FendeLio
{
	public sealed class ERLangControl: Control
	{
		private List<string> m_lstUnparsed;
		private Dictionary<string, string> m_map;
		/// <summary>
		/// Length of the longest key, used in OnPaint to pad keys so the '=' signs line up.
		/// </summary>
		private int m_chKeyMax;
		private Point m_TextOffset = new Point(0, 0);

		public ERLangControl()
		{
			InitializeComponent();

			m_lstUnparsed = new List<string>();
			m_map = new Dictionary<string, string>();

			Visible = false;
			Font = new Font("Courier New", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
		}


		private void InitializeComponent()
		{   
			this.SuspendLayout();
			this.ResumeLayout(false);
		}

		[Editor(@"System.Windows.Forms.Design.StringCollectionEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
		public List<string> UnparsedTexts
		{
			get
			{
				return m_lstUnparsed;
			}
			set
			{
				m_lstUnparsed = value;
				m_lstUnparsed_Parse();
			}
		}

		/// <summary>
		/// A line without '=' makes Substring throw on index -1, and a repeated key makes Add
		/// throw; either ends the parse with the entries read so far kept and a red background.
		/// </summary>
		private void m_lstUnparsed_Parse()
		{
			m_map = new Dictionary<string, string>();
			m_chKeyMax = 0;

			try
			{
				int iSep;
				string key;
				string value;			

				foreach(string item in m_lstUnparsed)
				{
					if (item.Trim().Length > 0)
					{
						iSep = item.IndexOf('=');
						key =	item.Substring(0, iSep).Trim();
						value = item.Substring(iSep + 1).Trim();

						// Surrounding quotes are optional: `"Hi\t!"` and `Hi\t!` give the same
						// value.
						if (value.Length >= 2 && value[0] == '\"'  && value[value.Length - 1] == '\"')
							value = value.Substring(1, value.Length - 2);

						value = ReplaceEscaped(value);

						m_map.Add(key, value);
						if (key.Length > m_chKeyMax)
							m_chKeyMax = key.Length;
					}
				}

				BackColor = Color.White;
			}
			catch(Exception ex)
			{
				Trace.WriteLine("[ERR] in ERLangControl.m_lstUnparsed_Parse : " + ex.ToString());
				BackColor = Color.Red;
			}

		}

		/// <summary>
		/// Escape letters ignore case, so "\N" also becomes CRLF; unknown escapes are kept as
		/// written, and a trailing lone backslash is left as it is.
		/// </summary>
		private static string ReplaceEscaped(string strFormat)
		{
			string str = strFormat;

			try
			{	
				int index = str.IndexOf('\\');
				while (index != -1 && index + 1 < str.Length)
				{
					char next_ch = str[index+1];
					string replace;

					switch (char.ToLower(next_ch))
					{
						case '\\':
							replace = @"\";
						break;
						case 'n':
							replace = "\r\n";
						break;
						case 't':
							replace = "\t";
						break;
						case '"':
							replace = "\"";
						break;
						default:
							Trace.WriteLine(   @"ERROR: Invalid format specificator '\" + next_ch + "'"  , strFormat);
							replace = @"\" + next_ch;
						break;
					}

					str = str.Substring(0, index) + replace + str.Substring(index + 2);
					// The search resumes after the inserted text, so "\\\\n" turns into "\\n" with
					// a literal backslash and n, and is not read again as a newline.
					index = str.IndexOf('\\', index + replace.Length);
				}
			}
			catch(Exception e)
			{
				Trace.WriteLine("[ERR] in ERLangControl.sprintf2 : " + e.ToString());
			}		

			return str;
		}


		/// <summary>
		/// Missing keys return the key itself, so an untranslated string still shows readable text.
		/// </summary>
		public string this[string key]
		{
			get
			{
				try
				{
					string value = m_map[key];
					return value;
				}
				catch(System.Collections.Generic.KeyNotFoundException)
				{
					return key;
				}
			}
		}

		public Dictionary<string, string> GetDictionary()
		{
			return m_map;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				if (m_map.Count == 0)
					e.Graphics.DrawString(this.Name, base.Font, Brushes.Black, new PointF(2, 2));
				else
				{
					string strContent = null;
					PointF pos;

					// An offset counts character cells: (1, 2) shifts the text left by one "X"
					// width and up by two line heights.
					if (m_TextOffset.X == 0 && m_TextOffset.Y == 0)
						pos = new PointF(2, 2);
					else
					{
						SizeF sz = e.Graphics.MeasureString("X", base.Font);
						pos = new PointF(2 - sz.Width * m_TextOffset.X , 2 - sz.Height * m_TextOffset.Y);
					}

					foreach(string key in m_map.Keys)
					{
						string line = key;
						if (key.Length < m_chKeyMax)
							line = key.PadRight(m_chKeyMax, ' ');

						line += " = \"" + m_map[key] + "\"";
						if (strContent == null)
							strContent = line;
						else
							strContent += "\n" + line;
					}

					e.Graphics.DrawString(strContent, base.Font, Brushes.Black, pos);

				}


				{
				// Inset by one pixel so the right and bottom edges of the frame stay inside the
				// client area.
				Rectangle r = ClientRectangle;
				r.Inflate(-1, -1);
				e.Graphics.DrawRectangle(Pens.Black, r);
				}
			}
			catch(Exception ex)
			{
				Trace.WriteLine("[ERR] in ERLangControl.OnPaint : " + ex.ToString());
			}
		}

		public Point TextOffset
		{
			get
			{
				return m_TextOffset;
			}
			set
			{
				// Repaints at once so the new scroll position shows.
				m_TextOffset = value;
				Invalidate();
			}
		}

	}
}
