namespace Circuit.Droid
{
	/// <summary>
	/// A circuit file on the device: FileRepository writes it on each edit.
	/// </summary>
	public class AndroidFileRepository : FileRepository
	{
		public AndroidFileRepository (string path, string dump)
			: base (path, dump)
		{
		}
	}
}
