/*
 * Draws a panel as a button: an optional image, stretched or centred, under a 3D border chosen by
 * state (raised for NORMAL, sunken for PRESSED, bump for CHECKED). Mouse down and up set the state
 * before raising their events. Handlers in the owning control, such as
 * ButtonMultiStatePopup.setState, therefore run after PRESSED is set and can replace it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace OpenSaveLibrary
{
    public sealed class MultiStateButton : System.Windows.Forms.Panel
    {
        public enum states
        {
            NORMAL,
            PRESSED,
            CHECKED
        }

        states currentState;
        System.Drawing.Image buttonImage;

   

        bool fillWithImage;


        System.Windows.Forms.Control owner;

        /// <summary>
        /// Setting the state repaints at once; OnMouseDown and OnMouseUp write the field directly
        /// instead.
        /// </summary>
        public states CurrentState
        {
            set
            {
                currentState = value;
                Invalidate();
            }

            get
            {
                return currentState;
            }
        }

        /// <summary>
        /// Assignment does not repaint; callers invalidate afterwards, as setState does for the
        /// main button.
        /// </summary>
        public System.Drawing.Image ButtonImage
        {
            set
            {
                buttonImage = value;
            }
            get
            {
                return buttonImage;
            }
        }

        public bool FillWithImage
        {
            set
            {
                fillWithImage = value;
            }
            get
            {
                return fillWithImage;
            }
        }


        /// <summary>
        /// Constructor which registers its parent for reference.
        /// </summary>
        /// <param name="_owner"></param>
        public MultiStateButton(System.Windows.Forms.Control _owner)
        {
            owner = _owner;
            currentState = states.NORMAL;
            BackColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Control);
        }


        protected override void OnMouseHover(EventArgs e)
        {
            base.OnMouseHover(e);
        }


        /// <summary>
        /// Overriding the default OnPaint event that is triggered by the win32 WM_PAINT message.
        /// 
        /// This draws the visual appearance of the button, depending on the state it is in.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {

            // Every state draws the image first and the border on top, so the image never covers
            // the border.
            switch (currentState)
            {

                case states.NORMAL:
                    drawButton(e.Graphics);
                    drawRaisedBorder(e.Graphics);
                    break;
                case states.PRESSED:
                    drawButton(e.Graphics);
                    drawSunkenBorder(e.Graphics);
                    break;
                case states.CHECKED:
                    drawButton(e.Graphics);
                    drawHighLightBorder(e.Graphics);
                    break;



            }
            base.OnPaint(e);
        }

        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            // The state is set before base.OnMouseDown raises MouseDown, so subscribers see
            // PRESSED and may replace it.
            currentState = states.PRESSED;
            this.Invalidate();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            // Release always returns to NORMAL, including from a CHECKED state set during the
            // press.
            currentState = states.NORMAL;
            this.Invalidate();
            base.OnMouseUp(e);
        }

  

        private void drawButton(Graphics g)
        {
            // Without an image, only the border is drawn.
            if (buttonImage == null) return;

            if (fillWithImage)
            {
                g.DrawImage(buttonImage, 0, 0, Width, Height);
            }
            else
            {
                // Centres the image at its own size: a 10-pixel image in a 16-pixel button gets
                // offset 3, and a larger image gets a negative offset and is clipped on both
                // sides.
                int left = (Width - buttonImage.Width) / 2;
                int top = (Height - buttonImage.Height) / 2;
                g.DrawImage(buttonImage, left, top);
            }
        }

        private void drawRaisedBorder(Graphics g)
        {
            ControlPaint.DrawBorder3D(g, this.ClientRectangle, Border3DStyle.Raised);
        }

        private void drawSunkenBorder(Graphics g)
        {
            ControlPaint.DrawBorder3D(g, this.ClientRectangle, Border3DStyle.Sunken);
        }

        private void drawHighLightBorder(Graphics g)
        {
            ControlPaint.DrawBorder3D(g, this.ClientRectangle, Border3DStyle.Bump);
        }

   
  

        
    }

}
