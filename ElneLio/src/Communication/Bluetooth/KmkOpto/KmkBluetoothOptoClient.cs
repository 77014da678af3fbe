/*
 * A client for KMK Opto Red and Opto Blue heads that sends fixed command arrays over a
 * caller-supplied ICommunicationPort. Every operation follows one shape: Connect opens the port if
 * needed, the command is written, and the client sleeps for a fixed time. The two queries then do
 * a single Read and turn the bytes into text. Exceptions do not leave an operation; they are
 * caught into the returned result with Status.ERROR, the exception and a fixed description. When
 * DisconnectEachTime is set, the port is closed in a finally block after each operation, whether
 * it succeeded or not.
 */
using System;
using System.Threading;
using ElneLio.OperationResults;

namespace ElneLio.Communication.Bluetooth.KmkOpto
{
    /// <summary>
    /// Klasa przeznaczona do obsługi urządzeń KMK Opto Red i Opto Blue.
    /// </summary>
    public class KmkBluetoothOptoClient : IKmkBluetoothOptoClient
    {
        #region Pola prywatne

        /// <summary>
        /// The caller supplies this port; the client closes it in Disconnect but never disposes or
        /// replaces it. The constructor accepts a null port, and then IsConnected reports false and
        /// every operation ends in an error result.
        /// </summary>
        private readonly ICommunicationPort _port;

        #endregion


        #region Właściwści publiczne

        /// <summary>
        /// Oznacz aby rozłączyc się po każdym wykonanym poleceniu
        /// </summary>
        public bool DisconnectEachTime { get; set; }

        #endregion

        #region Konstruktory

        public KmkBluetoothOptoClient(ICommunicationPort port)
        {
            _port = port;
        }

        #endregion

        #region Metody publiczne

        #region Zarządzenie połączeniem (Connect Disconnect)

        /// <summary>
        /// Returns at once when the port is already open, so the buffers are cleared only on a
        /// fresh open. If opening fails, the port is closed again before the original exception is
        /// rethrown.
        /// </summary>
        public void Connect()
        {
            if (IsConnected())
            {
                return;
            }

            try
            {
                OpenPort();
            }
            catch(Exception)
            {
                Disconnect();
                throw;
            }
        }

