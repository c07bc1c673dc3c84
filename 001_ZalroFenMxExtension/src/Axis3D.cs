/*
 * Holds three Vector3 axes, each created fresh by the default constructor.
 */
namespace ZalroFen.MxExtension
{
	public class Axis3D
	{
		public Vector3 x;
		public Vector3 y;
		public Vector3 z;

		public Axis3D()
		{
			x = new Vector3();
			y = new Vector3();
			z = new Vector3();
		}
	}
}
