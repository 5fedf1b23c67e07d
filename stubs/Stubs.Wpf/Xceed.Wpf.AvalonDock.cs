// Stand-in for Xceed.Wpf.AvalonDock (the AvalonDock docking library; not served by NuGet here).
// Working replacement (logic): a small DockingManager control that shows its layout tree (panels, tabbed panes,
// anchorables and documents), takes its panes from AnchorablesSource, and XmlLayoutSerializer, which saves the
// layout to XML and loads it back, calling LayoutSerializationCallback for every content it restores.
// Only the members InstructorApplication (012) uses, plus what its main window needs to host the panes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public interface ILayoutElement
    {
        ILayoutContainer Parent { get; }
        LayoutRoot Root { get; }
    }

    public interface ILayoutContainer : ILayoutElement
    {
        IEnumerable<ILayoutElement> Children { get; }
        int ChildrenCount { get; }
        void RemoveChild(ILayoutElement element);
    }

    /// <summary>Base of every node of the layout tree; a change anywhere in the tree is reported to the root.</summary>
    public abstract class LayoutElement : ILayoutElement, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ILayoutContainer Parent { get; internal set; }

        public LayoutRoot Root
        {
            get
            {
                ILayoutElement e = this;
                while (e.Parent != null)
                    e = e.Parent;
                return e as LayoutRoot;
            }
        }

        protected void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            Root?.RaiseUpdated();
        }
    }

    /// <summary>A container holding an ordered list of children (panels, panes).</summary>
    /// <summary>What the serializer and the manager read and set on every group, whatever its child type.</summary>
    internal interface ILayoutGroup : ILayoutContainer
    {
        Orientation Orientation { get; set; }
        GridLength DockWidth { get; set; }
        GridLength DockHeight { get; set; }
        void InsertChildAt(int index, ILayoutElement element);
    }

    public abstract class LayoutGroup<T> : LayoutElement, ILayoutGroup where T : class, ILayoutElement
    {
        readonly ObservableCollection<T> children = new ObservableCollection<T>();

        protected LayoutGroup()
        {
            children.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                    foreach (LayoutElement c in e.NewItems.OfType<LayoutElement>())
                        c.Parent = this;
                if (e.OldItems != null)
                    foreach (LayoutElement c in e.OldItems.OfType<LayoutElement>())
                        if (c.Parent == this && !children.Contains(c as T))
                            c.Parent = null;
                Root?.RaiseUpdated();
            };
        }

        public ObservableCollection<T> Children { get { return children; } }

        IEnumerable<ILayoutElement> ILayoutContainer.Children { get { return children.Cast<ILayoutElement>(); } }

        public int ChildrenCount { get { return children.Count; } }

        public void InsertChildAt(int index, ILayoutElement element)
        {
            T child = (T)element;
            children.Insert(Math.Max(0, Math.Min(index, children.Count)), child);
        }

        public void RemoveChild(ILayoutElement element)
        {
            children.Remove(element as T);
        }

        public Orientation Orientation { get; set; }

        public GridLength DockWidth { get; set; } = new GridLength(1, GridUnitType.Star);

        public GridLength DockHeight { get; set; } = new GridLength(1, GridUnitType.Star);
    }

    public class LayoutPanel : LayoutGroup<ILayoutElement>
    {
        public LayoutPanel() { }

        public LayoutPanel(ILayoutElement firstChild)
        {
            Children.Add(firstChild);
        }
    }

    public class LayoutAnchorablePaneGroup : LayoutGroup<ILayoutElement> { }

    public class LayoutDocumentPaneGroup : LayoutGroup<ILayoutElement> { }

    public class LayoutAnchorablePane : LayoutGroup<LayoutAnchorable>
    {
        public LayoutAnchorablePane() { }

        public LayoutAnchorablePane(LayoutAnchorable anchorable)
        {
            Children.Add(anchorable);
        }
    }

    public class LayoutDocumentPane : LayoutGroup<LayoutContent> { }

    /// <summary>A docked content (anchorable or document) with the view object it shows.</summary>
    public abstract class LayoutContent : LayoutElement
    {
        string title;
        string contentId;
        object content;
        bool isActive, isSelected, isFloating, needAttention;

        public string Title { get { return title; } set { title = value; RaisePropertyChanged("Title"); } }

        public string ContentId
        {
            get
            {
                if (contentId == null && content is FrameworkElement fe && !string.IsNullOrEmpty(fe.Name))
                    return fe.Name;
                return contentId;
            }
            set { contentId = value; RaisePropertyChanged("ContentId"); }
        }

        public object Content { get { return content; } set { content = value; RaisePropertyChanged("Content"); } }

        /// <summary>
        /// Activating a content selects it and changes nothing else, so several contents can be
        /// active at once. In AvalonDock, activating sets LayoutRoot.ActiveContent, which
        /// deactivates the content active before.
        /// </summary>
        public bool IsActive { get { return isActive; } set { isActive = value; if (value) IsSelected = true; RaisePropertyChanged("IsActive"); } }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                if (value && Parent != null)
                    foreach (LayoutContent other in Parent.Children.OfType<LayoutContent>())
                        if (other != this)
                            other.isSelected = false;
                RaisePropertyChanged("IsSelected");
            }
        }

        public bool IsFloating { get { return isFloating; } }

        public bool NeedAttention { get { return needAttention; } set { needAttention = value; RaisePropertyChanged("NeedAttention"); } }

        public double FloatingLeft { get; set; }
        public double FloatingTop { get; set; }
        public double FloatingWidth { get; set; }
        public double FloatingHeight { get; set; }

        /// <summary>Index in the container the content was last docked in (used when it is shown again).</summary>
        public int PreviousContainerIndex { get; set; } = -1;

        public bool CanClose { get; set; } = true;
        public bool CanFloat { get; set; } = true;

        /// <summary>Takes the content out of its docked place; the stand-in shows it in a floating window.</summary>
        public void Float()
        {
            if (isFloating)
                return;
            isFloating = true;
            RaisePropertyChanged("IsFloating");
        }

        /// <summary>
        /// Docking only clears the flag. The content was never moved, so the next rebuild shows it
        /// again as a tab of the same pane. AvalonDock moves it back from its floating window to
        /// its previous container.
        /// </summary>
        public void Dock()
        {
            if (!isFloating)
                return;
            isFloating = false;
            RaisePropertyChanged("IsFloating");
        }

        public virtual void Close()
        {
            Parent?.RemoveChild(this);
        }
    }

    public class LayoutAnchorable : LayoutContent
    {
        /// <summary>A hidden anchorable sits in LayoutRoot.Hidden; showing it puts it back where it was.</summary>
        public bool IsVisible
        {
            get { return !IsHidden && Parent != null; }
            set
            {
                if (value) Show();
                else Hide();
            }
        }

        public bool IsHidden { get { return Parent is LayoutRoot; } }

        internal ILayoutContainer PreviousContainer { get; set; }

        public void Hide()
        {
            LayoutRoot root = Root;
            if (root == null || IsHidden)
                return;
            PreviousContainer = Parent;
            PreviousContainerIndex = Parent.Children.ToList().IndexOf(this);
            Parent.RemoveChild(this);
            root.Hidden.Add(this);
            RaisePropertyChanged("IsVisible");
            root.RaiseUpdated();
        }

        public void Show()
        {
            LayoutRoot root = Parent as LayoutRoot;
            if (root == null)
                return;
            root.Hidden.Remove(this);
            LayoutAnchorablePane pane = PreviousContainer as LayoutAnchorablePane;
            if (pane == null || pane.Root != root)
                pane = root.Descendents().OfType<LayoutAnchorablePane>().FirstOrDefault();
            if (pane == null)
            {
                pane = new LayoutAnchorablePane();
                root.RootPanel.Children.Add(pane);
            }
            pane.InsertChildAt(PreviousContainerIndex < 0 ? pane.ChildrenCount : PreviousContainerIndex, this);
            RaisePropertyChanged("IsVisible");
        }

        public override void Close()
        {
            Hide();
        }
    }

    public class LayoutDocument : LayoutContent { }

    /// <summary>Root of the layout: the docked panels (RootPanel) and the hidden anchorables.</summary>
    public class LayoutRoot : LayoutElement, ILayoutContainer
    {
        LayoutPanel rootPanel;
        readonly ObservableCollection<LayoutAnchorable> hidden = new ObservableCollection<LayoutAnchorable>();

        public event EventHandler Updated;

        public LayoutRoot()
        {
            RootPanel = new LayoutPanel();
            hidden.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                    foreach (LayoutAnchorable a in e.NewItems)
                    {
                        if (a.Parent != null && a.Parent != this)
                        {
                            a.PreviousContainer = a.Parent;
                            a.Parent.RemoveChild(a);
                        }
                        a.Parent = this;
                    }
                if (e.OldItems != null)
                    foreach (LayoutAnchorable a in e.OldItems)
                        if (a.Parent == this)
                            a.Parent = null;
                RaiseUpdated();
            };
        }

        public LayoutPanel RootPanel
        {
            get { return rootPanel; }
            set
            {
                if (rootPanel != null)
                    rootPanel.Parent = null;
                rootPanel = value ?? new LayoutPanel();
                rootPanel.Parent = this;
                RaiseUpdated();
            }
        }

        public ObservableCollection<LayoutAnchorable> Hidden { get { return hidden; } }

        public IEnumerable<ILayoutElement> Children
        {
            get
            {
                yield return rootPanel;
                foreach (LayoutAnchorable a in hidden)
                    yield return a;
            }
        }

        public int ChildrenCount { get { return 1 + hidden.Count; } }

        public void RemoveChild(ILayoutElement element)
        {
            if (element is LayoutAnchorable a)
                hidden.Remove(a);
        }

        internal void RaiseUpdated()
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }
    }

    public static class Extensions
    {
        /// <summary>Every element below the given one, depth first.</summary>
        public static IEnumerable<ILayoutElement> Descendents(this ILayoutElement element)
        {
            ILayoutContainer container = element as ILayoutContainer;
            if (container == null)
                yield break;
            foreach (ILayoutElement child in container.Children.ToList())
            {
                yield return child;
                foreach (ILayoutElement d in child.Descendents())
                    yield return d;
            }
        }
    }
}

