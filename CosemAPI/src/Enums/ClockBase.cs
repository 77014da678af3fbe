namespace CosemAPI.Enums
{
	/// <summary>
	/// Clock base
	/// </summary>
	public enum ClockBase : byte
	{
		/// <summary>
		/// Nie zdefiniowane
		/// </summary>
		NOT_DEFINED = 0,
		/// <summary>
		/// Quartz
		/// </summary>
		CRYSTAL = 1,
		/// <summary>
		/// Częstotliwość sieci 50 Hz
		/// </summary>
		MAINS_FREQUENCY_50_Hz = 2,
		/// <summary>
		/// Częstotliwość sieci 60 Hz
		/// </summary>
		MAINS_FREQUENCY_60_Hz = 3,
		/// <summary>
		/// GPS
		/// </summary>
		GPS = 4,
		/// <summary>
		/// Sygnał radiowy
		/// </summary>
		RADIO_CONTROLLED = 5
	}
}
