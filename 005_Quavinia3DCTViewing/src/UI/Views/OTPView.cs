/*
 * The picture view of a panoramic (orthopantomogram-like) reconstruction: a PictureView showing
 * the one panoramic or TMJ picture of a curve, which the panoramic and TMJ views fill.
 */
namespace Quavinia._3DCT.Viewing.UI.Views
{
    public class OTPView : PictureView
    {
        public OTPView() : base()
        {
            Name = "OTPView";
        }
    }
}
