namespace LandeTro
{
	/// <summary>
	/// Interface to perform vibrations on iOS/Android devices.
	/// </summary>
	public class VibrationManager
	{
		/// <summary>
		/// Performs a device vibration lasting <paramref name="milliseconds"/>.
		/// </summary>
		/// <param name="milliseconds">Number of milliseconds to vibrate for.</param>
		/// Has no effect if the device does not support vibrations.
		public static void Vibrate(int milliseconds)
		{
		}
	}
}
