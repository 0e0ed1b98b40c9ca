/*
 * Callback type that hands a FrameDescriptor to its handler and returns nothing.
 */
namespace Quavinia.Common.Logic.Entity.Drawing
{
    public delegate void FrameDescriptorDelegate( FrameDescriptor fDesc );
}
