#pragma warning disable 1591

namespace FensaRel
{
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    using System.Xaml;    
    using NetClientLib;
    
    
    /// <summary>
    /// CompressionsRealtime
    /// </summary>
    public class CompressionsRealtime : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        
        #region Fields   

       
        private int rate = 0;
        private int depth = 0;
        private bool increasing = true;
        private int lastDepth = 0;
        private int lastMaxDepth = 0;
        private int lastMinDepth = 0;
        private DateTime lastDepthTime = DateTime.Now;
        private const int depthTopTrigger = 10;
        private const int depthBottomTrigger = 85;
        private const int depthMaxTrigger = 95;
        private const double HANDS_OK_LEFTMARGIN = 21.0;
        private const double HANDS_OK_RIGHTMARGIN = -21.0;
        private const int depthStandbyms = 3000;

        private double minOKRate;
        private double maxOKRate;
        private double worstOKNegAngle;
        private double worstOKPosAngle;
        private double averageOKRate;
        private bool showHandPos = true;
        private bool showCompRateDial = true;

        private Brush rateColor;
        private bool rateArrowVisible;

        internal System.Windows.Controls.Viewbox Depth_History_Top;
        internal System.Windows.Shapes.Path Path_Top;
        internal System.Windows.Shapes.Path Path_0_Top;
        internal System.Windows.Controls.Viewbox Depth_History_Bottom;
        internal System.Windows.Shapes.Path Path_Bottom;
        internal System.Windows.Shapes.Path Path_0_Bottom;
        internal System.Windows.Controls.Viewbox Depth_Inactive;
        internal System.Windows.Shapes.Path Path2;
        internal System.Windows.Shapes.Path Path_2;
        internal System.Windows.Shapes.Rectangle Depth_Background;
        internal System.Windows.Shapes.Path Depth_Top;
        internal System.Windows.Shapes.Path Depth_Bottom;
        internal System.Windows.Controls.Viewbox Depth_Perfect;
        internal System.Windows.Media.TranslateTransform perfectDepth;
        internal System.Windows.Shapes.Path Path1;
        internal System.Windows.Shapes.Path Path_1;
        internal System.Windows.Shapes.Rectangle Depth_Marker;
        internal System.Windows.Media.TranslateTransform depthBar;
        internal System.Windows.Shapes.Rectangle Depth_Maxed;
        internal System.Windows.Controls.Label Rate_Header;
        internal System.Windows.Controls.Viewbox CompRate_Dial;
        internal System.Windows.Controls.Viewbox Rate_Background;
        internal System.Windows.Shapes.Path Path3;
        internal System.Windows.Shapes.Path Path_3;
        internal System.Windows.Shapes.Path Path_4;
        internal System.Windows.Controls.Viewbox Rate_PerfectArea;
        internal System.Windows.Controls.Canvas ClipArea;
        internal System.Windows.Shapes.Path Path5;
        internal System.Windows.Controls.Viewbox Rate_Indicator;
        internal System.Windows.Media.RotateTransform rateArrow;
        internal System.Windows.Shapes.Path Path4;
        internal System.Windows.Shapes.Path Path_5;
        internal System.Windows.Shapes.Path Path_6;
        internal System.Windows.Controls.Viewbox HandPos_Indicator;
        internal System.Windows.Shapes.Path Path;
        internal System.Windows.Controls.Viewbox Hands;
        internal System.Windows.Controls.Canvas xClip;
        internal System.Windows.Controls.Viewbox Group_0;
        internal System.Windows.Shapes.Path Path6;
        internal System.Windows.Shapes.Path Path_7;
        internal System.Windows.Shapes.Path Path_8;
        internal System.Windows.Shapes.Path Path_9;
        internal System.Windows.Shapes.Path Path_10;
        internal System.Windows.Shapes.Path Path_11;
        internal System.Windows.Shapes.Path Path_12;
        internal System.Windows.Shapes.Path Path_13;
        internal System.Windows.Shapes.Path Path_14;
        internal System.Windows.Shapes.Path Path_15;
        internal System.Windows.Shapes.Path Path_16;
        internal System.Windows.Shapes.Path Path_17;
        internal System.Windows.Shapes.Path Path_18;

        private bool _contentLoaded;
        
        #endregion Fields


        #region Properties


        /// <summary>
        /// get/set - Rate
        /// </summary>
        public int Rate
        {
            get
            {
                return this.rate;
            }
            set
            {
                this.rate = value;
                displayRate();
            }
        }


