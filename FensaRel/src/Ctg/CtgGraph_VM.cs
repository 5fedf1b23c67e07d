/*
 * Drives a scrolling CTG display made of a timeline plus an FHR graph and a UA graph, keeping all
 * three on the same offset, size and grid setup. Tick drives the display: it records the newest
 * timestamp and forwards it to each child. While AutoScroll is on, Tick also sets the offset to
 * the UA setup's XMax minus that timestamp. Scroll converts a scrollbar value through the UA setup
 * into a time offset, turning AutoScroll off when the user moves away from the end and back on
 * near it. DisplayRegion swaps the grid setups and then re-applies the stored width and height, so
 * the children are laid out again against the new grids.
 */
using System;
using System.Linq.Expressions;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

using ObsaVex;
using CtgStreaming;

using ElteNoPublic.Tools;

namespace FensaRel.Ctg
{
    public class CtgGraph_VM : PropertyChangedBase
    {
        public event Action<string> UnifiedChanged;

        /// <summary>
        /// Raises UnifiedChanged with the id, and skips the call when no handler is attached so a
        /// null delegate is never invoked.
        /// </summary>
        private void NotifyUnifiedChanged(String unifiedId)
        {
            if (UnifiedChanged != null)
                UnifiedChanged(unifiedId);
        }

        #region Data Fields

        #endregion

        // Display State and data
        private ICtgData _data;

        /// <summary>
        /// Time offset pushed to the timeline and both graphs. It is in the same unit as the
        /// timestamps and XMax (milliseconds). While AutoScroll is on, Tick sets it to XMax minus
        /// the current timestamp.
        /// </summary>
        private double offset;
        /// <summary>
        /// Offset picked by the user through Scroll. It is kept apart from offset so the live
        /// offset can take over again when AutoScroll turns back on.
        /// </summary>
        private double scroll;

        /// <summary>
        /// Last width and height given to the Width and Height setters. DisplayRegion re-applies
        /// them after replacing the setups.
        /// </summary>
        private double width;
        private CtgDisplayRegion _region;
        private double height;

        /// <summary>
        /// Starting scale, used until a Width or Height assignment recomputes it from
        /// UA.Setup.GetX(1).
        /// </summary>
        private double xScale = 2;
        /// <summary>
        /// Latest timestamp passed to Tick. Scroll, the size setters and the skip commands all work
        /// from it.
        /// </summary>
        private int _currentTimestamp;

        private TimeLine_VM _timeline = new TimeLine_VM();
        /// <summary>
        /// The graphs are created once and never replaced, so bindings to FHR and UA stay on the
        /// same objects. Only their setups change with the region.
        /// </summary>
        private Graph_VM _fhr = new Graph_VM("FHR");
        private Graph_VM _ua = new Graph_VM("UA");
        private bool showSteps = true;
        /// <summary>
        /// Large default, so the grid height is not limited until the US region on a patient
        /// monitor sets a smaller value.
        /// </summary>
        private double maxGridHeight = 10000;

        RelayCommand _skipToEndCmd;
        RelayCommand _skipToStartCmd;

        #region Constructor
        /// <summary>
        /// Assigning NonUS through the setter builds the first grid setups. This needs the field's
        /// default region to differ from NonUS, because the setter returns early on an unchanged
        /// value.
        /// </summary>
        public CtgGraph_VM()
        {
            DisplayRegion = CtgDisplayRegion.NonUS;
        }
        #endregion

        #region Ctg Client Buffers updated
        private void client_BuffersUpdated()
        {
        }
        #endregion

        #region public void Reset()
        /// <summary>
        /// Clears both graphs and goes back to the live end. The field is zeroed directly, then
        /// Tick pushes the timestamp to the children. SkipToEnd then turns AutoScroll on and
        /// recomputes the offset through the normal setters.
        /// </summary>
        public void Reset(int timestamp)
        {
            FHR.Reset();
            UA.Reset();
            offset = 0;

            NotifyPropertyChanged("FHR");
            NotifyPropertyChanged("UA");

            Tick(timestamp);
            SkipToEnd();
            
        }
        #endregion

        #region CtgData
        /// <summary>
        /// Non-null data hands its FHR and UA buffers to the matching curves. Null is stored but
        /// leaves the curves on their previous buffers.
        /// </summary>
        public ICtgData CtgData
        {
            get { return _data; }
            set
            {
                _data = value;

                if (_data != null)
                {
                    FHR.Curve.Buffer = _data.GetBuffer("FHR");
                    UA.Curve.Buffer = _data.GetBuffer("UA");
                }
            }
        }
        #endregion

