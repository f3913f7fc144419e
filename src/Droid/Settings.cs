/*
 * Persists the last absolute path in the cross-platform settings store, reading the default
 * constant when no value has been saved yet.
 */
using Refractored.Xam.Settings;
using Refractored.Xam.Settings.Abstractions;

namespace Circuit.Droid
{
	public static class Settings
	{
		#region Setting Constants

		const string LastAbsolutePathKey = "LastAbsolutePath";
		const string LastAbsolutePathDefault = "";
		
		#endregion
		
		public static string LastAbsolutePath {
			get {
				return AppSettings.GetValueOrDefault<string>(LastAbsolutePathKey, LastAbsolutePathDefault);
			}
			set {
				AppSettings.AddOrUpdateValue<string> (LastAbsolutePathKey, value);
			}
		}
		
		/// <summary>
		/// Resolved on each access from CrossSettings.Current.
		/// </summary>
		static ISettings AppSettings {
			get {
				return CrossSettings.Current;
			}
		}
	}
}
