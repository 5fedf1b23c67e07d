/*
 * Shows a collapsed image button that expands into a popup row of up to MAX_STATES child buttons,
 * each captioned from ButtonTexts, under a description strip. Selecting a child through setState
 * marks it CHECKED and copies its image to the main button, so the collapsed control shows the
 * current state. expand and shrink resize the panel's Bounds in steps that calculateLayout
 * computes. Depending on Behaviour, expansion starts from a right click on the main button or from
 * hovering it with showTimer running, and leaving the control starts hideTimer to collapse it.
 * StateChanged fires before the new state is stored, and PopupClosed fires after each collapse.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace OpenSaveLibrary
{
    /// <summary>
    /// This control represents a button with multiple states.
    /// When collapsed it displays a user defined image and behaves like a toggle button.
    /// 
    /// <p>When expanded it displays <code>NumStates</code> images or text. Clicking the left mouse button on any of those causes the 
    /// control to collapse and move the corresponding button to the top.</p>
    /// 
    /// </summary>
    public class ButtonMultiStatePopup : System.Windows.Forms.Panel
    {
        /// <summary>
        /// Handlers receive the popup as sender and a state index: the new index for StateChanged,
        /// the current one for PopupClosed.
        /// </summary>
        public delegate void PopupEventHandler(Control sender, int state);
        /// <summary>
        /// Fixes the length of the buttons and textLayoutRectangles arrays when instance fields are
        /// initialised; NumStates is clamped to it.
        /// </summary>
        public static int MAX_STATES = 10;


        /// <summary>
        /// initCode creates all MAX_STATES popup buttons up front, so entries are not null after
        /// construction; NumStates only changes their visibility.
        /// </summary>
        private MultiStateButton[] buttons = new MultiStateButton[MAX_STATES];
        /// <summary>
        /// Captions indexed like buttons, drawn under each visible popup button while expanded and
        /// returned by getSelectedStateText.
        /// </summary>
        private string[] buttonTexts = new string[10];



        /// <summary>
        /// Caption boxes in panel coordinates, sized and placed below each popup button by
        /// calculateLayout.
        /// </summary>
        private Rectangle[] textLayoutRectangles = new Rectangle[MAX_STATES];


        /// <summary>
        /// The main button at the panel's top-left; its size is the collapsed size of the panel.
        /// </summary>
        MultiStateButton button;

        private int buttonWidth = 16;
        private int buttonHeight = 16;
        /// <summary>
        /// Per-step growth used by expand and shrink: the horizontal step is one item width, and
        /// the vertical step covers the button row, the caption and the description strip; both are
        /// multiplied by scaleX or scaleY when Bounds are resized.
        /// </summary>
        private int expandStepHorizontal;
        private int expandStepVertical;
        /// <summary>
        /// calculateLayout sets one horizontal step per visible state and a single vertical step,
        /// so the height grows only on the first step.
        /// </summary>
        private int numHorizontalExpandSteps;
        private int numVerticalExpandSteps;


        /// <summary>
        /// True between a completed expand and the next shrink; shrink returns at once while it is
        /// false.
        /// </summary>
        bool expanded;
        string descriptionText = "";

        /// <summary>
        /// The main button and every popup button share these delegate instances, so each handler
        /// tells them apart by comparing sender with button.
        /// </summary>
        EventHandler buttonMouseEnterListener;
        EventHandler buttonMouseLeaveListener;
        MouseEventHandler buttonMouseDownListener;
        MouseEventHandler buttonMouseUpListener;
        /// <summary>
        /// Both timers use timerDelay. showTimer delays expansion after the main button is hovered,
        /// and hideTimer delays collapse after the pointer leaves; entering the panel, or any
        /// button while expanded, stops hideTimer.
        /// </summary>
        Timer showTimer;
        Timer hideTimer;
        int timerDelay = 200;
        int itemWidth = 50;
        Rectangle descriptionTextRect;
        /// <summary>
        /// Ratios of the panel font's auto-scale size to a 5 by 13 base; initCode computes them,
        /// and layout and step sizes use them.
        /// </summary>
        float scaleX = 1.0f;
        float scaleY = 1.0f;
        /// <summary>
        /// allowToggle gates left-click cycling on the main button; closeOnPopupSelect makes
        /// releasing a popup button collapse the popup.
        /// </summary>
        bool allowToggle = true;
        bool closeOnPopupSelect = true;
        StringFormat textFormatter;
        Brush textBrush;
        Pen borderPen;
        Font textFont;
        Font textFontBold;

        #region public events
        /// <summary>
        /// PopupClosed fires at the end of every shrink that actually collapses; StateChanged fires
        /// only when setState receives an index different from the current one.
        /// </summary>
        public event PopupEventHandler PopupClosed;
        public event PopupEventHandler StateChanged;

        #endregion

        #region properties
        [Description("Access point to the individual button controls in the popup window. This is needed to set the ButtonImage property of each control")]
        public MultiStateButton[] Buttons
        {
            get
            {
                return buttons;
            }
        }

        [Description("Access point to set the texts for each button")]
        public string[] ButtonTexts
        {
            get
            {
                return buttonTexts;
            }
        }

        [Description("Select how many states the button will have")]
        private int numStates;
        public int NumStates
        {
            get
            {
                return numStates;
            }
            set
            {
                numStates = value;

                // Out-of-range counts are clamped before visibility and layout are updated, e.g.
                // 12 becomes MAX_STATES (10) and -3 becomes 0.
                if (numStates < 0) numStates = 0;
                if (numStates > MAX_STATES) numStates = MAX_STATES;

                // Only the first numStates buttons stay visible and take part in layout, painting
                // and click matching; the second loop hides the rest.
                for (int i = 0; i < numStates; i++)
                {
                    buttons[i].Visible = true;
                }
                for (int i = numStates; i < MAX_STATES; i++)
                {
                    if (buttons[i] != null)
                        buttons[i].Visible = false;
                }
                // Layout must be recomputed here because the horizontal step count equals
                // numStates.
                calculateLayout();
                Invalidate();
            }
        }


        [Description("Set the size of the buttons in this control, which will implicitly set the size of a closed control as well")]
        public Size ButtonSize
        {
            get
            {
                return button.Size;
            }
            set
            {
                // Applies one size to the main button and every popup button and stores it for
                // layout; the panel's own Bounds are not touched here.
                if (button != null)
                    button.Size = value;
                for (int i = 0; i < MAX_STATES; i++)
                {
                    if (buttons[i] != null)
                        buttons[i].Size = value;
                }

                buttonHeight = value.Height;
                buttonWidth = value.Width;

                calculateLayout();
            }
        }

        Behaviours currentBehaviour;
        [Description("Select the behaviour of this controls popup window")]
        public Behaviours Behaviour
        {
            set
            {
                currentBehaviour = value;
                // Switching to right-click mode stops any pending show or hide timer, so an
                // earlier hover cannot still expand or collapse the popup.
                if ((currentBehaviour == Behaviours.OPEN_WITH_RIGHTMOUSE) && (hideTimer != null) && (showTimer != null))
                {
                    hideTimer.Stop();
                    showTimer.Stop();
                }
            }
            get
            {
                return currentBehaviour;
            }
        }

        int state;
        public int State 
        {
            set
            {
                // Routes through setState, so an assignment updates checked marks, the main image
                // and StateChanged like a click does; the value indexes buttons, so it must be
                // below MAX_STATES.
                setState(value);
            }
            get
            {
                return state;
            }
        }
        [Description("add a tooltip for this instead of ButtonMultiStatePopup instance itself")]
        public MultiStateButton ToolTipControlReference
        {
            get
            {
                return button;
            }
        }

        [Description("This text will display topmost in the expanded window")]
        public string DescriptionText 
        { 
            get 
            { 
                return descriptionText; 
            } 
            set 
            {
                descriptionText = value; 
            } 
        }





        [Description("Set time-out for popup window show/hide behaviour")]
        public int TimerDelay
        {
            get
            {
                return timerDelay;
            }
            set
            {
                timerDelay = value;
                // Clamped to 100 through 5000 ms, e.g. 50 becomes 100 and 8000 becomes 5000, then
                // copied to both timers.
                if (timerDelay > 5000)
                    timerDelay = 5000;
                else if (timerDelay < 100)
                    timerDelay = 100;

                if (showTimer != null)
                    showTimer.Interval = timerDelay;
                if (hideTimer != null)
                    hideTimer.Interval = timerDelay;
            }
        }

        [Description("Set the width of each item in the popup.")]
        public int ItemWidth
        {
            get
            {
                return itemWidth;
            }
            set
            {
                itemWidth = value;
                // Widths below 10 are raised to 10; the new width changes the caption boxes, the
                // popup button positions and the horizontal step.
                if (itemWidth < 10) itemWidth = 10;
                calculateLayout();
            }

        }

        public string getSelectedStateText
        {
            get
            {
                // Returns the caption of the current state, which is null if that caption was
                // never set.
                return buttonTexts[state];
            }
        }

        public bool AllowToggle
        {
            set
            {
                allowToggle = value;
            }
            get
            {
                return allowToggle;
            }
        }
        public bool CloseOnPopupSelect
        {
            set
            {
                closeOnPopupSelect = value;
            }
            get
            {
                return closeOnPopupSelect;
            }
        }
        #endregion

        public ButtonMultiStatePopup()
		{
			// Uses the field defaults, so the collapsed control starts at 16 by 16 pixels.
			initCode(buttonWidth,buttonHeight);
		}

        public ButtonMultiStatePopup(int _width, int _height)
        {
            initCode(_width, _height);
        }

        private void initCode(int _width, int _height)
        {
            // Example: an auto-scale size of 6 by 15 gives scaleX 1.2 and scaleY about 1.15; a 5
            // by 13 size leaves both at 1.
            scaleX = System.Windows.Forms.Form.GetAutoScaleSize(this.Font).Width / 5.0f;
            scaleY = System.Windows.Forms.Form.GetAutoScaleSize(this.Font).Height / 13.0f;


            // The popup buttons must exist before layout runs, because calculateLayout reads
            // buttons[0] and NumStates indexes every entry.
            for (int i = 0; i < MAX_STATES; i++)
            {
                buttons[i] = new MultiStateButton(this);
                buttons[i].FillWithImage = true;
            }

            // Sets the initial state directly, so no StateChanged fires and no popup button is
            // CHECKED until setState runs.
            state = 0;
            expanded = false;

            this.BackColor = System.Drawing.Color.FromArgb(192, 192, 220);

            showTimer = new Timer();
            showTimer.Interval = timerDelay;
            showTimer.Tick += new EventHandler(showTimerTickListener);
            hideTimer = new Timer();
            hideTimer.Interval = timerDelay;
            hideTimer.Tick += new EventHandler(hideTimerTickListener);

            button = new MultiStateButton(this);
            button.FillWithImage = true;

            button.Location = new Point(0, 0);
            buttonWidth = _width;
            buttonHeight = _height;
            // The collapsed panel matches the main button's size, so the popup buttons that
            // calculateLayout places beyond it stay outside the client area until expand enlarges
            // Bounds.
            this.Width = _width;
            this.Height = _height;
            button.Width = buttonWidth;
            button.Height = buttonHeight;
            button.BackColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Control);
            this.Controls.Add(button);



            buttonMouseDownListener = new MouseEventHandler(buttonMouseDown);
            buttonMouseEnterListener = new EventHandler(buttonMouseEnter);
            buttonMouseLeaveListener = new EventHandler(buttonMouseLeave);
            buttonMouseUpListener = new MouseEventHandler(buttonMouseUp);
            button.MouseDown += buttonMouseDownListener;
            button.MouseEnter += buttonMouseEnterListener;
            button.MouseLeave += buttonMouseLeaveListener;


            // Only the main button is scaled here; popup buttons keep their own size until
            // ButtonSize assigns one.
            button.Scale(scaleX, scaleY);

            for (int i = 0; i < MAX_STATES; i++)
            {
                buttons[i].MouseDown += buttonMouseDownListener;
                buttons[i].MouseUp += buttonMouseUpListener;
                buttons[i].MouseEnter += buttonMouseEnterListener;
                buttons[i].MouseLeave += buttonMouseLeaveListener;
            }
            
            textBrush = Brushes.Black;
            // textFont is the panel's font at construction; textFontBold marks the current state's
            // caption.
            textFont = Font;
            textFontBold = new Font(textFont,FontStyle.Bold);

            textFormatter = new StringFormat();
            textFormatter.Alignment = StringAlignment.Center;
            textFormatter.LineAlignment = StringAlignment.Center;

            borderPen = Pens.Black;



            // The description strip starts right of the main button with zero width; OnSizeChanged
            // gives it a width once the panel is resized.
            descriptionTextRect = new Rectangle(button.Right, 0, 0, (int)(20 * scaleY));

            calculateLayout();

            for (int i = 0; i < MAX_STATES; i++)
            {
                Controls.Add(buttons[i]);
            }
        }




        #region event handlers
        protected void buttonMouseDown(object sender, System.Windows.Forms.MouseEventArgs mea)
        {

            // A left click on the main button advances the state when allowed, and a left click on
            // a popup button selects that button's index; only indices below numStates are
            // matched.
            if (mea.Button == MouseButtons.Left)
            {
                if (sender == button)
                {
                    //advance to the next state
                    if (AllowToggle)
                    {
                        toggleState();
                    }
                }
                else
                {
                    //clicked somewhere in the popup expandbutton
                    //select that state
                    for (int i = 0; i < numStates; i++)
                    {
                        if (sender == buttons[i])
                        {
                            // MultiStateButton.OnMouseDown has already set this button to PRESSED
                            // before the event arrives. setState then marks it CHECKED, and its
                            // OnMouseUp later resets it to NORMAL.
                            setState(i);

                            return;
                        }
                    }
                 }

                
            }
            else if (mea.Button == MouseButtons.Right)
            {
                // A right click on the main button opens or closes the popup, but only in
                // OPEN_WITH_RIGHTMOUSE mode.
                if (sender == button)
                {
                    if (currentBehaviour == Behaviours.OPEN_WITH_RIGHTMOUSE)
                    {
                        if (expanded)
                        {
                            shrink();
                        }
                        else
                        {
                            expand();
                        }
                    }
                }
            }
        }

        protected void buttonMouseUp(object sender, System.Windows.Forms.MouseEventArgs mea)
        {
            // Releasing any mouse button over a popup button collapses the popup when
            // closeOnPopupSelect is set; buttonMouseDown has already applied the selection by
            // then, and the main button has no MouseUp subscription.
            if (sender != button)
            {
                if (closeOnPopupSelect)
                {
                    shrink();
                }
            }
        }

        protected void buttonMouseEnter(object sender, System.EventArgs e)
        {

            // Raises the panel above its siblings and repaints the parent, so an expanded popup
            // draws over neighbouring controls.
            BringToFront();
            Parent.Invalidate();
            if (!expanded)
            {
                if (sender == button)
                {
                    // Hover-to-open is armed only for the main button in RELEASE_RIGHT_MOUSE mode;
                    // showTimer expands the popup after timerDelay unless the pointer leaves
                    // first.
                    if (currentBehaviour == Behaviours.RELEASE_RIGHT_MOUSE)
                    {
                        showTimer.Start();
                    }
                }
            }
            else
            {

                // While expanded, moving between child buttons fires Leave on one and Enter on the
                // next; stopping hideTimer here cancels the collapse that Leave started.
                hideTimer.Stop();
            }
            
            // A base call, so it raises the panel's MouseEnter event without running this class's
            // OnMouseEnter override.
            base.OnMouseEnter(e);
        }

        protected void buttonMouseLeave(object sender, System.EventArgs e)
        {
            // For any child and in every Behaviour mode, cancels a pending hover expansion and
            // starts the collapse countdown; shrink ignores the tick if nothing is expanded.
            if (showTimer.Enabled)
            {
                showTimer.Stop();
            }

            hideTimer.Start();
        }

        
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            // Outlines every visible popup button on the panel surface; while collapsed, these
            // outlines fall outside the panel's client area.
            for (int i = 0; i < numStates; i++)
            {
                g.DrawRectangle(borderPen, buttons[i].Bounds);
            }
            if (expanded)
            {
                for (int i = 0; i < numStates; i++)
                {
                    // The current state's caption is drawn in bold.
                    if (state == i)
                    {
                        g.DrawString(buttonTexts[i], textFontBold, textBrush, textLayoutRectangles[i], textFormatter);
                    }
                    else
                    {
                        g.DrawString(buttonTexts[i], textFont, textBrush, textLayoutRectangles[i], textFormatter);
                    }



                }
                // The description strip and the separator line at the main button's bottom edge
                // are drawn only while expanded.
                g.FillRectangle(Brushes.GhostWhite, descriptionTextRect);
                g.DrawString(descriptionText, textFont, textBrush, descriptionTextRect, textFormatter);

                g.DrawLine(borderPen, 0, button.Height, this.Width, button.Height);
            }
             
            
            base.OnPaint(e);
        }

        protected override void OnSizeChanged(System.EventArgs e)
        {

            // Keeps the description strip spanning from the main button to the panel's right edge
            // at the main button's height; skipped while button is still null, as before initCode
            // creates it.
            if (button != null)
                descriptionTextRect.Size = new Size(Width - button.Width, button.Height);

            base.OnSizeChanged(e);
        }

        protected override void OnMouseEnter(System.EventArgs e)
        {
            // Entering the panel itself cancels a pending collapse, in every state.
            hideTimer.Stop();
            BringToFront();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            if (showTimer.Enabled)
            {
                showTimer.Stop();
            }

            hideTimer.Start();
            base.OnMouseLeave(e);
        }
        #endregion

        #region timerEventHandlers

        protected void showTimerTickListener(object sender, System.EventArgs e)
        {
            // Each timer stops itself on its first tick, so it acts as a one-shot delay.
            showTimer.Stop();
            startExpand();
        }

        protected void hideTimerTickListener(object sender, System.EventArgs e)
        {
            hideTimer.Stop();
            startshrink();
        }
        #endregion


        

        private void calculateLayout()
        {
            
            // Caption boxes are itemWidth by 30, scaled; with both scales at 1 and itemWidth 50,
            // each box is 50 by 30.
            for (int i = 0; i < MAX_STATES; i++)
            {
                textLayoutRectangles[i].Size = new Size( (int)(itemWidth * scaleX),(int)(30 * scaleY));
            }

            for (int i = 0; i < numStates; i++)
            {
                // Example with both scales at 1, 16-pixel buttons, itemWidth 50 and a 20-pixel
                // strip: caption 1 sits at (66, 41), and popup button 1 sits at (83, 25), centred
                // over its 50-pixel column.
                textLayoutRectangles[i].Location = new Point((int)((button.Width + i * itemWidth) * scaleX), (int)((descriptionTextRect.Height + 5) * scaleY + button.Height));
                buttons[i].Location = new Point((int)(textLayoutRectangles[i].X + (itemWidth * scaleX - button.Width) / 2), descriptionTextRect.Height + 5);


            }

            // With the same numbers, expandStepVertical is 16 + 30 + 20 + 10 = 76 and
            // expandStepHorizontal is 50, so three states grow a 16 by 16 panel to 166 by 92.
            expandStepVertical = (int)(buttons[0].Height + (int)(textLayoutRectangles[0].Height / scaleY) + descriptionTextRect.Height / scaleY + 10);
            expandStepHorizontal = itemWidth;
            numVerticalExpandSteps = 1;
            numHorizontalExpandSteps = numStates;
        }

        /// <summary>
        /// Wraps to 0 after the last state. With NumStates of 0, the state stays at 0.
        /// </summary>
        void toggleState()
        {
            int newState = state+1;
            if(newState >= numStates)
                newState = 0;
            setState(newState);

           Invalidate();

        }

        void setState(int _state)
        {
            // Clears the visible popup buttons to NORMAL before marking the new one, so among them
            // only the selected button stays CHECKED.
            for (int i = 0; i < numStates; i++)
            {
                buttons[i].CurrentState = MultiStateButton.states.NORMAL; 
            }
            // StateChanged fires before state is updated, so a handler reading State still sees
            // the old index; re-selecting the current index raises nothing.
            if ((_state != state) && (StateChanged != null))
            {
                StateChanged(this, _state);

            }
            state = _state;
            buttons[state].CurrentState = MultiStateButton.states.CHECKED;
            // Copying the selected popup button's image makes the collapsed main button show the
            // current state; the Image object is shared, not duplicated.
            button.ButtonImage = buttons[state].ButtonImage;
            button.Invalidate();
            Invalidate();
        }


        private void expand()
        {
            // The border is set before growing and removed in shrink, so it frames the popup only
            // while expanded.
            BorderStyle = BorderStyle.FixedSingle;

            System.Drawing.Rectangle r = Bounds;

            int i;
            // Grows Bounds one step per visible state and adds height only on the first step,
            // because numVerticalExpandSteps is 1; each step is applied and invalidated
            // synchronously.
            for (i = 0; i < numHorizontalExpandSteps; i++)
            {
                r.Width += (int)(expandStepHorizontal * scaleX);

                if (i < numVerticalExpandSteps)
                    r.Height += (int)(expandStepVertical * scaleY);

                Bounds = r;
                Invalidate(true);
            }
            Width += 1 * numHorizontalExpandSteps;

            // Moves the expanded panel one pixel up and left; shrink moves it back by one pixel,
            // which restores the collapsed position.
            r.Location = new System.Drawing.Point(r.Location.X - 1, r.Location.Y - 1);
            Bounds = r;
            Invalidate(true);
            expanded = true;
        }

        private void startshrink()
        {
            shrink();
        }

        private void startExpand()
        {
            expand();
        }

        private void shrink()
        {
            // This guard makes repeated hide-timer ticks or right clicks harmless once the popup
            // is collapsed.
            if (!expanded)
                return;

            Rectangle rightedge, bottom;
            Point p = Location;

            // Strips along the right and bottom edges in parent coordinates; the parent
            // invalidates them as the panel shrinks, so the area it uncovers repaints.
            rightedge = new Rectangle(p.X + Width - expandStepHorizontal, Location.Y, expandStepHorizontal, Height);
            Point p2 = Location;
            bottom = new Rectangle(p2.X, Location.Y + Height - expandStepVertical, Width, expandStepVertical); 
            Rectangle r = Bounds;

            
            // Reverses expand's steps from last to first, so the height is removed on the final
            // step, when i equals 0.
            for (int i = numHorizontalExpandSteps-1; i>=0; i--)
            {
                r.Width -= (int)(expandStepHorizontal * scaleX);
                if (i < numVerticalExpandSteps)
                    r.Height -= (int)(expandStepVertical * scaleY);
                Bounds = r;
                Invalidate(true);
                
                if (Parent != null)
                {
                    Parent.Invalidate(rightedge, true);
                    Parent.Invalidate(bottom, true);
                }

                rightedge.X -= expandStepHorizontal;
                bottom.Width -= expandStepHorizontal;
                if (i < numVerticalExpandSteps)
                {
                    rightedge.Height -= expandStepVertical;
                    bottom.Y -= expandStepVertical;
                }
            }
            Width -= 1 * numHorizontalExpandSteps;
            r.Location = new System.Drawing.Point(r.Location.X + 1, r.Location.Y + 1);
            Bounds = r;
            Invalidate(true);
            expanded = false;
            
            BorderStyle = BorderStyle.None;

            // PopupClosed reports the state in effect when the popup closes.
            if (PopupClosed != null)
                PopupClosed(this, state);

        }

        public MultiStateButton getToolTipReference()
        {
            return button;
        }

        protected override void ScaleCore(float dx, float dy)
        {
            Size size = new Size();
            Point location = new Point();

            // Scales location and size by dx and dy, e.g. 100 by 40 at 1.5 becomes 150 by 60, then
            // gives every popup button and the main button that same whole-panel size.
            location.X = (int)(Location.X * dx);
            location.Y = (int)(Location.Y * dy);

            size.Width = (int)(Width * dx);
            size.Height = (int)(Height * dy);

            Location = location;
            Size = size;

            for (int i = 0; i < MAX_STATES; i++)
            {
                if (buttons[i] != null)
                {
                    buttons[i].Size = size;
                }
            }
            if (button != null)
            {
                button.Size = size;
            }

        }
}


    }