        #region Offset
        /// <summary>
        /// 0 means locked to end of data.
        /// non-zero means somewhere in the middle
        /// </summary>
        public double Offset
        {
            get
            {
                return offset;
            }
            // Every assignment fans out to the timeline and both graphs so the three strips stay
            // aligned. It also re-checks whether SkipToStart can run.
            set
            {
                offset = value;
                Timeline.Offset = offset;
                UA.Offset = offset;
                FHR.Offset = offset;

                NotifyPropertyChanged("Offset");

                if (_skipToStartCmd != null)
                    _skipToStartCmd.RaiseCanExecuteChanged();
            }
        }
        #endregion

        #region XScale
        /// <summary>
        /// How much data in Pixels should a second span
        /// </summary>
        public double XScale
        {
            get { return xScale; }
            set
            {
                // Non-finite values are ignored, so the previous scale stays in use.
                if (Double.IsNaN(value) || Double.IsInfinity(value))
                    return;

                xScale = value;
                NotifyPropertyChanged(() => XScale);
            }
        }
        #endregion        

        #region Scroll
        /// <summary>
        /// 0 means locked to end of data.
        /// non-zero means somewhere in the middle
        /// But it is inverted so that up means the same as left to user
        /// </summary>
        public double Scroll
        {
            // While AutoScroll is on, the scrollbar follows the live offset instead of the last
            // user position.
            get
            {
                if (AutoScroll)
                    return UA.Setup.GetX(offset);

                return UA.Setup.GetX(scroll);
            }
            // Example with XMax 600000 and timestamp 900000: the live offset is -300000, so a
            // scroll at or below -295000 (within 5 s of the end) turns AutoScroll on. A scroll of
            // -100000 turns it off and moves the strips there. A scroll of 20000 is clamped to 0.
            // While the timestamp is still below XMax, scroll is pinned to XMax minus the
            // timestamp.
            set
            {
                scroll = UA.Setup.GetXInv(value);

                if (scroll <= UA.Setup.XMax - _currentTimestamp + 5000) // 5 seconds
                {
                    AutoScroll = true;
                }
                else
                {
                    if (_currentTimestamp >= UA.Setup.XMax)
                    {
                        AutoScroll = false;

                        if (_currentTimestamp > UA.Setup.XMax && scroll > 0)
                            scroll = 0;

                        Timeline.Offset = scroll;
                        UA.Offset = scroll;
                        FHR.Offset = scroll;
                    }
                    else
                        scroll = UA.Setup.XMax - _currentTimestamp;

                }

                NotifyPropertyChanged("Scroll");

                if (_skipToStartCmd != null)
                    _skipToStartCmd.RaiseCanExecuteChanged();

                // Ticking with the same timestamp re-applies the live offset when the first branch
                // has just turned AutoScroll on.
                Tick(_currentTimestamp);  
            }
        }
        #endregion

        #region Timeline
        public TimeLine_VM Timeline { get { return _timeline; } }
        #endregion

        #region FHR
        public Graph_VM FHR { get { return _fhr; } }
        #endregion

        #region UA
        public Graph_VM UA { get { return _ua; } }
        #endregion

        #region ShowSteps
        public bool ShowSteps
        {
            get { return showSteps; }
            set
            {
                showSteps = value;
                NotifyPropertyChanged(() => ShowSteps);
            }
        }
        #endregion

        #region ClientWidth
        /// <summary>
        /// Write-only. Pushes the width to all three children, ticks so they lay out at the current
        /// time, then recomputes XScale from the UA setup.
        /// </summary>
        public double Width
        {
            set
            {
                FHR.Width = value;
                UA.Width = value;
                Timeline.Width = value;
                width = value;

                Tick(_currentTimestamp);
                XScale = UA.Setup.GetX(1);
            }
        }
        #endregion

        #region MaxGridHeight
        /// <summary>
        /// !!!! hack alert!!!!
        /// This is needed to support the minimal mode for VLPS
        /// 
        /// It removes the empty space caused by the layoutroot frame by limiting their height to a 
        /// normal aspect ratio.
        /// </summary>
        public double MaxGridHeight
        {
            get { return maxGridHeight; }
            set
            {
                // The equality guard keeps DisplayRegion from raising a change when it assigns the
                // same height again.
                if (value == maxGridHeight)
                    return;

                maxGridHeight = value;
                NotifyPropertyChanged(() => MaxGridHeight);
            }
        }
        #endregion

        #region SpeedTooltip

