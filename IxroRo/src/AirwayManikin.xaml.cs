/*
 * Draws an airway and lung diagram in WPF, plays a breath animation one step at a time and shows
 * airway complications that can be switched on and off. Each write to CurrentStep runs showStep.
 * At steps 5 and below, showStep picks one of eight animation types from the complication flags
 * and copies the resistance levels. It then works out a fill color and calls that type's step
 * method, which hides its own graphics and shows the frames for the step. Complication properties
 * take a three-way double (0 hidden, negative shown in white, positive shown in orange), and the
 * getters read the value back from opacity and fill. While IsInteractive is true, hovering shows
 * hints and a left click raises AirwayIssueChange with all eight issue values. The clicked issue's
 * value is moved on to its next state, but the control does not redraw it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace IxroRo
{
    public partial class AirwayManikin : UserControl
    {
        /// <summary>
        /// Milliseconds in one minute: 60 × 1000.
        /// </summary>
        private const Int32 MS_IN_MINUTE = 60000;
        private const Int32 NR_OF_STEPS = 45;

        /// <summary>
        /// The breath animation being played. showStep sets it at the start of each breath. The
        /// same value tells clearGraphics which group of elements to hide.
        /// </summary>
        private enum AnimationType
        {
            NORMAL = 0,
            STOMACH = 1,
            INTUBATION = 2,
            PNEUMOTHORAX_LEFT = 3,
            PNEUMOTHORAX_RIGHT = 4,
            PNEUMOTHORAX_BOTH = 5,
            OVERVENT = 6,
            RESISTANCE = 7
        }

        /// <summary>
        /// Keeps NORMAL until showStep first sees a step of 5 or lower. If steps start above 5, the
        /// normal animation plays.
        /// </summary>
        private AnimationType currentAnimationType = AnimationType.NORMAL;
        /// <summary>
        /// The fill Breath1 has right after InitializeComponent. It is the base color for steps
        /// below 12 and for step 50.
        /// </summary>
        private Color startColorFill;
        /// <summary>
        /// showStep works this out on every step. Only clearGraphics(NORMAL) writes it into the
        /// Breath1–14 and lung fills, so other animation types show whatever color those fills were
        /// last given.
        /// </summary>
        private Color currentColorFill;
        /// <summary>
        /// FILL_COLOR_PERFECT minus the start color. showStep scales it by 1/4 to 4/4 over steps
        /// 12–15, so step 15 lands exactly on FILL_COLOR_PERFECT.
        /// </summary>
        private Color deltaColorFill;
        /// <summary>
        /// FILL_COLOR_OVERVENT minus FILL_COLOR_PERFECT. showStep adds multiples of it over steps
        /// 16–20, moving the fill from the perfect color toward the overventilation color.
        /// </summary>
        private Color overColorFill;
        /// <summary>
        /// Highest-priority complication. When true, showStep picks STOMACH and setOutline shows
        /// the stomach outline, whatever the other flags are.
        /// </summary>
        private bool hasStomach = false;
        /// <summary>
        /// Second in priority after stomach distention. It selects the INTUBATION animation, which
        /// inflates only LungRight.
        /// </summary>
        private bool rightStemIntubation = false;
        /// <summary>
        /// Checked only when there is no stomach distention, no intubation and no pneumothorax. It
        /// selects OVERVENT, which reuses the stomach outline and Stomach1 in setOutline.
        /// </summary>
        private bool hasOvervent = false;
        /// <summary>
        /// Recalculated by showStep at every step of 5 or lower from ResistanceLeft and
        /// ResistanceRight. A value written from outside lasts only until the next breath start.
        /// </summary>
        private bool hasResistance = false;
        /// <summary>
        /// Backing value for CurrentStep. The step methods react to 0 to 50; other values show at
        /// most an outline.
        /// </summary>
        private Int32 currentStep;
        /// <summary>
        /// Setting this is what drives the animation. The setter calls showStep every time, even
        /// when the value is the same, and does no range check. For example, setting 8 while NORMAL
        /// is active shows Breath8 and both lungs at opacity 0.1 and scale 0.5.
        /// </summary>
        public Int32 CurrentStep
        {
            get { return currentStep; }
            set
            {
                this.currentStep = value;
                showStep();
            }
        }

        /// <summary>
        /// Backing value for IsInteractive.
        /// </summary>
        private Boolean interactive;
        /// <summary>
        /// Subscribing or unsubscribing happens on every set, with no check against the old value.
        /// Setting true twice adds a second copy of each mouse handler, and each false removes one
        /// copy.
        /// </summary>
        public Boolean IsInteractive
        {
            get { return this.interactive; }
            set { this.interactive = value; setupMouseActivity(this.interactive);}
        }
        /// <summary>
        /// The setter redraws the outline at once through setOutline. The animation type only
        /// changes at the next step of 5 or lower, so the current breath keeps playing as it was
        /// chosen.
        /// </summary>
        public Boolean HasStomachDistention
        {
            get { return this.hasStomach; }
            set
            {
                this.hasStomach = value;
                setOutline();
            }
        }

        /// <summary>
        /// Same behaviour as HasStomachDistention: the outline changes now, and the animation type
        /// changes when showStep next sees a step of 5 or lower.
        /// </summary>
        public Boolean HasRightStemIntubation
        {
            get { return this.rightStemIntubation; }
            set
            {
                this.rightStemIntubation = value;
                setOutline();
            }
        }

        /// <summary>
        /// Redraws the outline straight away. Over-ventilation only shows when no stomach,
        /// intubation or pneumothorax state is set, because setOutline checks it after those.
        /// </summary>
        public Boolean HasOverVentilation
        {
            get { return this.hasOvervent; }
            set
            {
                this.hasOvervent = value;
                setOutline();
            }
        }
        /// <summary>
        /// Unlike the other flags, setting this does not redraw the outline. showStep overwrites it
        /// from the resistance levels at each breath start.
        /// </summary>
        public Boolean HasResistance
        {
            get { return this.hasResistance; }
            set {  this.hasResistance = value; }
        }

        /// <summary>
        /// Opaque light grey: where the normal breath fill ends at step 15, and the start of the
        /// over-ventilation shift.
        /// </summary>
        private readonly Color FILL_COLOR_PERFECT = Color.FromArgb(255, 230, 230, 230);
        /// <summary>
        /// Opaque red: the target of the fill shift over steps 16–18. Step 18 gives exactly this
        /// color.
        /// </summary>
        private readonly Color FILL_COLOR_OVERVENT = Color.FromArgb(255, 255, 44, 44);

        /// <summary>
        /// Updated at the end of each showStep call.
        /// </summary>
        private DateTime lastStepTime = DateTime.Now;

        /// <summary>
        /// Builds the visual tree, then records the starting fill and the two color differences
        /// that showStep uses to interpolate.
        /// </summary>
        public AirwayManikin()
        {
            InitializeComponent();

            // This must follow InitializeComponent, since Breath1 only exists after it. It must
            // also run before any step, because clearGraphics(NORMAL) later overwrites Breath1's
            // fill color.
            this.currentColorFill = this.startColorFill = ((SolidColorBrush)Breath1.Fill).Color;
            // WPF Color subtraction works channel by channel on the float (scRGB) values, alpha
            // included. Adding this whole difference back to the start color gives
            // FILL_COLOR_PERFECT.
            this.deltaColorFill = FILL_COLOR_PERFECT - this.startColorFill;
            // Both colors are fully opaque, so this difference has zero alpha. Adding multiples of
            // it changes only the red, green and blue channels.
            this.overColorFill = FILL_COLOR_OVERVENT - FILL_COLOR_PERFECT;
        }

        #region Urgh


        #region Complications 

        /// <summary>
        /// Raised by OnAirwayIssueChange when the user left-clicks a complication hot spot while
        /// IsInteractive is true. Listeners get the wanted value for all eight issues and must call
        /// the matching setters for the display to change.
        /// </summary>
        public event AirwayIssueChangeHandler AirwayIssueChange;
        /// <summary>
        /// The handler gets the control as its first argument and the eight issue values in the
        /// event args.
        /// </summary>
        public delegate void AirwayIssueChangeHandler(object handler, AirwayIssueEventArgs args);

        /// <summary>
        /// Orange fill for an issue with a positive value. The getters compare a fill against this
        /// exact color to tell 1 from -1.
        /// </summary>
        private readonly Color AIRWAY_ISSUE_ACTIVE_COLOR = Color.FromArgb(255, 255, 80, 0);
        /// <summary>
        /// White fill for an issue with a negative value. Any shown issue whose fill is not the
        /// active color reads back as -1.
        /// </summary>
        private readonly Color AIRWAY_ISSUE_NOCHANGE_COLOR = Color.FromArgb(255, 255, 255, 255);
      

        /// <summary>
        /// Write-only; getCurrentAirwayIssueValue reads the value back from the path. 0 hides the
        /// larynx marker. Any other value shows it: negative in white, positive in orange. For
        /// example, -1 gives opacity 1 with a white fill, and 2 gives opacity 1 with an orange
        /// fill.
        /// </summary>
        public double LarynxVisible
        {
            set 
            {
                // Only exactly 0 hides the marker, so a small non-zero value such as 0.01 still
                // shows it.
                this.Larynx.Opacity = (value == 0 ? 0 : 1);
                // A new brush is made on each set. At 0 the path gets the orange brush but stays
                // invisible through its opacity.
                this.Larynx.Fill = (value <  0 ? new SolidColorBrush(AIRWAY_ISSUE_NOCHANGE_COLOR) : new SolidColorBrush(AIRWAY_ISSUE_ACTIVE_COLOR));
            }
        }

        /// <summary>
        /// The getter turns the path's state back into 0, 1 or -1. setOutline and showStep read
        /// this to decide on pneumothorax outlines and animations.
        /// </summary>
        public double PneumoLeftVisible
        {            
            get 
            {
                // The check relies on the setter writing only 0 or 1 into Opacity. The cast
                // expects the Fill to be a SolidColorBrush, which the setter guarantees once it
                // has run.
                if( this.PneumathoraxLeft.Opacity == 1 ) return (((SolidColorBrush)PneumathoraxLeft.Fill).Color == AIRWAY_ISSUE_ACTIVE_COLOR) ? 1 : -1;
                else return 0;
            }
            // Same encoding as LarynxVisible. This setter does not call setOutline, so the
            // pneumothorax outline appears when setOutline or a step method next runs.
            set
            {
                this.PneumathoraxLeft.Opacity = (value == 0 ? 0 : 1);
                this.PneumathoraxLeft.Fill = (value < 0 ? new SolidColorBrush(AIRWAY_ISSUE_NOCHANGE_COLOR) : new SolidColorBrush(AIRWAY_ISSUE_ACTIVE_COLOR));
            }
        }

        /// <summary>
        /// Right-side twin of PneumoLeftVisible. It uses the same 0, 1, -1 encoding and is read by
        /// setOutline and showStep.
        /// </summary>
        public double PneumoRightVisible
        {
            get
            {
                // Returns 1 for an orange fill and -1 for any other fill when shown, and 0 when
                // hidden.
                if (this.PneumathoraxRight.Opacity == 1) return (((SolidColorBrush)PneumathoraxRight.Fill).Color == AIRWAY_ISSUE_ACTIVE_COLOR) ? 1 : -1;
                else return 0;
            }
            // Like the left side, this does not redraw the outline itself.
            set
            {
                this.PneumathoraxRight.Opacity = (value == 0 ? 0 : 1);
                this.PneumathoraxRight.Fill = (value < 0 ? new SolidColorBrush(AIRWAY_ISSUE_NOCHANGE_COLOR) : new SolidColorBrush(AIRWAY_ISSUE_ACTIVE_COLOR));
            }
        }

        /// <summary>
        /// Write-only, same encoding as LarynxVisible. The click handler reads the pharynx path
        /// directly to find the current value.
        /// </summary>
        public double PharynxVisible
        {
            set
            {
                this.Pharynx.Opacity = (value == 0 ? 0 : 1);
                this.Pharynx.Fill = (value < 0 ? new SolidColorBrush(AIRWAY_ISSUE_NOCHANGE_COLOR) : new SolidColorBrush(AIRWAY_ISSUE_ACTIVE_COLOR));                    
            }
        }

        /// <summary>
        /// Any non-zero value shows the full tongue path. For example, 0.5 shows it in orange,
        /// because 0.5 is not negative. The half-tongue state read back by
        /// getCurrentAirwayIssueValue comes from TongueHalfVisible instead.
        /// </summary>
        public double TongueVisible
        {
            set
            {
                this.Tongue.Opacity = (value == 0 ? 0 : 1);
                this.Tongue.Fill = (value < 0 ? new SolidColorBrush(AIRWAY_ISSUE_NOCHANGE_COLOR) : new SolidColorBrush(AIRWAY_ISSUE_ACTIVE_COLOR));                    
            }
        }

        /// <summary>
        /// Sets only the half-tongue's opacity; its fill is never changed here.
        /// getCurrentAirwayIssueValue reports 0.5 when this is shown and the full tongue is hidden.
        /// </summary>
        public double TongueHalfVisible
        {
            set
            {
                this.TongueHalf.Opacity = (value == 0 ? 0 : 1);                
            }
        }

        /// <summary>
        /// Write-only, same encoding as LarynxVisible: 0 hides, negative is white, positive is
        /// orange.
        /// </summary>
        public double CervicalVisible
        {
            set
            {   this.Cervical.Opacity =(value == 0 ? 0 : 1);
                this.Cervical.Fill = (value < 0 ? new SolidColorBrush(AIRWAY_ISSUE_NOCHANGE_COLOR) : new SolidColorBrush(AIRWAY_ISSUE_ACTIVE_COLOR));                    
            }
        }

        /// <summary>
        /// Write-only, same three-way encoding, read back by getCurrentAirwayIssueValue from the
        /// Trismus path.
        /// </summary>
        public double TrismusVisible
        {
            set
            {
                this.Trismus.Opacity =(value == 0 ? 0 : 1);
                this.Trismus.Fill = (value < 0 ? new SolidColorBrush(AIRWAY_ISSUE_NOCHANGE_COLOR) : new SolidColorBrush(AIRWAY_ISSUE_ACTIVE_COLOR));                    
            }
        }

        /// <summary>
        /// Same encoding. Here the text label is also shown or hidden with the marker, and the
        /// hover handler then keeps the label visible while FBAO has opacity 1.
        /// </summary>
        public double FBAOVisible
        {
            set
            {
                this.FBAO.Opacity = (value == 0 ? 0 : 1);
                // Only the opacity of the label follows the value; its fill is left as it is.
                this.FBAOText.Opacity = (value == 0 ? 0 : 1);
                this.FBAO.Fill = (value < 0 ? new SolidColorBrush(AIRWAY_ISSUE_NOCHANGE_COLOR) : new SolidColorBrush(AIRWAY_ISSUE_ACTIVE_COLOR));
            }
        }

        #endregion // Complications

        #region Events

        #region Mouse activity

        /// <summary>
        /// Adds or removes all mouse handlers as one set, so hover hints and clicks are live only
        /// while IsInteractive is true. Add and remove lists must match handler for handler, or a
        /// remove would leave a live subscription.
        /// </summary>
        private void setupMouseActivity(Boolean activate)
        {
            // The true branch adds; the else branch removes the same handlers in the same order.
            if (activate)
            {
                // Enter and leave of the whole control share one handler, which shows
                // ComplicationIndicators only while the pointer is over the control.
                this.MouseEnter += AirwayManikin_Mouse;
                this.MouseLeave += AirwayManikin_Mouse;

                // Each complication has its own hot-spot path. Enter and leave share one hover
                // handler, and a left button release raises AirwayIssueChange for that issue.
                CervicalMouse.MouseEnter += CervicalMouse_Mouse;
                CervicalMouse.MouseLeave += CervicalMouse_Mouse;
                CervicalMouse.MouseLeftButtonUp += CervicalMouse_MouseLeftButtonUp;

                PneumathoraxRightMouse.MouseEnter += PneumathoraxRightMouse_Mouse;
                PneumathoraxRightMouse.MouseLeave += PneumathoraxRightMouse_Mouse;
                PneumathoraxRightMouse.MouseLeftButtonUp += PneumathoraxRightMouse_MouseLeftButtonUp;

                PneumathoraxLeftMouse.MouseEnter += PneumathoraxLeftMouse_Mouse;
                PneumathoraxLeftMouse.MouseLeave += PneumathoraxLeftMouse_Mouse;
                PneumathoraxLeftMouse.MouseLeftButtonUp += PneumathoraxLeftMouse_MouseLeftButtonUp;

                TongueMouse.MouseEnter += TongueMouse_Mouse;
                TongueMouse.MouseLeave += TongueMouse_Mouse;
                TongueMouse.MouseLeftButtonUp += TongueMouse_MouseLeftButtonUp;

                TrismusMouse.MouseEnter += TrismusMouse_Mouse;
                TrismusMouse.MouseLeave += TrismusMouse_Mouse;
                TrismusMouse.MouseLeftButtonUp += TrismusMouse_MouseLeftButtonUp;

                FBAOMouse.MouseEnter += FBAOMouse_Mouse;
                FBAOMouse.MouseLeave += FBAOMouse_Mouse;
                FBAOMouse.MouseLeftButtonUp += FBAOMouse_MouseLeftButtonUp;
                // The FBAO label is a second hot spot with the same three handlers. Hovering or
                // clicking the text acts like the FBAO path itself.
                FBAOText.MouseEnter += FBAOMouse_Mouse;
                FBAOText.MouseLeave += FBAOMouse_Mouse;
                FBAOText.MouseLeftButtonUp += FBAOMouse_MouseLeftButtonUp;

                PharynxMouse.MouseEnter += PharynxMouse_Mouse;
                PharynxMouse.MouseLeave += PharynxMouse_Mouse;
                PharynxMouse.MouseLeftButtonUp += PharynxMouse_MouseLeftButtonUp;

                LarynxMouse.MouseEnter += LarynxMouse_Mouse;
                LarynxMouse.MouseLeave += LarynxMouse_Mouse;
                LarynxMouse.MouseLeftButtonUp += LarynxMouse_MouseLeftButtonUp;
            }
            else
            {
                // Removes exactly what the true branch added. Removing a handler that was never
                // added does nothing, so false before any true is harmless.
                this.MouseEnter -= AirwayManikin_Mouse;
                this.MouseLeave -= AirwayManikin_Mouse;

                CervicalMouse.MouseEnter -= CervicalMouse_Mouse;
                CervicalMouse.MouseLeave -= CervicalMouse_Mouse;
                CervicalMouse.MouseLeftButtonUp -= CervicalMouse_MouseLeftButtonUp;

                PneumathoraxRightMouse.MouseEnter -= PneumathoraxRightMouse_Mouse;
                PneumathoraxRightMouse.MouseLeave -= PneumathoraxRightMouse_Mouse;
                PneumathoraxRightMouse.MouseLeftButtonUp -= PneumathoraxRightMouse_MouseLeftButtonUp;

                PneumathoraxLeftMouse.MouseEnter -= PneumathoraxLeftMouse_Mouse;
                PneumathoraxLeftMouse.MouseLeave -= PneumathoraxLeftMouse_Mouse;
                PneumathoraxLeftMouse.MouseLeftButtonUp -= PneumathoraxLeftMouse_MouseLeftButtonUp;

                TongueMouse.MouseEnter -= TongueMouse_Mouse;
                TongueMouse.MouseLeave -= TongueMouse_Mouse;
                TongueMouse.MouseLeftButtonUp -= TongueMouse_MouseLeftButtonUp;

                TrismusMouse.MouseEnter -= TrismusMouse_Mouse;
                TrismusMouse.MouseLeave -= TrismusMouse_Mouse;
                TrismusMouse.MouseLeftButtonUp -= TrismusMouse_MouseLeftButtonUp;

                FBAOMouse.MouseEnter -= FBAOMouse_Mouse;
                FBAOMouse.MouseLeave -= FBAOMouse_Mouse;
                FBAOMouse.MouseLeftButtonUp -= FBAOMouse_MouseLeftButtonUp;
                FBAOText.MouseEnter -= FBAOMouse_Mouse;
                FBAOText.MouseLeave -= FBAOMouse_Mouse;
                FBAOText.MouseLeftButtonUp -= FBAOMouse_MouseLeftButtonUp;

                PharynxMouse.MouseEnter -= PharynxMouse_Mouse;
                PharynxMouse.MouseLeave -= PharynxMouse_Mouse;
                PharynxMouse.MouseLeftButtonUp -= PharynxMouse_MouseLeftButtonUp;

                LarynxMouse.MouseEnter -= LarynxMouse_Mouse;
                LarynxMouse.MouseLeave -= LarynxMouse_Mouse;
                LarynxMouse.MouseLeftButtonUp -= LarynxMouse_MouseLeftButtonUp;
            }
        }

        /// <summary>
        /// Each click handler names the visible complication path, not the hot spot, because
        /// OnAirwayIssueChange compares against the visible paths when deciding which value to move
        /// on.
        /// </summary>
        private void LarynxMouse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnAirwayIssueChange(Larynx);
        }

        /// <summary>
        /// The pharynx hot spot moves the Pharynx value on to its next state.
        /// </summary>
        private void PharynxMouse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnAirwayIssueChange(Pharynx);
        }

        /// <summary>
        /// The trismus hot spot moves the Trismus value on to its next state.
        /// </summary>
        private void TrismusMouse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnAirwayIssueChange(Trismus);
        }

        /// <summary>
        /// Reached from both FBAOMouse and FBAOText, so a click on either moves on the FBAO value.
        /// </summary>
        private void FBAOMouse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnAirwayIssueChange(FBAO);
        }

        /// <summary>
        /// The tongue uses its own cycle in getNextAirwayIssueValue, which includes the half-tongue
        /// state 0.5.
        /// </summary>
        private void TongueMouse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnAirwayIssueChange(Tongue);
        }

        /// <summary>
        /// Moves on the left pneumothorax value.
        /// </summary>
        private void PneumathoraxLeftMouse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnAirwayIssueChange(PneumathoraxLeft);
        }

        /// <summary>
        /// Moves on the right pneumothorax value.
        /// </summary>
        private void PneumathoraxRightMouse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnAirwayIssueChange(PneumathoraxRight);
        }

        /// <summary>
        /// Moves on the cervical value.
        /// </summary>
        private void CervicalMouse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnAirwayIssueChange(Cervical);
        }


        /// <summary>
        /// The hot spot shows only while the pointer is over it and the larynx marker is hidden. An
        /// issue that is already shown gets no hover overlay. For example, pointer over and Larynx
        /// opacity 0 gives 1, and pointer over and Larynx opacity 1 gives 0.
        /// </summary>
        private void LarynxMouse_Mouse(Object sender, System.Windows.Input.MouseEventArgs e)
        {            
            this.LarynxMouse.Opacity = (LarynxMouse.IsMouseOver ? ((Larynx.Opacity == 0) ? 1 : 0) : 0);
        }   

        /// <summary>
        /// Same rule for the pharynx: the hint shows only over a hidden pharynx marker.
        /// </summary>
        private void PharynxMouse_Mouse(Object sender, System.Windows.Input.MouseEventArgs e)
        {            
            this.PharynxMouse.Opacity = (PharynxMouse.IsMouseOver ? ((Pharynx.Opacity == 0) ? 1 : 0) : 0);
        }

        /// <summary>
        /// Same rule for trismus.
        /// </summary>
        private void TrismusMouse_Mouse(Object sender, System.Windows.Input.MouseEventArgs e)
        {            
            this.TrismusMouse.Opacity = (TrismusMouse.IsMouseOver ? ((Trismus.Opacity == 0) ? 1 : 0) : 0);
        }

        /// <summary>
        /// FBAO has two hot spots, so the pointer counts as over it when it is over the path or the
        /// label.
        /// </summary>
        private void FBAOMouse_Mouse(Object sender, System.Windows.Input.MouseEventArgs e)
        {            
            // The overlay shows only if the pointer is over either FBAO hot spot and the FBAO
            // marker is hidden.
            this.FBAOMouse.Opacity = (FBAOMouse.IsMouseOver || FBAOText.IsMouseOver ? ((FBAO.Opacity == 0) ? 1 : 0) : 0);
            // The label stays visible while the pointer is over either hot spot or while FBAO is
            // shown. It hides only when neither holds.
            this.FBAOText.Opacity = (FBAOMouse.IsMouseOver || FBAOText.IsMouseOver || FBAO.Opacity == 1 ? 1 : 0);            
        }

        /// <summary>
        /// The tongue hint shows only when neither the full nor the half tongue is shown, matching
        /// the 0 state of the tongue cycle.
        /// </summary>
        private void TongueMouse_Mouse(Object sender, System.Windows.Input.MouseEventArgs e)
        {           
            this.TongueMouse.Opacity = (TongueMouse.IsMouseOver ? ((Tongue.Opacity == 0 && TongueHalf.Opacity == 0) ? 1 : 0) : 0);
        }

        /// <summary>
        /// Same hover rule for the left pneumothorax marker.
        /// </summary>
        private void PneumathoraxLeftMouse_Mouse(Object sender, System.Windows.Input.MouseEventArgs e)
        {            
            this.PneumathoraxLeftMouse.Opacity = (PneumathoraxLeftMouse.IsMouseOver ? ((PneumathoraxLeft.Opacity == 0) ? 1 : 0) : 0);
        }

        /// <summary>
        /// Same hover rule for the right pneumothorax marker.
        /// </summary>
        private void PneumathoraxRightMouse_Mouse(Object sender, System.Windows.Input.MouseEventArgs e)
        {            
            this.PneumathoraxRightMouse.Opacity = (PneumathoraxRightMouse.IsMouseOver ? ((PneumathoraxRight.Opacity == 0) ? 1 : 0) : 0);
        }        

        /// <summary>
        /// Same hover rule for the cervical marker.
        /// </summary>
        private void CervicalMouse_Mouse(Object sender, System.Windows.Input.MouseEventArgs e)
        {          
            this.CervicalMouse.Opacity = (CervicalMouse.IsMouseOver ? ((Cervical.Opacity == 0) ? 1 : 0) : 0);
        }

        /// <summary>
        /// Runs on enter and leave of the whole control, so the indicators appear on entry and hide
        /// on exit.
        /// </summary>
        private void AirwayManikin_Mouse(Object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Hidden, not Collapsed, keeps the indicators' layout space, so the rest of the
            // drawing does not move when they appear.
            this.ComplicationIndicators.Visibility = (this.IsMouseOver ? Visibility.Visible : Visibility.Hidden);
        }

        #endregion // Mouse actitvity

        /// <summary>
        /// Reports the wanted state of all eight issues, not only the one clicked. Nothing is
        /// raised when no handler is attached, and the control's own display is not changed here.
        /// </summary>
        protected void OnAirwayIssueChange(Path changed)
        {
            // With no subscribers the values are not even computed.
            if (AirwayIssueChange != null)
            {
                // An exception from building the args, such as a fill that is not a
                // SolidColorBrush, or from any handler is caught and dropped. A failed click
                // leaves no trace.
                try
                {
                    // Values are passed in this fixed order: left and right pneumothorax, larynx,
                    // pharynx, tongue, cervical, trismus, FBAO. Only the clicked path gets its
                    // next value. For example, clicking the larynx while it is orange (1) sends 0
                    // for the larynx and the current values for the other seven.
                    AirwayIssueEventArgs args = new AirwayIssueEventArgs(
                       (PneumathoraxLeft == changed) ? getNextAirwayIssueValue(PneumathoraxLeft) : getCurrentAirwayIssueValue(PneumathoraxLeft),
                       (PneumathoraxRight == changed) ? getNextAirwayIssueValue(PneumathoraxRight) : getCurrentAirwayIssueValue(PneumathoraxRight),
                       (Larynx == changed) ? getNextAirwayIssueValue(Larynx) : getCurrentAirwayIssueValue(Larynx),
                       (Pharynx == changed) ? getNextAirwayIssueValue(Pharynx) : getCurrentAirwayIssueValue(Pharynx),
                       (Tongue == changed) ? getNextAirwayIssueValue(Tongue) : getCurrentAirwayIssueValue(Tongue),
                       (Cervical == changed) ? getNextAirwayIssueValue(Cervical) : getCurrentAirwayIssueValue(Cervical),
                       (Trismus == changed) ? getNextAirwayIssueValue(Trismus) : getCurrentAirwayIssueValue(Trismus),
                       (FBAO == changed) ? getNextAirwayIssueValue(FBAO) : getCurrentAirwayIssueValue(FBAO));
                    // Handlers run on the UI thread that raised the mouse event.
                    AirwayIssueChange(this, args);
                }
                catch(Exception)
                {
                }
            }
        }

        /// <summary>
        /// Reads an issue's value from its drawing: 0 when hidden, 1 for an orange fill, -1 for any
        /// other fill. The tongue alone can also report 0.5.
        /// </summary>
        private double getCurrentAirwayIssueValue(Path issue)
        {
            // The tongue is split over two paths, so its value depends on both.
            if (issue == this.Tongue)
            {
                // The full tongue takes priority. If both tongue paths were shown, the result is
                // ±1 and the half tongue is ignored.
                if (this.Tongue.Opacity == 1) return (((SolidColorBrush)this.Tongue.Fill).Color == AIRWAY_ISSUE_ACTIVE_COLOR) ? 1 : -1;
                else if (this.TongueHalf.Opacity == 1) return 0.5;
                else return 0;
            }
            else
            {
                // Any opacity other than exactly 0 counts as shown. The fill must be a
                // SolidColorBrush, or the cast throws and OnAirwayIssueChange swallows it.
                if (issue.Opacity == 0) return 0;
                else return (((SolidColorBrush)issue.Fill).Color == AIRWAY_ISSUE_ACTIVE_COLOR) ? 1 : -1;
            }
        }

        /// <summary>
        /// Returns the state a click moves to. Most issues cycle 1 → 0 → -1 → 1; the tongue cycles
        /// 0 → -1 → 0.5 → 1 → 0.
        /// </summary>
        private double getNextAirwayIssueValue(Path issue)
        {
            // Starts from the drawn state, so the result is correct even if the state was set by
            // code rather than by clicks.
            double current = getCurrentAirwayIssueValue(issue);

            if (issue == this.Tongue)
            {
                // Tongue cycle: -1 goes to 0.5, 0.5 to 1, 1 to 0, and anything else, in practice
                // 0, goes to -1.
                if (current == -1) return 0.5;
                else if (current == 0.5) return 1;
                else if (current == 1) return 0;
                else return -1;
            }
            else
            {
                // For the other issues, subtract 1: 1 gives 0 and 0 gives -1.
                current-=1;
                // -1 would become -2, so it wraps to 1. This closes the cycle 1, 0, -1, 1.
                if (current < -1) current = 1.0;
                return current;
            }
        }

        #endregion // Events

        #region Graphics, Animations and Misc.

        #region Outlines

        /// <summary>
        /// Shows the one outline that fits the current complications. The priority is stomach, then
        /// intubation, then both pneumothoraces, left, right, over-ventilation, and the plain
        /// outline last. This is the same order showStep uses to pick the animation, except that
        /// resistance has no outline of its own.
        /// </summary>
        private void setOutline()
        {
            // Everything is hidden first so only one outline is left showing. clearOutlines also
            // hides Stomach1, which the stomach branches show again.
            clearOutlines();

            // The stomach outline and the first stomach shape go together. The over-ventilation
            // branch below shows the same pair.
            if (HasStomachDistention)
            {
                this.OutlineStomach1.Visibility = Visibility.Visible;
                this.Stomach1.Visibility = Visibility.Visible;
            }
            else if (HasRightStemIntubation)
            {
                this.Outline.Visibility = Visibility.Visible;
            }
            else
            {
                // The pneumothorax checks read the getters, so they follow the markers' drawn
                // state rather than a stored flag.
                if( PneumoLeftVisible != 0 && PneumoRightVisible != 0 )
                {
                    this.OutlinePneuma.Visibility = Visibility.Visible;
                    this.OutlinePneuma_Outer.Visibility = Visibility.Visible;
                    // The returns end the method early. The branches are exclusive anyway, so they
                    // change nothing about the result.
                    return;
                }
                else if (PneumoLeftVisible != 0)
                {
                    this.Outline_PneumaLeft.Visibility = Visibility.Visible;
                    this.Outline_PneumaLeftOuter.Visibility = Visibility.Visible;
                    return;
                }
                else if (PneumoRightVisible != 0)
                {
                    this.Outline_PneumaRight.Visibility = Visibility.Visible;
                    this.Outline_PneumaRightOuter.Visibility = Visibility.Visible;
                    return;
                }
                else if (HasOverVentilation)
                {
                    // Over-ventilation reuses the stomach outline and Stomach1 rather than an
                    // outline of its own.
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                }
                else
                {
                    // No complication set: the plain body outline, which is also what the normal,
                    // intubation and resistance animations show.
                    this.Outline.Visibility = Visibility.Visible;
                }
 
            }
        }

        #endregion // Outlines

        #region Animation Steps

        /// <summary>
        /// Resistance level of the left lung as set from outside. showResistanceSteps draws levels
        /// 1 to 4; a level above 1 turns HasResistance on at the next breath start.
        /// </summary>
        private Int32 resistanceLeft = 1;
        /// <summary>
        /// Copy of resistanceLeft taken at each step of 5 or lower. A level change in the middle of
        /// a breath waits for the next breath, so one breath never mixes two levels.
        /// </summary>
        private Int32 useResistanceLeft = 1;
        /// <summary>
        /// Plain store; the value is read only at breath start by showStep.
        /// </summary>
        public Int32 ResistanceLeft
        {
            get { return resistanceLeft; }
            set { resistanceLeft = value; }
        }

        /// <summary>
        /// Right-lung level, used the same way as resistanceLeft.
        /// </summary>
        private Int32 resistanceRight = 1;
        /// <summary>
        /// Copy of resistanceRight taken at breath start, used by showResistanceSteps for the right
        /// lung.
        /// </summary>
        private Int32 useResistanceRight = 1;
        /// <summary>
        /// Plain store, read at the next breath start.
        /// </summary>
        public Int32 ResistanceRight
        {
            get { return resistanceRight; }
            set { resistanceRight = value; }
        }
       

        /// <summary>
        /// Renders one step in three phases. At steps 5 and below it copies the resistance levels
        /// and picks the animation type. It then works out the breath fill color for this step.
        /// Finally it calls the step method for the type. The color must be ready before the call,
        /// because clearGraphics(NORMAL) writes it into the fills.
        /// </summary>
        private void showStep()
        {

            // The type is re-chosen at every step from 5 down, including 0 and negatives. A
            // complication toggled during those steps takes effect at once; one toggled later
            // waits for the next breath.
            if (currentStep <= 5)
            {
                // Copying the levels here keeps them fixed for the rest of the breath in
                // showResistanceSteps.
                useResistanceLeft = this.resistanceLeft;
                useResistanceRight = this.resistanceRight;
                // The flag is derived, not stored: level 1 on both sides means no resistance. For
                // example, left 1 and right 3 make it true.
                this.HasResistance = (ResistanceLeft > 1 || ResistanceRight > 1);

                // Same priority as setOutline, so the animation and the outline agree.
                if (this.HasStomachDistention)
                {
                    currentAnimationType = AnimationType.STOMACH;
                }
                else if( this.HasRightStemIntubation) 
                {
                    currentAnimationType = AnimationType.INTUBATION;
                }
                else
                {
                    
                    // Pneumothorax state comes from the drawn markers, so a marker shown in either
                    // color counts.
                    if (this.PneumoLeftVisible != 0 && this.PneumoRightVisible != 0)
                    {
                        this.currentAnimationType = AnimationType.PNEUMOTHORAX_BOTH;
                    }
                    else if (this.PneumoLeftVisible != 0)
                    {
                        this.currentAnimationType = AnimationType.PNEUMOTHORAX_LEFT;
                    }
                    else if (this.PneumoRightVisible != 0)
                    {
                        this.currentAnimationType = AnimationType.PNEUMOTHORAX_RIGHT;
                    }
                    else if (this.HasOverVentilation)
                    {
                        this.currentAnimationType = AnimationType.OVERVENT;
                    }
                    else if (this.HasResistance)
                    {
                        // Checked last among the complications: resistance shows only when nothing
                        // else is set.
                        this.currentAnimationType = AnimationType.RESISTANCE;
                    }
                    else
                    {
                        this.currentAnimationType = AnimationType.NORMAL;
                    }
                }
            }

            // Steps 12–15 move from the start color to FILL_COLOR_PERFECT. The factor is (step −
            // 11)/4, so step 12 gives 1/4 and step 13 gives 1/2. The float cast makes the division
            // exact rather than integer.
            if (currentStep > 11 && currentStep < 16)
            {
                // Color addition and multiplication work per channel on the float values. Step 15
                // gives start plus the whole delta, which is FILL_COLOR_PERFECT.
                this.currentColorFill = (this.startColorFill + this.deltaColorFill * (((float)this.currentStep - 11) / 4));               
            }
            else if( currentStep > 15 && currentStep < 21 )
            {
                // Steps 16–20 start from FILL_COLOR_PERFECT and add (step − 15)/3 of the red
                // difference. Step 16 gives 1/3, step 18 exactly FILL_COLOR_OVERVENT, and steps 19
                // and 20 go past it with 4/3 and 5/3.
                this.currentColorFill = (FILL_COLOR_PERFECT + this.overColorFill * (((float)this.currentStep - 15) / 3));
            }
            else if( currentStep < 12 || currentStep == 50 )
            {
                // Below 12 and at 50 the fill goes back to the start color. Steps 21 to 49 leave
                // the color as it was.
                this.currentColorFill = this.startColorFill;
            }

            // Each type has its own step method. Every step method clears only its own graphics,
            // so which one runs also decides what gets hidden.
            switch (this.currentAnimationType)
            {
                case AnimationType.NORMAL:
                    this.showNormalSteps(this.currentStep);
                    break;
                case AnimationType.INTUBATION:
                    this.showIntubationSteps(this.currentStep);
                    break;
                case AnimationType.PNEUMOTHORAX_BOTH:
                    this.showPneumaBothSteps(this.currentStep);
                    break;
                case AnimationType.PNEUMOTHORAX_LEFT:
                    this.showPneumaLeftSteps(this.currentStep);
                    break;
                case AnimationType.PNEUMOTHORAX_RIGHT:
                    this.showPneumaRightSteps(this.currentStep);
                    break;
                case AnimationType.STOMACH:
                    this.showStomachSteps(this.currentStep);
                    break;
                case AnimationType.OVERVENT:
                    this.showOverventSteps(this.currentStep);
                    break;
                case AnimationType.RESISTANCE:
                    this.showResistanceSteps(this.currentStep);
                    break;
            }

            // Stamped after drawing, so it marks when the last step finished rendering.
            this.lastStepTime = DateTime.Now;
        }

        /// <summary>
        /// Normal two-lung breath. Steps 1–7 show the air frames Breath1–7. Steps 8–14 inflate both
        /// lungs while fading them in, steps 15–18 and 32–34 hold them full, and 19–31 show only
        /// the outline. Steps 35–41 deflate in reverse, 42–48 play Breath7 down to Breath1, and
        /// 49–50 are empty.
        /// </summary>
        private void showNormalSteps(Int32 step)
        {
            // Lung opacity is 1 − 0.9 × k/20, so k = 20 gives 0.1 and k = 0 gives 1.
            const Double maxOpacityStep = 0.90;
            const Double maxScale = 0.5; // 1-this.maxScale de faktiske: 0.50

            // One shared scale resource. Since clearGraphics sets it as the RenderTransform of
            // both lungs, changing it scales the two lungs together.
            ScaleTransform transform = ((ScaleTransform)this.Resources["LungTransform"]);

            // Clearing comes first, so that every frame from the last step is hidden and the fresh
            // fill color is applied before this step's frame is shown.
            clearGraphics(AnimationType.NORMAL);
            clearOutlines();
            // The plain outline is shown for every step, even ones where the switch draws nothing.
            this.Outline.Visibility = Visibility.Visible;       

            // Steps with no case, such as 0 or anything above 50, show only the outline.
            switch (step)
            {
                case (1):
                    // One air frame per step, on its own, with no lungs, for the first seven
                    // steps.
                    Breath1.Visibility = Visibility.Visible;                                    
                    break;
                case (2):
                    Breath2.Visibility = Visibility.Visible;                                    
                    break;
                case (3):
                    Breath3.Visibility = Visibility.Visible;                                    
                    break;
                case (4):
                    Breath4.Visibility = Visibility.Visible;                                    
                    break;
                case (5):
                    Breath5.Visibility = Visibility.Visible;                                    
                    break;
                case (6):
                    Breath6.Visibility = Visibility.Visible;                                    
                    break;
                case (7):
                    Breath7.Visibility = Visibility.Visible;                                
                    break;
                case (8):                    
                    Breath8.Visibility = Visibility.Visible;
                    // Lungs appear at their smallest and faintest: opacity 1 − 0.9 = 0.1 and scale
                    // 1 − 0.5 = 0.5.
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    // Step 9 uses k = 19 (opacity 0.145, scale about 0.571). Step 12 uses k = 15
                    // (opacity 0.325, scale about 0.786). The opacity rises faster near the top of
                    // the breath.
                    LungLeft.Opacity = LungRight.Opacity = 1 - maxOpacityStep * 20 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 7 / 7);
                    break;
                case (9):             
                    Breath9.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    LungLeft.Opacity = LungRight.Opacity = 1 - maxOpacityStep * 19 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 6 / 7);
                    break;
                case (10):                    
                    Breath10.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    LungLeft.Opacity = LungRight.Opacity = 1 - maxOpacityStep * 18 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 5 / 7);
                    break;
                case (11):                    
                    Breath11.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    LungLeft.Opacity = LungRight.Opacity = 1 - maxOpacityStep * 17 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 4 / 7);
                    break;
                case (12):                    
                    Breath12.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    LungLeft.Opacity = LungRight.Opacity = 1 - maxOpacityStep * 15 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 3 / 7);
                    break;
                case (13):                    
                    Breath13.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    LungLeft.Opacity = LungRight.Opacity = 1 - maxOpacityStep * 13 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 2 / 7);
                    break;
                case (14):                    
                    Breath14.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    LungLeft.Opacity = LungRight.Opacity = 1 - maxOpacityStep * 9 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 1 / 7);
                    break;
                // Breath14 is reused for step 15 because there are only fourteen air frames. Lungs
                // reach full opacity 1 and scale 1.
                case (15):
                    Breath14.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    LungLeft.Opacity = LungRight.Opacity = 1 - maxOpacityStep * 0 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 0 / 7);
                    break;
                // Steps 16–18 hold full lungs with the same values as step 15.
                case (16):
                case (17):
                case (18):
                    Breath14.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;                
                    LungLeft.Opacity = LungRight.Opacity = 1 - maxOpacityStep * 0 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 0 / 7);        
                    break;
                // Steps 19–31 fall through to empty cases. clearGraphics has already hidden the
                // air and lungs, so only the outline shows.
                case (19):
                    break;
                case (20):
                    break;
                case (21):
                    break;
                case (22):
                    break;
                case (23):
                    break;
                case (24):
                    break;
                case (25):
                    break;
                case (26):
                    break;
                case (27):
                    break;
                case (28):
                    break;
                case (29):
                    break;
                case (30):
                    break;
                case (31):
                    break;
                // Steps 32–34 show full lungs again before the breath out.
                case (32):
                case (33):
                case (34):
                    Breath14.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;                
                    LungLeft.Opacity = LungRight.Opacity = 1 - maxOpacityStep * 0 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 0 / 7);
                    break;
                // Breath out: steps 35–41 repeat steps 14 back to 8, so step 35 matches step 14
                // (opacity 0.595, scale about 0.929).
                case (35):
                    Breath14.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    LungLeft.Opacity = LungRight.Opacity = 1 - maxOpacityStep * 9 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 1 / 7);
                    break;
                case (36):
                    Breath13.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    LungLeft.Opacity = LungRight.Opacity = 1 - maxOpacityStep * 13 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 2 / 7);
                    break;
                case (37):
                    Breath12.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    LungLeft.Opacity = LungRight.Opacity = 1 - maxOpacityStep * 15 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 3 / 7);
                    break;
                case (38):                    
                    Breath11.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    LungLeft.Opacity = LungRight.Opacity = 1 - maxOpacityStep * 17 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 4 / 7);
                    break;
                case (39):                    
                    Breath10.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    LungLeft.Opacity = LungRight.Opacity = 1 - maxOpacityStep * 18 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 5 / 7);
                    break;
                case (40):
                    Breath9.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    LungLeft.Opacity = LungRight.Opacity = 1 - maxOpacityStep * 19 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 6 / 7);
                    break;
                case (41):
                    Breath8.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    LungLeft.Opacity = LungRight.Opacity = 1 - maxOpacityStep * 20 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 7 / 7);
                    break;
                // Lungs hidden again; steps 42–48 play the air frames Breath7 down to Breath1.
                case (42):
                    Breath7.Visibility = Visibility.Visible;
                    break;
                case (43):
                    Breath6.Visibility = Visibility.Visible;
                    break;
                case (44):
                    Breath5.Visibility = Visibility.Visible;
                    break;
                case (45):
                    Breath4.Visibility = Visibility.Visible;
                    break;
                case (46):
                    Breath3.Visibility = Visibility.Visible;
                    break;
                case (47):
                    Breath2.Visibility = Visibility.Visible;
                    break;
                case (48):
                    Breath1.Visibility = Visibility.Visible;
                    break;
                // Steps 49 and 50 show nothing but the outline; at 50 showStep has also reset the
                // fill to the start color.
                case (49):
                    break;
                case (50):
                    break;
            }
        }

        /// <summary>
        /// Stomach inflation instead of lung inflation. Steps 0–4 show air frames 1–4. Steps 5–13
        /// show the stomach air frames while the stomach and its outline grow. Steps 14–34 hold the
        /// largest shape, 35–44 shrink back, 45–48 replay air frames 4 down to 1, and 49–50 leave
        /// the resting stomach.
        /// </summary>
        private void showStomachSteps(Int32 step)
        {
            // clearOutlines also hides the plain outline and Stomach1, so each case below must
            // show its own outline and stomach shape.
            clearOutlines();
            clearGraphics(AnimationType.STOMACH);

            switch (step)
            {
                // Step 0 is handled here, unlike the lung animations, so the resting stomach stays
                // drawn between breaths. A step outside 0–50 leaves the diagram with no outline at
                // all.
                case (0):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    break;
                case (1):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    Breath1.Visibility = Visibility.Visible;                    
                    break;
                case (2):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    Breath2.Visibility = Visibility.Visible;                    
                    break;
                case (3):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    Breath3.Visibility = Visibility.Visible;             
                    break;
                case (4):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    Breath4.Visibility = Visibility.Visible;               
                    break;
                case (5):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    // From step 5 the air goes to the stomach: BreathStomach1 replaces the lung
                    // air frames.
                    BreathStomach1.Visibility = Visibility.Visible;                    
                    break;
                case (6):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    BreathStomach2.Visibility = Visibility.Visible;
                    break;
                case (7):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    BreathStomach3.Visibility = Visibility.Visible;
                    break;
                case (8):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    BreathStomach4.Visibility = Visibility.Visible;
                    break;
                // The stomach begins to grow: Stomach2 from step 9 and Stomach3 at step 10, still
                // inside the first outline.
                case (9):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach2.Visibility = Visibility.Visible;
                    BreathStomach5.Visibility = Visibility.Visible;
                    break;
                case (10):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach3.Visibility = Visibility.Visible;
                    BreathStomach6.Visibility = Visibility.Visible;
                    break;
                // From step 11 the outline grows with the stomach: outline n pairs with stomach n
                // + 2, up to OutlineStomach4 with Stomach6 at step 13.
                case (11):
                    this.OutlineStomach2.Visibility = Visibility.Visible;
                    this.Stomach4.Visibility = Visibility.Visible;
                    BreathStomach7.Visibility = Visibility.Visible;
                    break;
                case (12):
                    this.OutlineStomach3.Visibility = Visibility.Visible;
                    this.Stomach5.Visibility = Visibility.Visible;
                    BreathStomach8.Visibility = Visibility.Visible;
                    break;
                case (13):
                    this.OutlineStomach4.Visibility = Visibility.Visible;
                    this.Stomach6.Visibility = Visibility.Visible;
                    BreathStomach9.Visibility = Visibility.Visible;
                    break;
                // Steps 14–34 hold the largest stomach (outline 5, Stomach7) with the last stomach
                // air frame.
                case (14):
                case (15):
                case (16): case (17): case (18): case (19): case (20): case (21): case (22): case (23): case (24): case (25): case (26): case (27): case (28): case (29): case (30): case (31): case (32): case (33): case (34):
                    this.OutlineStomach5.Visibility = Visibility.Visible;
                    this.Stomach7.Visibility = Visibility.Visible;
                    BreathStomach10.Visibility = Visibility.Visible;
                    break;
                // Steps 35–36 begin the shrink with step 13's frame. Steps 37–44 then replay steps
                // 12 back to 5.
                case (35):
                case (36):
                    this.OutlineStomach4.Visibility = Visibility.Visible;
                    this.Stomach6.Visibility = Visibility.Visible;
                    BreathStomach9.Visibility = Visibility.Visible;
                    break;
                case (37):
                    this.OutlineStomach3.Visibility = Visibility.Visible;
                    this.Stomach5.Visibility = Visibility.Visible;
                    BreathStomach8.Visibility = Visibility.Visible;
                    break;
                case (38):
                    this.OutlineStomach2.Visibility = Visibility.Visible;
                    this.Stomach4.Visibility = Visibility.Visible;
                    BreathStomach7.Visibility = Visibility.Visible;
                    break;
                case (39):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach3.Visibility = Visibility.Visible;
                    BreathStomach6.Visibility = Visibility.Visible;
                    break;
                case (40):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach2.Visibility = Visibility.Visible;
                    BreathStomach5.Visibility = Visibility.Visible;
                    break;
                case (41):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    BreathStomach4.Visibility = Visibility.Visible;
                    break;
                case (42):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    BreathStomach3.Visibility = Visibility.Visible;
                    break;
                case (43):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    BreathStomach2.Visibility = Visibility.Visible;
                    break;
                case (44):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    BreathStomach1.Visibility = Visibility.Visible;
                    break;
                // Steps 45–48 end with the plain air frames, Breath4 down to Breath1, over the
                // resting stomach.
                case (45):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    Breath4.Visibility = Visibility.Visible;
                    break;
                case (46):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    Breath3.Visibility = Visibility.Visible;
                    break;
                case (47):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    Breath2.Visibility = Visibility.Visible;
                    break;
                case (48):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    Breath1.Visibility = Visibility.Visible;
                    break;
                // Rest state at 49 and 50, the same as step 0.
                case (49):
                case (50):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Breath with only LungRight inflating, using its own air frames for steps 8–14. It has no
        /// hold phase: steps 16–34 show only the outline. The deflation at 35–41 mirrors steps 14
        /// to 8, and 42–48 return to the shared frames Breath7 to Breath1.
        /// </summary>
        private void showIntubationSteps(Int32 step)
        {
            const Double maxOpacityStep = 0.90;
            const Double maxScale = 0.5; // 1-this.maxScale de faktiske: 0.50

            // The shared transform also scales the hidden LungLeft, but only LungRight is made
            // visible here.
            ScaleTransform transform = ((ScaleTransform)this.Resources["LungTransform"]);

            // The plain outline shows for every step of this animation.
            clearOutlines();
            this.Outline.Visibility = Visibility.Visible;

            clearGraphics(AnimationType.INTUBATION);

            switch (step)
            {
                case (1):
                    Breath1.Visibility = Visibility.Visible;                    
                    break;
                case (2):
                    Breath2.Visibility = Visibility.Visible;                    
                    break;
                case (3):
                    Breath3.Visibility = Visibility.Visible;                    
                    break;
                case (4):
                    Breath4.Visibility = Visibility.Visible;                    
                    break;
                case (5):
                    Breath5.Visibility = Visibility.Visible;                    
                    break;
                case (6):
                    Breath6.Visibility = Visibility.Visible;                   
                    break;
                case (7):
                    Breath7.Visibility = Visibility.Visible;                    
                    break;
                // Same opacity and scale curve as the normal breath, applied to the right lung
                // alone.
                case (8):
                    Breath8_Intubation.Visibility = Visibility.Visible;
                    // LungLeft is not shown or hidden here. It keeps whatever visibility an
                    // earlier normal or resistance step gave it, because clearGraphics(INTUBATION)
                    // hides only LungRight.
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - maxOpacityStep * 20 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 7 / 7);
                    break;
                case (9):
                    Breath9_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - maxOpacityStep * 19 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 6 / 7);
                    break;
                case (10):
                    Breath10_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - maxOpacityStep * 18 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 5 / 7);
                    break;
                case (11):
                    Breath11_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - maxOpacityStep * 17 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 4 / 7);
                    break;
                case (12):
                    Breath12_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - maxOpacityStep * 15 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 3 / 7);
                    break;
                case (13):
                    Breath13_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - maxOpacityStep * 13 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 2 / 7);
                    break;
                case (14):
                    Breath14_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - maxOpacityStep * 9 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 1 / 7);
                    break;
                case (15):
                    Breath14_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - maxOpacityStep * 0 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 0 / 7);
                    break;
                // Unlike the normal breath, steps 15 and 35 are the only full-lung and near-full
                // frames. From 16 to 34 the lung is hidden.
                case (16):
                case (17):
                case (18):
                case (19):
                case (20):
                case (21):
                case (22):
                case (23):
                case (24):
                case (25):
                case (26):
                case (27):
                case (28):
                case (29):
                case (30):
                case (31):
                case (32):
                case (33):
                case (34):
                case (49):
                case (50):
                    break;
                // Start of the breath out: step 35 repeats step 14 (opacity 0.595, scale about
                // 0.929).
                case (35):
                    Breath14_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - maxOpacityStep * 9 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 1 / 7);
                    break;
                case (36):
                    Breath13_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - maxOpacityStep * 13 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 2 / 7);
                    break;
                case (37):
                    Breath12_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - maxOpacityStep * 15 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 3 / 7);
                    break;
                case (38):
                    Breath11_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - maxOpacityStep * 17 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 4 / 7);
                    break;
                case (39):
                    Breath10_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - maxOpacityStep * 18 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 5 / 7);
                    break;
                case (40):
                    Breath9_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - maxOpacityStep * 19 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 6 / 7);
                    break;
                case (41):
                    Breath8_Intubation.Visibility = Visibility.Visible;
                    LungRight.Visibility = Visibility.Visible;
                    LungRight.Opacity = 1 - maxOpacityStep * 20 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 7 / 7);
                    break;
                // Back to the shared air frames for steps 42–48.
                case (42):
                    Breath7.Visibility = Visibility.Visible;
                    break;
                case (43):
                    Breath6.Visibility = Visibility.Visible;
                    break;
                case (44):
                    Breath5.Visibility = Visibility.Visible;
                    break;
                case (45):
                    Breath4.Visibility = Visibility.Visible;
                    break;
                case (46):
                    Breath3.Visibility = Visibility.Visible;
                    break;
                case (47):
                    Breath2.Visibility = Visibility.Visible;
                    break;
                case (48):
                    Breath1.Visibility = Visibility.Visible;
                    break;                
            }
        }

        /// <summary>
        /// Left pneumothorax: the right lung and the left pneumothorax shape inflate together. Its
        /// opacity curve stops short of full, unlike the normal breath. At step 15 the opacity is 1
        /// − 0.9 × 10/20 = 0.55 while the scale reaches 1.
        /// </summary>
        private void showPneumaLeftSteps(Int32 step)
        {
            const Double maxOpacityStep = 0.90;
            const Double maxScale = 0.5; // 1-this.maxScale de faktiske: 0.50

            ScaleTransform transform = ((ScaleTransform)this.Resources["LungTransform"]);

            // Clears every outline, then shows the left pneumothorax outline pair for the whole
            // animation.
            clearOutlines();
            Outline_PneumaLeft.Visibility = Visibility.Visible;
            Outline_PneumaLeftOuter.Visibility = Visibility.Visible;

            clearGraphics(AnimationType.PNEUMOTHORAX_LEFT);

            switch (step)
            {
                case (1):
                    Breath1.Visibility = Visibility.Visible;                    
                    break;
                case (2):
                    Breath2.Visibility = Visibility.Visible;                    
                    break;
                case (3):
                    Breath3.Visibility = Visibility.Visible;                    
                    break;
                case (4):
                    Breath4.Visibility = Visibility.Visible;                    
                    break;
                case (5):
                    Breath5.Visibility = Visibility.Visible;                   
                    break;
                case (6):
                    Breath6.Visibility = Visibility.Visible;                   
                    break;
                case (7):
                    Breath7.Visibility = Visibility.Visible;                  
                    break;
                // Both shapes share one opacity value and the shared scale transform.
                case (8):
                    Breath8_PneumaLeft.Visibility = Visibility.Visible;
                    // The chain of assignments sets LungRight and PneumoLeft to the same value.
                    LungRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - maxOpacityStep * 20 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 7 / 7);
                    break;
                case (9):
                    Breath9_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - maxOpacityStep * 19 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 6 / 7);
                    break;
                case (10):
                    Breath10_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - maxOpacityStep * 18 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 5 / 7);
                    break;
                case (11):
                    Breath11_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - maxOpacityStep * 17 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 4 / 7);
                    break;
                case (12):
                    Breath12_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - maxOpacityStep * 16 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 3 / 7);
                    break;
                case (13):
                    Breath13_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - maxOpacityStep * 15 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 2 / 7);
                    break;
                case (14):
                    Breath14_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - maxOpacityStep * 13 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 1 / 7);
                    break;
                // Top of the breath: scale 1 but opacity only 0.55. Step 12, for example, uses k =
                // 16, so the opacity is 1 − 0.72 = 0.28.
                case (15):
                    Breath14_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - maxOpacityStep * 10 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 0 / 7);
                    break;
                // Steps 16–34 show only the outline; there is no hold phase.
                case (16):
                case (17):
                case (18):
                case (19):
                case (20):
                case (21):
                case (22):
                case (23):
                case (24):
                case (25):
                case (26):
                case (27):
                case (28):
                case (29):
                case (30):
                case (31):
                case (32):
                case (33):
                case (34):
                case (49):
                case (50):
                    break;
                // Breath out mirrors the breath in: step 35 equals step 14 (opacity 1 − 0.585 =
                // 0.415, scale about 0.929).
                case (35):
                    Breath14_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - maxOpacityStep * 13 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 1 / 7);
                    break;
                case (36):
                    Breath13_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - maxOpacityStep * 15 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 2 / 7);
                    break;
                case (37):
                    Breath12_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - maxOpacityStep * 16 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 3 / 7);
                    break;
                case (38):
                    Breath11_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - maxOpacityStep * 17 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 4 / 7);
                    break;
                case (39):
                    Breath10_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - maxOpacityStep * 18 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 5 / 7);
                    break;
                case (40):
                    Breath9_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - maxOpacityStep * 19 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 6 / 7);
                    break;
                case (41):
                    Breath8_PneumaLeft.Visibility = Visibility.Visible;
                    LungRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    LungRight.Opacity = PneumoLeft.Opacity = 1 - maxOpacityStep * 20 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 7 / 7);
                    break;
                // Shared air frames Breath7 to Breath1 for steps 42–48.
                case (42):
                    Breath7.Visibility = Visibility.Visible;
                    break;
                case (43):
                    Breath6.Visibility = Visibility.Visible;
                    break;
                case (44):
                    Breath5.Visibility = Visibility.Visible;
                    break;
                case (45):
                    Breath4.Visibility = Visibility.Visible;
                    break;
                case (46):
                    Breath3.Visibility = Visibility.Visible;
                    break;
                case (47):
                    Breath2.Visibility = Visibility.Visible;                   
                    break;
                case (48):
                    Breath1.Visibility = Visibility.Visible;                    
                    break;                
            }
        }

        /// <summary>
        /// Mirror of showPneumaLeftSteps: the left lung and the right pneumothorax shape inflate
        /// together, with the same capped opacity curve, peaking at 0.55 at step 15.
        /// </summary>
        private void showPneumaRightSteps(Int32 step)
        {
            const Double maxOpacityStep = 0.90;
            const Double maxScale = 0.5; // 1-this.maxScale de faktiske: 0.50

            ScaleTransform transform = ((ScaleTransform)this.Resources["LungTransform"]);

            // Right pneumothorax outline pair, shown for every step of this animation.
            clearOutlines();
            Outline_PneumaRight.Visibility = Visibility.Visible;
            Outline_PneumaRightOuter.Visibility = Visibility.Visible;

            clearGraphics(AnimationType.PNEUMOTHORAX_RIGHT);

            switch (step)
            {
                case (1):
                    Breath1.Visibility = Visibility.Visible;                    
                    break;
                case (2):
                    Breath2.Visibility = Visibility.Visible;                  
                    break;
                case (3):
                    Breath3.Visibility = Visibility.Visible;                   
                    break;
                case (4):
                    Breath4.Visibility = Visibility.Visible;                    
                    break;
                case (5):
                    Breath5.Visibility = Visibility.Visible;                    
                    break;
                case (6):
                    Breath6.Visibility = Visibility.Visible;                   
                    break;
                case (7):
                    Breath7.Visibility = Visibility.Visible;                  
                    break;
                // From step 8 the right-pneumothorax air frames replace the shared ones.
                case (8):
                    Breath8_PneumaRight.Visibility = Visibility.Visible;
                    // LungLeft and PneumoRight share one opacity value and the shared scale
                    // transform.
                    LungLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 20 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 7 / 7);
                    break;
                case (9):
                    Breath9_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 19 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 6 / 7);
                    break;
                case (10):
                    Breath10_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 18 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 5 / 7);
                    break;
                case (11):
                    Breath11_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 17 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 4 / 7);
                    break;
                case (12):
                    Breath12_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 16 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 3 / 7);
                    break;
                case (13):
                    Breath13_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 15 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 2 / 7);
                    break;
                case (14):
                    Breath14_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 13 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 1 / 7);
                    break;
                // Step 15 reuses Breath14_PneumaRight at full scale and opacity 0.55.
                case (15):
                    Breath14_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 10 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 0 / 7);
                    break;
                // Steps 16–34 and 49–50 show only the outline pair.
                case (16):
                case (17):
                case (18):
                case (19):
                case (20):
                case (21):
                case (22):
                case (23):
                case (24):
                case (25):
                case (26):
                case (27):
                case (28):
                case (29):
                case (30):
                case (31):
                case (32):
                case (33):
                case (34):
                case (49):
                case (50):
                    break;
                // Breath out mirrors steps 14 to 8 over steps 35–41.
                case (35):
                    Breath14_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 13 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 1 / 7);
                    break;
                case (36):
                    Breath13_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 15 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 2 / 7);
                    break;
                case (37):
                    Breath12_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 16 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 3 / 7);
                    break;
                case (38):
                    Breath11_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 17 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 4 / 7);
                    break;
                case (39):
                    Breath10_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 18 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 5 / 7);
                    break;
                case (40):
                    Breath9_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 19 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 6 / 7);
                    break;
                case (41):
                    Breath8_PneumaRight.Visibility = Visibility.Visible;
                    LungLeft.Visibility = PneumoRight.Visibility = Visibility.Visible;
                    LungLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 20 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 7 / 7);
                    break;
                case (42):
                    Breath7.Visibility = Visibility.Visible;                    
                    break;
                case (43):
                    Breath6.Visibility = Visibility.Visible;                   
                    break;
                case (44):
                    Breath5.Visibility = Visibility.Visible;                    
                    break;
                case (45):
                    Breath4.Visibility = Visibility.Visible;                    
                    break;
                case (46):
                    Breath3.Visibility = Visibility.Visible;                    
                    break;
                case (47):
                    Breath2.Visibility = Visibility.Visible;                    
                    break;
                case (48):
                    Breath1.Visibility = Visibility.Visible;                    
                    break;                
            }
        }

        /// <summary>
        /// Both pneumothoraces: only the two pneumothorax shapes inflate and neither lung is drawn.
        /// It uses the same capped opacity curve as the one-sided animations, with opacity 0.55 at
        /// step 15.
        /// </summary>
        private void showPneumaBothSteps(Int32 step)
        {
            const Double maxOpacityStep = 0.90;
            const Double maxScale = 0.5; // 1-this.maxScale de faktiske: 0.50

            ScaleTransform transform = ((ScaleTransform)this.Resources["LungTransform"]);

            // Shows the outline pair for both pneumothoraces for every step of this animation.
            clearOutlines();
            this.OutlinePneuma.Visibility = Visibility.Visible;
            this.OutlinePneuma_Outer.Visibility = Visibility.Visible;

            clearGraphics(AnimationType.PNEUMOTHORAX_BOTH);

            switch (step)
            {
                case (1):
                    Breath1.Visibility = Visibility.Visible;                    
                    break;
                case (2):
                    Breath2.Visibility = Visibility.Visible;                   
                    break;
                case (3):
                    Breath3.Visibility = Visibility.Visible;                  
                    break;
                case (4):
                    Breath4.Visibility = Visibility.Visible;                    
                    break;
                case (5):
                    Breath5.Visibility = Visibility.Visible;                   
                    break;
                case (6):
                    Breath6.Visibility = Visibility.Visible;                  
                    break;
                case (7):
                    Breath7.Visibility = Visibility.Visible;                   
                    break;
                // From step 8 the frames made for both pneumothoraces replace the shared air
                // frames.
                case (8):
                    Breath8_Pneuma.Visibility = Visibility.Visible;
                    // The two shapes share one opacity value and the shared scale transform.
                    PneumoRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 20 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 7 / 7);
                    break;
                case (9):
                    Breath9_Pneuma.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 19 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 6 / 7);
                    break;
                case (10):
                    Breath10_Pneuma.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 18 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 5 / 7);
                    break;
                case (11):
                    Breath11_Pneuma.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 17 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 4 / 7);
                    break;
                case (12):
                    Breath12_Pneuma.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 16 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 3 / 7);
                    break;
                case (13):
                    Breath13_Pneuma.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 15 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 2 / 7);
                    break;
                case (14):
                    Breath14_Pneuma.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 13 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 1 / 7);
                    break;
                // Top of the breath: scale 1, opacity 1 − 0.45 = 0.55.
                case (15):
                    Breath14_Pneuma.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 10 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 0 / 7);
                    break;
                // Steps 16–34 and 49–50 show only the outline pair.
                case (16):
                case (17):
                case (18):
                case (19):
                case (20):
                case (21):
                case (22):
                case (23):
                case (24):
                case (25):
                case (26):
                case (27):
                case (28):
                case (29):
                case (30):
                case (31):
                case (32):
                case (33):
                case (34):
                case (49):
                case (50):
                    break;
                // Breath out mirrors the breath in: step 35 equals step 14.
                case (35):
                    Breath14_Pneuma.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 13 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 1 / 7);
                    break;
                case (36):
                    Breath13_Pneuma.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 15 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 2 / 7);
                    break;
                case (37):
                    Breath12_Pneuma.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 16 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 3 / 7);
                    break;
                case (38):
                    Breath11_Pneuma.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 17 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 4 / 7);
                    break;
                case (39):
                    Breath10_Pneuma.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 18 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 5 / 7);
                    break;
                case (40):
                    Breath9_Pneuma.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 19 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 6 / 7);
                    break;
                case (41):
                    Breath8_Pneuma.Visibility = Visibility.Visible;
                    PneumoRight.Visibility = PneumoLeft.Visibility = Visibility.Visible;
                    PneumoLeft.Opacity = PneumoRight.Opacity = 1 - maxOpacityStep * 20 / 20;
                    transform.ScaleX = transform.ScaleY = (1 - maxScale * 7 / 7);
                    break;
                // Shared air frames for steps 42–48.
                case (42):
                    Breath7.Visibility = Visibility.Visible;                    
                    break;
                case (43):
                    Breath6.Visibility = Visibility.Visible;                    
                    break;
                case (44):
                    Breath5.Visibility = Visibility.Visible;                    
                    break;
                case (45):
                    Breath4.Visibility = Visibility.Visible;                    
                    break;
                case (46):
                    Breath3.Visibility = Visibility.Visible;                    
                    break;
                case (47):
                    Breath2.Visibility = Visibility.Visible;                    
                    break;
                case (48):
                    Breath1.Visibility = Visibility.Visible;                    
                    break;
                
            }
        }

        /// <summary>
        /// Over-ventilation: fourteen frames of its own over the stomach outline. The stomach grows
        /// slightly at steps 12–13 and holds the Stomach4 size with Overvent14 over steps 14–35.
        /// Steps 36–48 replay the frames in reverse, and 49–50 leave the resting stomach.
        /// </summary>
        private void showOverventSteps(Int32 step)
        {
            // clearOutlines also hides Stomach1, so every case shows its own stomach outline and
            // shape.
            clearOutlines();
            clearGraphics(AnimationType.OVERVENT);

            switch (step)
            {
                // Step 0 shows the resting stomach, like the stomach animation. Steps outside 0–50
                // leave no outline.
                case (0):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    break;
                // Steps 1–11 show frames Overvent1 to Overvent11 over an unchanged Stomach1.
                case (1):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    this.Overvent1.Visibility = Visibility.Visible;                    
                    break;
                case (2):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    this.Overvent2.Visibility = Visibility.Visible;                    
                    break;
                case (3):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    this.Overvent3.Visibility = Visibility.Visible;                    
                    break;
                case (4):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    this.Overvent4.Visibility = Visibility.Visible;               
                    break;
                case (5):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    this.Overvent5.Visibility = Visibility.Visible;
                    break;
                case (6):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    this.Overvent6.Visibility = Visibility.Visible;
                    break;
                case (7):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    this.Overvent7.Visibility = Visibility.Visible;
                    break;
                case (8):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    this.Overvent8.Visibility = Visibility.Visible;
                    break;
                case (9):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    this.Overvent9.Visibility = Visibility.Visible;
                    break;
                case (10):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    this.Overvent10.Visibility = Visibility.Visible;
                    break;
                case (11):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    this.Overvent11.Visibility = Visibility.Visible;
                    break;
                // The stomach starts to swell at steps 12–13 (Stomach2, then Stomach3).
                case (12):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach2.Visibility = Visibility.Visible;
                    this.Overvent12.Visibility = Visibility.Visible;
                    break;
                case (13):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach3.Visibility = Visibility.Visible;
                    this.Overvent13.Visibility = Visibility.Visible;
                    break;
                // Steps 14–35 hold the second outline with Stomach4 and the last frame. This
                // animation never goes past Stomach4.
                case (14):
                case (15):
                case (16): case (17): case (18): case (19): case (20): case (21): case (22): case (23): case (24): case (25): case (26): case (27): case (28): case (29): case (30): case (31): case (32): case (33): case (34):
                case (35):
                    this.OutlineStomach2.Visibility = Visibility.Visible;
                    this.Stomach4.Visibility = Visibility.Visible;
                    this.Overvent14.Visibility = Visibility.Visible;
                    break;
                // Shrink starts at 36 with step 13's frame; steps 37–48 then walk back through
                // steps 12 to 1.
                case (36):                    
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach3.Visibility = Visibility.Visible;
                    this.Overvent13.Visibility = Visibility.Visible;                    
                    break;
                case (37):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach2.Visibility = Visibility.Visible;
                    this.Overvent12.Visibility = Visibility.Visible;
                    break;
                case (38):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    this.Overvent11.Visibility = Visibility.Visible;
                    break;
                case (39):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    this.Overvent10.Visibility = Visibility.Visible;
                    break;
                case (40):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    this.Overvent9.Visibility = Visibility.Visible;
                    break;
                case (41):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    this.Overvent8.Visibility = Visibility.Visible;
                    break;
                case (42):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    this.Overvent7.Visibility = Visibility.Visible;
                    break;
                case (43):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    this.Overvent6.Visibility = Visibility.Visible;
                    break;
                case (44):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    this.Overvent5.Visibility = Visibility.Visible;
                    break;
                case (45):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    this.Overvent4.Visibility = Visibility.Visible;
                    break;
                case (46):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    this.Overvent3.Visibility = Visibility.Visible;
                    break;
                case (47):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    this.Overvent2.Visibility = Visibility.Visible;
                    break;
                case (48):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    this.Overvent1.Visibility = Visibility.Visible;
                    break;                
                // Rest state, the same as step 0.
                case (49):
                case (50):
                    this.OutlineStomach1.Visibility = Visibility.Visible;
                    this.Stomach1.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Lungs inflating against resistance, each side on its own copied level, 1 to 4. Breath7
        /// stands in as the air frame for steps 8–41. Higher levels show an earlier Left or Right
        /// frame and a smaller, fainter lung at the same step. Steps 16–34 and 0 have no case and
        /// show only the outline.
        /// </summary>
        private void showResistanceSteps(Int32 step)
        {
            // Same opacity formula as the other animations, 1 − 0.9 × k/20, but here k takes
            // fractional values per level.
            const Double maxOpacityStep = 0.90;
            const Double maxScale = 0.5; // 1-this.maxScale de faktiske: 0.50

            // These reads are replaced a few lines below by fresh transforms; they only give the
            // variables their type.
            ScaleTransform transform = ((ScaleTransform)this.LungLeft.RenderTransform);
            ScaleTransform transform2 = ((ScaleTransform)this.LungRight.RenderTransform);

            // The plain outline shows for every step of this animation.
            clearOutlines();
            this.Outline.Visibility = Visibility.Visible;

            // clearGraphics puts the shared resource back on both lungs, so the separate
            // transforms must be assigned after this call.
            clearGraphics(AnimationType.RESISTANCE);

            // Each lung gets its own new transform so the two sides can scale differently. They
            // start at 0.5, which is what a lung shows if its level has no case below.
            transform = new ScaleTransform(0.5, 0.5);
            LungLeft.RenderTransform = transform;

            // A separate transform for the right lung, replaced on every step just like the left
            // one.
            transform2 = new ScaleTransform(0.5, 0.5);
            LungRight.RenderTransform = transform2;

            // Levels outside 1–4, such as 0 or 5, match no inner case. That lung then shows no
            // Left or Right frame, keeps its last opacity and stays at scale 0.5.
            switch (step)
            {
                // Steps 1–7 show air frames only, with no lungs.
                case (1):
                    Breath1.Visibility = Visibility.Visible;                    
                    break;
                case (2):
                    Breath2.Visibility = Visibility.Visible;                 
                    break;
                case (3):
                    Breath3.Visibility = Visibility.Visible;                   
                    break;
                case (4):
                    Breath4.Visibility = Visibility.Visible;                    
                    break;
                case (5):
                    Breath5.Visibility = Visibility.Visible;                   
                    break;
                case (6):
                    Breath6.Visibility = Visibility.Visible;                 
                    break;
                case (7):
                    Breath7.Visibility = Visibility.Visible;                  
                    break;
                // At step 8 every level starts the same: frame 1, opacity 0.1, scale 0.5.
                case (8):
                    // Breath7 stays on as the air frame from step 8 through 41 while the lungs
                    // inflate.
                    Breath7.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;                    
                    // The four levels take identical values at this step; they start to differ at
                    // step 9.
                    switch (useResistanceLeft)
                    {
                        case(1):                  
                            Left1.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 20 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 7 / 7);
                            break;
                        case(2):                  
                            Left1.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 20 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 7 / 7);
                            break;
                        case(3):                  
                            Left1.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 20 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 7 / 7);
                            break;
                        case(4):                  
                            Left1.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 20 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 7 / 7);
                            break;
                    }
                    // The right lung follows the same table with Right frames and its own
                    // transform.
                    switch (useResistanceRight)
                    {
                        case(1):                  
                            Right1.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 20 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 7 / 7);
                            break;
                        case(2):                  
                            Right1.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 20 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 7 / 7);
                            break;
                        case(3):                  
                            Right1.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 20 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 7 / 7);
                            break;
                        case(4):                  
                            Right1.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 20 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 7 / 7);
                            break;
                    }                    
                    break;
                // At step 9 levels 3 and 4 already lag. Level 4 keeps frame 1 with opacity 1 − 0.9
                // × 19.5/20 = 0.1225 and scale about 0.507.
                case (9):
                    Breath7.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    switch (useResistanceLeft)
                    {
                        case(1):                  
                            Left2.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 19 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 6.5 / 7);
                            break;
                        case(2):                  
                            Left2.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 19 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 6.5 / 7);
                            break;
                        case(3):                  
                            Left2.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 19 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 6.7 / 7);
                            break;
                        // Level 4 still shows the first frame at step 9, one frame behind the
                        // others.
                        case(4):                  
                            Left1.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 19.5 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 6.9 / 7);
                            break;
                    }
                    switch (useResistanceRight)
                    {
                        case(1):
                            Right2.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 19 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 6.5 / 7);
                            break;
                        case(2):
                            Right2.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 19 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 6.5 / 7);
                            break;
                        case(3):
                            Right2.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 19 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 6.7 / 7);
                            break;
                        case(4):
                            Right1.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 19.5 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 6.9 / 7);
                            break;
                    }                    
                    break;
                // At step 10 level 3 falls back to frame 2 (opacity 0.1675, scale about 0.543)
                // while levels 1 and 2 show frame 3.
                case (10):
                    Breath7.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    switch (useResistanceLeft)
                    {
                        case(1):                  
                            Left3.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 18 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 6 / 7);
                            break;
                        case(2):                  
                            Left3.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 18 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 6 / 7);
                            break;
                        // Level 3 at step 10 uses k = 18.5 and scale factor 6.4/7.
                        case(3):                  
                            Left2.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 18.5 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 6.4 / 7);
                            break;
                        case(4):                  
                            Left2.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 19 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 6.8 / 7);
                            break;
                    }
                    switch (useResistanceRight)
                    {
                        case(1):                  
                            Right3.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 18 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 6 / 7);
                            break;
                        case(2):                  
                            Right3.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 18 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 6 / 7);
                            break;
                        case(3):                  
                            Right2.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 18.5 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 6.4 / 7);
                            break;
                        case(4):                  
                            Right2.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 19 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 6.8 / 7);
                            break;
                    }
                    break;
                // At step 11 levels 1–2 show frame 4 (opacity 0.235, scale about 0.607), level 3
                // frame 3 and level 4 frame 2.
                case (11):
                    Breath7.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    switch (useResistanceLeft)
                    {
                        case(1):                  
                            Left4.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 17 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 5.5 / 7);
                            break;
                        case(2):                  
                            Left4.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 17 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 5.5 / 7);
                            break;
                        case(3):                  
                            Left3.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 18 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 6.1 / 7);
                            break;
                        case(4):                  
                            Left2.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 18.5 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 6.6 / 7);
                            break;
                    }
                    switch (useResistanceRight)
                    {
                        case(1):                  
                            Right4.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 17 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 5.5 / 7);
                            break;
                        case(2):                  
                            Right4.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 17 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 5.5 / 7);
                            break;
                        case(3):                  
                            Right3.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 18 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 6.1 / 7);
                            break;
                        case(4):                  
                            Right2.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 18.5 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 6.6 / 7);
                            break;
                    }
                    break;
                // At step 12 the levels start to split: level 1 shows frame 5 at opacity 0.325,
                // and level 2 frame 4 at opacity 0.28, both at scale about 0.643.
                case (12):
                    Breath7.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    switch (useResistanceLeft)
                    {
                            
                        // Level 1 inflates fastest: frame 5 at step 12, frame 6 at 13 and frame 7
                        // at 14.
                        case(1):                  
                            Left5.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 15 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 5 / 7);
                            break;
                        case(2):                  
                            Left4.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 16 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 5 / 7);
                            break;
                        case(3):                  
                            Left4.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 17 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 5.8 / 7);
                            break;
                        case(4):                  
                            Left3.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 18 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 6.4 / 7);
                            break;
                    }
                    switch (useResistanceRight)
                    {
                        case(1):                  
                            Right5.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 15 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 5 / 7);
                            break;
                        case(2):                  
                            Right4.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 16 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 5 / 7);
                            break;
                        case(3):                  
                            Right4.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 17 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 5.8 / 7);
                            break;
                        case(4):                  
                            Right3.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 18 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 6.4 / 7);
                            break;
                    }
                    break;
                // At step 13 level 1 reaches opacity 0.46 and scale about 0.714, while level 4 is
                // only at opacity 0.2125 and scale about 0.557.
                case (13):
                    Breath7.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    switch (useResistanceLeft)
                    {
                        case (1):
                            Left6.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 12 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 4 / 7);
                            break;
                        case (2):
                            Left5.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 14 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 4.5 / 7);
                            break;
                        case (3):
                            Left4.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 16 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 5.4 / 7);
                            break;
                        case (4):
                            Left3.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 17.5 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 6.2 / 7);
                            break;
                    }
                    switch (useResistanceRight)
                    {                            
                        case(1):                  
                            Right6.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 12 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 4 / 7);
                            break;
                        case(2):                  
                            Right5.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 14 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 4.5 / 7);
                            break;
                        case(3):                  
                            Right4.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 16 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 5.4 / 7);
                            break;
                        case(4):                  
                            Right3.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 17.5 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 6.2 / 7);
                            break;
                    }
                    break;
                // Steps 14 and 15 are the peak of the breath: level 1 at frame 7 (opacity 0.595,
                // scale about 0.786), level 2 at 0.46 and 0.714, level 3 at 0.325 and about 0.643,
                // level 4 at 0.235 and about 0.571.
                case (14):
                case (15):
                    Breath7.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    switch (useResistanceLeft)
                    {
                        case(1):                  
                            Left7.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 9 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 3 / 7);
                            break;
                        case(2):                  
                            Left6.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 12 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 4 / 7);
                            break;
                        case(3):                  
                            Left5.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 15 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 5 / 7);
                            break;
                        case(4):                  
                            Left4.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 17 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 6 / 7);
                            break;
                    }
                    switch (useResistanceRight)
                    {
                        case(1):                  
                            Right7.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 9 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 3 / 7);
                            break;
                        case(2):                  
                            Right6.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 12 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 4 / 7);
                            break;
                        case(3):                  
                            Right5.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 15 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 5 / 7);
                            break;
                        case(4):                  
                            Right4.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 17 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 6 / 7);
                            break;
                    }
                    break;
                // The breath out starts at 35–36 with the same values as step 13 for every level.
                case(35):
                case(36):
                    Breath7.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    switch (useResistanceLeft)
                    {
                        case(1):                  
                            Left6.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 12 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 4 / 7);
                            break;
                        case(2):                  
                            Left5.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 14 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 4.5 / 7);
                            break;
                        case(3):                  
                            Left4.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 16 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 5.4 / 7);
                            break;
                        case(4):                  
                            Left3.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 17.5 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 6.2 / 7);
                            break;
                    }
                    switch (useResistanceRight)
                    {                            
                        case(1):                  
                            Right6.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 12 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 4 / 7);
                            break;
                        case(2):                  
                            Right5.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 14 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 4.5 / 7);
                            break;
                        case(3):                  
                            Right4.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 16 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 5.4 / 7);
                            break;
                        case(4):                  
                            Right3.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 17.5 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 6.2 / 7);
                            break;
                    }
                    break;
                // Step 37 repeats step 12's values for every level.
                case (37):
                    Breath7.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    switch (useResistanceLeft)
                    {
                            
                        case(1):                  
                            Left5.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 15 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 5 / 7);
                            break;
                        case(2):                  
                            Left4.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 16 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 5 / 7);
                            break;
                        case(3):                  
                            Left4.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 17 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 5.8 / 7);
                            break;
                        case(4):                  
                            Left3.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 18 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 6.4 / 7);
                            break;
                    }
                    switch (useResistanceRight)
                    {
                        case(1):                  
                            Right5.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 15 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 5 / 7);
                            break;
                        case(2):                  
                            Right4.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 16 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 5 / 7);
                            break;
                        case(3):                  
                            Right4.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 17 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 5.8 / 7);
                            break;
                        case(4):                  
                            Right3.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 18 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 6.4 / 7);
                            break;
                    }
                    break;
                // Step 38 repeats step 11's values.
                case (38):
                    Breath7.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    switch (useResistanceLeft)
                    {
                        case(1):                  
                            Left4.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 17 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 5.5 / 7);
                            break;
                        case(2):                  
                            Left4.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 17 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 5.5 / 7);
                            break;
                        case(3):                  
                            Left3.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 18 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 6.1 / 7);
                            break;
                        case(4):                  
                            Left2.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 18.5 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 6.6 / 7);
                            break;
                    }
                    switch (useResistanceRight)
                    {
                        case(1):                  
                            Right4.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 17 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 5.5 / 7);
                            break;
                        case(2):                  
                            Right4.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 17 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 5.5 / 7);
                            break;
                        case(3):                  
                            Right3.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 18 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 6.1 / 7);
                            break;
                        case(4):                  
                            Right2.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 18.5 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 6.6 / 7);
                            break;
                    }
                    break;
                // Step 39 repeats step 10's values.
                case (39):
                    Breath7.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    switch (useResistanceLeft)
                    {
                        case(1):                  
                            Left3.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 18 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 6 / 7);
                            break;
                        case(2):                  
                            Left3.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 18 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 6 / 7);
                            break;
                        case(3):                  
                            Left2.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 18.5 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 6.4 / 7);
                            break;
                        case(4):                  
                            Left2.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 19 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 6.8 / 7);
                            break;
                    }
                    switch (useResistanceRight)
                    {
                        case(1):                  
                            Right3.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 18 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 6 / 7);
                            break;
                        case(2):                  
                            Right3.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 18 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 6 / 7);
                            break;
                        case(3):                  
                            Right2.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 18.5 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 6.4 / 7);
                            break;
                        case(4):                  
                            Right2.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 19 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 6.8 / 7);
                            break;
                    }
                    break;
                // Step 40 repeats step 9's values.
                case (40):
                    Breath7.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    switch (useResistanceLeft)
                    {
                        case(1):                  
                            Left2.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 19 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 6.5 / 7);
                            break;
                        case(2):                  
                            Left2.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 19 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 6.5 / 7);
                            break;
                        case(3):                  
                            Left2.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 19 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 6.7 / 7);
                            break;
                        case(4):                  
                            Left1.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 19.5 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 6.9 / 7);
                            break;
                    }
                    switch (useResistanceRight)
                    {
                        case(1):                  
                            Right2.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 19 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 6.5 / 7);
                            break;
                        case(2):                  
                            Right2.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 19 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 6.5 / 7);
                            break;
                        case(3):                  
                            Right2.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 19 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 6.7 / 7);
                            break;
                        case(4):                  
                            Right1.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 19.5 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 6.9 / 7);
                            break;
                    }
                    break;
                // Step 41 repeats step 8: every level back to frame 1, opacity 0.1, scale 0.5.
                case (41):
                    Breath7.Visibility = Visibility.Visible;
                    LungRight.Visibility = LungLeft.Visibility = Visibility.Visible;
                    switch (useResistanceLeft)
                    {
                        case(1):                  
                            Left1.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 20 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 7 / 7);
                            break;
                        case(2):                  
                            Left1.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 20 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 7 / 7);
                            break;
                        case(3):                  
                            Left1.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 20 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 7 / 7);
                            break;
                        case(4):                  
                            Left1.Visibility = Visibility.Visible;
                            LungLeft.Opacity = (1 - maxOpacityStep * 20 / 20);
                            transform.ScaleX = transform.ScaleY = (1 - maxScale * 7 / 7);
                            break;
                    }
                    switch (useResistanceRight)
                    {
                        case(1):                  
                            Right1.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 20 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 7 / 7);
                            break;
                        case(2):                  
                            Right1.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 20 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 7 / 7);
                            break;
                        case(3):                  
                            Right1.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 20 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 7 / 7);
                            break;
                        case(4):                  
                            Right1.Visibility = Visibility.Visible;
                            LungRight.Opacity = (1 - maxOpacityStep * 20 / 20);
                            transform2.ScaleX = transform2.ScaleY = (1 - maxScale * 7 / 7);
                            break;
                    }
                    break;
                // Lungs are hidden from here; steps 42–48 play Breath7 down to Breath1.
                case (42):
                    Breath7.Visibility = Visibility.Visible;
                    break;
                case (43):
                    Breath6.Visibility = Visibility.Visible;
                    break;
                case (44):
                    Breath5.Visibility = Visibility.Visible;
                    break;
                case (45):
                    Breath4.Visibility = Visibility.Visible;
                    break;
                case (46):
                    Breath3.Visibility = Visibility.Visible;
                    break;
                case (47):
                    Breath2.Visibility = Visibility.Visible;
                    break;
                case (48):
                    Breath1.Visibility = Visibility.Visible;
                    break;
                // Steps 49 and 50 show only the outline.
                case (49):
                    break;
                case (50):
                    break;
            }
        }
        #endregion // Animation Steps    

        #region Misc

        /// <summary>
        /// Hides every outline variant and the resting stomach shape. The callers then show just
        /// the one they need.
        /// </summary>
        private void clearOutlines()
        {
            Outline.Visibility = Visibility.Hidden;
            Outline_PneumaLeft.Visibility = Visibility.Hidden;
            Outline_PneumaLeftOuter.Visibility = Visibility.Hidden;
            Outline_PneumaRight.Visibility = Visibility.Hidden;
            Outline_PneumaRightOuter.Visibility = Visibility.Hidden;
            OutlinePneuma.Visibility = Visibility.Hidden;
            OutlinePneuma_Outer.Visibility = Visibility.Hidden;
            OutlineStomach1.Visibility = Visibility.Hidden;
            OutlineStomach2.Visibility = Visibility.Hidden;
            OutlineStomach3.Visibility = Visibility.Hidden;
            OutlineStomach4.Visibility = Visibility.Hidden;
            OutlineStomach5.Visibility = Visibility.Hidden;
            // Stomach1 is hidden here because setOutline and the stomach animations always show it
            // together with OutlineStomach1.
            Stomach1.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Hides only the elements the given animation type uses. A frame left visible by another
        /// type stays until that type clears it. For NORMAL it also writes the current fill color.
        /// </summary>
        private void clearGraphics(AnimationType type)
        {
            // Both lungs go back to the shared scale resource on every call. This undoes the
            // per-lung transforms from the resistance animation, so the other animations can scale
            // both lungs through that one resource.
            LungLeft.RenderTransform = LungRight.RenderTransform = ((ScaleTransform)this.Resources["LungTransform"]);

            // Each case lists the frames its step method may show. A new frame added to a step
            // method must also be added here, or it would stay visible on later steps.
            switch (type)
            {
                // The normal breath uses Breath1–14 and both lungs.
                case AnimationType.NORMAL:
                    Breath1.Visibility = Visibility.Hidden;
                    Breath2.Visibility = Visibility.Hidden;
                    Breath3.Visibility = Visibility.Hidden;
                    Breath4.Visibility = Visibility.Hidden;
                    Breath5.Visibility = Visibility.Hidden;
                    Breath6.Visibility = Visibility.Hidden;
                    Breath7.Visibility = Visibility.Hidden;
                    Breath8.Visibility = Visibility.Hidden;
                    Breath9.Visibility = Visibility.Hidden;
                    Breath10.Visibility = Visibility.Hidden;
                    Breath11.Visibility = Visibility.Hidden;
                    Breath12.Visibility = Visibility.Hidden;
                    Breath13.Visibility = Visibility.Hidden;
                    Breath14.Visibility = Visibility.Hidden;
                    // Both lungs are hidden, then the Breath and lung fills below get this step's
                    // color. Breath1–7 and the lungs are shared with other animations, so they
                    // keep this color there too.
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Hidden;
                    ((SolidColorBrush)Breath1.Fill).Color = this.currentColorFill;
                    ((SolidColorBrush)Breath2.Fill).Color = this.currentColorFill;
                    ((SolidColorBrush)Breath3.Fill).Color = this.currentColorFill;
                    ((SolidColorBrush)Breath4.Fill).Color = this.currentColorFill;
                    ((SolidColorBrush)Breath5.Fill).Color = this.currentColorFill;
                    ((SolidColorBrush)Breath6.Fill).Color = this.currentColorFill;
                    ((SolidColorBrush)Breath7.Fill).Color = this.currentColorFill;
                    ((SolidColorBrush)Breath8.Fill).Color = this.currentColorFill;
                    ((SolidColorBrush)Breath9.Fill).Color = this.currentColorFill;
                    ((SolidColorBrush)Breath10.Fill).Color = this.currentColorFill;
                    ((SolidColorBrush)Breath11.Fill).Color = this.currentColorFill;
                    ((SolidColorBrush)Breath12.Fill).Color = this.currentColorFill;
                    ((SolidColorBrush)Breath13.Fill).Color = this.currentColorFill;
                    ((SolidColorBrush)Breath14.Fill).Color = this.currentColorFill;
                    ((SolidColorBrush)LungLeft.Fill).Color = this.currentColorFill;
                    ((SolidColorBrush)LungRight.Fill).Color = this.currentColorFill;
                    // Only this case writes the fill color, so the color shift runs only while the
                    // normal animation plays.
                    break;
                // The stomach animation uses only the first four shared air frames, so Breath5–7
                // are not hidden here.
                case AnimationType.STOMACH:
                        Breath1.Visibility = Visibility.Hidden;
                        Breath2.Visibility = Visibility.Hidden;
                        Breath3.Visibility = Visibility.Hidden;
                        Breath4.Visibility = Visibility.Hidden;
                        BreathStomach1.Visibility = Visibility.Hidden;
                        BreathStomach2.Visibility = Visibility.Hidden;
                        BreathStomach3.Visibility = Visibility.Hidden;
                        BreathStomach4.Visibility = Visibility.Hidden;
                        BreathStomach5.Visibility = Visibility.Hidden;
                        BreathStomach6.Visibility = Visibility.Hidden;
                        BreathStomach7.Visibility = Visibility.Hidden;
                        BreathStomach8.Visibility = Visibility.Hidden;
                        BreathStomach9.Visibility = Visibility.Hidden;
                        BreathStomach10.Visibility = Visibility.Hidden;
                        // All seven stomach shapes are hidden, since the stomach animation shows
                        // one of Stomach1 to Stomach7 on each step.
                        Stomach1.Visibility = Visibility.Hidden;
                        Stomach2.Visibility = Visibility.Hidden;
                        Stomach3.Visibility = Visibility.Hidden;
                        Stomach4.Visibility = Visibility.Hidden;
                        Stomach5.Visibility = Visibility.Hidden;
                        Stomach6.Visibility = Visibility.Hidden;
                        Stomach7.Visibility = Visibility.Hidden; 
                    break;

                // Intubation uses the shared frames 1–7, its own frames 8–14 and the right lung.
                case AnimationType.INTUBATION:
                        Breath1.Visibility = Visibility.Hidden;
                        Breath2.Visibility = Visibility.Hidden;
                        Breath3.Visibility = Visibility.Hidden;
                        Breath4.Visibility = Visibility.Hidden;
                        Breath5.Visibility = Visibility.Hidden;
                        Breath6.Visibility = Visibility.Hidden;
                        Breath7.Visibility = Visibility.Hidden;
                        Breath8_Intubation.Visibility = Visibility.Hidden;
                        Breath9_Intubation.Visibility = Visibility.Hidden;
                        Breath10_Intubation.Visibility = Visibility.Hidden;
                        Breath11_Intubation.Visibility = Visibility.Hidden;
                        Breath12_Intubation.Visibility = Visibility.Hidden;
                        Breath13_Intubation.Visibility = Visibility.Hidden;                    
                        Breath14_Intubation.Visibility = Visibility.Hidden;
                        // Only LungRight is hidden, since this animation never shows LungLeft.
                        LungRight.Visibility = Visibility.Hidden; 

                    break;

                // The left pneumothorax animation uses the shared frames 1–7, its own frames 8–14,
                // the right lung and the left pneumothorax shape.
                case AnimationType.PNEUMOTHORAX_LEFT:
                        Breath1.Visibility = Visibility.Hidden;
                        Breath2.Visibility = Visibility.Hidden;
                        Breath3.Visibility = Visibility.Hidden;
                        Breath4.Visibility = Visibility.Hidden;
                        Breath5.Visibility = Visibility.Hidden;
                        Breath6.Visibility = Visibility.Hidden;
                        Breath7.Visibility = Visibility.Hidden;
                        Breath8_PneumaLeft.Visibility = Visibility.Hidden;
                        Breath9_PneumaLeft.Visibility = Visibility.Hidden;
                        Breath10_PneumaLeft.Visibility = Visibility.Hidden;
                        Breath11_PneumaLeft.Visibility = Visibility.Hidden;
                        Breath12_PneumaLeft.Visibility = Visibility.Hidden;
                        Breath13_PneumaLeft.Visibility = Visibility.Hidden;
                        Breath14_PneumaLeft.Visibility = Visibility.Hidden;
                        // The two shapes this animation shows are the two it hides.
                        LungRight.Visibility = PneumoLeft.Visibility = Visibility.Hidden; 
                        break;

                // Mirror of the left case: own frames 8–14, the left lung and the right
                // pneumothorax shape.
                case AnimationType.PNEUMOTHORAX_RIGHT:
                        Breath1.Visibility = Visibility.Hidden;
                        Breath2.Visibility = Visibility.Hidden;
                        Breath3.Visibility = Visibility.Hidden;
                        Breath4.Visibility = Visibility.Hidden;
                        Breath5.Visibility = Visibility.Hidden;
                        Breath6.Visibility = Visibility.Hidden;
                        Breath7.Visibility = Visibility.Hidden;
                        Breath8_PneumaRight.Visibility = Visibility.Hidden;
                        Breath9_PneumaRight.Visibility = Visibility.Hidden;
                        Breath10_PneumaRight.Visibility = Visibility.Hidden;
                        Breath11_PneumaRight.Visibility = Visibility.Hidden;
                        Breath12_PneumaRight.Visibility = Visibility.Hidden;
                        Breath13_PneumaRight.Visibility = Visibility.Hidden;
                        Breath14_PneumaRight.Visibility = Visibility.Hidden;
                        LungLeft.Visibility = PneumoRight.Visibility = Visibility.Hidden; 
                        break;

                // The animation for both sides uses the shared frames 1–7, its own frames 8–14 and
                // both pneumothorax shapes, but no lungs.
                case AnimationType.PNEUMOTHORAX_BOTH:
                        Breath1.Visibility = Visibility.Hidden;
                        Breath2.Visibility = Visibility.Hidden;
                        Breath3.Visibility = Visibility.Hidden;
                        Breath4.Visibility = Visibility.Hidden;
                        Breath5.Visibility = Visibility.Hidden;
                        Breath6.Visibility = Visibility.Hidden;
                        Breath7.Visibility = Visibility.Hidden;
                        Breath8_Pneuma.Visibility = Visibility.Hidden;
                        Breath9_Pneuma.Visibility = Visibility.Hidden;
                        Breath10_Pneuma.Visibility = Visibility.Hidden;
                        Breath11_Pneuma.Visibility = Visibility.Hidden;
                        Breath12_Pneuma.Visibility = Visibility.Hidden;
                        Breath13_Pneuma.Visibility = Visibility.Hidden;
                        Breath14_Pneuma.Visibility = Visibility.Hidden;
                        // Only the two pneumothorax shapes are hidden; the lungs are left as they
                        // were.
                        PneumoLeft.Visibility = PneumoRight.Visibility = Visibility.Hidden; 
                    break;

                // Over-ventilation uses its fourteen frames and stomach shapes 1–4.
                case AnimationType.OVERVENT:
                        Overvent1.Visibility = Visibility.Hidden;
                        Overvent2.Visibility = Visibility.Hidden;
                        Overvent3.Visibility = Visibility.Hidden;
                        Overvent4.Visibility = Visibility.Hidden;
                        Overvent5.Visibility = Visibility.Hidden;
                        Overvent6.Visibility = Visibility.Hidden;
                        Overvent7.Visibility = Visibility.Hidden;
                        Overvent8.Visibility = Visibility.Hidden;
                        Overvent9.Visibility = Visibility.Hidden;
                        Overvent10.Visibility = Visibility.Hidden;
                        Overvent11.Visibility = Visibility.Hidden;
                        Overvent12.Visibility = Visibility.Hidden;
                        Overvent13.Visibility = Visibility.Hidden;
                        Overvent14.Visibility = Visibility.Hidden;
                        // Only Stomach1–4 are hidden, matching the largest shape showOverventSteps
                        // uses.
                        Stomach1.Visibility = Visibility.Hidden;
                        Stomach2.Visibility = Visibility.Hidden;
                        Stomach3.Visibility = Visibility.Hidden;
                        Stomach4.Visibility = Visibility.Hidden;
                    break;

                // The resistance animation uses the shared frames 1–7, seven frames per lung and
                // both lungs.
                case AnimationType.RESISTANCE:
                    Breath1.Visibility = Visibility.Hidden;
                    Breath2.Visibility = Visibility.Hidden;
                    Breath3.Visibility = Visibility.Hidden;
                    Breath4.Visibility = Visibility.Hidden;
                    Breath5.Visibility = Visibility.Hidden;
                    Breath6.Visibility = Visibility.Hidden;
                    Breath7.Visibility = Visibility.Hidden;

                    // All seven frames per side are hidden, since each level may show any one of
                    // them.
                    Left1.Visibility = Visibility.Hidden;
                    Left2.Visibility = Visibility.Hidden;
                    Left3.Visibility = Visibility.Hidden;
                    Left4.Visibility = Visibility.Hidden;
                    Left5.Visibility = Visibility.Hidden;
                    Left6.Visibility = Visibility.Hidden;
                    Left7.Visibility = Visibility.Hidden;
                    Right1.Visibility = Visibility.Hidden;
                    Right2.Visibility = Visibility.Hidden;
                    Right3.Visibility = Visibility.Hidden;
                    Right4.Visibility = Visibility.Hidden;
                    Right5.Visibility = Visibility.Hidden;
                    Right6.Visibility = Visibility.Hidden;
                    Right7.Visibility = Visibility.Hidden;
                    // Both lungs are hidden; showResistanceSteps shows them again for steps 8–41.
                    LungLeft.Visibility = LungRight.Visibility = Visibility.Hidden;                    

                    break;

            }
        }

        #endregion // Misc.

        #endregion // Graphics, Animations and Misc.

        #endregion // Urgh
    
    }
}