namespace Xceed.Wpf.AvalonDock.Layout.Serialization
{
    public class LayoutSerializationCallbackEventArgs : CancelEventArgs
    {
        public LayoutSerializationCallbackEventArgs(LayoutContent model, object previousContent)
        {
            Model = model;
            Content = previousContent;
        }

        public LayoutContent Model { get; private set; }

        public object Content { get; set; }
    }

    /// <summary>
    /// Saves the manager's layout as XML and loads one back: every restored content is matched by ContentId to the
    /// content the manager holds now (or to what LayoutSerializationCallback supplies); contents left empty are hidden.
    /// </summary>
    public class XmlLayoutSerializer
    {
        readonly DockingManager manager;

        public XmlLayoutSerializer(DockingManager manager)
        {
            this.manager = manager;
        }

        public event EventHandler<LayoutSerializationCallbackEventArgs> LayoutSerializationCallback;

        public void Serialize(string filepath)
        {
            XElement root = new XElement("LayoutRoot", Write(manager.Layout.RootPanel, "RootPanel"),
                new XElement("TopSide"), new XElement("RightSide"), new XElement("LeftSide"), new XElement("BottomSide"),
                new XElement("FloatingWindows"),
                new XElement("Hidden", manager.Layout.Hidden.Select(a => Write(a, null))));
            new XDocument(new XDeclaration("1.0", "utf-8", null), root).Save(filepath);
        }