        public string SpeedTooltip
        {
            get 
            {
                // Picks the translation key by whether the process is the instructor application.
                // The text is fetched from the translator on every read.
                if (ElteNoPublic.Tools.Tools.IsInstructorApplication)
                    return SapsCommonResources.Translator.gettextTranslate("EFMSpeedTooltipInstructor", false);
                else
                    return SapsCommonResources.Translator.gettextTranslate("EFMSpeedTooltipLearner", false);
            }
        }
        #endregion

        #region Grid size - per region

        #region DisplayRegion
        public CtgDisplayRegion DisplayRegion
        {
            get { return _region; }
            set
            {
                // Assigning the current region does nothing, so the setups are rebuilt only on a
                // real change.
                if (_region == value)
                    return;

                _region = value;

                switch (_region)
                {
                    case CtgDisplayRegion.US:
                        // FHR and the timeline share one setup instance so their grids match. X
                        // ticks are in milliseconds: a major line every 20 s, a minor every 10 s,
                        // and labels every 300000 ms.
                        FHR.Setup = Timeline.Setup = new GraphSetup
                                                         {
                                                             YMin = 30, YMax = 240,
                                                             YMajorTick = 20, YMinorTick = 10,
                                                             XMajorTick = 20000, XMinorTick = 10000,
                                                             XLabelTick = 300000, XTimeLabelTick = 300000,
                                                             YLabelTick = 30
                                                         };

                        UA.Setup = new GraphSetup
                                       {
                                           YMin = 0, YMax = 100,
                                           YMajorTick = 20, YMinorTick = 10,
                                           XMajorTick = 20000, XMinorTick = 10000,
                                           XLabelTick = 300000,
                                           YLabelTick = 20
                                       };

                        // Only this case limits the grid height, to half the primary screen width.
                        // On other machines the US case keeps whatever MaxGridHeight was before,
                        // while CH and NonUS reset it to 10000.
                        if (ElteNoPublic.Tools.Tools.IsPatientMonitor) // force a square ratio
                            MaxGridHeight = SystemParameters.PrimaryScreenWidth / 2d;
                        
                        break;
                    case CtgDisplayRegion.CH:
                        // CH keeps the 50 to 210 FHR range with a major X line every 30 s. The UA
                        // setup below uses the same X ticks so both strips line up.
                        FHR.Setup = Timeline.Setup = new GraphSetup
                                                         {
                                                             YMin = 50, YMax = 210,
                                                             YMajorTick = 20, YMinorTick = 5,
                                                             XMajorTick = 30000, XMinorTick = 15000,
                                                             XLabelTick = 300000,
                                                             YLabelTick = 20, YLabelTickOffset = 10
                                                         };

                        UA.Setup = new GraphSetup
                                       {
                                           YMin = 0, YMax = 100,
                                           YMajorTick = 20, YMinorTick = 10,
                                           XMajorTick = 30000, XMinorTick = 15000,
                                           XLabelTick = 300000,
                                           YLabelTick = 20
                                       };

                        MaxGridHeight = 10000;
                        break;
                    case CtgDisplayRegion.NonUS:
                        // NonUS has the widest X spacing: a major line every 60 s and a minor
                        // every 30 s.
                        FHR.Setup = Timeline.Setup = new GraphSetup
                                                         {
                                                             YMin = 50, YMax = 210,
                                                             YMajorTick = 20, YMinorTick = 5,
                                                             XMajorTick = 60000, XMinorTick = 30000,
                                                             XLabelTick = 300000,
                                                             YLabelTick = 20, YLabelTickOffset = 10
                                                         };

                        UA.Setup = new GraphSetup
                                       {
                                           YMin = 0, YMax = 100,
                                           YMajorTick = 20, YMinorTick = 10,
                                           XMajorTick = 60000, XMinorTick = 30000,
                                           XLabelTick = 300000,
                                           YLabelTick = 20
                                       };

                        MaxGridHeight = 10000;
                        break;
                }

                // Re-applying the stored sizes lays the children out against the new setups and
                // recomputes XScale. Before any size has been set, both stored values are still 0.
                Width = width;
                Height = height;
                NotifyPropertyChanged("RegionText");
                NotifyPropertyChanged(() => FHR);
                NotifyPropertyChanged(() => UA);
            }
        }
        #endregion

        #region ToggleRegionCommand

        public ICommand ToggleRegionCommand
        {
            get
            {
                // A new command is created on every read, with no can-execute check.
                return new RelayCommand((o) => { ToggleRegion(); });
            }
        }

        public void ToggleRegion()
        {
            // Maps a numeric value v to v % 3 + 1, so 1 goes to 2, 2 to 3 and 3 back to 1. The
            // cycle covers only region values in that range.
            int nextIndex = (int)DisplayRegion % 3 + 1;

            DisplayRegion = (CtgDisplayRegion)nextIndex;
        }
        #endregion

