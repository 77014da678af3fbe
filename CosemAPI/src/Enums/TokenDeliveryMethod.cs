namespace CosemAPI.Enums
{
	/// <summary>
	/// Sposób dostarczenia tokena (token_delivery_method obiektu Token gateway, IC 115).
	/// </summary>
	public enum TokenDeliveryMethod : byte
	{
		/// <summary>
		/// Zdalnie, przez kanał komunikacyjny.
		/// </summary>
		REMOTE = 0,
		/// <summary>
		/// Lokalnie, przez port komunikacyjny.
		/// </summary>
		LOCAL = 1,
		/// <summary>
		/// Ręcznie, przez klawiaturę licznika.
		/// </summary>
		MANUAL = 2
	}
}