        /// <summary>
        /// get/set - Depth
        /// </summary>
        public int Depth
        {
            get
            {
                return this.depth;
            }
            set
            {
                this.depth = value;

                if (increasing && depth < lastDepth)
                {
                    increasing = false;
                    lastMaxDepth = lastDepth;
                }
                else if (!increasing && depth > lastDepth)
                {
                    increasing = true;
                    lastMinDepth = lastDepth;
                }

                lastDepth = depth;

                if (depth >= 0)
                {
                    this.Path1.Visibility          = System.Windows.Visibility.Visible;
                    this.Path_Bottom.Visibility    = System.Windows.Visibility.Visible;
                    this.Depth_Background.Visibility = System.Windows.Visibility.Visible;
                    displayDepth();
                }
                else
                {
                    this.Path1.Visibility = System.Windows.Visibility.Hidden;
                    this.Path_Bottom.Visibility = System.Windows.Visibility.Hidden;
                    this.Depth_Background.Visibility = System.Windows.Visibility.Hidden;
                }
                // Stamped after the display, so displayDepth measures the pause since the last depth.
                lastDepthTime = DateTime.Now;
            }
        }


        /// <summary>
        /// get/set - RateColor
        /// </summary>
        public Brush RateColor
        {
            get
            {
                return this.rateColor;
            }
            set
            {
                this.rateColor = value;
            }
        }


