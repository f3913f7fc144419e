/*
 * Phone, Pad and Desktop idioms, which IApp reports through its UserInterfaceIdiom property.
 */
namespace Circuit
{
	public enum UserInterfaceIdiom
	{
		Phone, 
		Pad,
		Desktop
	}
}
