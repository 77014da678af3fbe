/*
 * Implements a Bluetooth Low Energy communication port that delegates connecting, writing, queued
 * reading and device maintenance to one BLE service object created in the constructor. Open
 * initializes that service with the read timeout and then connects with the address, meter baud
 * rate and MTU size from Parameters. Write and both Read overloads open the port on demand, and
 * IsOpened simply reports the service's ready flag. Errors in Open, Write and Read are logged and
 * rethrown as TimeoutException or CommunicationPortException. Close, Dispose, ClearBuffers and
 * NumberOfAvailableBytes log errors and swallow them. The firmware, battery and sleep-delay
 * methods initialize the service before each call but never open the port.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;
using ElneLio.Communication;
using ElneLio.Communication.Bluetooth;
using ElneLio.Communication.Logging;
using ElneLio.ForAndroid.Bluetooth;
using ElneLio.ForAndroid.Communication.ComponentModel;
using ElneLio.ForAndroid.Properties;
using Java.Net;

namespace ElneLio.ForAndroid.Communication.Bluetooth.LowEnergyService
{
    public class NonPairedBluetoothCommunicationPortXamarin : BluetoothCommunicationPort
    {
        #region Private Fields

        /// <summary>
        /// Obiekt do logowania w log4net
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(NonPairedBluetoothCommunicationPortXamarin));

        /// <summary>
        /// Obiekt do obsługi BLE
        /// </summary>
        private NativeBleServiceForNornelin _nornelinBleService;

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Inicjalizuje obiekt <see cref="NonPairedBluetoothCommunicationPortXamarin"/>.
        /// </summary>
        /// <param name="bluetoothParameters">Wymagane parametry portu bluetooth.</param>
        /// <param name="bluetoothManager"></param>
        public NonPairedBluetoothCommunicationPortXamarin(IBluetoothCommunicationPortParameters bluetoothParameters, Android.Bluetooth.BluetoothManager bluetoothManager)
        {
            // The service object is created once; Close and Dispose close it but the field is
            // never reassigned.
            _nornelinBleService = new NativeBleServiceForNornelin(bluetoothManager);
            Parameters = bluetoothParameters;
            //gdy timeout nie został podany ustawiamy domyślny timeout na 8 sekund
            if(Parameters.ReadTimeout == 0) Parameters.ReadTimeout = 8000;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Initialize is called before Connect each time the service is not ready. Any failure,
        /// including a timeout, is logged and rethrown as CommunicationPortException with the
        /// original exception inside.
        /// </summary>
        public override void Open()
        {
            try
            {
                // If the service already reports ready, nothing is reconnected and only a log
                // entry is written.
                if (!IsOpened())
                {
                    _nornelinBleService.Initialize(Parameters.ReadTimeout);

                    //Connect
                    _nornelinBleService.Connect(Parameters.Address, Parameters.MeterBaudRate, Parameters.MtuSize);
                    CommunicationLogManager.Log("BLUETOOTH.OPEN", "Port został otwarty.", true);
                }
                else
                {
                    CommunicationLogManager.Log("BLUETOOTH.OPEN", "Port komunikacyjny jest już otwarty.", true);
                }
            }
            catch (Exception ex)
            {
                CommunicationLogManager.Log("BLUETOOTH.OPEN", "Błąd otwarcia portu. " + ex, true);

                throw new ElneLio.Communication.CommunicationPortException(Messages.msgUnsuccessfulPortOpening, ex);
            }
        }

        public override void Close()
        {
            try
            {
                // When the service is not ready, nothing below runs, so Dispose is not reached
                // through Close.
                if (IsOpened())
                {
                    // Order: disconnect, log the buffer clear, close the service via Dispose, then
                    // wait 3000 ms on the calling thread before logging.
                    _nornelinBleService.Disconnect(true);
                    ClearBuffers();
                    Dispose();
                    Thread.Sleep(3000);
                    CommunicationLogManager.Log("BLUETOOTH.CLOSE", "Port został zamknięty.", true);
                }
                else
                {
                    CommunicationLogManager.Log("BLUETOOTH.CLOSE", "Port jest już zamknięty.", true);
                }
            }
            catch (Exception ex)
            {
                CommunicationLogManager.Log("BLUETOOTH.CLOSE", "Błąd zamknięcia portu. " + ex, true);
            }
        }

        /// <summary>
        /// The open state lives only in the service's IsReady flag; this class keeps no flag of its
        /// own.
        /// </summary>
        public override bool IsOpened()
        {
            return _nornelinBleService.IsReady;
        }

        /// <summary>
        /// Has no body, so parameter changes routed through this override do nothing here; Open
        /// reads Parameters directly.
        /// </summary>
        protected override void SetCommunicationPortParameter(ParameterId parameterId, string parameterValue)
        {
        }

        public override void Write(byte[] buffer, bool waitEstimatedTransmitTime = false)
        {
            throw new NotImplementedException(nameof(Write) + "(byte[] buffer, bool waitEstimatedTransmitTime = false)");
        }

        /// <summary>
        /// Calling Dispose directly closes the service without the Disconnect(true) call that Close
        /// makes first.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                _nornelinBleService.Close();
                CommunicationLogManager.Log("BLUETOOTH.DISPOSE", "Port został zwolniony.", true);
            }
            catch (Exception ex)
            {
                CommunicationLogManager.Log("BLUETOOTH.DISPOSE", "Błąd zwalniania portu. " + ex, true);
            }
        }

        /// <summary>
        /// A null or empty buffer writes an empty log entry and returns without opening the port.
        /// Otherwise the port is opened on demand. A timeout during that implicit Open arrives
        /// already wrapped as CommunicationPortException, so only a timeout from the service's
        /// Write is rethrown as TimeoutException.
        /// </summary>
        public override void Write(byte[] buffer)
        {
            try
            {
                //czy mamy co wysyłać
                if (buffer == null || buffer.Length == 0)
                {
                    CommunicationLogManager.Log("BLUETOOTH.WRITE", "", true);
                    return;
                }

                if (!IsOpened())
                {
                    Open();
                }

                _nornelinBleService.Write(buffer);
                // The raw bytes are logged only after the service call returns without throwing.
                CommunicationLogManager.LogRaw("BLUETOOTH.WRITE", buffer, true);
            }
            catch (TimeoutException ex)
            {
                CommunicationLogManager.Log("BLUETOOTH.WRITE", "Błąd wysyłania danych przez port. " + ex, true);

                throw new TimeoutException(Messages.msgUnsuccessfulDataSending, ex);
            }
            catch (Exception ex)
            {
                CommunicationLogManager.Log("BLUETOOTH.WRITE", "Błąd wysyłania danych przez port. " + ex, true);

                throw new ElneLio.Communication.CommunicationPortException(Messages.msgUnsuccessfulDataSending, ex);
            }
        }

        /// <summary>
        /// A negative count makes the array allocation throw OverflowException before the try, so
        /// it is neither logged nor wrapped. result keeps its preallocated zeros unless
        /// ReadFromQueue returns, so a failed 2-byte read logs "0000" as the read data.
        /// </summary>
        public override byte[] Read(int numberOfBytes)
        {
            Stopwatch stopwatch = new Stopwatch();
            var result = new byte[numberOfBytes];
            try
            {
                // A request for zero bytes returns an empty array without opening the port.
                if (numberOfBytes == 0) return new byte[0];
                if (!IsOpened()) Open();

                result = _nornelinBleService.ReadFromQueue(numberOfBytes);
                return result;
            }
            catch (TimeoutException ex)
            {
                var errorData = BitConverter.ToString(result).Replace("-", "");

                CommunicationLogManager.Log("BLUETOOTH.READ", "Błąd odczytu danych z portu. " + ex + Environment.NewLine +
                    "Odczytane dane: " + errorData, true);

                throw new TimeoutException(Messages.msgUnsuccessfulDataReceiving, ex);
            }
            catch (Exception ex)
            {
                var errorData = BitConverter.ToString(result).Replace("-", "");

                CommunicationLogManager.Log("BLUETOOTH.READ", "Błąd odczytu danych z portu. " + ex + Environment.NewLine +
                    "Odczytane dane: " + errorData, true);

                throw new ElneLio.Communication.CommunicationPortException(Messages.msgUnsuccessfulDataReceiving, ex);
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
        /// Passes a fixed count of 100 to ReadFromQueue. result starts empty, so a failure logs an
        /// empty data string.
        /// </summary>
        public override byte[] Read()
        {
            var result = new byte[0];
            try
            {
                //jeżeli nie jesteśmy połączeni
                if (!IsOpened()) Open();

                result = _nornelinBleService.ReadFromQueue(100);
                return result;
            }
            catch (TimeoutException ex)
            {
                var errorData = BitConverter.ToString(result).Replace("-", "");

                CommunicationLogManager.Log("BLUETOOTH.READ", "Błąd odczytu danych z portu. " + ex + Environment.NewLine +
                    "Odczytane dane: " + errorData, true);

                throw new TimeoutException(Messages.msgUnsuccessfulDataReceiving, ex);
            }
            catch (Exception ex)
            {
                var errorData = BitConverter.ToString(result).Replace("-", "");

                CommunicationLogManager.Log("BLUETOOTH.READ", "Błąd odczytu danych z portu. " + ex + Environment.NewLine +
                    "Odczytane dane: " + errorData, true);

                throw new ElneLio.Communication.CommunicationPortException(Messages.msgUnsuccessfulDataReceiving, ex);
            }
        }

        /// <summary>
        /// Only writes a log entry; this method discards no data held by the service.
        /// </summary>
        public override void ClearBuffers()
        {
            try
            {
                CommunicationLogManager.Log("BLUETOOTH.CLEAR", "Bufory zostały wyczyszczone.", true);
            }
            catch (Exception ex)
            {
                CommunicationLogManager.Log("BLUETOOTH.CLEAR", "Błąd czyszczenia buforów. " + ex, true);
            }
        }

        /// <summary>
        /// Returns 0 when closed or on error and the service's own count otherwise.
        /// </summary>
        public override int NumberOfAvailableBytes()
        {
            try
            {
                if (!IsOpened()) return 0;
                return _nornelinBleService.NumberOfAvailableBytes();
            }
            catch (Exception ex)
            {
                CommunicationLogManager.Log("BLUETOOTH.DATA.AVAILABLE", "Błąd podczas weryfikacji danych dostępnych do odczytu . " + ex, true);
                return 0;
            }
        }

        /// <summary>
        /// Initializes the service with the read timeout and queries by address without calling
        /// Open or checking IsOpened. The same pattern holds for the battery, firmware-update and
        /// sleep-delay methods below.
        /// </summary>
        public string CheckFirmware()
        {
            _nornelinBleService.Initialize(Parameters.ReadTimeout);
            return _nornelinBleService.CheckFirmware(Parameters.Address);
        }

        public string CheckBatteryLevel()
        {
            _nornelinBleService.Initialize(Parameters.ReadTimeout);
            return _nornelinBleService.CheckBatteryLevel(Parameters.Address);
        }

        /// <summary>
        /// The progress reporter and canceler are passed straight to the service, and its bool
        /// result is returned unchanged.
        /// </summary>
        public bool UpdateFirmware(byte[] imageBytes, IProgressReporter reporter, IProgressCanceler canceler)
        {
            _nornelinBleService.Initialize(Parameters.ReadTimeout);
            return _nornelinBleService.UpdateFirmware(Parameters.Address, imageBytes, reporter, canceler);
        }

        /// <summary>
        /// The nullable result comes unchanged from the service.
        /// </summary>
        public int? GetSleepDelay()
        {
            _nornelinBleService.Initialize(Parameters.ReadTimeout);
            return _nornelinBleService.GetSleepDelay(Parameters.Address);
        }

        public void SetSleepDelay(int sleepDelay)
        {
            _nornelinBleService.Initialize(Parameters.ReadTimeout);
            _nornelinBleService.SetSleepDelay(Parameters.Address, sleepDelay);
        }
        #endregion
    }
}
