// Stand-in for the outside library Lleap.Ui.Base: the UI base classes the instructor panes derive from.
// Working replacement (logic): property-change notification, relay command, click reporting through the
// event-hub service (007), and plain WPF base controls.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;

namespace Lleap.Ui.Base
{
    /// <summary>View-model base named by a `using static` in the panes (no members are called).</summary>
    public class Base_VM : Bases.PropertyChangedBase
    {
    }
}

namespace Lleap.Ui.Base.Bases
{
    /// <summary>INotifyPropertyChanged base; the name is given as a string (by default the calling member) or as a property expression.</summary>
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void NotifyPropertyChanged<T>(Expression<Func<T>> property)
        {
            var body = property.Body as MemberExpression;
            if (body == null && property.Body is UnaryExpression unary)
                body = unary.Operand as MemberExpression;
            NotifyPropertyChanged(body?.Member.Name);
        }
    }

    /// <summary>Resource dictionary base with code-behind.</summary>
    public class LleapBaseResourceDictionary : ResourceDictionary
    {
    }

    /// <summary>Reports a UI click as the event hub's click interaction event.</summary>
    internal static class ClickReporter
    {
        internal static void Report(ILleapEventHubHandlerService service, object sender, Type callerType)
        {
            if (sender == null)
                return;
            ILleapEventHubHandlerService hub = service ?? LleapEventHubHandlerService.Instance();
            hub?.SendClickUserInteractionEventAsync(sender, callerType);
        }
    }
}

namespace Lleap.Ui.Base.Bases.UserControls
{
    public class LleapBaseUserControl : UserControl
    {
        /// <summary>XAML handler on Click and Mouse events: reports the click to the event hub.</summary>
        public void LocalClickEventHandler(object sender, RoutedEventArgs e)
        {
            ClickReporter.Report(null, sender, GetType());
        }
    }

    public class LleapBaseSpecialIotUserControl : LleapBaseUserControl
    {
    }
}

namespace Lleap.Ui.Base.Bases.Windows
{
    public partial class LleapBaseWindow : Window
    {
        private readonly ILleapEventHubHandlerService eventHubService;

        public LleapBaseWindow()
        {
        }

        /// <summary>Takes the event-hub service (or the simulation event-hub service, which extends it).</summary>
        public LleapBaseWindow(ILleapEventHubHandlerService lleapEventHubHandlerService)
        {
            eventHubService = lleapEventHubHandlerService;
        }

        /// <summary>XAML handler on Click and Mouse events: reports the click to the event hub.</summary>
        public void LocalClickEventHandler(object sender, RoutedEventArgs e)
        {
            ClickReporter.Report(eventHubService, sender, GetType());
        }
    }
}

namespace Lleap.Ui.Base.Tools
{
    /// <summary>Command built from delegates; RaiseCanExecuteChanged asks WPF to re-query CanExecute.</summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> execute) : this(execute, null) { }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter);

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter) => execute(parameter);

        public void RaiseCanExecuteChanged() => CommandManager.InvalidateRequerySuggested();
    }
}

namespace Lleap.Ui.Base.Resources.Life.WPFComponents
{
    /// <summary>Numeric up/down field used in XAML: its Value (bound two-way) is edited in a text box.</summary>
    public class LifeNumericUpDown : Control
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(int), typeof(LifeNumericUpDown),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public LifeNumericUpDown()
        {
            var text = new FrameworkElementFactory(typeof(TextBox));
            text.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding(nameof(Value)) { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent, Mode = System.Windows.Data.BindingMode.TwoWay });
            Template = new ControlTemplate(typeof(LifeNumericUpDown)) { VisualTree = text };
        }
    }

    /// <summary>Icon button used in XAML.</summary>
    public class LifeIconButton : Button
    {
    }
}
