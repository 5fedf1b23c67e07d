/*
 * Hosts the SD variant of the birthing animation. The constructor merges the SD shape and movie
 * resource dictionaries into the application resources before InitializeComponent, so the XAML can
 * resolve them. It then builds a SimMomAnimationController that looks for the inner animation
 * under "ClippingLayer9" instead of the default container. The AnimationState dependency property
 * defaults to "Pause" and forwards each change to that controller.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace FensaRel.Obstetrics.BirthingAnimationSimMom
{
	/// <summary>
	/// Interaction logic for SimMomAnim_SD.xaml
	/// </summary>
	public partial class SimMomAnim_SD : UserControl
	{
		private SimMomAnimationController		animationController;

		public SimMomAnim_SD()
		{
			Application.Current.Resources.MergedDictionaries.Add(Application.LoadComponent(new System.Uri("/FensaRel;component/Obstetrics/BirthingAnimationSimMom/Resources/Shapes_SD.xaml", System.UriKind.Relative)) as ResourceDictionary);
            Application.Current.Resources.MergedDictionaries.Add(Application.LoadComponent(new System.Uri("/FensaRel;component/Obstetrics/BirthingAnimationSimMom/Resources/Movies_SD.xaml", System.UriKind.Relative)) as ResourceDictionary);

            InitializeComponent();

            animationController = new SimMomAnimationController(SimMomAnimiationControl_SD, "ClippingLayer9");
        }

        public static readonly DependencyProperty AnimationStateProperty = DependencyProperty.Register(
            "AnimationState", typeof(string), typeof(SimMomAnim_SD), new UIPropertyMetadata("Pause", OnAnimationStateChanged));


		public string AnimationState
		{
			get
			{
				return (string)GetValue(AnimationStateProperty);
			}
			set
			{
				SetValue(AnimationStateProperty, value);
			}
		}

        /// <summary>
        /// WPF calls this only when the value actually changes, so the "Pause" default never
        /// triggers it; the controller keeps states that arrive before its control has loaded.
        /// </summary>
        public static void OnAnimationStateChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            // we just drive animation internally :-)
            SimMomAnim_SD window        = source as SimMomAnim_SD;
            string state                = window.AnimationState;
            window.animationController.AnimationState = state;
        }
    }
}
