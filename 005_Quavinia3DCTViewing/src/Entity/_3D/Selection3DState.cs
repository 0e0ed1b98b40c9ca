/*
 * A 3-D view picked for the selection: its id, the engine state and request it was taken with,
 * and the screenshot (raw bytes and picture).
 */
using Quavinia.Common.Declarations;
using Quavinia.Common.Logic.Entity.Drawing;

namespace Quavinia._3DCT.Viewing.Entity._3D
{
    public class Selection3DState
    {
        public string ID;
        public int Width;
        public int Height;
        public int RequestID;
        public byte[] Data;
        public State3D State;
        public Picture Picture;
    }
}
