/*
 * Dial control whose only code-behind is a Graphics dependency property of type DialGraphicsEnum,
 * which XAML can set through a style or binding; this enum is its own type, separate from
 * RateDialViewModel.DialGraphicsEnum.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace FensaRel.QCPR
{
    /// <summary>
    /// Interaction logic for RateDial.xaml
    /// </summary>
    public partial class RateDial : UserControl
    {
        public enum DialGraphicsEnum
        {
            Green,
            Blue
        }

        public static readonly DependencyProperty GraphicsProperty = DependencyProperty.Register("Graphics", typeof(DialGraphicsEnum), typeof(RateDial));
        public DialGraphicsEnum Graphics
        {
			get
			{
                return (DialGraphicsEnum) GetValue(GraphicsProperty);
			}
			set
			{
                SetValue(GraphicsProperty, value);
			}
		}

		public RateDial()
        {
            InitializeComponent();
        }
    }
}
