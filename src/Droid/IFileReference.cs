/*
 * Minimal abstraction of a file reference that exposes only its name.
 */
namespace Circuit.Droid
{
	public interface IFileReference
	{
		string Name { get; }
	}
}
