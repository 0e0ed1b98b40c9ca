/*
 * Carries a rendered bitmap with its frame size; PayloadConverter serializes it as is, without
 * compression.
 */
using System.Drawing;
using System;

namespace Quavinia.StudyServer.Transfer
{
  [Serializable]
  public class ServerFrame2
  {
    public Bitmap   ServerBitmap;
    public int      FrameWidth;
    public int      FrameHeight;
    public int      NumCSFrames;
  }
}
