namespace CosemAPI.Enums
{
	/// <summary>
	/// Tryby selektywnego dostępu
	/// </summary>
	public enum SelectiveAccessMode : byte
	{
		/// <summary>
		/// Brak dostępu (ze względu na ograniczenia access specific access policy).
		/// </summary>
		NO_ACCESS = 0,
		/// <summary>
		/// Selektywny dostęp przez wartość ze względu na zakres klasy selekcji bufora
		/// </summary>
		ACCESS_BY_RANGE = 1,
		/// <summary>
		/// Selektywny dostęp przez określoną liczbę klasy kolejności obiektów w buforze
		/// </summary>
		ACCESS_BY_ENTRY = 2,
		/// <summary>
		/// Selektywny dostęp przez wartość ze względu na zakres klasy selekcji bufora i klasy kolejności obiektów w buforze
		/// </summary>
		ACCESS_BY_RANGE_AND_ENTRY = 3
	}
}
