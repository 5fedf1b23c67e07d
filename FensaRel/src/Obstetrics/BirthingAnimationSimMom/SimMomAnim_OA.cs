/*
 * Hosts the OA variant of the birthing animation. The constructor merges the OA shape and movie
 * resource dictionaries into the application resources before InitializeComponent, so the XAML can
 * resolve them, and then passes the named content control to a SimMomAnimationController. The
 * AnimationState dependency property defaults to "Pause" and forwards each change to the
 * controller, which plays, pauses, stops or jumps to a held end frame.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace FensaRel.Obstetrics.BirthingAnimationSimMom
{
	/// <summary>
	/// Interaction logic for SimMomAnim_OA.xaml
	/// </summary>
	public partial class SimMomAnim_OA : UserControl
	{
		private SimMomAnimationController		animationController;


		public SimMomAnim_OA()
		{
			Application.Current.Resources.MergedDictionaries.Add(Application.LoadComponent(new System.Uri("/FensaRel;component/Obstetrics/BirthingAnimationSimMom/Resources/Shapes_OA.xaml", System.UriKind.Relative)) as ResourceDictionary);
            Application.Current.Resources.MergedDictionaries.Add(Application.LoadComponent(new System.Uri("/FensaRel;component/Obstetrics/BirthingAnimationSimMom/Resources/Movies_OA.xaml", System.UriKind.Relative)) as ResourceDictionary);

            InitializeComponent();

            animationController = new SimMomAnimationController(SimMomAnimiationControl_OA);
        }


        public static readonly DependencyProperty AnimationStateProperty = DependencyProperty.Register(
            "AnimationState", typeof(string), typeof(SimMomAnim_OA), new UIPropertyMetadata("Pause", OnAnimationStateChanged));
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
            SimMomAnim_OA window        = source as SimMomAnim_OA;
            string state                = window.AnimationState;
            window.animationController.AnimationState = state;
        }
    }
}
