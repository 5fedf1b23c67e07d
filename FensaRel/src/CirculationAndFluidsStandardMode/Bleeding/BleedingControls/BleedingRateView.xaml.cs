/*
 * Lets a host set the bleeding rate, venous flag, 1-based bleeding-rate factor, title, tick
 * values, config name and tick snapping through dependency properties, and keeps those values in
 * step with a private BleedingRateViewModel. Each dependency property's change callback copies the
 * new value into that view model. In the other direction, the view model's PropertyChanged handler
 * writes BleedingRateMlPerMin, IsVenous and the factor back into the dependency properties, so a
 * value can travel both ways. The type converter turns config names into BleedingRateConfig values
 * and back.
 */
using System.Collections.Generic;
using System.Windows;
using Lleap.Ui.Base.Bases.UserControls;
using System;
using System.ComponentModel;
using FensaRel.Controls;

namespace FensaRel.CirculationAndFluidsStandardMode.Bleeding.BleedingControls
{
    /// <summary>
    /// Converts between strings and BleedingRateConfig values so a config name given as text can be
    /// turned into the enum.
    /// </summary>
    [TypeConverter(typeof(BleedingRateConfig))]
    public class BleedingRateConfigTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        /// <summary>
        /// Enum.Parse matches the exact member name, case-sensitively, and throws ArgumentException
        /// for a name that is not a member.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context,
            System.Globalization.CultureInfo culture, object value)
        {
            return Enum.Parse(typeof (BleedingRateConfig), value.ToString());
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string);
        }

        /// <summary>
        /// Returns the value's ToString(), which for an enum value is its member name, e.g. the
        /// name that ConvertFrom parsed.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context,
            System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            return value.ToString();
        }
    }

    /// <summary>
    /// Interaction logic for BleedingRateView.xaml
    /// </summary>
    public partial class BleedingRateView : LleapBaseSpecialIotUserControl
    {
        private BleedingRateViewModel _viewModel;

        public BleedingRateViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
        }

        /// <summary>
        /// The view model is created before InitializeComponent because property values set in the
        /// XAML fire the change callbacks, and those callbacks write into _viewModel.
        /// </summary>
        public BleedingRateView()
        {
            _viewModel = new BleedingRateViewModel();
            _viewModel.PropertyChanged += _viewModel_PropertyChanged;
            InitializeComponent();
        }

        /// <summary>
        /// If the view model echoes back a value the view just gave it, setting the same value
        /// again raises no new callback, because dependency property callbacks run only when the
        /// value changes.
        /// </summary>
        void _viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "BleedingRateMlPerMin")
                BleedingRateMlPerMin = _viewModel.BleedingRateMlPerMin;

            if (e.PropertyName == "IsVenous")
                IsVenous = _viewModel.IsVenous;

            // The view model's index is 0-based and the public factor is 1-based, so index 2
            // becomes factor 3; the write-back happens only while a factor is already set.
            if (e.PropertyName == "BleedingRateFactorIndex")
            {
                if (BleedingRateFactor != null)
                    BleedingRateFactor = _viewModel.BleedingRateFactorIndex + 1;
            }
        }

        public static readonly DependencyProperty BleedingRateFactorProperty =
        DependencyProperty.Register("BleedingRateFactor", typeof(int?), typeof(BleedingRateView),
        new FrameworkPropertyMetadata((int?)null, (sender, args) => {
                // Null and any value below 1 hide the factor; a value of 3, for example, shows it
                // and sets the view model's index to 2.
                if ((int?) args.NewValue < 1 || args.NewValue == null)
                {
                    (sender as BleedingRateView)._viewModel.ShowBleedingRateFactor = false;
                }
                else
                {
                    (sender as BleedingRateView)._viewModel.ShowBleedingRateFactor = true;
                    (sender as BleedingRateView)._viewModel.BleedingRateFactorIndex = ((int?)args.NewValue).Value - 1;
                }
            }));

        public int? BleedingRateFactor
        {
            get { return (int?)GetValue(BleedingRateFactorProperty); }
            set { SetValue(BleedingRateFactorProperty, value); }
        }

        public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register("Title", typeof(string), typeof(BleedingRateView),
        new FrameworkPropertyMetadata((string)null, (sender, args) => {
            (sender as BleedingRateView)._viewModel.Title = args.NewValue as string;
        }));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Takes the tick values as strings and hands them to the view model as slider ticks.
        /// </summary>
        public static readonly DependencyProperty ValidBleedingRateValuesProperty =
            DependencyProperty.Register("ValidBleedingRateValues", typeof(List<string>), typeof(BleedingRateView),
        new FrameworkPropertyMetadata((List<string>)(null), (sender, args) =>
        {
            // A null or non-list value is ignored, so the ticks already in the view model stay in
            // place.
            if (args.NewValue is List<string>)
            {
                List<HorizontalSliderTickItem> ticks = new List<HorizontalSliderTickItem>();
                foreach (string item in args.NewValue as List<string>)
                {
                    // Int32.Parse throws FormatException on a non-numeric entry; the flag is true
                    // for positions 0, 2, 4 and so on, so ["10","20","30"] gives (10,true),
                    // (20,false), (30,true).
                    ticks.Add(new HorizontalSliderTickItem(Int32.Parse(item), ticks.Count % 2 == 0));
                }
                // An empty list also leaves the existing ticks unchanged.
                if (ticks.Count > 0)
                {
                    (sender as BleedingRateView)._viewModel.Ticks = ticks;
                }
            }
        }));

        public List<string> ValidBleedingRateValues
        {
            get { return (List<string>)GetValue(ValidBleedingRateValuesProperty); }
            set { SetValue(ValidBleedingRateValuesProperty, value); }
        }

        /// <summary>
        /// The string goes through the TypeDescriptor converter for BleedingRateConfig, and the
        /// result is stored as that enum on the view model.
        /// </summary>
        public static readonly DependencyProperty ConfigProperty =
        DependencyProperty.Register("Config", typeof(string), typeof(BleedingRateView),
        new FrameworkPropertyMetadata((string)null, (sender, args) =>
        {
            (sender as BleedingRateView)._viewModel.Config =
                (BleedingRateConfig)TypeDescriptor.GetConverter(typeof(BleedingRateConfig)).ConvertFrom(args.NewValue.ToString());
        }));

        public string Config
        {
            get { return (string)GetValue(ConfigProperty); }
            set { SetValue(ConfigProperty, value); }
        }

        /// <summary>
        /// Uses UIPropertyMetadata with a default of 0 ml/min; each change is copied into the view
        /// model.
        /// </summary>
        public static readonly DependencyProperty BleedingRateMlPerMinProperty =
           DependencyProperty.Register("BleedingRateMlPerMin", typeof(int), typeof(BleedingRateView),
        new UIPropertyMetadata((int)(0), (sender, args) =>
        {
            (sender as BleedingRateView)._viewModel.BleedingRateMlPerMin = (int)args.NewValue;
        }));

        public int BleedingRateMlPerMin
        {
            get { return (int)GetValue(BleedingRateMlPerMinProperty); }
            set { SetValue(BleedingRateMlPerMinProperty, value); }
        }

        public static readonly DependencyProperty IsVenousProperty =
           DependencyProperty.Register("IsVenous", typeof(bool), typeof(BleedingRateView),
        new FrameworkPropertyMetadata((bool)false, (sender, args) =>
        {
            (sender as BleedingRateView)._viewModel.IsVenous = (bool)args.NewValue;
        }));


        public bool IsVenous
        {
            get { return (bool)GetValue(IsVenousProperty); }
            set { SetValue(IsVenousProperty, value); }
        }

        /// <summary>
        /// Snapping defaults to true, and the callback runs only when a host sets a different
        /// value.
        /// </summary>
        public static readonly DependencyProperty SnapToTickProperty =
           DependencyProperty.Register("SnapToTick", typeof(bool), typeof(BleedingRateView),
        new FrameworkPropertyMetadata((bool)true, (sender, args) =>
        {
            (sender as BleedingRateView)._viewModel.SnapToTick = (bool)args.NewValue;
        }));

        public bool SnapToTick
        {
            get { return (bool)GetValue(SnapToTickProperty); }
            set { SetValue(SnapToTickProperty, value); }
        }
    }
}