        public void Deserialize(string filepath)
        {
            XElement xml = XDocument.Load(filepath).Root;
            LayoutRoot layout = new LayoutRoot();
            XElement rootPanel = xml.Element("RootPanel");
            if (rootPanel != null)
                layout.RootPanel = (LayoutPanel)Read(rootPanel, "LayoutPanel");
            XElement hidden = xml.Element("Hidden");
            if (hidden != null)
                foreach (XElement x in hidden.Elements("LayoutAnchorable"))
                    layout.Hidden.Add((LayoutAnchorable)Read(x, x.Name.LocalName));

            List<LayoutContent> previous = manager.Layout.Descendents().OfType<LayoutContent>().ToList();
            foreach (LayoutContent model in layout.Descendents().OfType<LayoutContent>().ToList())
            {
                LayoutContent before = previous.FirstOrDefault(p => p.ContentId != null && p.ContentId == model.ContentId);
                object previousContent = before?.Content;
                if (LayoutSerializationCallback != null)
                {
                    LayoutSerializationCallbackEventArgs args = new LayoutSerializationCallbackEventArgs(model, previousContent);
                    LayoutSerializationCallback(this, args);
                    if (args.Cancel)
                        model.Close();
                    else if (args.Content != null)
                        model.Content = args.Content;
                    else if (model.Content == null && model.Parent != null)
                        Hide(model);
                }
                else if (previousContent != null)
                    model.Content = previousContent;
                else
                    Hide(model);
            }
            manager.Layout = layout;
        }

