namespace CosemAPI.Enums
{
	/// <summary>
	/// Typy kredytu
	/// </summary>
	public enum CreditType : byte
	{
		/// <summary>
		/// Tylko wartość tokena jest uaktywniona do tej zawiera jedynie jeden obwód wskazujący
		/// w sposób niejawny dzięki bitowi używanemu do kodowania wartości tokena.
		/// Pojemność pobrania kredytu tego typu, w momencie akceptacji.
		/// Status kredytu w tym momencie jest ustawiony na wartość „Enabled”.
		/// </summary>
		TOKEN_CREDIT = 0,
		/// <summary>
		/// Kredyt rezerwowy, zamiast stałej wartości zawiera następny obwód wskazujący.
		/// Status kredytu jest w przypadku tego typu kredytu ustawiony na wartość „Available”.
		/// </summary>
		RESERVED_CREDIT = 1,
		/// <summary>
		/// Kredyt pozwalający na skorzystanie z mocy zasilania w przypadku wykorzystania wszystkich kredytów i wartości tokena.
		/// Dysponuje ona stałą pojemnością, która jest ładowana przez wartość (token).
		/// Źródło zasilania wymusza pobranie na podstawie wypisu z konfiguracji.
		/// Pojemność tego typu kredytu nie może być odświeżana, jeżeli nie pobrano całej jej wartości.
		/// Status kredytu jest w takim przypadku ustawiony na CreditStatus.
		/// </summary>
		EMERGENCY_CREDIT = 2,
		/// <summary>
		/// Kredyt oparty na czasie rzeczywistym. Używany do kredytowania Time.
		/// </summary>
		TIME_BASED_CREDIT = 3,
		/// <summary>
		/// Kredyt oparty na czasie materiałów. Używany do kredytowania informacji w Energii.
		/// Czyści aktywną wartość w Energii, kiedy jest pobierany.
		/// </summary>
		CONSUMPTION_BASED_CREDIT = 4
	}
}
