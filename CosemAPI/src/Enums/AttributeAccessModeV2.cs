using System;

namespace CosemAPI.Enums
{
	/// <summary>
	/// Tryb dostępu do atrybutu (Attribute access mode)
	/// </summary>
	public enum AttributeAccessModeV2 : byte
	{
		/// <summary>
		/// Dostęp do odczytu.
		/// </summary>
		READ_ACCESS = 0,
		/// <summary>
		/// Dostęp do zapisu.
		/// </summary>
		WRITE_ACCESS = 1,
		/// <summary>
		/// Authenticated request bit, request zawierające authentication tag.
		/// </summary>
		AUTHENTICATED_REQUEST = 2,
		/// <summary>
		/// Encrypted request bit i request zawierające encryption key.
		/// </summary>
		ENCRYPTED_REQUEST = 3,
		/// <summary>
		/// Digitally signed request bit i request zawierające digital signature.
		/// </summary>
		DIGITALLY_SIGNED_REQUEST = 4,
		/// <summary>
		/// Authenticated response bit and response zawierające authentication tag.
		/// </summary>
		AUTHENTICATED_RESPONSE = 5,
		/// <summary>
		/// Encrypted response bit and response zawierające encryption key.
		/// </summary>
		ENCRYPTED_RESPONSE = 6,
		/// <summary>
		/// Digitally signed response bit a response zawierające digital signature.
		/// </summary>
		DIGITALLY_SIGNED_RESPONSE = 7,
	}
}