        static void Hide(LayoutContent model)
        {
            if (model is LayoutAnchorable a)
                a.Hide();
            else
                model.Close();
        }

        static XElement Write(ILayoutElement e, string name)
        {
            XElement x = new XElement(name ?? e.GetType().Name);
            if (e is LayoutContent c)
            {
                if (c.Title != null) x.SetAttributeValue("Title", c.Title);
                if (c.ContentId != null) x.SetAttributeValue("ContentId", c.ContentId);
                if (c.IsSelected) x.SetAttributeValue("IsSelected", "True");
                if (c.IsActive) x.SetAttributeValue("IsActive", "True");
                if (c.IsFloating) x.SetAttributeValue("IsFloating", "True");
                if (!c.CanClose) x.SetAttributeValue("CanClose", "False");
                if (c.FloatingWidth > 0)
                {
                    x.SetAttributeValue("FloatingLeft", c.FloatingLeft.ToString(CultureInfo.InvariantCulture));
                    x.SetAttributeValue("FloatingTop", c.FloatingTop.ToString(CultureInfo.InvariantCulture));
                    x.SetAttributeValue("FloatingWidth", c.FloatingWidth.ToString(CultureInfo.InvariantCulture));
                    x.SetAttributeValue("FloatingHeight", c.FloatingHeight.ToString(CultureInfo.InvariantCulture));
                }
                // Only the index is stored: no previous-container id is written, and Read sets no
                // PreviousContainer. After a load, Show therefore puts a hidden anchorable at that
                // index in the first anchorable pane. AvalonDock also stores the previous
                // container's id and restores the anchorable into that container.
                if (c is LayoutAnchorable a && a.IsHidden && a.PreviousContainerIndex >= 0)
                    x.SetAttributeValue("PreviousContainerIndex", a.PreviousContainerIndex);
                return x;
            }
            ILayoutGroup group = (ILayoutGroup)e;
            if (e is LayoutPanel || e is LayoutAnchorablePaneGroup || e is LayoutDocumentPaneGroup)
                x.SetAttributeValue("Orientation", group.Orientation.ToString());
            WriteLength(x, "DockWidth", group.DockWidth);
            WriteLength(x, "DockHeight", group.DockHeight);
            foreach (ILayoutElement child in ((ILayoutContainer)e).Children)
                x.Add(Write(child, null));
            return x;
        }

        static void WriteLength(XElement x, string name, GridLength length)
        {
            if (!(length.IsStar && length.Value == 1))
                x.SetAttributeValue(name, new GridLengthConverter().ConvertToInvariantString(length));
        }

