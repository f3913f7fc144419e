/*
 * Builds a jagged m-by-n array whose rows hold default values of T.
 */
namespace Circuit
{
	public static class ArrayEx
	{
		public static T[][] New<T>(int m, int n)
		{
			var x = new T[m][];
			for (var i = 0; i < m; i++) {
				x [i] = new T[n];
			}
			return x;
		}
	}
}
