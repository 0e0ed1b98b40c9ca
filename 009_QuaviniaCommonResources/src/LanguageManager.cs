/*
 * Maps a language code to a resource set built into this assembly and reads translated strings and
 * images from it. The static constructor builds a manager for the default set, and every change of
 * Language rebuilds it, so later lookups use the new language. GetString falls back to the key and
 * fills $VarN$ placeholders, while GetImage has no fallback.
 */
using System;
using System.Resources;
using System.Reflection;
using System.Drawing;

namespace Quavinia.Common.Resources
{
    
    /// <summary>
    /// 语言管理器。
    /// </summary>
    public static class LanguageManager
    {
        private static System.Resources.ResourceManager _manager;       
        private static string _language;

        /// <summary>
        /// 初始化LanguageManager类。
        /// </summary>
        static LanguageManager()
        {
            _manager = null;
            _language = "";

            // Runs once before first use, so lookups work even if Language is never set.
            CreateManager();
        }

        /// <summary>
        /// 获取或设置当前语言。
        /// </summary>
        public static string Language
        {
            get { return _language; }
            set 
            {
                _language = value;
                CreateManager();
            }
        }

        /// <summary>
        /// 创建资源管理器。
        /// </summary>
        private static void CreateManager()
        {
            string lan = _language.ToLower();
            string resource = "Quavinia.Common.Resources.LanguageResource";
            // The check ignores case, so "EN", "en" or an empty string all select the base set
            // with no suffix.
            if (lan == "en" || lan == "")
            {
            }
            else
            {
                // The suffix keeps the caller's casing, so "zh-CN" gives
                // "Quavinia.Common.Resources.LanguageResource-zh-CN".
                resource = resource + "-" + _language;
            }

            _manager = new System.Resources.ResourceManager(resource, Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// 取字符串。
        /// </summary>
        /// <param name="id">标识。</param>
        /// <param name="paramArray">替换变量。变量在语言文本中为$VarN$，N为[1,]。例如，$Var1$。</param>
        public static string GetString(string id, params object[] paramArray)
        {
            string ret;
            try
            {
                ret = _manager.GetString(id);
                if (ret == null)
                {
                    ret = id;
                }
            }
            catch
            {
                // A missing resource set or a lookup error also returns the key, so callers get
                // the key as text instead of an exception.
                ret = id;
            }

            if (paramArray != null)
            {
                for (int i = 0; i < paramArray.Length; i++)
                {
                    // Numbering starts at 1, so with arguments (5, "a") the text "$Var1$ of
                    // $Var2$" becomes "5 of a", and a null argument is replaced by an empty
                    // string.
                    string tempFlag = "$Var" + Convert.ToString(i + 1) + "$";
                    ret = ret.Replace(tempFlag, Convert.ToString(paramArray[i]));
                }
            }

            return ret;
        }

        /// <summary>
        /// 取图像。
        /// </summary>
        /// <param name="id">标识。</param>
        public static Image GetImage(string id)
        {
            // An unknown id gives null, and errors from a missing resource set are not caught
            // here.
            Image image = (Image)_manager.GetObject(id);
            return image;
        }
    }
}