        static ILayoutElement Read(XElement x, string typeName)
        {
            switch (typeName)
            {
                case "LayoutAnchorable":
                case "LayoutDocument":
                    LayoutContent c = typeName == "LayoutAnchorable" ? (LayoutContent)new LayoutAnchorable() : new LayoutDocument();
                    c.Title = (string)x.Attribute("Title");
                    c.ContentId = (string)x.Attribute("ContentId");
                    c.CanClose = (bool?)x.Attribute("CanClose") ?? true;
                    c.FloatingLeft = (double?)x.Attribute("FloatingLeft") ?? 0;
                    c.FloatingTop = (double?)x.Attribute("FloatingTop") ?? 0;
                    c.FloatingWidth = (double?)x.Attribute("FloatingWidth") ?? 0;
                    c.FloatingHeight = (double?)x.Attribute("FloatingHeight") ?? 0;
                    c.PreviousContainerIndex = (int?)x.Attribute("PreviousContainerIndex") ?? -1;
                    if ((bool?)x.Attribute("IsFloating") == true) c.Float();
                    c.IsSelected = (bool?)x.Attribute("IsSelected") ?? false;
                    return c;
            }
            ILayoutGroup group;
            switch (typeName)
            {
                case "LayoutPanel": group = new LayoutPanel(); break;
                case "LayoutAnchorablePaneGroup": group = new LayoutAnchorablePaneGroup(); break;
                case "LayoutDocumentPaneGroup": group = new LayoutDocumentPaneGroup(); break;
                case "LayoutAnchorablePane": group = new LayoutAnchorablePane(); break;
                case "LayoutDocumentPane": group = new LayoutDocumentPane(); break;
                default: return null;
            }
            string orientation = (string)x.Attribute("Orientation");
            if (orientation != null)
                group.Orientation = (Orientation)Enum.Parse(typeof(Orientation), orientation);
            GridLengthConverter glc = new GridLengthConverter();
            if (x.Attribute("DockWidth") != null)
                group.DockWidth = (GridLength)glc.ConvertFromInvariantString((string)x.Attribute("DockWidth"));
            if (x.Attribute("DockHeight") != null)
                group.DockHeight = (GridLength)glc.ConvertFromInvariantString((string)x.Attribute("DockHeight"));
            foreach (XElement child in x.Elements())
            {
                ILayoutElement e = Read(child, child.Name.LocalName);
                if (e != null)
                    group.InsertChildAt(group.ChildrenCount, e);
            }
            LayoutContent selected = group.Children.OfType<LayoutContent>().FirstOrDefault(cc => cc.IsSelected);
            if (selected != null)
                selected.IsSelected = true;
            return group;
        }
    }
}

namespace Xceed.Wpf.AvalonDock.Controls
{
    /// <summary>
    /// The container the manager puts around each shown content. It takes the style that
    /// DockingManager.LayoutItemContainerStyleSelector picks for the content (Model); its Title, ContentId,
    /// Visibility, IsSelected and IsActive are passed on to the layout model.
    /// </summary>
    public class LayoutItem : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(LayoutItem),
            new PropertyMetadata(null, (d, e) => { if (((LayoutItem)d).LayoutElement != null) ((LayoutItem)d).LayoutElement.Title = (string)e.NewValue; }));
        public static readonly DependencyProperty ContentIdProperty = DependencyProperty.Register("ContentId", typeof(string), typeof(LayoutItem),
            new PropertyMetadata(null, (d, e) => { if (((LayoutItem)d).LayoutElement != null) ((LayoutItem)d).LayoutElement.ContentId = (string)e.NewValue; }));
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(LayoutItem),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => { LayoutItem i = (LayoutItem)d; if (i.LayoutElement != null && i.LayoutElement.IsSelected != (bool)e.NewValue) i.LayoutElement.IsSelected = (bool)e.NewValue; }));
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(LayoutItem),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => { LayoutItem i = (LayoutItem)d; if (i.LayoutElement != null && i.LayoutElement.IsActive != (bool)e.NewValue) i.LayoutElement.IsActive = (bool)e.NewValue; }));
        public static readonly DependencyProperty CanCloseProperty = DependencyProperty.Register("CanClose", typeof(bool), typeof(LayoutItem),
            new PropertyMetadata(true, (d, e) => { if (((LayoutItem)d).LayoutElement != null) ((LayoutItem)d).LayoutElement.CanClose = (bool)e.NewValue; }));
        public static readonly DependencyProperty CanFloatProperty = DependencyProperty.Register("CanFloat", typeof(bool), typeof(LayoutItem),
            new PropertyMetadata(true, (d, e) => { if (((LayoutItem)d).LayoutElement != null) ((LayoutItem)d).LayoutElement.CanFloat = (bool)e.NewValue; }));

        static LayoutItem()
        {
            VisibilityProperty.OverrideMetadata(typeof(LayoutItem), new FrameworkPropertyMetadata(Visibility.Visible,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((LayoutItem)d).OnVisibilityChanged((Visibility)e.NewValue)));
        }

        /// <summary>
        /// In AvalonDock, LayoutItem is an abstract FrameworkElement with anchorable and document
        /// subclasses that carry Close, Hide and Float commands. Here one ContentControl class
        /// serves both kinds, has no commands, and is itself placed as the tab's or window's
        /// content.
        /// </summary>
        internal LayoutItem(LayoutContent model)
        {
            LayoutElement = model;
            Model = model.Content;
            Content = model.Content;
            DataContext = this;
        }

        public LayoutContent LayoutElement { get; private set; }

        public object Model { get; private set; }

        public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public string ContentId { get { return (string)GetValue(ContentIdProperty); } set { SetValue(ContentIdProperty, value); } }
        public bool IsSelected { get { return (bool)GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }
        public bool IsActive { get { return (bool)GetValue(IsActiveProperty); } set { SetValue(IsActiveProperty, value); } }
        public bool CanClose { get { return (bool)GetValue(CanCloseProperty); } set { SetValue(CanCloseProperty, value); } }
        public bool CanFloat { get { return (bool)GetValue(CanFloatProperty); } set { SetValue(CanFloatProperty, value); } }

        void OnVisibilityChanged(Visibility v)
        {
            if (LayoutElement is LayoutAnchorable a && a.IsVisible != (v == Visibility.Visible))
                a.IsVisible = v == Visibility.Visible;
        }

        internal void SyncFromModel()
        {
            if (LayoutElement is LayoutAnchorable a)
            {
                Visibility shown = a.IsVisible ? Visibility.Visible : Visibility.Hidden;
                if (Visibility != shown && !(Visibility == Visibility.Collapsed && !a.IsVisible))
                    SetCurrentValue(VisibilityProperty, shown);
            }
            if (IsSelected != LayoutElement.IsSelected)
                SetCurrentValue(IsSelectedProperty, LayoutElement.IsSelected);
        }
    }
}

