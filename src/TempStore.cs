/*
 * One-shot handoff: Store files an object under a fresh Uuid key and returns the key, and Fetch
 * hands it back once and removes it, giving default(T) for unknown keys.
 */
using System.Collections.Generic;

namespace Circuit
{
	public class TempStore<T>
	{
		readonly Dictionary<string, T> _objs = new Dictionary<string, T> ();

		public TempStore ()
		{
		}

		public string Store (T o)
		{
			var key = Uuid.NewUuid ();
			_objs[key] = o;
			return key;
		}

		public T Fetch (string key)
		{
			T o;
			if (_objs.TryGetValue (key, out o)) {
				_objs.Remove (key);
			}
			return o;
		}
	}
}
