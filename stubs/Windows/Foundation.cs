// Stand-in for the Windows Runtime API on machines without it: Windows.Foundation.
namespace Windows.Foundation
{
    public struct Rect
    {
        /// <summary>
        /// Creates the rectangle from its corner and size.
        /// </summary>
        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; }

        public double Y { get; }

        public double Width { get; }

        public double Height { get; }

        public double Left => X;

        public double Top => Y;

        public double Bottom => Y + Height;
    }
}
