namespace CosemAPI.Enums
{
	/// <summary>
	/// Tryb dostępu do metody
	/// </summary>
	public enum MethodAccessMode : byte
	{
		/// <summary>
		/// Brak dostępu.
		/// </summary>
		NO_ACCESS = 0,
		/// <summary>
		/// Dostęp do metody.
		/// </summary>
		ACCESS = 1,
		/// <summary>
		/// Dostęp do metody, gdy stacja work state jest authenticated.
		/// </summary>
		AUTHENTICATED_ACCESS = 2
	}
}
