// Stand-in for the maker's XAML library mapped to the XML namespace "http://www.zalrevel.com" (attached
// language property on the session-control buttons). Plain stand-in: the attached value is kept; no language
// switching of its own is done (the program's translations come from SapsCommonResources).
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.zalrevel.com", "Zalrevel.Xaml")]

namespace Zalrevel.Xaml
{
    public static class LanguageProperty
    {
        public static readonly DependencyProperty LanguageDependencyProperty =
            DependencyProperty.RegisterAttached("Language", typeof(object), typeof(LanguageProperty), new PropertyMetadata(null));

        public static object GetLanguage(DependencyObject element) { return element.GetValue(LanguageDependencyProperty); }

        public static void SetLanguage(DependencyObject element, object value) { element.SetValue(LanguageDependencyProperty, value); }
    }
}
