/*
 * Carries the reason an association was refused, as an ACSE service-user diagnostic. It also has
 * helpers to turn that reason into a message and to find this exception in a chain. The
 * constructor converts a raw integer into the enum, GetAssociationExceptionDescription maps the
 * enum to a resource string, and IsCosemProtocolAssociationException searches an exception and its
 * inner exceptions.
 */
using System;


namespace DlmsAPI.Exceptions
{
    public class CosemProtocolAssociationException : Exception
    {
        public ACSE_SERVICE_USER _associationErrorReason;

        public CosemProtocolAssociationException(string message, int result) : base(message)
        {
            // Enum.ToObject accepts integers with no named member, so a result of 5 is stored as
            // an unnamed value and later described as an unknown error.
            _associationErrorReason = (ACSE_SERVICE_USER)Enum.ToObject(typeof(ACSE_SERVICE_USER), result);
        }

        public static string GetAssociationExceptionDescription(ACSE_SERVICE_USER associationErrorReason)
        {
            switch (associationErrorReason)
            {
                case ACSE_SERVICE_USER.NO_DIAGNOSTICS_PROVIDED:
                    // No diagnostics maps to an empty string rather than a message, so callers may
                    // get nothing to show.
                    return "";

                case ACSE_SERVICE_USER.NO_REASON_GIVEN:
                    return Properties.Messages.msgUnknownErrorReason;

                case ACSE_SERVICE_USER.AUTHENTICATION_REQUIRED:
                    return Properties.Messages.msgAuthenticationRequired;

                case ACSE_SERVICE_USER.AUTHENTICATION_MECHANISM_NAME_NOT_RECOGNISED:
                    return Properties.Messages.msgAuthenticationMechanismNameNotRecognised;

                case ACSE_SERVICE_USER.AUTHENTICATION_MECHANISM_NAME_REQUIRED:
                    return Properties.Messages.msgAuthenticationMechanismNameRequired;

                case ACSE_SERVICE_USER.AUTHENTICATION_FAILURE:
                    return Properties.Messages.msgAuthenticationFailure;

                case ACSE_SERVICE_USER.APPLICATION_CONTEXT_NAME_NOT_SUPPORTED:
                    return Properties.Messages.msgApplicationContextNameNotSupported;

                // Any value not listed above, including unnamed ones, returns the generic
                // unknown-error text.
                default:
                    return Properties.Messages.msgUnknownError;
            }
        }

        public static bool IsCosemProtocolAssociationException(Exception ex)
        {
            if (ex == null) return false;
            if (ex is CosemProtocolAssociationException) return true;

            // Walks the InnerException chain from the outermost exception inward, stopping at the
            // first match or at the end of the chain.
            ex = ex.InnerException;
            while (ex != null)
            {
                if (ex is CosemProtocolAssociationException) return true;
                ex = ex.InnerException;
            }

            return false;
        }

        /// <summary>
        /// Numbers are explicit, so reordering members changes no values; 3 to 10 have no member
        /// and are described as unknown.
        /// </summary>
        public enum ACSE_SERVICE_USER
        {
            /// <summary>
            /// No diagnostics provided.
            /// </summary>
            NO_DIAGNOSTICS_PROVIDED = 0,
            /// <summary>
            /// No reason given.
            /// </summary>
            NO_REASON_GIVEN = 1,
            /// <summary>
            /// Service application context name not supported.
            /// </summary>
            APPLICATION_CONTEXT_NAME_NOT_SUPPORTED = 2,
            /// <summary>
            /// Service authentication mechanism name not recognised.
            /// </summary>
            AUTHENTICATION_MECHANISM_NAME_NOT_RECOGNISED = 11,
            /// <summary>
            /// Service authentication mechanism name required.
            /// </summary>
            AUTHENTICATION_MECHANISM_NAME_REQUIRED = 12,
            /// <summary>
            /// Service authentication failure.
            /// </summary>
            AUTHENTICATION_FAILURE = 13,
            /// <summary>
            /// Service authentication required.
            /// </summary>
            AUTHENTICATION_REQUIRED = 14
        }
    }
}
