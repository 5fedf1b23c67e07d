// Stand-in for CommonActionModel (the maker's model of learner actions: probable events, action items and
// their resource translator). Working replacement of the members CommonActionEditor calls; the translator is
// a plain stand-in that returns the resource key.
namespace CommonActionModel
{
    /// <summary>An entry of an action list: Key identifies it, the display text is what a list shows.</summary>
    public class CommonActionItem
    {
        private readonly string display;
        private readonly bool group;

        public string Key { get; }

        public CommonActionItem(string name) : this(name, name, false)
        {
        }

        public CommonActionItem(string key, string displayName, bool isGroup)
        {
            Key = key;
            display = displayName;
            group = isGroup;
        }

        public override string ToString()
        {
            return display;
        }
    }

    /// <summary>A probable event (learner action): its tag, its place in the ABC, 123 and user category
    /// trees, and its definition (document parameter, enum tag, route, toggle and auto events).</summary>
    public class ProbEvent
    {
        private readonly string tag, docParam, enumTag, route, toggleEvent, autoEvent;
        private readonly string abcCategory, one23Category, userCategory;
        private int abcOrder, one23Order, userOrder;
        private readonly int flags;

        public ProbEvent(string tag, string abcCategory, int abcOrder, string one23Category, int one23Order,
            string userCategory, int userOrder, string docParam, string enumTag, string route, string toggleEvent,
            string autoEvent, int flags)
        {
            this.tag = tag; this.abcCategory = abcCategory; this.abcOrder = abcOrder;
            this.one23Category = one23Category; this.one23Order = one23Order;
            this.userCategory = userCategory; this.userOrder = userOrder; this.docParam = docParam;
            this.enumTag = enumTag; this.route = route; this.toggleEvent = toggleEvent; this.autoEvent = autoEvent;
            this.flags = flags;
        }

        /// <summary>A tag is valid when it holds some text.</summary>
        public bool HasValidTag { get { return !string.IsNullOrWhiteSpace(tag); } }

        public string getTag() { return tag; }
        public string getDocParam() { return docParam; }
        public string getRoute() { return route; }
        public string getToggleEvent() { return toggleEvent; }
        public string getAutoEvent() { return autoEvent; }
        public string getABCCategory() { return abcCategory; }
        public int getABCOrder() { return abcOrder; }
        public void setABCOrder(int order) { abcOrder = order; }
        public string getOne23Category() { return one23Category; }
        public int getOne23Order() { return one23Order; }
        public void setOne23Order(int order) { one23Order = order; }
        public string getUserCategory() { return userCategory; }
        public int getUserOrder() { return userOrder; }
        public void setUserOrder(int order) { userOrder = order; }
    }

    /// <summary>The model's resource strings: no resources here, so each lookup gives its key.</summary>
    public static class Translator
    {
        public static string resTranslate(string key) { return key; }
        public static string resNoTranslate(string key) { return key; }
    }
}
