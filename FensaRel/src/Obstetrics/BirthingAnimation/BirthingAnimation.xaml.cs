/*
 * Defines a WPF user control that builds its visual tree from the paired XAML and exposes a
 * ScaleOverride dependency property that bindings, styles or XAML can set.
 */
using System.Windows;
using System.Windows.Controls;
using SimulatorService;
using Lleap.Ui.Base.Bases.UserControls;
using FensaRel.Obstetrics.Timeline;
using Zalrevel.ManikinCapabilitiesLib;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using System.Runtime.CompilerServices;

namespace FensaRel.Obstetrics.BirthingAnimation
{
    /// <summary>
    /// Interaction logic for BirthingAnimation.xaml
    /// </summary>
    public partial class BirthingAnimation : LleapBaseSpecialIotUserControl
    {
        public BirthingAnimation()
        {
            // Loads the layout from the XAML file, so it must run before any named element in that
            // layout is used.
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to 0.1 when no value is set.
        /// </summary>
        public static readonly DependencyProperty ScaleOverrideProperty = DependencyProperty.Register(nameof(ScaleOverride), typeof(double), typeof(BirthingAnimation), new PropertyMetadata((double)0.1));
        /// <summary>
        /// XAML and bindings set the dependency property directly and skip this wrapper, so any
        /// logic added here would not run for them.
        /// </summary>
        public double ScaleOverride
        {
            get { return (double)GetValue(ScaleOverrideProperty); }
            set { SetValue(ScaleOverrideProperty, value); }
        }
    }
}
