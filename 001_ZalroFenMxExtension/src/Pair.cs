/*
 * Keeps two values of any types in private fields set by the constructor.
 */
namespace ZalroFen.MxExtension
{
	internal class Pair<A, B>
	{
		private A First;
		private B Second;

		public Pair (A a, B b)
		{
			First = a;
			Second = b;
		}
	}
}
