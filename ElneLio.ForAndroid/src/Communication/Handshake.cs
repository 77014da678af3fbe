namespace ElneLio.ForAndroid.Communication
{
    #region Usings
    using Hoho.Android.UsbSerial.Driver;
    #endregion

    #region Handshake
    /// <summary>
    /// Określa protokół handshaking dla <see cref="UsbSerialCommunicationPort"/>
    /// </summary>
    public enum Handshake
    {
        /// <summary>
        /// Żadne kontrole przepływu nie są używane.
        /// </summary>
        None = 0,

        /// <summary>
        /// Używa protokołu XON / XOFF do kontroli przepływu. 
        /// </summary>
        XOnXOff = 1,

        /// <summary>
        /// Używa komunikatu RTS do kontroli przepływu.
        /// </summary>
        RequestToSend = 2,

        /// <summary>
        /// Używa protokołu RTS i XON/XOFF do kontroli przepływu. 
        /// </summary>
        RequestToSendXOnXOff = 3,
    }
    #endregion
}