        /// <summary>
        /// get/set - HandsAreOn
        /// 
        ///  1 = hands on (OK position)
        ///  0 = hands off (not in OK position)
        /// -1 = no hands detection
        /// </summary>
        public int HandsAreOn
        {
            get
            {
                if (this.Hands.Visibility == Visibility.Hidden)
                {
                    return -1;
                }
                else if (this.Hands.Margin.Left == 0.0)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                if (value == 1)
                {
                    this.Hands.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                    this.Hands.Visibility = System.Windows.Visibility.Visible;
                }
                else if (value == 0)
                {
                    this.Hands.Margin = new System.Windows.Thickness(HANDS_OK_LEFTMARGIN, 0.0, HANDS_OK_RIGHTMARGIN, 0.0);
                    this.Hands.Visibility = System.Windows.Visibility.Visible;
                }
                else if (value == -1)
                {
                    this.Hands.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }


        public bool RateArrowVisible
        {
            get
            {
                return this.rateArrowVisible;
            }
            set
            {
                this.rateArrowVisible = value;
                if (this.rateArrowVisible)
                    this.Rate_Indicator.Visibility = System.Windows.Visibility.Visible;
                else
                    this.Rate_Indicator.Visibility = System.Windows.Visibility.Hidden;

            }
        }

        public bool ShowHandPos
        {
            get
            {
                return this.showHandPos;
            }

            set
            {
                this.showHandPos = value;
                this.HandPos_Indicator.Visibility = showHandPos ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public bool ShowCompRateDial
        {
            get
            {
                return this.showCompRateDial;
            }

            set
            {
                this.showCompRateDial = value;
                this.CompRate_Dial.Visibility = this.showCompRateDial ? Visibility.Visible : Visibility.Hidden;
            }
        }


        #endregion Properties


        #region Methods


        /// <summary>
        /// constructor
        /// </summary>
        public CompressionsRealtime()
            : base()
        {
            this.InitializeComponent();
        }


        /// <summary>
        /// displayRate
        /// </summary>
        private void displayRate()
        {
            this.Rate_Header.Content = Rate.ToString();
            Rate_Header.Foreground = RateColor;
            RotateTransform arrow;
            arrow = (RotateTransform)Rate_Indicator.FindName("rateArrow");
            double angle = 0;

            //OK LIMITS
            string sM = PerformanceManager.Instance.GetCPRSettingCategory();
            int cprFeedback = NetClientLib.NetClientManager.sGet().easyGetInt("CPRfeedback" + sM, "");
            

            if (cprFeedback == 1)
            {
                //Predefined
                minOKRate = NetClientLib.NetClientManager.sGet().getProfileDefaultDouble("minRate" + sM);
                maxOKRate = NetClientLib.NetClientManager.sGet().getProfileDefaultDouble("maxRate" + sM);                
            }
            else if (cprFeedback == 0)
            {
                //Predefined
                minOKRate = NetClientLib.NetClientManager.sGet().getProfileDefaultDouble("minRate" + sM);
                maxOKRate = NetClientLib.NetClientManager.sGet().getProfileDefaultDouble("maxRate" + sM);
                
            }
            else
            {
                //Custom
                minOKRate = NetClientLib.NetClientManager.sGet().easyGetDouble("minRate" + sM, "");
                maxOKRate = NetClientLib.NetClientManager.sGet().easyGetDouble("maxRate" + sM, "");                
            }


            averageOKRate = (maxOKRate + minOKRate) / 2.0;
            worstOKPosAngle = maxOKRate - averageOKRate;
            worstOKNegAngle = averageOKRate - minOKRate;
            //Within OK
            if ((Rate >= minOKRate) && (Rate <= averageOKRate))
            {
                angle = (Rate - averageOKRate) * 30 / (worstOKNegAngle);
            }
            else if ((Rate >= averageOKRate) && (Rate <= maxOKRate))
            {
                angle = (Rate - averageOKRate) * 30 / (worstOKPosAngle);
            }
            else if ((Rate < minOKRate) && (Rate > (minOKRate - 30)))
            {
                angle = ((Rate - (minOKRate - 30)) * 36 / 30) -66;
            }
            else if ((Rate > maxOKRate) && (Rate < (maxOKRate + 30)))
            {
                angle = ((Rate - (maxOKRate) ) * 36 / 30) +30;
            }
            
            else if (Rate <= (minOKRate - 30))
            {
                angle = -66;
            }
            else if (Rate >= (maxOKRate + 30))
            {
                angle = 66;
            }
            DoubleAnimation an = new DoubleAnimation();
            an.To = angle;
            an.Duration = TimeSpan.FromMilliseconds(200);
            
            an.CurrentTimeInvalidated += rateAnim_CurrentTimeInvalidated;            
            arrow.BeginAnimation(RotateTransform.AngleProperty, an);
            
        }

        private void displayDepth()
        {
            DateTime now = DateTime.Now;
            TimeSpan ts = now.Subtract(lastDepthTime);
            if (ts.TotalMilliseconds > depthStandbyms)
            {
                goToStandby();
                return;
            }

            TranslateTransform tt;
            tt = (TranslateTransform)Depth_Marker.FindName("depthBar");


            if (increasing && lastMinDepth >= depthTopTrigger)
            {  //top of bar?
                this.Depth_History_Top.Opacity = 0;
            }

            if (!increasing && lastMaxDepth < depthBottomTrigger)
            {  //bottom of bar?
                this.Depth_History_Bottom.Opacity = 0;
            }

            if (Depth < depthTopTrigger)
            {  //red LED: top illumination lit
                
                showPerfect(true);
                tt.Y = 0;

            }
            else if (Depth < depthBottomTrigger)
            {  //yellow LED: rectangle colored yellow going up and down (this is the only part that moves)
                
                DoubleAnimation da = new DoubleAnimation();
                da.Duration = TimeSpan.FromMilliseconds(100);
                if (tt.Y > 42)
                {
                    da.From = 42;
                }
                else if (tt.Y < 0)
                {
                    da.From = 0;
                }
                da.To = (Depth - depthTopTrigger) / (74.0 / 42.0);
                tt.Y = (Depth - depthTopTrigger) / (74.0 / 42.0);
                Depth_Perfect.Opacity = 0;
                Depth_Marker.Opacity = 1;

            }
            else if (Depth < depthMaxTrigger)
            {  //yellow LED: entire rectangle colored yellow
                
                showPerfect(false);
                tt.Y = 42;

            }
            else
            {  //red LED: bottom illumination lit
                
                tt.Y = 70;
                Depth_Perfect.Opacity = 0;
                Depth_Marker.Opacity = 1;
                this.Depth_History_Bottom.Opacity = 1;
            }

            
        }

        private void showPerfect(bool showTop)
        {
            this.Depth_Marker.Opacity = 0;
            this.Depth_Perfect.Opacity = 1;
            TranslateTransform ttper = (TranslateTransform)this.Depth_Perfect.FindName("perfectDepth");
            if (showTop)
            {
                ttper.Y = 0;
                this.Depth_History_Top.Opacity = 1;
            }
            else
            {
                ttper.Y = 70;
                this.Depth_History_Bottom.Opacity = 1;
            }
        }


        private void goToStandby()
        {
            this.Depth_Marker.Opacity = 0;
            this.Depth_Perfect.Opacity = 0;
            this.Depth_History_Bottom.Opacity = 0;
            this.Depth_History_Top.Opacity = 0;
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/FensaRel;V9.0.2.946;component/performance/compressionsrealtime." +
                    "xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\shared\FensaRel\Performance\CompressionsRealtime.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        #endregion Methods


        #region Events


        private void rateAnim_CurrentTimeInvalidated(object sender, EventArgs e)
        {
            RotateTransform arrow;
            arrow = (RotateTransform)Rate_Indicator.FindName("rateArrow");
            if (arrow.Angle > -30 && arrow.Angle < 30)
            {
                this.Rate_PerfectArea.Opacity = 1;
            }
            else
            {
                this.Rate_PerfectArea.Opacity = 0;
            }
        }


        #endregion Events

        /// <summary>
        /// Connect
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 1:
            this.Depth_History_Top = ((System.Windows.Controls.Viewbox)(target));
            return;
            case 2:
            this.Path_Top = ((System.Windows.Shapes.Path)(target));
            return;
            case 3:
            this.Path_0_Top = ((System.Windows.Shapes.Path)(target));
            return;
            case 4:
            this.Depth_History_Bottom = ((System.Windows.Controls.Viewbox)(target));
            return;
            case 5:
            this.Path_Bottom = ((System.Windows.Shapes.Path)(target));
            return;
            case 6:
            this.Path_0_Bottom = ((System.Windows.Shapes.Path)(target));
            return;
            case 7:
            this.Depth_Inactive = ((System.Windows.Controls.Viewbox)(target));
            return;
            case 8:
            this.Path2 = ((System.Windows.Shapes.Path)(target));
            return;
            case 9:
            this.Path_2 = ((System.Windows.Shapes.Path)(target));
            return;
            case 10:
            this.Depth_Background = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 11:
            this.Depth_Top = ((System.Windows.Shapes.Path)(target));
            return;
            case 12:
            this.Depth_Bottom = ((System.Windows.Shapes.Path)(target));
            return;
            case 13:
            this.Depth_Perfect = ((System.Windows.Controls.Viewbox)(target));
            return;
            case 14:
            this.perfectDepth = ((System.Windows.Media.TranslateTransform)(target));
            return;
            case 15:
            this.Path1 = ((System.Windows.Shapes.Path)(target));
            return;
            case 16:
            this.Path_1 = ((System.Windows.Shapes.Path)(target));
            return;
            case 17:
            this.Depth_Marker = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 18:
            this.depthBar = ((System.Windows.Media.TranslateTransform)(target));
            return;
            case 19:
            this.Depth_Maxed = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 20:
            this.Rate_Header = ((System.Windows.Controls.Label)(target));
            return;
            case 21:
            this.CompRate_Dial = ((System.Windows.Controls.Viewbox)(target));
            return;
            case 22:
            this.Rate_Background = ((System.Windows.Controls.Viewbox)(target));
            return;
            case 23:
            this.Path3 = ((System.Windows.Shapes.Path)(target));
            return;
            case 24:
            this.Path_3 = ((System.Windows.Shapes.Path)(target));
            return;
            case 25:
            this.Path_4 = ((System.Windows.Shapes.Path)(target));
            return;
            case 26:
            this.Rate_PerfectArea = ((System.Windows.Controls.Viewbox)(target));
            return;
            case 27:
            this.ClipArea = ((System.Windows.Controls.Canvas)(target));
            return;
            case 28:
            this.Path5 = ((System.Windows.Shapes.Path)(target));
            return;
            case 29:
            this.Rate_Indicator = ((System.Windows.Controls.Viewbox)(target));
            return;
            case 30:
            this.rateArrow = ((System.Windows.Media.RotateTransform)(target));
            return;
            case 31:
            this.Path4 = ((System.Windows.Shapes.Path)(target));
            return;
            case 32:
            this.Path_5 = ((System.Windows.Shapes.Path)(target));
            return;
            case 33:
            this.Path_6 = ((System.Windows.Shapes.Path)(target));
            return;
            case 34:
            this.HandPos_Indicator = ((System.Windows.Controls.Viewbox)(target));
            return;
            case 35:
            this.Path = ((System.Windows.Shapes.Path)(target));
            return;
            case 36:
            this.Hands = ((System.Windows.Controls.Viewbox)(target));
            return;
            case 37:
            this.xClip = ((System.Windows.Controls.Canvas)(target));
            return;
            case 38:
            this.Group_0 = ((System.Windows.Controls.Viewbox)(target));
            return;
            case 39:
            this.Path6 = ((System.Windows.Shapes.Path)(target));
            return;
            case 40:
            this.Path_7 = ((System.Windows.Shapes.Path)(target));
            return;
            case 41:
            this.Path_8 = ((System.Windows.Shapes.Path)(target));
            return;
            case 42:
            this.Path_9 = ((System.Windows.Shapes.Path)(target));
            return;
            case 43:
            this.Path_10 = ((System.Windows.Shapes.Path)(target));
            return;
            case 44:
            this.Path_11 = ((System.Windows.Shapes.Path)(target));
            return;
            case 45:
            this.Path_12 = ((System.Windows.Shapes.Path)(target));
            return;
            case 46:
            this.Path_13 = ((System.Windows.Shapes.Path)(target));
            return;
            case 47:
            this.Path_14 = ((System.Windows.Shapes.Path)(target));
            return;
            case 48:
            this.Path_15 = ((System.Windows.Shapes.Path)(target));
            return;
            case 49:
            this.Path_16 = ((System.Windows.Shapes.Path)(target));
            return;
            case 50:
            this.Path_17 = ((System.Windows.Shapes.Path)(target));
            return;
            case 51:
            this.Path_18 = ((System.Windows.Shapes.Path)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