        /// <summary>
        /// Any exception from closing is swallowed, so Disconnect can be called on a broken or null
        /// port without throwing.
        /// </summary>
        public void Disconnect()
        {
            try
            {
               ClosePort();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the port only if it is closed, then clears its buffers so bytes left from an
        /// earlier exchange are not taken as the next reply.
        /// </summary>
        private void OpenPort()
        {
            if (!_port.IsOpened())
            {
                _port.Open(); 
            }

            _port.ClearBuffers();
        }

        private void ClosePort()
        {
            if ((_port != null) && (_port.IsOpened()))
            {
                _port.Close();
            }
        }

        /// <summary>
        /// Any exception from the port is written to the console and reported as not connected.
        /// </summary>
        public bool IsConnected()
        {
            try
            {
                if (_port == null)
                {
                    return false;
                }

                return _port.IsOpened();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        #endregion


        /// <summary>
        /// Waits a fixed 100 ms after the write, then does a single Read.
        /// </summary>
        public StringOperationResult GetFirmwareVersion()
        {
            var command = KmkBluetoothOptoCommands.GetFirmwareVersionCommand;
            var operationResult = new StringOperationResult();

            try
            {
                Connect();
                _port.Write(command);
                Thread.Sleep(100);
                var responseData = _port.Read();
                // The reply becomes readable text when its hex form can be converted back to a
                // normal string. Otherwise Value keeps the hex string, so a caller can get either
                // form.
                var hexString = TypeConverter.ConvertBytesToHexString(responseData);
                var convertedValue = hexString;
                if (TypeConverter.HexStringCanBeConvertedToNormalString(hexString))
                {
                    convertedValue = TypeConverter.ConvertHexStringToNormalString(hexString);
                }
                operationResult.Value = convertedValue;
                
            }
            catch (Exception ex)
            {
                // Value is left unset on failure, and Status is what tells a failed read from a
                // successful one.
                operationResult.Status = Status.ERROR;
                operationResult.Error = ex;
                operationResult.Description = "Pobieranie wersji firmware nie powiodło się.";
            }
            finally
            {
                // Runs on success and on failure alike. With DisconnectEachTime false the port
                // stays open, and the next call then skips both opening and buffer clearing.
                if (DisconnectEachTime)
                {
                    Disconnect();
                }
            }

            return operationResult;
        }

        /// <summary>
        /// Follows the same sequence as GetFirmwareVersion, but waits 200 ms before the read.
        /// </summary>
        public StringOperationResult GetBatteryVoltage()
        {
            var command = KmkBluetoothOptoCommands.GetBatteryVoltage;
            var operationResult = new StringOperationResult();

            try
            {
                Connect();
                _port.Write(command);
                Thread.Sleep(200);
                var data = _port.Read();
                var hexString = TypeConverter.ConvertBytesToHexString(data);
                var convertedValue = hexString;
                if (TypeConverter.HexStringCanBeConvertedToNormalString(hexString))
                {
                    convertedValue = TypeConverter.ConvertHexStringToNormalString(hexString);
                }
                operationResult.Value = convertedValue;

            }
            catch (Exception ex)
            {
                operationResult.Status = Status.ERROR;
                operationResult.Error = ex;
                operationResult.Description = "Pobieranie napięcia baterii nie powiodło się.";
                
            }
            finally
            {
                if (DisconnectEachTime)
                {
                    Disconnect();
                }
            }

            return operationResult; 
        }

        /// <summary>
        /// The seven SetXBaud methods only forward to SetNBaud with the matching enum value.
        /// </summary>
        public OperationResult Set300Baud()
        {
            return SetNBaud(BaudRate.Baud300);
        }

        public OperationResult Set600Baud()
        {
            return SetNBaud(BaudRate.Baud600);
        }

        public OperationResult Set1200Baud()
        {
            return SetNBaud(BaudRate.Baud1200);
        }

        public OperationResult Set2400Baud()
        {
            return SetNBaud(BaudRate.Baud2400);
        }

        public OperationResult Set4800Baud()
        {
            return SetNBaud(BaudRate.Baud4800);
        }

        public OperationResult Set9600Baud()
        {
            return SetNBaud(BaudRate.Baud9600);
        }

        public OperationResult Set19200Baud()
        {
            return SetNBaud(BaudRate.Baud19200);
        }

        /// <summary>
        /// Writes the baud command and returns 100 ms later. Nothing is read back, and this method
        /// changes no setting of the local port.
        /// </summary>
        public OperationResult SetNBaud(BaudRate baudRate)
        {
            // value starts as the enum name and is replaced by the plain number for each known
            // rate. An undefined value such as (BaudRate)99 keeps "99", which then appears in the
            // error description after the NotSupportedException.
            var value = baudRate.ToString();
            var operationResult = new OperationResult();

            try
            {
                #region statement
                byte[] command;

                switch (baudRate)
                {
                    case BaudRate.Baud300:
                        value = "300";
                        command = KmkBluetoothOptoCommands.Set300BaudCommand;
                        break;

                    case BaudRate.Baud600:
                        value = "600";
                        command = KmkBluetoothOptoCommands.Set600BaudCommand;
                        break;

                    case BaudRate.Baud1200:
                        value = "1200";
                        command = KmkBluetoothOptoCommands.Set1200BaudCommand;
                        break;

                    case BaudRate.Baud2400:
                        value = "2400";
                        command = KmkBluetoothOptoCommands.Set2400BaudCommand;
                        break;

                    case BaudRate.Baud4800:
                        value = "4800";
                        command = KmkBluetoothOptoCommands.Set4800BaudCommand;
                        break;

                    case BaudRate.Baud9600:
                        value = "9600";
                        command = KmkBluetoothOptoCommands.Set9600BaudCommand;
                        break;

                    case BaudRate.Baud19200:
                        value = "19200";
                        command = KmkBluetoothOptoCommands.Set19200BaudCommand;
                        break;

                    default:
                        // Thrown before Connect, so an unsupported rate never opens the port,
                        // though the finally block still runs Disconnect if DisconnectEachTime is
                        // set.
                        throw new NotSupportedException(baudRate.ToString());
                }
                #endregion

                Connect();
                _port.Write(command);
                Thread.Sleep(100);
            }
            catch (Exception ex)
            {
                operationResult.Status = Status.ERROR;
                operationResult.Error = ex;
                operationResult.Description = string.Format("Ustawianie prędkości {0} baud nie powiodło się.", value);
            }
            finally
            {
                if (DisconnectEachTime)
                {
                    Disconnect();
                }
            }

            return operationResult;
        }

        /// <summary>
        /// Same write-and-wait shape as SetNBaud with a fixed 7E1 command: no reply is read, and
        /// the call returns 100 ms after the write.
        /// </summary>
        public OperationResult Set7E1TransmissionParameters()
        {
            var operationResult = new OperationResult();
            var command = KmkBluetoothOptoCommands.Set7E1Command;

            try
            {
                Connect();
                _port.Write(command);
                Thread.Sleep(100);
            }
            catch (Exception ex)
            {
                operationResult.Status = Status.ERROR;
                operationResult.Error = ex;
                operationResult.Description = "Ustawianie parametrów transmisji 7E1 nie powiodło się.";
            }
            finally
            {
                if (DisconnectEachTime)
                {
                    Disconnect();
                }
            }

            return operationResult;
        }

        /// <summary>
        /// Sends the 8N1 frame-format command and handles errors the same way as
        /// Set7E1TransmissionParameters.
        /// </summary>
        public OperationResult Set8N1TransmissionParameters()
        {
            var operationResult = new OperationResult();
            var command = KmkBluetoothOptoCommands.Set8N1Command;

            try
            {
                Connect();
                _port.Write(command);
                Thread.Sleep(100);
            }
            catch (Exception ex)
            {
                operationResult.Status = Status.ERROR;
                operationResult.Error = ex;
                operationResult.Description = "Ustawianie parametrów transmisji 8N1 nie powiodło się.";
            }
            finally
            {
                if (DisconnectEachTime)
                {
                    Disconnect();
                }
            }

            return operationResult;
        }

        /// <summary>
        /// Sends the 8E1 frame-format command; the result is an error only if connecting or writing
        /// throws.
        /// </summary>
        public OperationResult Set8E1TransmissionParameters()
        {
            var operationResult = new OperationResult();
            var command = KmkBluetoothOptoCommands.Set8E1Command;

            try
            {
                Connect();
                _port.Write(command);
                Thread.Sleep(100);
            }
            catch (Exception ex)
            {
                operationResult.Status = Status.ERROR;
                operationResult.Error = ex;
                operationResult.Description = "Ustawianie parametrów transmisji 8E1 nie powiodło się.";
            }
            finally
            {
                if (DisconnectEachTime)
                {
                    Disconnect();
                }
            }

            return operationResult;
        }

        /// <summary>
        /// Sends the 8O1 frame-format command in the same way, with no reply read.
        /// </summary>
        public OperationResult Set8O1TransmissionParameters()
        {
            var operationResult = new OperationResult();
            var command = KmkBluetoothOptoCommands.Set8O1Command;

            try
            {
                Connect();
                _port.Write(command);
                Thread.Sleep(100);
            }
            catch (Exception ex)
            {
                operationResult.Status = Status.ERROR;
                operationResult.Error = ex;
                operationResult.Description = "Ustawianie parametrów transmisji 8O1 nie powiodło się.";
            }
            finally
            {
                if (DisconnectEachTime)
                {
                    Disconnect();
                }
            }

            return operationResult;
        }

        /// <summary>
        /// Sends the 8N2 frame-format command; this is the only two-stop-bit format the client
        /// offers.
        /// </summary>
        public OperationResult Set8N2TransmissionParameters()
        {
            var operationResult = new OperationResult();
            var command = KmkBluetoothOptoCommands.Set8N2Command;

            try
            {
                Connect();
                _port.Write(command);
                Thread.Sleep(100);
            }
            catch (Exception ex)
            {
                operationResult.Status = Status.ERROR;
                operationResult.Error = ex;
                operationResult.Description = "Ustawianie parametrów transmisji 8N2 nie powiodło się.";
            }
            finally
            {
                if (DisconnectEachTime)
                {
                    Disconnect();
                }
            }

            return operationResult;
        }

        #endregion
    }
}
