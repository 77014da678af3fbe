namespace CosemAPI.Enums
{
	/// <summary>
	/// Status ostatniej operacji na tokenie (token_status obiektu Token gateway, IC 115).
	/// </summary>
	public enum TokenStatusCode : byte
	{
		/// <summary>
		/// Format tokena poprawny.
		/// </summary>
		TOKEN_FORMAT_RESULT_OK = 0,
		/// <summary>
		/// Uwierzytelnienie tokena poprawne.
		/// </summary>
		AUTHENTICATION_RESULT_OK = 1,
		/// <summary>
		/// Walidacja tokena poprawna.
		/// </summary>
		VALIDATION_RESULT_OK = 2,
		/// <summary>
		/// Token wykonany poprawnie.
		/// </summary>
		TOKEN_EXECUTION_RESULT_OK = 3,
		/// <summary>
		/// Błędny format tokena.
		/// </summary>
		TOKEN_FORMAT_FAILURE = 4,
		/// <summary>
		/// Błąd uwierzytelnienia tokena.
		/// </summary>
		AUTHENTICATION_RESULT_FAILURE = 5,
		/// <summary>
		/// Błąd walidacji tokena.
		/// </summary>
		VALIDATION_RESULT_FAILURE = 6,
		/// <summary>
		/// Błąd wykonania tokena.
		/// </summary>
		TOKEN_EXECUTION_RESULT_FAILURE = 7,
		/// <summary>
		/// Token odebrany, ale jeszcze nie przetworzony.
		/// </summary>
		TOKEN_RECEIVED_AND_NOT_YET_PROCESSED = 8
	}
}
