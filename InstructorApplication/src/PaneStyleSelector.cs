/*
 * Gives every PaneBase item the single PaneStyle set on this selector, and lets the base
 * StyleSelector decide for any other item.
 */
using System.Windows;
using System.Windows.Controls;

namespace InstructorApplication
{
    // http://avalondock.codeplex.com/discussions/445993
    
    class PaneStyleSelector : StyleSelector
    {
        public Style PaneStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is PaneBase)
                return PaneStyle;

            return base.SelectStyle(item, container);
        }
    }
}
