using System.Windows.Input;

namespace InstructorApplication
{
    /// <summary>
    /// A user layout saved for the current layout categories, as the layout menu lists it; choosing it loads it.
    /// </summary>
    class LayoutItem
    {
        readonly LayoutManager layoutManager;

        public LayoutItem( LayoutManager layoutManager, string name )
        {
            this.layoutManager = layoutManager;
            Name = name;
        }

        public string Name { get; private set; }

        public ICommand Command
        {
            get { return new RelayCommand( o => layoutManager.LoadUserLayout( Name ) ); }
        }
    }
}
