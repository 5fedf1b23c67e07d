/*
 * Pairs a display title with a lookup key. ToString returns the title, so combo boxes show it.
 */
namespace FensaRel
{
    public class NamedString
    {
        public string Key { get; set; }
        public string Value { get; set; }

        public NamedString(string title, string key)
        {
            Key = key;
            Value = title;
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