namespace Xceed.Wpf.AvalonDock
{
    /// <summary>
    /// Hosts a layout tree: panels become grids, panes become tab controls with one tab per visible content,
    /// floating contents get their own window. Items of AnchorablesSource/DocumentsSource that the layout does not
    /// hold yet are added to the first pane (a hidden anchorable stays hidden until its container shows it).
    /// </summary>
    public class DockingManager : Control
    {
        public static readonly DependencyProperty LayoutProperty = DependencyProperty.Register("Layout", typeof(LayoutRoot), typeof(DockingManager),
            new FrameworkPropertyMetadata(null, (d, e) => ((DockingManager)d).OnLayoutChanged((LayoutRoot)e.OldValue, (LayoutRoot)e.NewValue)));
        public static readonly DependencyProperty AnchorablesSourceProperty = DependencyProperty.Register("AnchorablesSource", typeof(IEnumerable), typeof(DockingManager),
            new FrameworkPropertyMetadata(null, (d, e) => ((DockingManager)d).OnSourceChanged(e.OldValue as IEnumerable, e.NewValue as IEnumerable)));
        public static readonly DependencyProperty DocumentsSourceProperty = DependencyProperty.Register("DocumentsSource", typeof(IEnumerable), typeof(DockingManager),
            new FrameworkPropertyMetadata(null, (d, e) => ((DockingManager)d).OnSourceChanged(e.OldValue as IEnumerable, e.NewValue as IEnumerable)));
        public static readonly DependencyProperty LayoutItemTemplateSelectorProperty = DependencyProperty.Register("LayoutItemTemplateSelector", typeof(DataTemplateSelector), typeof(DockingManager),
            new FrameworkPropertyMetadata(null, (d, e) => ((DockingManager)d).Rebuild()));
        public static readonly DependencyProperty LayoutItemContainerStyleSelectorProperty = DependencyProperty.Register("LayoutItemContainerStyleSelector", typeof(StyleSelector), typeof(DockingManager),
            new FrameworkPropertyMetadata(null, (d, e) => ((DockingManager)d).Rebuild()));

        readonly ContentPresenter presenter = new ContentPresenter();
        readonly Dictionary<LayoutContent, LayoutItem> items = new Dictionary<LayoutContent, LayoutItem>();
        readonly Dictionary<LayoutContent, Window> floatingWindows = new Dictionary<LayoutContent, Window>();
        bool rebuildPending;

        public DockingManager()
        {
            Template = new ControlTemplate(typeof(DockingManager)) { VisualTree = new FrameworkElementFactory(typeof(ContentPresenter), "PART_Host") };
            ApplyTemplate();
            Layout = new LayoutRoot();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_Host") is ContentPresenter host)
                host.Content = presenter;
        }

