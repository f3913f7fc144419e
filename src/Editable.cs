/*
 * Declares an empty class holding only a parameterless constructor.
 */
namespace Circuit
{
	public class Editable
	{
		public Editable ()
		{
		}
	}
}
