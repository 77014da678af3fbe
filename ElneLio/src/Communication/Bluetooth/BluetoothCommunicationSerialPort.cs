using System;
using System.IO.Ports;
using System.Threading;
using ElneLio.Communication.Exceptions;
using ElneLio.Communication.Logging;
using ElneLio.Communication.Serial;
using ElneLio.Properties;

namespace ElneLio.Communication.Bluetooth
{
    /// <summary>Represents a port that uses the Bluetooth protocol.</summary>
    public class BluetoothCommunicationSerialPort : SerialCommunicationPort
    {
        #region Constructors

        /// <summary>Deafult constractor for testing purpose.</summary>
        protected BluetoothCommunicationSerialPort()
        {
        }

        /// <summary>Creates <see cref="ICommunicationPort">Communication Port</see> that uses Bluetooth protocol.</summary>
        /// <param name="portName">The port to use (for example, COM1).</param>
        /// <param name="baudRate">The baud rate.</param>
        /// <param name="readTimeout">The read timeout (in milliseconds).</param>
        /// <param name="readIntervalTimeout">The read interval timeout (in milliseconds).</param>
        public BluetoothCommunicationSerialPort(string portName, int baudRate, int readTimeout, int readIntervalTimeout)
        {
            // Framing is fixed at 8N1 with no handshake, and DTR and RTS are both raised. A
            // WriteTimeout of -1 is SerialPort.InfiniteTimeout, so writes never time out.
            var parameters = new SerialCommunicationPortParameters
            {
                PortName = portName,
                BaudRate = baudRate,
                DataBits = 8,
                Parity = Parity.None,
                StopBits = StopBits.One,
                ReadTimeout = readTimeout,
                WriteTimeout = -1,
                DtrEnable = true,
                RtsEnable = true,
                Handshake = Handshake.None,
                ReadIntervalTimeout = readIntervalTimeout
            };
            // Stores the parameter set. Open calls the parameterless InitializePort only if
            // _serialPort is still null.
            InitializePort(parameters);
        }

        /// <summary>Creates <see cref="ICommunicationPort">Communication Port</see>.</summary>
        /// <param name="portName">The port to use (for example, COM1).</param>
        /// <param name="baudRate">The baud rate.</param>
        /// <param name="dataBits">The data bits value.</param>
        /// <param name="parity">Parity.</param>
        /// <param name="stopBits">Stop bits.</param>
        /// <param name="readTimeout">The read timeout (in milliseconds).</param>
        /// <param name="readIntervalTimeout">The read interval timeout (in milliseconds).</param>
        public BluetoothCommunicationSerialPort(string portName, int baudRate, int dataBits, Parity parity,
            StopBits stopBits, int readTimeout, int readIntervalTimeout)
        {
            var parameters = new SerialCommunicationPortParameters
            {
                PortName = portName,
                BaudRate = baudRate,
                DataBits = dataBits,
                Parity = parity,
                StopBits = stopBits,
                ReadTimeout = readTimeout,
                WriteTimeout = -1,
                DtrEnable = true,
                RtsEnable = true,
                Handshake = Handshake.None,
                ReadIntervalTimeout = readIntervalTimeout
            };
            InitializePort(parameters);
        }

        #endregion

        /// <summary>
        /// Order matters: wait, make sure the port object exists, close an already open port so
        /// every call starts from a fresh open, retry the open, clear the buffers, then configure
        /// the remote device. Any failure leaves as CommunicationPortException with the original as
        /// inner exception.
        /// </summary>
        public override void Open()
        {
            try
            {
                //Wait for xBee to accept the transmission
                Thread.Sleep(200);

                if (_serialPort == null)
                {
                    InitializePort();
                }

                // An already open port is closed first, so the else branch below is reached only
                // if Close leaves it open.
                if (_serialPort.IsOpen)
                {
                    _serialPort.Close();
                }

                if (!_serialPort.IsOpen)
                {
                    const int maxTries = 5;
                    // Up to 5 attempts 300 ms apart. Worst case is 200 + 4 * 300 = 1400 ms of
                    // sleeping before the last IOException propagates.
                    for (int i = 0; i < maxTries; i++)
                    {
                        try
                        {
                            _serialPort.Open();
                            CommunicationLogManager.Log("SERIAL.OPEN", "Serial port was opened.");
                            break;
                        }
                        catch (System.IO.IOException) //must be like this, otherwise- access denied exception can be thrown here
                        {
                            // Only IOException is retried; any other exception leaves the loop at
                            // once.
                            if (i == maxTries - 1) //last try
                            {
                                // The rethrow keeps the stack trace, and the outer handler wraps
                                // it.
                                throw;
                            }

                            Thread.Sleep(300);
                        }
                    }
                }
                else
                {
                    CommunicationLogManager.Log("SERIAL.OPEN", "Serial port is already opened.");
                }
                // Stale bytes are dropped before configuration, so the remote device's replies are
                // not mixed with leftovers.
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();

                // Runs on every Open after the buffers are cleared, so the remote device is
                // reconfigured each time the port opens.
                ConfigureBluetoothRemoteDevice();
            }
            catch (UnauthorizedAccessException e)
            {
                var exceptionMessage = CommonMethods.GetCompleteExceptionMessage(e);
                CommunicationLogManager.Log("SERIAL.OPEN", "Error occurred during opening port. " + exceptionMessage);
                throw new CommunicationPortException(Messages.msgUnsuccessfulPortOpening, e);
            }
            catch (Exception e)
            {
                var exceptionMessage = CommonMethods.GetCompleteExceptionMessage(e);
                CommunicationLogManager.Log("SERIAL.OPEN", "Error occurred during opening port. " + exceptionMessage);
                throw new CommunicationPortException(Messages.msgUnsuccessfulPortOpening, e);
            }
        }

        /// <summary>
        /// Configures the bluetooth remote device.
        /// Derivied classes should override this method.
        /// </summary>
        protected virtual void ConfigureBluetoothRemoteDevice()
        {
            
        }
    }
}
