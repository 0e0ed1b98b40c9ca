/*
 * Reads typed values from one embedded resource set that the static constructor loads once and all
 * static getters share. Strings fall back to empty, images and icons are cast from stored objects,
 * cursors are built from bytes and XML is parsed from text. GetCachedImage puts a dictionary over
 * GetImage so repeated keys reuse the first loaded image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.IO;

namespace Quavinia.Common.Resources
{
    public class ResourceManager
    {
        private static System.Resources.ResourceManager _manager = null;
        /// <summary>
        /// Entries are never removed, so every later request for a key returns the same instance.
        /// </summary>
        private static Dictionary<string, Image> cachedImages = new Dictionary<string, Image>();

        static ResourceManager()
        {
            _manager = new System.Resources.ResourceManager("Quavinia.Common.Resources.Resource", Assembly.GetExecutingAssembly());
        }

        public static string GetString(string id)
        {
            if (_manager == null)
               return "";

            string result = _manager.GetString(id);
            // A missing key yields an empty string rather than null.
            if (result == null)
                result = "";
            return result;
        }

        public static Image GetImage(string id)
        {
            if (_manager == null)
                return null;

            Image result = (Image)_manager.GetObject(id);
            return result;
        }

        public static Icon GetIcon(string id)
        {
            if (_manager == null)
                return null;

            Icon result = (Icon)_manager.GetObject(id);
            return result;
        }

        public static Image GetCachedImage(string imageId)
        {
            // A null result from GetImage is stored too, so a missing key keeps returning null.
            if (cachedImages.Keys.Contains(imageId) == true)
                return cachedImages[imageId];

            Image image = GetImage(imageId);
            cachedImages.Add(imageId, image);
            return image;
        }

        public static System.Windows.Forms.Cursor GetCursor(string id)
        {
            if (_manager == null)
                return null;

            // The cursor is stored as raw bytes, which are wrapped in a stream for the Cursor
            // constructor.
            byte[] buffer = (byte[])_manager.GetObject(id);
            MemoryStream stream = new MemoryStream(buffer);
            System.Windows.Forms.Cursor cursor = new System.Windows.Forms.Cursor(stream);
            return cursor;
        }

        public static System.Xml.Linq.XDocument GetXml(string id)
        {
            string text = (string)_manager.GetObject(id);
            // LoadOptions.None drops insignificant whitespace while parsing.
            System.Xml.Linq.XDocument xml = System.Xml.Linq.XDocument.Parse(text, System.Xml.Linq.LoadOptions.None);
            return xml;
        }
    }
}
