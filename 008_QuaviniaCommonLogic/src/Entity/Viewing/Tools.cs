/*
 * Facts about the tools: which of them draw shapes, and the language key of a tool's full name.
 */
namespace Quavinia.Common.Logic.Entity.Viewing
{
    public static class Tools
    {
        /// <summary>
        /// True for the tools that draw a shape on the picture.
        /// </summary>
        public static bool IsRegion(Tool tool)
        {
            switch (tool)
            {
                case Tool.Rectangle:
                case Tool.Distance:
                case Tool.Elipse:
                case Tool.Panoramic:
                case Tool.Oblique:
                case Tool.TMJ:
                case Tool.Text:
                case Tool.Label:
                case Tool.Nerve:
                case Tool.Angle:
                case Tool.HUProfile:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Language key of the tool's full name, e.g. "ToolDistance".
        /// </summary>
        public static string GetFullName(Tool tool)
        {
            return "Tool" + tool.ToString();
        }
    }
}
