namespace CosemAPI.Enums
{
	/// <summary>
	/// Status kredytu
	/// </summary>
	public enum CreditStatus : byte
	{
		/// <summary>
		/// Disabled state. Udostępnienie kredytu przez wartość tokena nie było realizowane z powodu nie poprawnego tokena.
		/// </summary>
		ENABLED = 0,
		/// <summary>
		/// Kredyt zakodowany z wykorzystaniem tokena został wybrany do aktywacji. Otrzymanie tokena było wykonane podczas Available state.
		/// </summary>
		SELECTABLE = 1,
		/// <summary>
		/// Service wymusza pobranie kredytu przez wartość tokena Selected state.
		/// </summary>
		SELECTED_INVOKED = 2,
		/// <summary>
		/// Kredyt wykorzystany po udostępnieniu.
		/// </summary>
		IN_USE = 3,
		/// <summary>
		/// Kredyt pobrany w całości.
		/// </summary>
		EXHAUSTED = 4,
	}
}