        #region RegionText
        /// <summary>
        /// Used for the Fhr Display toggle button
        /// </summary>
        public string RegionText
        {
            get
            {
                // Any value outside the three regions falls through to a fixed fallback text.
                switch (DisplayRegion)
                {
                    case CtgDisplayRegion.US:
                        return "3 cm/min";
                    case CtgDisplayRegion.NonUS:
                        return "1 cm/min";
                    case CtgDisplayRegion.CH:
                        return "2 cm/min";
                    default:
                        return "Unknown scroll rate";
                }
            }
        }
        #endregion

        #region ClientHeight
        public double Height
        {
            set
            {
                height = value;

                // Splits the height between the two graphs in proportion to their tick counts. For
                // example, with 3 FHR ticks, 1 UA tick and 400, FHR gets 300 and UA gets 100. The
                // timeline takes the FHR height.
                double total = 0;
                total += FHR.TickCount;
                total += UA.TickCount;

                double fhrH = FHR.TickCount * value / total;
                double uaH = UA.TickCount * value / total;

                FHR.Height = fhrH;
                UA.Height = uaH;
                Timeline.Height = fhrH;

                Tick(_currentTimestamp);

                XScale = UA.Setup.GetX(1);
            }
        }
        #endregion

        #endregion

        #region AutoScroll
        /// <summary>
        /// Starts on, so a new display follows live data until the user scrolls away.
        /// </summary>
        bool _autoScroll = true;
        public bool AutoScroll
        {
            get { return _autoScroll; }
            set
            {
                // This setter is the only place that raises SkipToEnd's can-execute, and the guard
                // skips it when the value is unchanged.
                if (value == _autoScroll)
                    return;

                _autoScroll = value;

                if (_skipToEndCmd != null)
                    _skipToEndCmd.RaiseCanExecuteChanged();

                NotifyPropertyChanged("AutoScroll");
            }
        }
        #endregion

        #region TimeSpanLength
        /// <summary>
        /// Gets the TimeSpan in milliseconds
        /// </summary>
        public int TimeSpanLength { get { return (int)UA.Setup.XMax; } }
        #endregion

        #region public void Tick()

        /// <summary>
        /// The children get the timestamp first. Then the Offset setter pushes the live offset to
        /// them and refreshes SkipToStart.
        /// </summary>
        public void Tick(int timestamp)
        {
            _currentTimestamp = timestamp;

            Timeline.Tick(timestamp);
            FHR.Tick(timestamp);
            UA.Tick(timestamp);

            if (AutoScroll)
            {
                Offset = UA.Setup.XMax - _currentTimestamp;
            }
        }
        #endregion

        #region public void SetupParameters()
        public void SetupParameters()
        {

        }
        #endregion

        #region SkipToEnd Command
        /// <summary>
        /// Skipping to the end is offered only while the view is detached from live data.
        /// </summary>
        private bool CanSkipToEnd()
        {
            return !AutoScroll;
        }

        /// <summary>
        /// Goes through Scroll so the mode check and child offsets run. It then forces AutoScroll
        /// on even if the scroll value missed the 5 s window, and ticks so Tick's live offset
        /// replaces the scroll offset.
        /// </summary>
        private void SkipToEnd()
        {
            Scroll = UA.Setup.GetX(0);  // setting Scroll to 0 will also set offset to 0.
            AutoScroll = true;
            Tick(_currentTimestamp);
        }

        public ICommand SkipToEndCmd
        {
            get
            {
                // Created once and cached so the AutoScroll setter raises CanExecuteChanged on the
                // same instance the view is bound to.
                if (_skipToEndCmd == null)
                    _skipToEndCmd = new RelayCommand((o) => { SkipToEnd(); }, (o) => { return CanSkipToEnd(); });
                return _skipToEndCmd;
            }
        }
        #endregion

        #region SkipToStart Command
        private bool CanSkipToStart()
        {
            // Possible only when there is more data than XMax covers, and the view is either live
            // or already scrolled back below 0.
            return _currentTimestamp > UA.Setup.XMax && (scroll < 0 || AutoScroll);
        }

        private void SkipToStart()
        {
            Scroll = 0;     // setting Scroll to 0 will also invert it. The inverter needs a reference.
        }

        public ICommand SkipToStartCmd
        {
            get
            {
                // Cached like SkipToEndCmd so the Offset and Scroll setters can re-raise its
                // can-execute.
                if (_skipToStartCmd == null)
                    _skipToStartCmd = new RelayCommand((o) => { SkipToStart(); }, (o) => { return CanSkipToStart(); });

                return _skipToStartCmd;
            }
        }
        #endregion
    }
}
