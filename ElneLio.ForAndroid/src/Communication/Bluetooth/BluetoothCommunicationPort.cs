/*
 * Wraps an Android RFCOMM Bluetooth socket as an ICommunicationPort, keeping settings such as
 * address and timeouts as strings in a parameters object read through GetCommunicationParameter.
 * Open creates a fresh socket for the current device, retries the connection, then calls the
 * ConfigureBluetoothRemoteDevice hook that subclasses can override. Write and both Read overloads
 * open the port on demand, so callers may skip Open. Reads poll the socket input stream, sleeping
 * ReadIntervalTimeout between checks until data arrives or ReadTimeout elapses. Failures are
 * logged through CommunicationLogManager and rethrown as TimeoutException or
 * CommunicationPortException, while Close, Dispose, ClearBuffers and NumberOfAvailableBytes only
 * log them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using ElneLio.Communication;
using ElneLio.Communication.Bluetooth;
using ElneLio.Communication.Logging;
using ElneLio.ForAndroid.Bluetooth;
using ElneLio.ForAndroid.Properties;
using Android.Bluetooth;
using Android.Content;
using log4net;
using Java.Util;
using Exception = System.Exception;
using InputStream = System.IO.Stream;
using OutputStream = System.IO.Stream;
using TimeoutException = System.TimeoutException;

namespace ElneLio.ForAndroid.Communication.Bluetooth
{
    /// <summary>
    /// Socket holds the live connection. It stays null until Open or an address change creates one,
    /// and Close sets it back to null.
    /// </summary>
    public class BluetoothCommunicationPort : ICommunicationPort
    {
        protected BluetoothSocket Socket;

        /// <summary>
        /// Remote device the socket is created from. Open dereferences it, so it must be set before
        /// the first Open.
        /// </summary>
        protected BluetoothDevice Device;

        /// <summary>
        /// Only the constructor taking a parameters object assigns this. Under the other
        /// constructors it stays null, and that null is what SetCommunicationPortParameter passes
        /// to the bonded-device lookup when Address changes.
        /// </summary>
        protected readonly Context Context;

        /// <summary>
        /// Backing store for every setting. The Address and timeout properties read and write it as
        /// strings through Get/SetCommunicationParameter.
        /// </summary>
        protected IBluetoothCommunicationPortParameters Parameters;

        /// <summary>
        /// Used only by TryConnectToDevice to log each failed connection attempt. All other
        /// diagnostics go through CommunicationLogManager.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(BluetoothCommunicationPort));

        /// <summary>
        /// Konstruktor wykorzystywany do utworzenia instancji klasy dziedziczącej.
        /// </summary>
        protected BluetoothCommunicationPort()
        {
        }

        /// <summary>
        /// Konstruktor klasy <see cref="BluetoothCommunicationPort"/> przygotowujący instancję klasy z parametrami domyślnymi.
        /// </summary>
        public BluetoothCommunicationPort(BluetoothDevice device)
        {
            // This constructor fills in only Address. The other settings keep whatever defaults
            // BluetoothCommunicationPortParameters supplies.
            Device = device;
            Parameters = new BluetoothCommunicationPortParameters { Address = device.Address };
        }

        /// <summary>
        /// Konstruktor klasy <see cref="BluetoothCommunicationPort"/> przygotowujący instancję klasy z podanymi timeout'ami drogi radiowej.
        /// </summary>
        public BluetoothCommunicationPort(BluetoothDevice device, int readTimeout, int writeTimeout, int readIntervalTimeout)
        {
            // Serial framing is fixed here at 19200 baud, 8 data bits, no parity and one stop bit.
            // Only the three timeouts come from the caller.
            Device = device;
            Parameters = new BluetoothCommunicationPortParameters
            {
                Address = device.Address,
                MeterBaudRate = 19200,
                DataBits = 8,
                Parity = Parity.None,
                StopBits = StopBits.One,
                ReadTimeout = readTimeout,
                WriteTimeout = writeTimeout,
                ReadIntervalTimeout = readIntervalTimeout
            };
        }
        
        /// <summary>
        /// Konstruktor klasy <see cref="BluetoothCommunicationPort"/> przygotowujący instancję klasy z parametrami kanału komunikacyjnego (z ograniczonym zestawem tylko do Bluetooth).
        /// </summary>
        public BluetoothCommunicationPort(BluetoothDevice device,
            int baudRate, 
            int dataBits, 
            Parity parity,
            StopBits stopBits,
            int readTimeout, 
            int writeTimeout, 
            int readIntervalTimeout)
        {
            Device = device;
            Parameters = new BluetoothCommunicationPortParameters
            {
                Address = device.Address,
                MeterBaudRate = baudRate,
                DataBits = dataBits,
                Parity = parity,
                StopBits = stopBits,
                ReadTimeout = readTimeout,
                WriteTimeout = writeTimeout,
                ReadIntervalTimeout = readIntervalTimeout
            };
        }

        /// <summary>
        /// Konstruktor <see cref="BluetoothCommunicationPort"/> przygotowujący instancję z wykorzystaniem obiektu 
        /// <see cref="BluetoothCommunicationPortParameters"/> zawierającego parametry kanału komunikacyjnego (walidowane w klasie)
        /// </summary>
        public BluetoothCommunicationPort(
            BluetoothCommunicationPortParameters parameters,
            Context context)
        {
            // A null argument is replaced by a default parameters object, so Parameters is never
            // null after this constructor.
            if (parameters == null)
            {
                parameters = new BluetoothCommunicationPortParameters();
            }

            Parameters = parameters;

            Context = context;

            // The device is resolved from the bonded devices by address. The result is not checked
            // here, so a missing device only surfaces when Open uses it.
            Device = BluetoothManagerHelper.GetBondedDeviceByAddress(parameters.Address, context);
        }

        /// <summary>
        /// The port's name is simply its current address.
        /// </summary>
        public string Name => Address;

        public string Address
        {
            get { return GetCommunicationParameter(ParameterId.ADDRESS); }
            set { SetCommunicationParameter(ParameterId.ADDRESS, value); }
        }

        public int ReadTimeout
        {
            // Timeouts are stored as text and parsed on every read. If Parameters were null,
            // GetCommunicationParameter would return null and int.Parse would throw
            // ArgumentNullException.
            get { return int.Parse(GetCommunicationParameter(ParameterId.READ_TIMEOUT)); }
            set { SetCommunicationParameter(ParameterId.READ_TIMEOUT, value.ToString()); }
        }

        public int ReadIntervalTimeout
        {
            get { return int.Parse(GetCommunicationParameter(ParameterId.READ_INTERVAL_TIMEOUT)); }
            set { SetCommunicationParameter(ParameterId.READ_INTERVAL_TIMEOUT, value.ToString()); }
        }

        public int WriteTimeout
        {
            get { return int.Parse(GetCommunicationParameter(ParameterId.WRITE_TIMEOUT)); }
            set { SetCommunicationParameter(ParameterId.WRITE_TIMEOUT, value.ToString()); }
        }

        public virtual void Open()
        {
            try
            {
                // An already connected socket is left untouched. Only the disconnected case
                // rebuilds the socket.
                if (!IsOpened())
                {
                    // A socket that exists but is not connected is closed and disposed before a
                    // new one is made, so it is not leaked.
                    if (Socket != null)
                    {
                        Socket.Close();
                        Socket.Dispose();
                        Socket = null;
                    }

                    CreateDeviceSocket();

                    // Connection must succeed before the log entry and the remote configuration
                    // hook run. An exception here skips both and lands in the catch below.
                    TryConnectToDevice();

                    CommunicationLogManager.Log("BLUETOOTH.OPEN", "Port został otwarty.", true);

                    ConfigureBluetoothRemoteDevice();
                }
                else
                {
                    CommunicationLogManager.Log("BLUETOOTH.OPEN","Port komunikacyjny jest już otwarty.",true);
                }
            }
            catch (Exception ex)
            {
                CommunicationLogManager.Log("BLUETOOTH.OPEN","Błąd otwarcia portu. " + ex,true);
                // Every failure, including the final rethrow from TryConnectToDevice, reaches the
                // caller wrapped as CommunicationPortException with the cause as inner exception.
                throw new CommunicationPortException(Messages.msgUnsuccessfulPortOpening, ex);
            }
        }

        private void CreateDeviceSocket()
        {
            // This fixed service UUID selects the remote RFCOMM service.
            // SetCommunicationPortParameter uses the same value.
            UUID uuid = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");
            Socket = Device.CreateRfcommSocketToServiceRecord(uuid);
            // Pauses 500 ms after creating the socket, before the first connection attempt.
            Thread.Sleep(500);
        }

        private void TryConnectToDevice()
        {
            // Makes up to five attempts. Trace: attempt 1 throws, is logged, and the loop sleeps
            // 100 ms. Attempt 2 connects and sleeps 200 ms. Attempt 3 sees IsConnected and breaks.
            int numberOfAttempts = 5;

            for (int i = 1; i <= numberOfAttempts; i++)
            {
                try
                {
                    // This check is what ends the loop early once a previous attempt has
                    // connected.
                    if (Socket.IsConnected)
                        break;

                    Socket.Connect();
                    Thread.Sleep(200);
                }
                catch (System.Exception ex)
                {
                    Logger.Error($"Błąd nawiązania połączenia po raz {i}. ",ex);
                    if (i == numberOfAttempts)
                    {
                        // Only the fifth failure propagates, with its original stack trace, to
                        // Open. Earlier failures are logged and retried.
                        throw;
                    }
                    Thread.Sleep(100);
                    continue;
                }
            }
        }

        /// <summary>
        /// Konfiguracja parametrów transmisji po stronie odbiorcy (HC12 - BLE). Metoda wywoływana po pomyślnym nawiązaniu połączenia.
        /// </summary>
        protected virtual void ConfigureBluetoothRemoteDevice()
        {

        }

        public virtual void Close()
        {
            try
            {
                // Closing an already closed port only logs. Socket is still cleared below either
                // way.
                if (IsOpened())
                {
                    // Order matters: buffers are flushed while the streams are still open, then
                    // the streams and socket are closed, then the socket is disposed.
                    ClearBuffers();
                    CloseSocket();
                    Dispose();
                    Thread.Sleep(100);

                    CommunicationLogManager.Log("BLUETOOTH.CLOSE", "Port został zamknięty.",true);
                }
                else
                {
                    CommunicationLogManager.Log("BLUETOOTH.CLOSE", "Port jest już zamknięty.", true);
                }
                // Nulling the socket makes IsOpened false and forces the next Open to create a new
                // socket.
                Socket = null;
            }
            catch (Exception ex)
            {
                // Close never throws. Errors are only logged, and Socket is not cleared when the
                // exception comes from an earlier step.
                CommunicationLogManager.Log("BLUETOOTH.CLOSE", "Błąd zamknięcia portu. " + ex, true);
            }
        }

        public virtual bool IsOpened()
        {
            if (Socket == null)
            {
                return false;
            }

            // A socket that exists but has dropped its connection counts as closed, so Write and
            // Read will reopen it.
            return Socket.IsConnected;
        }

        private void CloseSocket()
        {
            if (Socket == null) return;

            try
            {
                // Each stream is closed in its own try, so a failure closing the input stream
                // still lets the output stream and the socket be closed.
                Socket.InputStream.Close();
            }
            catch (Exception)
            {
            }

            try
            {
                Socket.OutputStream.Close();
            }
            catch (Exception)
            {
            }

            Socket.Close();
        }

        /// <summary>
        /// Disposes the socket but does not null the field. Close is what also clears it.
        /// </summary>
        public virtual void Dispose()
        {
            try
            {
                if (Socket == null)
                {
                    return;
                }

                Socket.Dispose();
                CommunicationLogManager.Log("BLUETOOTH.DISPOSE", "Port został zwolniony.", true);
            }
            catch (Exception ex)
            {
                CommunicationLogManager.Log("BLUETOOTH.DISPOSE", "Błąd zwalniania portu. " + ex, true);
            }
        }

        /// <summary>
        /// The waitEstimatedTransmitTime flag is ignored; this overload just forwards to
        /// Write(byte[]).
        /// </summary>
        public virtual void Write(byte[] buffer, bool waitEstimatedTransmitTime = false)
        {
            Write(buffer);
        }

        public virtual void Write(byte[] buffer)
        {
            try
            {
                // Null or empty input only logs an empty entry and returns, without opening the
                // port.
                if (buffer == null || buffer.Length == 0)
                {
                    CommunicationLogManager.Log("BLUETOOTH.WRITE", "", true);
                    return;
                }

                if (!IsOpened())
                {
                    Open();
                }

                // Both streams are flushed before the payload is written, and the output is
                // flushed again afterwards so the bytes leave before the write is logged.
                Socket.InputStream.Flush();

                Socket.OutputStream.Flush();

                Socket.OutputStream.Write(buffer, 0, buffer.Length);

                Socket.OutputStream.Flush();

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
                throw new CommunicationPortException(Messages.msgUnsuccessfulDataSending, ex);
            }
        }

        /// <summary>
        /// Reads exactly numberOfBytes bytes or throws. Zero returns an empty array without opening
        /// the port.
        /// </summary>
        public virtual byte[] Read(int numberOfBytes)
        {
            Stopwatch stopwatch = new Stopwatch();
            int numberReadCharacters = 0;
            byte[] buffer = new byte[numberOfBytes];

            try
            {
                if (numberOfBytes == 0)
                {
                    return new byte[0];
                }

                if (!IsOpened())
                {
                    Open();
                }

                // The Java stream supplies Available and Read, and the .NET wrapper supplies the
                // IsDataAvailable check used in the loop.
                Java.IO.InputStream stream = AndroidHelper.GetJavaInputStream(Socket.InputStream);
                InputStream inputStream = Socket.InputStream;

                stopwatch.Start();

                // The loop ends when the buffer is full or ReadTimeout elapses. Each pass sleeps
                // ReadIntervalTimeout once, and twice when no data is waiting, so the real wait
                // can overshoot ReadTimeout by up to two intervals.
                while (stopwatch.ElapsedMilliseconds < ReadTimeout && numberReadCharacters < numberOfBytes)
                {
                    Thread.Sleep(ReadIntervalTimeout);

                    if (!inputStream.IsDataAvailable())
                    {
                        Thread.Sleep(ReadIntervalTimeout);
                        continue;
                    }

                    int available = stream.Available();
                    int rest = numberOfBytes - numberReadCharacters;

                    // Caps the chunk so it never overruns the buffer. Example: asking for 10 bytes
                    // with 6 already read and 8 available reads only 4.
                    if (available > rest)
                    {
                        available = rest;
                    }

                    // Read returns the number of bytes actually copied, which may be fewer than
                    // requested. The loop continues from the new offset.
                    numberReadCharacters += stream.Read(buffer, numberReadCharacters, available);
                }

                // Getting no bytes and getting only some bytes are both reported as
                // TimeoutException, with different messages.
                if (numberReadCharacters == 0)
                {
                    throw new TimeoutException("Brak odczytu danych.");
                }

                if (numberReadCharacters < numberOfBytes)
                {
                    throw new TimeoutException("Nie wszystkie dane zostały odczytane.");
                }

                CommunicationLogManager.LogRaw("BLUETOOTH.READ", buffer, true);

                return buffer;
            }
            catch (Exception ex)
            {
                string logMessage = "Błąd odczytu danych z portu. " + CommonMethods.GetCompleteExceptionMessage(ex);

                // Any partial data is added to the log as hex. BitConverter dashes are removed,
                // and the unread tail appears as zeros.
                if (numberReadCharacters > 0)
                {
                    string dataReceived = BitConverter.ToString(buffer).Replace("-", "");
                    logMessage += Environment.NewLine + "Odczytane dane: " + dataReceived;
                }

                CommunicationLogManager.Log("BLUETOOTH.READ", logMessage, true);

                // CommonMethods.IsTimeoutException decides whether the caller gets a
                // TimeoutException or a CommunicationPortException. Both carry the original as
                // inner exception.
                if (CommonMethods.IsTimeoutException(ex))
                {
                    throw new TimeoutException(Messages.msgUnsuccessfulDataReceiving, ex);
                }

                throw new CommunicationPortException(Messages.msgUnsuccessfulDataReceiving, ex);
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
        /// Reads one burst of unknown length. It returns what has gathered as soon as a poll finds
        /// no more data, and returns an empty array rather than throwing if ReadTimeout passes with
        /// nothing received.
        /// </summary>
        public virtual byte[] Read()
        {
            Stopwatch stopwatch = new Stopwatch();
            List<byte> buffer = new List<byte>();

            try
            {
                if (!IsOpened())
                {
                    Open();
                }

                InputStream inputStream = Socket.InputStream;

                stopwatch.Start();

                while (stopwatch.ElapsedMilliseconds < ReadTimeout)
                {
                    if (!inputStream.IsDataAvailable())
                    {
                        // A quiet poll after data has arrived ends the burst. Bytes separated by a
                        // gap longer than ReadIntervalTimeout are returned by separate calls.
                        if (buffer.Count>0)
                        {
                            return buffer.ToArray();
                        }

                        Thread.Sleep(ReadIntervalTimeout);
                        continue;
                    }

                    Java.IO.InputStream stream = AndroidHelper.GetJavaInputStream(inputStream);

                    // Without a Java stream the available count cannot be read, so the method
                    // returns an empty array.
                    if (stream == null)
                    {
                        return new byte[0];
                    }

                    int available = stream.Available();

                    // A wrapper that reports data while Available is zero is treated the same as
                    // no data.
                    if (available==0)
                    {
                        if (buffer.Count > 0)
                        {
                            return buffer.ToArray();
                        }

                        Thread.Sleep(ReadIntervalTimeout);
                        continue;
                    }

                    byte[] tempBuffer = new byte[available];

                    // The return value of Read is not checked, so the full chunk is logged and
                    // appended as if all available bytes were copied.
                    stream.Read(tempBuffer, 0, available);

                    CommunicationLogManager.LogRaw("BLUETOOTH.READ", tempBuffer, true);

                    buffer.AddRange(tempBuffer);

                    // Sleeps before the next poll, giving the device time to send the rest of the
                    // burst.
                    Thread.Sleep(ReadIntervalTimeout);
                }
                
                if (buffer.Count==0)
                {
                    return new byte[0];
                }

                return buffer.ToArray();
            }
            catch (Exception ex)
            {
                string logMessage = "Błąd odczytu danych z portu. " + CommonMethods.GetCompleteExceptionMessage(ex);
                
                if (buffer.Count > 0)
                {
                    string dataReceived = BitConverter.ToString(buffer.ToArray()).Replace("-", "");
                    logMessage += Environment.NewLine + "Odczytane dane: " + dataReceived;
                }

                CommunicationLogManager.Log("BLUETOOTH.READ", logMessage, true);

                if (CommonMethods.IsTimeoutException(ex))
                {
                    throw new TimeoutException(Messages.msgUnsuccessfulDataReceiving, ex);
                }

                throw new CommunicationPortException(Messages.msgUnsuccessfulDataReceiving, ex);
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
        /// Safe to call before Open or after Close, since a null socket returns at once. Flush
        /// errors are logged and swallowed.
        /// </summary>
        public virtual void ClearBuffers()
        {
            try
            {
                if (Socket == null)
                {
                    return;
                }

                Socket.InputStream.Flush();

                Socket.OutputStream.Flush();

                CommunicationLogManager.Log("BLUETOOTH.CLEAR", "Bufory zostały wyczyszczone.", true);
            }
            catch (Exception ex)
            {
                CommunicationLogManager.Log("BLUETOOTH.CLEAR", "Błąd czyszczenia buforów. " + ex, true);
            }
        }

        public virtual bool IsDataAvailable()
        {
            // False covers both "no data" and every case where NumberOfAvailableBytes falls back
            // to zero.
            return NumberOfAvailableBytes() != 0;
        }

        public virtual int NumberOfAvailableBytes()
        {
            try
            {

                // A closed port reports zero instead of opening itself, unlike Read and Write.
                if (!IsOpened())
                {
                    return 0;
                }

                // The socket's input stream is not disposed here, so Read and Write called
                // afterwards can still use that stream.
                var inputStream = Socket.InputStream;
                if (!inputStream.IsDataAvailable())
                {
                    CommunicationLogManager.Log("BLUETOOTH.DATA.AVAILABLE","Brak danych dostępnych do odczytu.",true);

                    return 0;
                }

                var stream = AndroidHelper.GetJavaInputStream(inputStream);

                if (stream == null)
                {
                    CommunicationLogManager.Log("BLUETOOTH.DATA.AVAILABLE","Brak informacji nt. ilości danych dostępnych do odczytu.", true);

                    return 0;
                }

                // Takes the count from the Java stream's Available. Each check writes a log entry,
                // so polling this method adds one log line per call.
                var availableBytes = stream.Available();

                CommunicationLogManager.Log("BLUETOOTH.DATA.AVAILABLE","Ilość danych dostępnych do odczytu: " + availableBytes + "B", true);

                return availableBytes;
            }
            catch (Exception ex)
            {
                CommunicationLogManager.Log("BLUETOOTH.DATA.AVAILABLE", "Błąd podczas weryfikacji danych dostępnych do odczytu . " + ex, true);
                // Errors are logged and reported as zero, so callers cannot tell a failure from an
                // empty buffer.
                return 0;
            }
        }

        public string GetCommunicationParameter(ParameterId parameterId)
        {
            // Returns null when no parameters exist. The int properties cannot parse that null.
            if (Parameters == null)
            {
                return null;
            }

            return Parameters.GetParameter(parameterId);
        }

        public void SetCommunicationParameter(ParameterId parameterId, string parameterValue)
        {
            // Setting any parameter creates a default parameters object first if none exists.
            if (Parameters == null)
            {
                Parameters = new BluetoothCommunicationPortParameters();
            }

            // An unchanged value is ignored before reaching SetCommunicationPortParameter, so
            // setting the same address again does not close or recreate the socket.
            if (GetCommunicationParameter(parameterId) == parameterValue)
            {
                return;
            }

            Parameters.SetParameter(parameterId, parameterValue);
            // The value is stored first and then applied, so a failure while applying leaves the
            // new value recorded.
            SetCommunicationPortParameter(parameterId, parameterValue);
        }

        /// <summary>
        /// Metoda służy do zmiany parametrów kanału komunikacyjnego portu określonych w parametrze metody.
        /// </summary>
        protected virtual void SetCommunicationPortParameter(ParameterId parameterId, string parameterValue)
        {
            // Of all parameters, only an address change acts on the port. Timeouts take effect
            // simply because Read parses them on each use.
            if (parameterId == ParameterId.ADDRESS)
            {
                BluetoothDevice device = BluetoothManagerHelper.GetBondedDeviceByAddress(parameterValue, Context);

                // An open connection to the old device is closed before the socket is replaced.
                if (IsOpened())
                {
                    Close();
                }

                UUID uuid = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");
                // The new socket is created but not connected. Open later finds it disconnected,
                // disposes it and builds another from Device.
                Socket = device.CreateRfcommSocketToServiceRecord(uuid);
                Device = device;
            }
        }
    }
}
