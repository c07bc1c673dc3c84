namespace ZalroFen.MxExtension
{
	/// <summary>
	/// A block of grid cells: columns XMin..XMax and rows YMin..YMax, all bounds inclusive.
	/// </summary>
	public class Window
	{
		public int XMin;
		public int YMin;
		public int XMax;
		public int YMax;

		public Window (int xmin, int ymin, int xmax, int ymax)
		{
			XMin = xmin;
			YMin = ymin;
			XMax = xmax;
			YMax = ymax;
		}
	}
}
