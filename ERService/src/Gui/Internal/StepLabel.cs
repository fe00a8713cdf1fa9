/*
 * Wizard section heading drawn by hand: a text, optionally prefixed with a step number through a
 * localized format string, followed by a thin grey line to the right edge. The text is built
 * lazily and cached. Setting StepNo or StepText clears the cache, so the next read of Text
 * rebuilds it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using FendeLio;

namespace ERService.Gui.Internal
{
    class StepLabel : Label
    {
        public StepLabel()
            : base()
        {
            // Size stays fixed because the line runs to the control's right edge.
            this.AutoSize = false;
            this.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left)
                                    | AnchorStyles.Top;
        }

        [
        DefaultValue(0)
        ]
        public int StepNo
        {
            get { return this.stepNo; }
            set
            {
                this.stepNo = value;
                
                //need to recalculate label text later
                this.text = null;
            }
        }

        int stepNo;

        [
        DefaultValue("")
        ]
        public string StepText
        {
            get { return this.stepText; }
            set
            {
                this.stepText = value;

                //need to recalculate label text later
                this.text = null;
            }
        }

        string stepText;

        [
        DefaultValue(6)
        ]
        public int SpaceToLine
        {
            get { return this.spaceToLine; }
            set
            {
                this.spaceToLine = value;
            }
        }

        int spaceToLine = 6;

        [ReadOnly(true)]
        public override string Text
        {
            get
            {
                // With stepNo 3 and StepText set, the localized format receives 3 and the text.
                // With StepNo 0, only StepText is shown, as for a heading of just "Attachments".
                // With no text, a placeholder is returned without being cached.
                if (this.text == null)
                {
                    if (this.stepNo > 0 && !String.IsNullOrEmpty(this.StepText))
                    {
                        this.text = String.Format(Globals.Lang["LID_ServiceRes_WizardPage_StepLabel_Format"],
                            this.StepNo,
                            this.StepText);
                    }
                    else if (!String.IsNullOrEmpty(this.StepText)) //assume no stepno.
                    {
                        this.text = this.StepText;
                    }
                    else
                    {
                        return "<Step No.>: <Step text goes here>";
                    }
                }

                return this.text;
            }

            set
            {
// ReSharper disable RedundantBaseQualifier
                base.Text = Text;
// ReSharper restore RedundantBaseQualifier
            }
        }

        /// <summary>
        /// Until StepNo or StepText is assigned, Text returns this initial value.
        /// </summary>
        string text = "Step No.: Step text goes here";

        /// <summary>
        /// base.OnPaint is not called, so the label is drawn only by this code, with the text in
        /// blue over the parent's back color.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            //clear and redraw DisplayString
            e.Graphics.Clear(this.Parent.BackColor);

            SizeF sizeLabel = e.Graphics.MeasureString(this.Text, this.Font);

            Rectangle rectangle = new Rectangle(0, 0, this.Size.Width, this.Size.Height);
            RectangleF rLabel = new RectangleF(rectangle.X, 
                                    rectangle.Y
                                        + (rectangle.Height - sizeLabel.Height) / 2,
                                    rectangle.Width, sizeLabel.Height
                                );
            // For a control height of 20 and a text height of 14, the text starts at y 3 and the
            // line sits at y 10, the text's vertical middle.
            float fVertCenter = rLabel.Y + sizeLabel.Height / 2;

            e.Graphics.DrawString(this.Text, this.Font,
                  this.textBrush,
                  rLabel
              );

            // The line starts SpaceToLine pixels after the measured text: a text width of 120 with
            // the default of 6 starts it at x 126.
            e.Graphics.DrawLine(this.linePen,
                rLabel.Left + sizeLabel.Width + this.SpaceToLine, fVertCenter,
                rLabel.Right, fVertCenter);
        }

        Brush textBrush = new SolidBrush(Color.DodgerBlue);
        Pen linePen = new Pen(new SolidBrush(Color.LightGray), 1.0F);
    }
}
