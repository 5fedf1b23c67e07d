using System.Collections.Generic;
using System.Linq;

namespace FensaRel.ManikinUtils
{
    /// <summary>
    /// Contains the evaluation results done in ManikinConverter.
    /// 
    /// Messages are hierarchical and are structured with contexts defined by the BeginContext/EndContext methods.
    /// Note that empty contexts are not rendered when forming the message, i.e. a context is only rendered if it contains one or more messages.
    /// 
    /// Clients can ask for the final message using the <see cref="GetMessages"/> call.
    /// </summary>
    public class ManikinConverterEvaluation
    {
        /// <summary>
        /// Root message container, e.g the whole scenario
        /// </summary>
        Message root;
        Message current;

        bool hasMessage;
        
        /// <summary>
        /// Query if the evaluation process found any errors
        /// </summary>
        public bool HasMessages { get { return hasMessage; } }

        /// <summary>
        /// Constructor
        /// </summary>
        public ManikinConverterEvaluation()
        {
            Reset();
        }

        /// <summary>
        /// Clear all messages and reset to initial state.
        /// </summary>
        public void Reset()
        {
            this.hasMessage = false;
            this.root = new Message(SapsCommonResources.Translator.gettextTranslate("Scenario"), true, null);
            this.current = this.root;
        }

        /// <summary>
        /// Begin a new context
        /// </summary>
        public void BeginContext(string context)
        {
            Message message = new Message(context, true, this.current);

            this.current.Children.Add(message);
            this.current = message;
        }

        /// <summary>
        /// Begin a new context, specializing on a type and displayname.
        /// </summary>
        public void BeginContext(string type, string displayName)
        {
            // Formats a context header, e.g. type "Phase" and name "Intro" give "Phase : Intro".
            BeginContext(string.Format("{0} : {1}", type, displayName));
        }

        /// <summary>
        /// Begin a new context, specializing on a type and displayname (as a <see cref="Zalrevel.ScenarioFileLib.TranslatableStringType"/>
        /// </summary>
        public void BeginContext(string type, Zalrevel.ScenarioFileLib.TranslatableStringType displayName)
        {
            // A null display name is shown as "<Unnamed>" rather than failing.
            BeginContext(type, displayName != null ? displayName.PrimitiveValue : "<Unnamed>");
        }

        /// <summary>
        /// End current context
        /// </summary>
        public void EndContext()
        {
            // Unbalanced EndContext calls stop at the root, so the root is never removed or left.
            if (this.current == this.root)
                return;

            // SONCAS-2353. Remove empty phases from failure report
            if (!current.HasChildren)
            {
                Message parentMessage = current.Parent;
                parentMessage.Children.Remove(current);
                this.current = parentMessage;
                return;
            }

            this.current = this.current.Parent;
        }

        /// <summary>
        /// Add a message (typically an error) to the current context
        /// </summary>
        public void AddMessage(string message)
        {
            // hasMessage stays true until Reset, even if its context is later removed; removal
            // only happens to empty contexts, so it never is.
            this.hasMessage = true;
            this.current.Children.Add(new Message(message, false, this.current));
        }

        /// <summary>
        /// Each nesting level adds six spaces of indentation; context lines end with a colon.
        /// </summary>
        void RecurseGetMessage(Message current, List<string> result, string indent)
        {
            if (current.IsContext)
            {
                result.Add(indent + string.Format("{0}:", current.Text));

                foreach (Message m in current.Children)
                {
                    RecurseGetMessage(m, result, "      " + indent);
                }
            }
            else
            {
                result.Add(indent + string.Format("{0}", current.Text));
            }
        }

        /// <summary>
        /// Get the resulting message evaluation after evaluation, i.e. all messages from all contexts (empty/empty contexts not included)
        /// </summary>
        public string GetMessages()
        {
            var result = new List<string>();
            RecurseGetMessage(this.root, result, "");
            // Lines are joined with "\n", not the platform newline.
            return string.Join("\n", result.ToArray());
        }

        /// <summary>
        /// A message entity containing the text to output and child messages. If the text is "context" enabled it is only output if it contains messages.
        /// </summary>
        class Message
        {
            public bool IsContext { get; private set; }
            public string Text { get; private set; }
            public List<Message> Children { get; private set; }
            public bool HasChildren { get { return this.Children.Count > 0; } }
            public Message Parent { get; private set; }

            public Message(string text, bool isContext, Message parent)
            {
                this.Parent = parent;
                this.IsContext = isContext;
                this.Text = text;
                this.Children = new List<Message>();
            }
        }
    }
}
