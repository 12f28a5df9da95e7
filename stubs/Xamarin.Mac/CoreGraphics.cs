// Stands in for Xamarin.Mac's CoreGraphics and CoreAnimation namespaces (part of the AppKit host
// stand-in): plain values, nothing is drawn.
namespace CoreGraphics
{
	public struct CGPoint
	{
		public nfloat X, Y;
		public CGPoint (nfloat x, nfloat y) { X = x; Y = y; }
	}

	public struct CGSize
	{
		public nfloat Width, Height;
		public CGSize (nfloat width, nfloat height) { Width = width; Height = height; }
	}

	public struct CGRect
	{
		public nfloat X, Y, Width, Height;
		public CGRect (nfloat x, nfloat y, nfloat width, nfloat height) { X = x; Y = y; Width = width; Height = height; }
		public CGSize Size => new CGSize (Width, Height);
	}

	public class CGColor { }
}

namespace CoreAnimation
{
	public class CALayer
	{
		public CoreGraphics.CGColor BackgroundColor { get; set; }
	}
}
