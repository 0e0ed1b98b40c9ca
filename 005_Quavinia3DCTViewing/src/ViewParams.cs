#region ''Using'' directives
using Quavinia.Common.Globalization;
using System.Windows.Forms;

#endregion

namespace Quavinia._3DCT.Viewing
{
    /// <summary>  
    /// Contains the visualization params
    /// </summary>  
    public class ViewParams
    {
        // constructor
        /// <summary>
        /// Constructor for class ViewParams
        /// </summary>
        public ViewParams()
        {
        }

        //Data parser for current UI culture
        /// <summary>
        /// For Current Culture's Data Parser
        /// </summary>
        public static DataParser CurrentDataParser = new DataParser();

        //Data parser for US culture
        /// <summary>
        /// For US Culture's Data Parser
        /// </summary>
        public static DataParser USDataParser = new DataParser();

        /// <summary>
        /// Small view resolution
        /// </summary>
        public static bool IsSmallViewResolution = false;
    }
}
