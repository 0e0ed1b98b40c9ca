using System.Drawing.Drawing2D;
using Quavinia._3DCT.Viewing.Static;

namespace Quavinia._3DCT.Viewing.Entity.Drawing
{
	/// <summary>
	/// This class has no members.
	/// </summary>
	class ViewCursor
	{
	}
}
