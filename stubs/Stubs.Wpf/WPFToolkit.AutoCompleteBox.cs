// Stand-in for the outside library WPF Toolkit (System.Windows.Controls.Input.Toolkit): AutoCompleteBox.
// Working replacement (logic): a text box whose text filters ItemsSource; Populated reports the matches and the item
// whose text equals the typed text becomes SelectedItem. Its template holds the text box "Text" and a "searchorspeak"
// button, the parts the event search box looks up by name: each part's Name is set when the template is applied.
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace System.Windows.Controls
{
    public class PopulatedEventArgs : RoutedEventArgs
    {
        public PopulatedEventArgs(IEnumerable data)
        {
            Data = data;
        }

        public IEnumerable Data { get; private set; }
    }

    public delegate void PopulatedEventHandler(object sender, PopulatedEventArgs e);

    public class AutoCompleteBox : Control
    {
        public AutoCompleteBox()
        {
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            var button = new FrameworkElementFactory(typeof(Button), "searchorspeak");
            button.SetValue(DockPanel.DockProperty, Dock.Right);
            var text = new FrameworkElementFactory(typeof(TextBox), "Text");
            text.SetBinding(TextBox.TextProperty, new Binding(nameof(Text)) { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            panel.AppendChild(button);
            panel.AppendChild(text);
            Template = new ControlTemplate(typeof(AutoCompleteBox)) { VisualTree = panel };
        }

        /// <summary>The template's factory names find its parts (GetTemplateChild); the parts carry them as their Name.</summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ((FrameworkElement)GetTemplateChild("searchorspeak")).Name = "searchorspeak";
            ((FrameworkElement)GetTemplateChild("Text")).Name = "Text";
        }

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(AutoCompleteBox),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text), typeof(string), typeof(AutoCompleteBox),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(AutoCompleteBox));

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public event PopulatedEventHandler Populated;

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (AutoCompleteBox)d;
            string text = e.NewValue as string;
            if (string.IsNullOrEmpty(text) || box.ItemsSource == null)
                return;
            var matches = box.ItemsSource.Cast<object>()
                .Where(item => item != null && item.ToString().IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)
                .ToList();
            box.SelectedItem = matches.FirstOrDefault(item => item.ToString() == text);
            box.Populated?.Invoke(box, new PopulatedEventArgs(matches));
        }
    }
}
