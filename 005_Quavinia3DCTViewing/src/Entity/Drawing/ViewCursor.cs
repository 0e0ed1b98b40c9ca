/*
 * Declares ViewCursor, an empty internal class with no members.
 */
using System.Drawing.Drawing2D;

namespace Quavinia._3DCT.Viewing.Entity.Drawing
{
	class ViewCursor
	{
	}
}
