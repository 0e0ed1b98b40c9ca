/*
 * A named value, e.g. one study parameter or one entry of a list control.
 */
namespace Quavinia.Common.CustomData
{
    public class NameValue
    {
        public NameValue()
        {
        }

        public NameValue(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public object Value { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