        public LayoutRoot Layout { get { return (LayoutRoot)GetValue(LayoutProperty); } set { SetValue(LayoutProperty, value); } }
        public IEnumerable AnchorablesSource { get { return (IEnumerable)GetValue(AnchorablesSourceProperty); } set { SetValue(AnchorablesSourceProperty, value); } }
        public IEnumerable DocumentsSource { get { return (IEnumerable)GetValue(DocumentsSourceProperty); } set { SetValue(DocumentsSourceProperty, value); } }
        public DataTemplateSelector LayoutItemTemplateSelector { get { return (DataTemplateSelector)GetValue(LayoutItemTemplateSelectorProperty); } set { SetValue(LayoutItemTemplateSelectorProperty, value); } }
        public StyleSelector LayoutItemContainerStyleSelector { get { return (StyleSelector)GetValue(LayoutItemContainerStyleSelectorProperty); } set { SetValue(LayoutItemContainerStyleSelectorProperty, value); } }

        void OnLayoutChanged(LayoutRoot oldLayout, LayoutRoot newLayout)
        {
            if (oldLayout != null)
                oldLayout.Updated -= LayoutUpdated;
            items.Clear();
            if (newLayout != null)
            {
                newLayout.Updated += LayoutUpdated;
                AttachSource(AnchorablesSource, true);
                AttachSource(DocumentsSource, false);
            }
            Rebuild();
        }

