using System;

namespace CosemAPI.Enums
{
	/// <summary>
	/// Tryb dostępu do atrybutu (Attribute access mode)
	/// </summary>
	public enum AttributeAccessMode : byte
	{
		/// <summary>
		/// Brak dostępu (ze względu na ograniczenia narzucone na dostęp do obiektu, access attribute specific access policy, etc.).
		/// </summary>
		NO_ACCESS = 0,
		/// <summary>
		/// Dostęp tylko do odczytu.
		/// </summary>
		READ_ONLY = 1,
		/// <summary>
		/// Dostęp tylko do zapisu.
		/// </summary>
		WRITE_ONLY = 2,
		/// <summary>
		/// Dostęp do odczytu i zapisu.
		/// </summary>
		READ_AND_WRITE = 3,
		/// <summary>
		/// Dostęp do odczytu tylko wtedy, gdy stacja work state jest authenticated (jeżeli kanał komunikacyjny zapewnia taką możliwość).
		/// </summary>
		AUTHENTICATED_READ_ONLY = 4,
		/// <summary>
		/// Dostęp do zapisu tylko wtedy, gdy stacja work state jest authenticated (jeżeli kanał komunikacyjny zapewnia taką możliwość).
		/// </summary>
		AUTHENTICATED_WRITE_ONLY = 5,
		/// <summary>
		/// Dostęp do odczytu i zapisu tylko wtedy, gdy stacja work state jest authenticated (jeżeli kanał komunikacyjny zapewnia taką możliwość).
		/// </summary>
		AUTHENTICATED_READ_AND_WRITE = 6
	}
}
