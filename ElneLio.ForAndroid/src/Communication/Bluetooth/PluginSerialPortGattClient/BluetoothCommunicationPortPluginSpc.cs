/*
 * Every operation is handed to one client object. Open asks the client to connect with the stored
 * Parameters. Write and both Read overloads reopen the port first if the client is not ready. Read
 * failures are logged with the bytes collected so far and rethrown, as TimeoutException when the
 * cause is judged a timeout and otherwise as CommunicationPortException. Parameters keeps the
 * settings as typed values: the getter turns them into strings, and the setter parses strings back
 * and pushes line settings and the read timeout to the client.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using ElneLio.Communication;
using ElneLio.Communication.Bluetooth;
using ElneLio.Communication.Logging;
using ElneLio.ForAndroid.Communication.Bluetooth;
using log4net;

namespace ElneLio.ForAndroid.Communication.Bluetooth.PluginSerialPortGattClient
{
    /// <summary>
    /// Serial port over a Bluetooth low-energy serial bridge: reads, writes and line settings go
    /// through PluginSerialPortGattClient, and the port counts as open while that client is ready.
    /// </summary>
    public class BluetoothCommunicationPortPluginSpc : ICommunicationPort
    {
        /// <summary>
        /// Created once in the parameterless constructor and never replaced; Close disconnects it,
        /// and a later Open reconnects this same instance, even after the address has changed.
        /// </summary>
        private readonly PluginSerialPortGattClient _pluginSerialPortGattClient;
        
        /// <summary>
        /// Set by both constructors. Name and GetCommunicationParameter read it without a null
        /// check, while SetCommunicationParameter replaces a null with default parameters.
        /// </summary>
        protected IBluetoothCommunicationPortParameters Parameters;

        /// <summary>
        /// Used only by the parameterless Read, which logs its errors here as well as to the
        /// communication log.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(BluetoothCommunicationPortPluginSpc));

        public string Name => Parameters.Address;

        /// <summary>
        /// Konstruktor wykorzystywany do utworzenia instancji klasy dziedziczącej.
        /// </summary>
        protected BluetoothCommunicationPortPluginSpc()
        {
            _pluginSerialPortGattClient = new PluginSerialPortGattClient();
            Parameters = new BluetoothCommunicationPortParameters();
        }

        /// <summary>
        /// Chaining to this() creates the client and default parameters first; the clone then
        /// replaces those defaults. A null argument fails on the Clone call.
        /// </summary>
        public BluetoothCommunicationPortPluginSpc(IBluetoothCommunicationPortParameters parameters) : this()
        {
            // A clone is stored, so later changes made by the caller to its own parameters object
            // do not affect this port.
            Parameters = (IBluetoothCommunicationPortParameters)parameters.Clone();
        }

        public void Open()
        {
            try
            {
                // When the client is already ready, Open only logs; it neither reconnects nor
                // resends the parameters.
                if (!IsOpened())
                {
                    // A Connect that returns false becomes CommunicationPortException; the catch
                    // below wraps it once more, so the caller sees it as the inner exception.
                    if (!_pluginSerialPortGattClient.Connect(Parameters))
                    {
                        throw new CommunicationPortException(Properties.Messages.msgUnsuccessfulPortOpening, null);
                    }

                    CommunicationLogManager.Log("BLUETOOTH.OPEN", "Port został otwarty.", true);
                }
                else
                {
                    CommunicationLogManager.Log("BLUETOOTH.OPEN","Port komunikacyjny jest już otwarty.",true);
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown by Connect itself, and not only a false result, end here and
                // are wrapped in the same way.
                CommunicationLogManager.Log("BLUETOOTH.OPEN","Błąd otwarcia portu. " + ex,true);
                throw new CommunicationPortException(Properties.Messages.msgUnsuccessfulPortOpening, ex);
            }
        }

        public void Close()
        {
            try
            {
                // On a port that is not open, ClearBuffers is not called, so queued data stays
                // until the next connect or an explicit clear.
                if (IsOpened())
                {
                    // Buffers are cleared after disconnecting, so data still queued from the old
                    // link does not reach the next read.
                    _pluginSerialPortGattClient.Disconnect();

                    ClearBuffers();

                    CommunicationLogManager.Log("BLUETOOTH.CLOSE", "Port został zamknięty.",true);
                }
                else
                {
                    CommunicationLogManager.Log("BLUETOOTH.CLOSE", "Port jest już zamknięty.", true);
                }
            }
            catch (Exception ex)
            {
                // Close never throws; a failed disconnect is only logged.
                CommunicationLogManager.Log("BLUETOOTH.CLOSE", "Błąd zamknięcia portu. " + ex, true);
            }
        }

        public bool IsOpened()
        {
            // The port keeps no open flag of its own, so a link that the client drops shows up
            // here as closed without Close being called.
            return _pluginSerialPortGattClient.IsReady;
        }

        public void Write(byte[] buffer, bool waitEstimatedTransmitTime = false)
        {
            // The flag is ignored, as in the socket-based port.
            Write(buffer);
        }

        public void Write(byte[] buffer)
        {
            try
            {
                if (buffer == null || buffer.Length == 0)
                {
                    CommunicationLogManager.Log("BLUETOOTH.WRITE", "", true);
                    return;
                }

                // This Open's failures are wrapped as CommunicationPortException, so a timeout
                // while connecting reaches the general catch below rather than the
                // TimeoutException one.
                if (!IsOpened())
                {
                    Open();
                }

                // Sent bytes are not logged on success; only failures reach the log.
                _pluginSerialPortGattClient.Write(buffer);
            }
            catch (TimeoutException ex)
            {
                CommunicationLogManager.Log("BLUETOOTH.WRITE", "Błąd wysyłania danych przez port. " + ex, true);
                throw new TimeoutException(Properties.Messages.msgUnsuccessfulDataSending, ex);
            }
            catch (Exception ex)
            {
                CommunicationLogManager.Log("BLUETOOTH.WRITE", "Błąd wysyłania danych przez port. " + ex, true);
                throw new CommunicationPortException(Properties.Messages.msgUnsuccessfulDataSending, ex);
            }
        }

        public byte[] Read(int numberOfBytes)
        {
            Stopwatch stopwatch = new Stopwatch();

            // Allocated before the try, so a negative count throws here and is not logged or
            // wrapped.
            byte[] buffer = new byte[numberOfBytes];

            try
            {
                // Zero bytes returns at once without opening the port.
                if (numberOfBytes == 0)
                {
                    return new byte[0];
                }

                if (!IsOpened())
                {
                    Open();
                }

                // The byte count and the wait are handled by the client's queue read; on failure
                // the log shows zero bytes, as the buffer is not filled.
                buffer = _pluginSerialPortGattClient.ReadFromQueue(numberOfBytes);
                return buffer;
            }
            catch (Exception ex)
            {
                string receivedDataText = "Odczytane dane: " + BitConverter.ToString(buffer).Replace("-", "");
                string errorMessage = "Błąd odczytu danych z portu. " + ex.Message + "\n" + receivedDataText;
                CommunicationLogManager.Log("BLUETOOTH.READ", errorMessage, true);

                // The result is TimeoutException when CommonMethods treats the caught exception as
                // a timeout; every other failure, including a failed Open, becomes
                // CommunicationPortException.
                if (CommonMethods.IsTimeoutException(ex))
                {
                    throw new TimeoutException(Properties.Messages.msgUnsuccessfulDataReceiving, ex);
                }

                throw new CommunicationPortException(Properties.Messages.msgUnsuccessfulDataReceiving,ex);
            }
            finally
            {
                if (stopwatch.IsRunning)
                {
                    stopwatch.Stop();
                }
            }
        }

        /// <summary>
        /// Metoda odczytuje dane z portu do momentu otrzymania danych lub upływu timeoutu
        /// </summary>
        public byte[] Read()
        {
            Stopwatch stopwatch = new Stopwatch();

            
            List<byte> result = new List<byte>();

            try
            {
                if (!IsOpened())
                {
                    Open();
                }

                // Started after Open, so the time spent connecting does not count against
                // ReadTimeout.
                stopwatch.Start();

                // A do-while, so the queue is polled at least once even when ReadTimeout is 0. For
                // example, with ReadTimeout 1000 and ReadIntervalTimeout 100, an idle link is
                // polled about ten times.
                do
                {
                    try
                    {
                        // The client's count is queried directly, not this class's
                        // NumberOfAvailableBytes, so a failure here throws instead of reading as
                        // 0.
                        if (_pluginSerialPortGattClient.NumberOfAvailableBytes() == 0)
                        {
                            Thread.Sleep(Parameters.ReadIntervalTimeout);
                            // In a do-while, continue jumps to the timeout check, so polling ends
                            // once ReadTimeout has passed.
                            continue;
                        }

                        // Only one chunk is taken: whatever the parameterless queue read returns
                        // ends the loop.
                        result.AddRange(_pluginSerialPortGattClient.ReadFromQueue());
                        break;
                    }
                    catch (Exception e)
                    {
                        // A timeout is accepted only when some bytes were already collected;
                        // otherwise it goes to the outer handler.
                        if (AndroidHelper.IsTimeoutException(e) && result.Count > 0)
                            break;

                        throw;
                    }
                } while (stopwatch.ElapsedMilliseconds <= Parameters.ReadTimeout);
            }
            catch (Exception ex)
            {
                // The error goes to log4net with its stack trace and also to the communication log
                // with the collected bytes.
                Logger.Error("Error occurred during reading data through interface.", ex);

                string receivedDataText = "Odczytane dane: " + BitConverter.ToString(result.ToArray()).Replace("-", "");
                string errorMessage = Properties.Messages.msgUnsuccessfulDataReceiving + " " + ex.Message + "\n" + receivedDataText;
                CommunicationLogManager.Log("BLUETOOTH.READ", errorMessage, true);

                if (CommonMethods.IsTimeoutException(ex))
                {
                    throw new TimeoutException(Properties.Messages.msgUnsuccessfulDataReceiving, ex);
                }

                throw new CommunicationPortException(Properties.Messages.msgUnsuccessfulDataReceiving, ex);
            }
            finally
            {
                if (stopwatch.IsRunning)
                {
                    stopwatch.Stop();
                }
            }

            // Kept outside the try so this timeout is not wrapped or logged by the handler above.
            if (result.Count == 0)
            {
                // Reached when the polling ran out of time without data or an exception; this
                // timeout carries no inner exception.
                throw new TimeoutException(Properties.Messages.msgUnsuccessfulDataReceiving);
            }

            return result.ToArray();
        }

        public void ClearBuffers()
        {
            try
            {
                // Also called by Close after Disconnect; a failure here is logged and never
                // thrown.
                _pluginSerialPortGattClient?.ClearBuffers();

                CommunicationLogManager.Log("BLUETOOTH.CLEAR", "Bufory zostały wyczyszczone.", true);
            }
            catch (Exception ex)
            {
                CommunicationLogManager.Log("BLUETOOTH.CLEAR", "Błąd czyszczenia buforów. " + ex, true);
            }
        }

        public int NumberOfAvailableBytes()
        {
            try
            {

                // A closed port and a failed query both return 0, so callers cannot tell them
                // apart from an empty queue.
                if (!IsOpened())
                {
                    return 0;
                }

                return _pluginSerialPortGattClient.NumberOfAvailableBytes();
            }
            catch (Exception ex)
            {
                CommunicationLogManager.Log("BLUETOOTH.DATA.AVAILABLE", "Błąd podczas weryfikacji danych dostępnych do odczytu . " + ex, true);
                return 0;
            }
        }

        public string GetCommunicationParameter(ParameterId parameterId)
        {
            // Values come from Parameters, not from the client. Enums are returned by name, for
            // example StopBits.One as "One", which the Enum.Parse calls in
            // SetCommunicationParameter accept back.
            switch (parameterId)
            {
                case ParameterId.ADDRESS:
                    return Parameters.Address;
                case ParameterId.BAUD_RATE:
                    return Parameters.MeterBaudRate.ToString();
                case ParameterId.DATA_BITS:
                    return Parameters.DataBits.ToString();
                case ParameterId.STOP_BITS:
                    return Parameters.StopBits.ToString();
                case ParameterId.PARITY:
                    return Parameters.Parity.ToString();
                case ParameterId.READ_TIMEOUT:
                    return Parameters.ReadTimeout.ToString();
                case ParameterId.WRITE_TIMEOUT:
                    return Parameters.WriteTimeout.ToString();
                case ParameterId.READ_INTERVAL_TIMEOUT:
                    return Parameters.ReadIntervalTimeout.ToString();
                // Unknown identifiers give an empty string, not null.
                default: return "";
            }
        }

        public void SetCommunicationParameter(ParameterId parameterId, string parameterValue)
        {
            if (Parameters == null)
            {
                Parameters = new BluetoothCommunicationPortParameters();
            }

            // An identifier with no case here is ignored. A value that int.Parse or Enum.Parse
            // rejects throws before anything is stored or sent.
            switch (parameterId)
            {
                case ParameterId.ADDRESS:
                {
                    string address = parameterValue;

                    if (address != Parameters.Address)
                    {
                        // A new address closes the current link; the next Open connects to the
                        // stored address.
                        if (IsOpened())
                            Close();
                    }

                    // Stored even when unchanged; only the close depends on the comparison.
                    Parameters.Address = address;
                    break;
                }
                case ParameterId.BAUD_RATE:
                {
                    int baudRate = int.Parse(parameterValue);

                    if (baudRate != Parameters.MeterBaudRate)
                    {
                        // On an open link the change is also sent to the remote bridge; on a
                        // closed one it is only stored.
                        if (IsOpened())
                            _pluginSerialPortGattClient.ConfigureBaudRate(baudRate);
                    }

                    // Stored only after ConfigureBaudRate returns, so if it throws the old rate is
                    // kept.
                    Parameters.MeterBaudRate = baudRate;
                    break;
                }
                case ParameterId.PARITY:
                {
                    Parity parity = (Parity)Enum.Parse(typeof(Parity), parameterValue);

                    if (parity != Parameters.Parity)
                    {
                        // The enum value is sent as its underlying number, for example Parity.Even
                        // as 2.
                        if (IsOpened())
                            _pluginSerialPortGattClient.ConfigureParity((byte)parity);
                    }

                    Parameters.Parity = parity;
                    break;
                }
                case ParameterId.STOP_BITS:
                {
                    StopBits stopBits = (StopBits)Enum.Parse(typeof(StopBits), parameterValue);

                    if (stopBits != Parameters.StopBits)
                    {
                        // Sent as the enum's underlying number, for example StopBits.Two as 2.
                        if (IsOpened())
                            _pluginSerialPortGattClient.ConfigureStopBits((byte)stopBits);
                    }

                    Parameters.StopBits = stopBits;
                    break;
                }
                case ParameterId.DATA_BITS:
                {
                    int dataBits = int.Parse(parameterValue);

                    if (dataBits != Parameters.DataBits)
                    {
                        // The number is sent as given, for example 8 for eight data bits.
                        if (IsOpened())
                            _pluginSerialPortGattClient.ConfigureDataBits((byte)dataBits);
                    }

                    Parameters.DataBits = dataBits;
                    break;
                }
                case ParameterId.READ_TIMEOUT:
                {
                    int readTimeout = int.Parse(parameterValue);
                    // Passed to the client whether the port is open or not, since its queue reads
                    // use this value.
                    _pluginSerialPortGattClient.SetReadTimeout(readTimeout);
                    Parameters.ReadTimeout = readTimeout;
                    break;
                }
                case ParameterId.WRITE_TIMEOUT:
                {
                    // Only stored; nothing in this class reads it again, and the client is not
                    // told.
                    int writeTimeout = int.Parse(parameterValue);
                    Parameters.WriteTimeout = writeTimeout;
                    break;
                }
                case ParameterId.READ_INTERVAL_TIMEOUT:
                {
                    // Used as the sleep between polls in the parameterless Read; Read(int) leaves
                    // waiting to the client.
                    int readIntervalTimeout = int.Parse(parameterValue);
                    Parameters.ReadIntervalTimeout = readIntervalTimeout;
                    break;
                }
            }
        }
    }
}
