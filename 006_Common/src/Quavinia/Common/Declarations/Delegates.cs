/*
 * Common callback types shared by the viewer's controls, layers and entities.
 */
using System.Windows.Forms;

namespace Quavinia.Common.Declarations
{
    public delegate void BaseDelegate();
    public delegate void IntDelegate(int value);
    public delegate void Int2Delegate(int value1, int value2);
    public delegate void StringDelegate(string value);
    public delegate void ObjectDelegate(object value);
    /// <summary>
    /// A handler assigns through the reference and the invoker reads the value after the call; with
    /// several handlers, each sees the previous one's value.
    /// </summary>
    public delegate void RefBoolDelegate(ref bool value);
    /// <summary>
    /// Handlers may replace either string.
    /// </summary>
    public delegate void Ref2StringDelegate(ref string value1, ref string value2);
    /// <summary>
    /// The sender is the control raising the call.
    /// </summary>
    public delegate void ControlIntDelegate(Control sender, int value);
    public delegate void ControlInt2Delegate(Control sender, int value1, int value2);
}