        void OnSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged o)
                o.CollectionChanged -= SourceCollectionChanged;
            if (newSource is INotifyCollectionChanged n)
                n.CollectionChanged += SourceCollectionChanged;
            AttachSource(AnchorablesSource, true);
            AttachSource(DocumentsSource, false);
        }

        void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Layout == null)
                return;
            List<object> sourceItems = new List<object>();
            if (AnchorablesSource != null) sourceItems.AddRange(AnchorablesSource.Cast<object>());
            if (DocumentsSource != null) sourceItems.AddRange(DocumentsSource.Cast<object>());
            foreach (LayoutContent c in Layout.Descendents().OfType<LayoutContent>().ToList())
                if (c.Content != null && !sourceItems.Contains(c.Content))
                {
                    if (c.Parent != null)
                        c.Parent.RemoveChild(c);
                }
            AttachSource(AnchorablesSource, true);
            AttachSource(DocumentsSource, false);
        }

        void AttachSource(IEnumerable source, bool anchorables)
        {
            if (source == null || Layout == null)
                return;
            List<object> present = Layout.Descendents().OfType<LayoutContent>().Select(c => c.Content).ToList();
            foreach (object item in source)
            {
                if (present.Contains(item))
                    continue;
                if (anchorables)
                {
                    LayoutAnchorablePane pane = Layout.Descendents().OfType<LayoutAnchorablePane>().FirstOrDefault();
                    if (pane == null)
                    {
                        pane = new LayoutAnchorablePane();
                        Layout.RootPanel.Children.Add(pane);
                    }
                    pane.Children.Add(new LayoutAnchorable { Content = item });
                }
                else
                {
                    LayoutDocumentPane pane = Layout.Descendents().OfType<LayoutDocumentPane>().FirstOrDefault();
                    if (pane == null)
                    {
                        pane = new LayoutDocumentPane();
                        Layout.RootPanel.Children.Add(pane);
                    }
                    pane.Children.Add(new LayoutDocument { Content = item });
                }
            }
        }

        /// <summary>
        /// Any change in the tree queues one full rebuild on the dispatcher. The tab controls and
        /// grids are then created anew, and only the LayoutItem containers kept in items are
        /// reused. AvalonDock updates its controls in place instead.
        /// </summary>
        void LayoutUpdated(object sender, EventArgs e)
        {
            if (rebuildPending)
                return;
            rebuildPending = true;
            Dispatcher.BeginInvoke((Action)Rebuild);
        }

        LayoutItem GetItem(LayoutContent model)
        {
            LayoutItem item;
            if (!items.TryGetValue(model, out item) || item.Model != model.Content)
            {
                item = new LayoutItem(model);
                Style style = LayoutItemContainerStyleSelector?.SelectStyle(model.Content, item);
                if (style != null)
                    item.Style = style;
                item.ContentTemplateSelector = LayoutItemTemplateSelector;
                items[model] = item;
            }
            item.SyncFromModel();
            return item;
        }

        void Rebuild()
        {
            rebuildPending = false;
            if (Layout == null)
            {
                presenter.Content = null;
                return;
            }
            // Create the containers first: their styles may show or hide contents.
            foreach (LayoutContent c in Layout.Descendents().OfType<LayoutContent>().ToList())
                if (c.Content != null)
                    GetItem(c);
            foreach (LayoutItem i in items.Values)
                if (i.Parent is ContentControl holder)
                    holder.Content = null;
                else if (i.Parent is Window w)
                    w.Content = null;
            presenter.Content = Build(Layout.RootPanel);
            UpdateFloatingWindows();
        }

        /// <summary>
        /// Panels become plain grids with no splitters, so panes cannot be resized or re-docked by
        /// dragging as in AvalonDock. The grid sizes come only from DockWidth and DockHeight.
        /// </summary>
        UIElement Build(ILayoutElement element)
        {
            if (element is LayoutAnchorablePane || element is LayoutDocumentPane)
            {
                List<LayoutContent> shown = ((ILayoutContainer)element).Children.OfType<LayoutContent>()
                    .Where(c => c.Content != null && !c.IsFloating).ToList();
                if (shown.Count == 0)
                    return null;
                TabControl tabs = new TabControl { TabStripPlacement = element is LayoutAnchorablePane ? Dock.Bottom : Dock.Top };
                foreach (LayoutContent c in shown)
                {
                    LayoutItem item = GetItem(c);
                    TabItem tab = new TabItem { Header = item.Title ?? c.Title, Content = item, Tag = c };
                    tab.SetBinding(TabItem.HeaderProperty, new System.Windows.Data.Binding("Title") { Source = item });
                    tabs.Items.Add(tab);
                    if (c.IsSelected)
                        tabs.SelectedItem = tab;
                }
                if (tabs.SelectedItem == null)
                    tabs.SelectedIndex = 0;
                tabs.SelectionChanged += (s, e) =>
                {
                    if (e.OriginalSource == tabs && tabs.SelectedItem is TabItem t && t.Tag is LayoutContent lc && !lc.IsSelected)
                        lc.IsSelected = true;
                };
                return tabs;
            }

            ILayoutContainer container = element as ILayoutContainer;
            if (container == null)
                return null;
            Orientation orientation = ((ILayoutGroup)element).Orientation;
            Grid grid = new Grid();
            int index = 0;
            foreach (ILayoutElement child in container.Children)
            {
                UIElement ui = Build(child);
                if (ui == null)
                    continue;
                ILayoutGroup sized = child as ILayoutGroup;
                if (orientation == Orientation.Horizontal)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = sized == null ? new GridLength(1, GridUnitType.Star) : sized.DockWidth });
                    Grid.SetColumn(ui, index);
                }
                else
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = sized == null ? new GridLength(1, GridUnitType.Star) : sized.DockHeight });
                    Grid.SetRow(ui, index);
                }
                grid.Children.Add(ui);
                index++;
            }
            return index == 0 ? null : grid;
        }

        void UpdateFloatingWindows()
        {
            List<LayoutContent> floating = Layout.Descendents().OfType<LayoutContent>().Where(c => c.IsFloating && c.Content != null).ToList();
            foreach (LayoutContent gone in floatingWindows.Keys.Except(floating).ToList())
            {
                floatingWindows[gone].Close();
                floatingWindows.Remove(gone);
            }
            foreach (LayoutContent c in floating)
            {
                Window w;
                if (!floatingWindows.TryGetValue(c, out w))
                {
                    w = new Window
                    {
                        Owner = Window.GetWindow(this),
                        Left = c.FloatingLeft,
                        Top = c.FloatingTop,
                        Width = c.FloatingWidth > 0 ? c.FloatingWidth : 400,
                        Height = c.FloatingHeight > 0 ? c.FloatingHeight : 300,
                        ShowInTaskbar = false
                    };
                    LayoutContent model = c;
                    w.Closing += (s, e) => { if (floatingWindows.ContainsKey(model)) { floatingWindows.Remove(model); model.Dock(); } };
                    floatingWindows[c] = w;
                }
                LayoutItem item = GetItem(c);
                w.Title = item.Title ?? c.Title;
                w.Content = item;
                if (!w.IsVisible)
                    w.Show();
            }
        }
    }
}
