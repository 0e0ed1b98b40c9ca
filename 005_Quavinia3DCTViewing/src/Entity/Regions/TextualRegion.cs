using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Resources;
using Quavinia._3DCT.Viewing.Entity.Regions;

namespace Quavinia._3DCT.Viewing.Entity.Regions
{
	public class TextualRegion : Region2D
	{
		/// <summary>
		/// The caption is not checked. It may be null, and an XML load that has no Caption
		/// attribute leaves the current value unchanged.
		/// </summary>
		private string _caption;

		public string Caption
		{
			get { return _caption; }
			set { _caption = value; }
		}
		
		#region Region2D Overridden methods

		protected override void CustomDrawPoints2D(Graphics gr,Rectangle clientRectangle,Point pan,double zoom)
		{
			// The end-point handles are drawn only while the region is selected.
			if (this.Selected)
				DrawEllipticPoints(gr,clientRectangle,pan,zoom);
		}

		#region Utilities for text printing - word wrap
		/// <summary>
		/// A utility for printing of formatted text
		/// </summary>
		/// <param name="gr">The graphics surface to be drawn onto</param>
		/// <param name="position">The text position in the caption string</param>
		/// <param name="captionArr">The caption string</param>
		/// <param name="width">The allowed width</param>
		/// <param name="drawFont">The font to be printed in</param>
		/// <param name="drawBrush">The brush to be used</param>
		/// <param name="pt">The current text position</param>
		protected void PrintTextFormatted(Graphics gr,ref int position,string[]captionArr,float width,
			Font drawFont,SolidBrush drawBrush,ref PointF pt)
		{
			string strQ = captionArr[position];
			SizeF sizeQ = gr.MeasureString(strQ,drawFont);
			string str = "";
			// A zero width means there is nowhere to draw. The word is skipped without drawing, so
			// the caller's loop still advances.
			if(width == 0)
			{
				position++;
			}
			else
				if(sizeQ.Width<width)
				{

					SizeF sizeW = sizeQ;
					str = strQ;
					bool found = true;
					// Words are added one at a time until the measured line would reach the width.
					// The last line that fits (strQ/sizeQ) is drawn, and position is left on the
					// first word that did not fit.
					while(sizeW.Width<width && found)
					{
						sizeQ = sizeW;
						position++;
						strQ = str;
						if(position<=captionArr.GetUpperBound(0))
						{
							str += " " + captionArr[position];
							sizeW = gr.MeasureString(str,drawFont);
						}
						else 
							found = false;
					}
					gr.DrawString(strQ,drawFont,drawBrush,pt.X,pt.Y);
					pt.Y = pt.Y + sizeQ.Height;
				}
				else
				{
					// A single word wider than the allowed width is split across several lines by
					// PrintWordFormatted, one chunk per call.
					int i = 0;
					while(i < strQ.Length)
					{
						PrintWordFormatted(gr,ref i,strQ,width,drawFont,drawBrush,ref pt);
					}
					position++;
				}
		}

		/// <summary>
		/// Utility for word-wrapping of long words
		/// </summary>
		/// <param name="gr">The graphics surface to be drawn onto</param>
		/// <param name="position">The text position in the caption string</param>
		/// <param name="captionString">The caption string</param>
		/// <param name="width">The allowed width</param>
		/// <param name="drawFont">The font to be printed in</param>
		/// <param name="drawBrush">The brush to be used</param>
		/// <param name="pt">The current text position</param>
		protected void PrintWordFormatted(Graphics gr,ref int position,string captionString,float width,
			Font drawFont,SolidBrush drawBrush,ref PointF pt)
		{
			char[] charArray = new char[1];
			captionString.CopyTo(position,charArray,0,1);
			string strQ = charArray[0].ToString();
			SizeF sizeQ = gr.MeasureString(strQ,drawFont);
			string str = charArray[0].ToString();
			SizeF sizeW = sizeQ;
				
			bool found = true;
			// If even one character is wider than the width, it is drawn alone and position still
			// moves forward, so the caller's loop always ends.
			if(sizeW.Width<width)
			{
				// Characters are added until the measured chunk would reach the width. Only the
				// last chunk that fit is drawn, and the next call starts at the character that
				// overflowed.
				while(sizeW.Width<width && found)
				{
					sizeQ = sizeW;
					position++;
					strQ = str;
					if(position < captionString.Length)
					{
						charArray = new char[1];
						captionString.CopyTo(position,charArray,0,1);
						str += charArray[0].ToString();
						sizeW = gr.MeasureString(str,drawFont);
					}
					else 
						found = false;
				}
			}
			else
			{
				position++;
			}
			gr.DrawString(strQ,drawFont,drawBrush,pt.X,pt.Y);
			pt.Y = pt.Y + sizeQ.Height;
		}
		#endregion

		protected override void SetCustomMenuItems(System.Collections.Generic.List<RegionMenuItem> items, System.Drawing.Point Pt, double zoom)
		{
            RegionMenuItem rmiitm = new RegionMenuItem();
            rmiitm.ItemName = RegionManagingItem.EditCaption;
            rmiitm.ItemCaption = LanguageManager.GetString("EditCaption");
            // The Edit Caption item is always listed, but it is enabled only when the menu point
            // lies over the line or the caption.
            rmiitm.Enabled = IsOver(Pt);
            items.Add(rmiitm);
        }

		protected override void CustomLoad2DFromXML(XmlNode node)
		{
			XmlAttribute xAttr = node.Attributes["Caption"];
			if(xAttr!=null) 
				_caption = xAttr.Value;
		}

		protected override void CustomSave2DToXml(XmlDocument doc, XmlNode node)
		{
			// The caption is written as a Caption attribute, which is the name CustomLoad2DFromXML
			// reads back.
			XmlAttribute xAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute,"Caption",null);
			xAttr.Value =_caption;
			node.Attributes.Append(xAttr);
		}

		#endregion
	}
}
