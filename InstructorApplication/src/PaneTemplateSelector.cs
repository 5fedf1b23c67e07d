/*
 * Chooses a data template for docked content by testing the item's type in a fixed order,
 * returning the first match and deferring to the base selector otherwise.
 */
using InstructorApplication.Panes;
using System.Windows;
using System.Windows.Controls;


namespace InstructorApplication
{
    // http://avalondock.codeplex.com/discussions/445993
    class PaneTemplateSelector : DataTemplateSelector
    {
        public PaneTemplateSelector()
        {
        }

        public DataTemplate ContentPresenterTemplate
        {
            get;
            set;
        }

        public DataTemplate WinFormsPaneTemplate
        {
            get;
            set;
        }

        public DataTemplate PaneViewTemplate
        {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Order matters: a PaneBase that also implements IWinFormsPane or IPaneContent never
            // reaches PaneViewTemplate, because those interface checks run first.
            if (item is IWinFormsPane)
                return this.WinFormsPaneTemplate;

            if (item is IPaneContent) //only for WPF, not used for the WinForms based Panes
                return this.ContentPresenterTemplate;

            if (item is PaneBase)
                return this.PaneViewTemplate;

            return base.SelectTemplate(item, container);
        }
    }
}
