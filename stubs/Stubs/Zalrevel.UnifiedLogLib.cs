// Stand-in for Zalrevel.UnifiedLogLib, the maker's session-log XML binding.
// Working replacement (logic): the log element with its kind and level, as far as 003 reads it; other parts add
// their members to these partial classes.
namespace Zalrevel.UnifiedLogLib
{
    /// <summary>One element of a session log: which kind it is and, when set, its detail level.</summary>
    public partial class LogElementType
    {
        int level;

        public LogItemType LogItem { get; set; } = new LogItemType();

        /// <summary>True once Level was set.</summary>
        public bool IsValidLevel { get; set; }

        public int Level
        {
            get => level;
            set { level = value; IsValidLevel = true; }
        }
    }

    /// <summary>The choice of element a log item holds.</summary>
    public partial class LogItemType
    {
        /// <summary>Element name of the chosen item, e.g. "Comment" or "ParameterValues".</summary>
        public string ChoiceSelectedElement { get; set; }
    }
}
