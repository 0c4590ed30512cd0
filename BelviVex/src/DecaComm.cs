using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

using Dorvinex;

namespace BelviVex
{
    /// <summary>
    /// Base for serial command/response protocols: a command goes out as one line, the device
    /// echoes it, sends its reply and ends with a prompt character. Members marked Synchronized
    /// lock on the instance, so calls from several threads run one at a time.
    /// </summary>
    public abstract class DecaComm : IDisposable
    {
        #region Constants

        /// <summary>
        /// Marks the end of every reply. Reads that stop here rely on the device sending no other
        /// '&gt;' in its replies.
        /// </summary>
        public const char PromptChar = '>';

        #endregion

        #region Structs and Enums

        public struct Version
        {
            public string Type;
            public int Major;
            public int Minor10;
            public int Minor1;

            /// <summary>
            /// Packs the version into one comparable number: version 3.25 gives 3*100 + 2*10 + 5 =
            /// 325. Minor10 and Minor1 are single digits, so the order holds.
            /// </summary>
            public int GetWholeVersionNum()
            {
                return Major * 100 + Minor10 * 10 + Minor1;
            }
        }

        /// <summary>
        /// Member order matters only for the wire value: SetBaud sends the enum's ordinal (B9600 =
        /// 0 ... B115200 = 4), not the rate.
        /// </summary>
        public enum Baud
        {
            B9600,
            B19200,
            B38400,
            B57600,
            B115200
        }

        /// <summary>
        /// Represents a good/bad state.
        /// </summary>
        public enum State
        {
            GOOD,
            BAD,
            UNKNOWN
        }

        #endregion

        #region Instance Variables

        protected AldatorSerial _DecaSerial;
        protected DecaLog _Log;
        private AldatorCommLog _CommLog;

        #endregion

        #region Public Properties

        /// <summary>
        /// The AldatorCommLog file... !!!!!!!!
        /// </summary>
        public AldatorCommLog CommLog
        {
            get
            {
                // Fails the assertion when no log has been set. SendCommand reads the field
                // directly and skips logging instead.
                Trace.Assert(_CommLog != null, "DecaComm._CommLog is null!");
                return _CommLog;
            }
            set
            {
                _CommLog = value;
            }
        }

        #endregion

        #region EventStuff

        /// <summary>
        /// Occurs when the device status has changed.
        /// </summary>
        public event EventHandler StatusChanged = null;

        /// <summary>
        /// Raises the <see cref="StatusChanged"/> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> object that contains the event data.</param>
        protected virtual void OnStatusChanged(System.EventArgs e)
        {
            if (StatusChanged != null)
            {
                StatusChanged(this, e);
            }
        }

        #endregion

        #region Status Property

        /// <summary>
        /// Represents whether this device is connected.  Also signals StatusChanged event.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                // Also checks the port itself, so a port that closed underneath still reads as
                // disconnected even though the flag was never cleared.
                return _IsConnected && _DecaSerial.IsOpen;
            }
            set
            {
                // StatusChanged is raised only on a real change. The port is closed below whenever
                // the flag is false, even if it already was.
                if (_IsConnected != value)
                {
                    _IsConnected = value;
                    OnStatusChanged(EventArgs.Empty);
                }

                if (!_IsConnected)
                {
                    _DecaSerial.Close();
                }
            }
        }
        protected bool _IsConnected;

        #endregion

        #region Constructors

        /// <summary>
        /// DecaComm constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected DecaComm(string portName, DecaLog log)
        {
            try
            {
                _DecaSerial = new AldatorSerial(portName);
                _Log = log;
                // Runs before any event subscriber could exist, so no event fires here. The port
                // is closed until a subclass connects.
                IsConnected = false;
                // A global switch: range checks elsewhere throw instead of returning false once
                // any instance is built.
                RangeChecker.ThrowException = true;
            }
            catch (Exception e)
            {
                throw new BelviVexException(this, "Failed to instantiate DecaComm.", e);
            }
        }

        #endregion

        #region Connection Methods

        /// <summary>
        /// Connects to the dorvinex device, sets the current port name for the serial port.
        /// </summary>
        /// <param name="commPort"></param>
        public abstract void Connect(string commPort);

        /// <summary>
        /// Connects to the Dorvinex device using the current port name.
        /// </summary>
        public abstract void Connect();

        /// <summary>
        /// Disconnects from Dorvinex device.
        /// </summary>
        public abstract void Disconnect();

        /// <summary>
        /// Number of attempts, not extra retries. At 1, a failed call is wrapped in
        /// RetryFailedException after the single attempt. At 0, the single attempt is made and its
        /// failure is thrown unwrapped.
        /// </summary>
        public int MaxNumRetries = 1;

        #endregion

        #region Serial Methods
        
        /// <summary>
        /// Registers a serial event which will be fired whenever text is received
        /// over the serial port.
        /// </summary>
        /// <param name="serialEventHandler">Method to run when text is received.</param>
        /// <param name="text">The text to watch for.</param>
        public void RegisterSerialEvent(SerialEvent.SerialEventHandler serialEventHandler, string text)
        {
            _DecaSerial.SerialEvents.Add(new SerialEvent(serialEventHandler, text));
        }
        #endregion

        #region Logins and Logouts

        /// <summary>
        /// Only functional on 10a.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public virtual void Login(string username, string password) { }

        /// <exception cref="LostConnectionException"></exception>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void GetPrompt()
        {
            try
            {
                // Sends an empty line and waits for the prompt. Any failure, including an
                // exhausted retry, ends up as LostConnectionException and marks the device
                // disconnected.
                for (int i = 0; i < Math.Max(MaxNumRetries, 1); i++)
                {
                    try
                    {
                        SendCommand("", true);
                        _DecaSerial.ReadTo(PromptChar.ToString());
                        break; // success!
                    }
                    catch (Exception e)
                    {
                        if (i >= MaxNumRetries - 1)
                        {
                            if (MaxNumRetries == 0)
                            {
                                throw;
                            }
                            throw new RetryFailedException(this, "GetPrompt()", e, true);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                IsConnected = false;
                throw new LostConnectionException(this, "Lost connection", e);
            }
        }


        /// <summary>
        /// Authenticates with the device.
        /// </summary>
        /// <param name="password">The public key.</param>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public virtual void Login(string password)
        {
            SendStandardCommand("login " + password, true);
        }

        /// <summary>
        /// Tells the device that no more actions will be taken.  Required
        /// befor disconnecting.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public virtual void Logout()
        {
            SendStandardCommand("logout", true);
        }

        #endregion

        #region Firmware Methods

        public bool IsFirmwareGood(bool init)
        {
            // Returns true only for "Code Good!". "Code Corrupt!" gives false, and any other reply
            // throws.
            string command = (init) ? "post -init" : "post";
            return SendCommandCheckResponse(command, true, "Code Good!", "Code Corrupt!") == 0;
        }
        #endregion

        #region Time and Date Methods

        #region Time

        /// <summary>
        /// Sets the time on the device - 24 hr.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public virtual void SetTime(DateTime dateTime)
        {
            // Sends hours, minutes and seconds without zero padding, e.g. 9:5:3 for 09:05:03.
            SendStandardCommand(string.Format("set -t {0}:{1}:{2}", dateTime.Hour, dateTime.Minute, dateTime.Second), true);
        }

        /// <summary>
        /// Returns a DateTime object representing the time on the device.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public virtual DateTime GetTime()
        {
            return StringToDateTime(SendCommandGetLine("get -t", false));
        }

        /// <summary>
        /// Converts a time string from the device, in the H:M:S form SetTime sends, into a DateTime
        /// on the current date.
        /// </summary>
        public DateTime StringToDateTime(string dateTimeStr)
        {
            return DateTime.ParseExact(dateTimeStr, "H:m:s", System.Globalization.CultureInfo.InvariantCulture);
        }

        #endregion

        #region Date

        /// <summary>
        /// Sets the date on the device.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public virtual void SetDate(DateTime dateTime)
        {
            // Year-month-day without padding, e.g. 2024-3-7.
            SendStandardCommand(string.Format("set -d {0}-{1}-{2}", dateTime.Year, dateTime.Month, dateTime.Day), true);
        }

        #endregion

        #region Decaseconds

        /// <summary>
        /// Sets the microcontroller's time in decaseconds.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public virtual void SetDecaTime(uint decaTicks)
        {
            SendStandardCommand(string.Format("set -sec {0}", decaTicks), true);
        }

        /// <summary>
        /// Returns the microcontroller's decasecond clock.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public virtual long GetDecaTime()
        {
            // Parsed as a signed 32-bit int, so a tick count above int.MaxValue makes the parse
            // fail. GetTimeDecaSec reads the same value as uint.
            return SendCommandGetInt("get -sec", true);
        }

        /// <summary>
        /// Returns the microcontroller's decasecond clock.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public virtual uint GetTimeDecaSec()
        {
            return SendCommandGetUint("get -sec", true);
        }

        #endregion

        #endregion

        #region Get Methods

        /// <summary>
        /// Returns a Ver struct which contains the type of logger (Logger or Radio), and
        /// the firmware version.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public Version GetVer()
        {
            Version version = new Version();

            // Retries the whole exchange, including the parse, so a garbled reply is asked for
            // again rather than failing at once.
            for (int i = 0; i < Math.Max(MaxNumRetries, 1); i++)
            {
                try
                {
                    string response = SendCommandGetLine("get -ver", false);

                    // Expects a word, a space, then major.minor as "digits.digit digit". For
                    // example, "Logger 3.25b" gives Type "Logger", Major 3, Minor10 2, Minor1 5.
                    // Only the first two minor digits are read.
                    System.Text.RegularExpressions.Regex r =
                        new System.Text.RegularExpressions.Regex("^(\\w+)\\s(\\d+)[.](\\d)(\\d).*$");

                    System.Text.RegularExpressions.Match m = r.Match(response);

                    // Parse failures are turned into UnexpectedResponse. An UnexpectedResponse is
                    // rethrown as is, so it is not wrapped twice.
                    try
                    {
                        if (m.Success == false || m.Groups.Count < 5)
                            throw new UnexpectedResponse(this, "get -ver", response, null);
                        version.Type = m.Groups[1].Value;
                        version.Major = Int32.Parse(m.Groups[2].Value);
                        version.Minor10 = Int32.Parse(m.Groups[3].Value);
                        version.Minor1 = Int32.Parse(m.Groups[4].Value);
                    }
                    catch (UnexpectedResponse)
                    {
                        throw;
                    }
                    catch (Exception)
                    {
                        throw new UnexpectedResponse(this, "get -ver", response, null);
                    }
                    break; // success!
                }
                catch (Exception e)
                {
                    if (i >= MaxNumRetries - 1)
                    {
                        if (MaxNumRetries == 0)
                        {
                            throw;
                        }
                        throw new RetryFailedException(this, "GetVer()", e, true);
                    }
                }
            }
            return version;
        }

        /// <summary>
        /// Returns the serial number of the device.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public string GetSN()
        {
            return SendCommandGetLine("get -sn", true);
        }

        /// <summary>
        /// Returns the deviceName of the device.
        /// </summary>
        public string GetDeviceName()
        {
            throw new NotImplementedException("GetDeviceName");
        }

        /// <summary>
        /// Returns the string of the device.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public string GetInstName()
        {
            return SendCommandGetLine("get -i", true);
        }

        #endregion

        #region Set Methods

        /// <summary>
        /// Sets the serial number of the device.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public void SetSN(string sn)
        {
            // Quotes values that contain a space so the device reads them as one argument. Quotes
            // inside the value are not escaped.
            SendStandardCommand("set -sn " + (sn.Contains(" ") ? ("\"" + sn + "\"") : sn), true);
        }

        /// <summary>
        /// Sets the string of the device.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public void SetInstName(string instName)
        {
            // Throws before sending when the name is over 8 characters. A null name throws
            // NullReferenceException here.
            if(instName.Length>8)
                throw new DecaException(instName + " is longer than " + 8 + " characters");
            SendStandardCommand("set -i " + (instName), true);
        }

        /// <summary>
        /// Sets the baud rate of the Dorvinex device.  Do not follow up with get
        /// prompt because it needs to switch baud rate locally first.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SetBaud(Baud baud)
        {
            // Only the device's "OK", which still comes at the old rate, is read before the local
            // rate changes. No prompt is read afterwards, because it arrives at the new rate.
            for (int i = 0; i < Math.Max(MaxNumRetries, 1); i++)
            {
                try
                {
                    // Send the command to set the baud rate
                    string command = "set -baud " + (int)baud;
                    SendCommand(command, false);
                    // Discards the echoed command line. The second line is the reply.
                    _DecaSerial.ReadLine();
                    string response = _DecaSerial.ReadLine();

                    // check for "OK"
                    if (response.Contains("OK") == false)
                        throw new UnexpectedResponse(this, command, response, null);

                    // An enum value outside the listed cases leaves the local rate unchanged, even
                    // though the device may already have switched.
                    switch (baud)
                    {
                        case Baud.B9600:
                            _DecaSerial.BaudRate = 9600;
                            break;
                        case Baud.B19200:
                            _DecaSerial.BaudRate = 19200;
                            break;
                        case Baud.B38400:
                            _DecaSerial.BaudRate = 38400;
                            break;
                        case Baud.B57600:
                            _DecaSerial.BaudRate = 57600;
                            break;
                        case Baud.B115200:
                            _DecaSerial.BaudRate = 115200;
                            break;
                    }

                    // SetBaud doesn't return a carriage return.
                    _DecaSerial.WriteLine("");

                    break; // success!
                }

                catch (Exception e)
                {
                    if (i >= MaxNumRetries - 1)
                    {
                        if (MaxNumRetries == 0)
                        {
                            throw;
                        }
                        throw new RetryFailedException(this, "SetBaud()", e, true);
                    }
                }
            }
        }
        #endregion

        #region Data Methods

        /// <summary>
        /// Erases data from the devices dataflash memory.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual void EraseData()
        {
            // Two-step confirmation: the device must ask the question before "yes" is sent.
            // Neither step retries, so a half-done exchange is not repeated.
            SendCommandCheckResponse("erase", false, "Erase memory (yes/no)?");
            // Index 1 means the device reported a failure. Any reply other than the two listed
            // throws UnexpectedResponse instead.
            if (SendCommandCheckResponse("yes", false, "OK", "DataFlash FAIL") == 1)
            {
                throw new BelviVexException("Could not erase data on device.  Dataflash failed.");
            }
        }

        #region Enumeration
        /// <summary>
        /// gets the number of defined records in the logger.
        /// </summary>
        public uint GetNumRecords()
        {
            uint numRecords = SendCommandGetUint("dump -enum -all", true);
            return numRecords;
        }
        /// <summary>
        /// gets the number of defined and unsent records in the logger.
        /// </summary>
        public uint GetNumNewRecords()
        {
            uint numNewRecords = SendCommandGetUint("dump -enum -new", true);
            return numNewRecords;
        }
        /// <summary>
        /// gets the number of defined records after the supplied start recordId
        /// </summary>
        public uint GetNumRecords(uint startRecordId)
        {
            uint numRecords = SendCommandGetUint(String.Format("dump -enum -range {0}", startRecordId), true);
            return numRecords;
        }
        #endregion

        /// <summary>
        /// Requests the logger to send data packets after the end of the command.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public void DumpWrite()
        {
            // The only accepted reply is the literal "0 0".
            SendCommandCheckResponse("dump -write", true, "0 0");
        }

        /// <summary>
        /// Returns the record id of memory the flash reading cursor is currently
        /// pointing to.
        /// </summary>
        /// <returns>record id</returns>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public uint DumpRID()
        {
            return SendCommandGetUint("dump -rid", true);
        }

        /// <summary>
        /// Returns the event id of memory the flash reading cursor is currently
        /// pointing to.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public int DumpEID()
        {
            return SendCommandGetInt("dump -eid", true);
        }

        /// <summary>
        /// Returns the data from the dataflash on the current page.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<string> DumpPage(int? pageNumber)
        {
            // A null page asks for the current page. SendStandardCommand expects a single "OK"
            // line, and the page lines are then read by GetResponse.
            SendStandardCommand((pageNumber != null) ? "dump -page " + pageNumber : "dump -page", false);

            return GetResponse();
        }

        #endregion

        #region Send and Receive Methods

        /// <summary>
        /// Marks the device as disconnected and closes the serial port.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Dispose()
        {
            // Setting the flag to false always closes the port, whatever the flag was before.
            IsConnected = false;
        }

        /// <summary>
        /// Convenience method for sending standard commands which return "OK" or "ERROR".
        /// </summary>
        /// <param name="command">The command to send to the device.</param>
        /// <param name="retry">Whether or the communications layer can retry command if an exception is thrown..</param>
        public abstract void SendStandardCommand(string command, bool retry);

        /// <summary>
        /// Sends a command to the device.  Do not include the starting "#" or the 
        /// trailing carriage return.
        /// </summary>
        /// <exception cref="LostConnectionException"></exception>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SendCommand(string command, bool retry)
        {
            try
            {
                if (_CommLog != null)
                {
                    // Masks login passwords in the comm log. Only commands starting with "login "
                    // followed by a space are masked.
                    _CommLog.Log((command != null && command.StartsWith("login ")) ? "login ********" : command);
                }

                Trace.Assert(command != null);

                // Unsolicited text waiting in the input buffer is passed to the registered serial
                // events before the command goes out. This keeps the old text out of the new reply
                // and still lets watchers see it.
                _DecaSerial.SerialEvents.HandleEvents(_DecaSerial.ReadExisting());
                _DecaSerial.DiscardOutBuffer();
                _DecaSerial.WriteLine(command);
            }
            catch (InvalidOperationException e)
            {
                // The serial port throws InvalidOperationException when it is closed, so this is
                // treated as a lost connection. Any other failure becomes a generic
                // BelviVexException.
                IsConnected = false;
                throw new LostConnectionException(this, _DecaSerial.PortName + " is no longer open.", e);
            }
            catch (Exception e)
            {
                throw new BelviVexException(this, "SendCommand() failed.", e);
            }
        }

        /// <summary>
        /// Convenience method for sending a command and checking response strings.
        /// </summary>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        /// <returns>int index of expectedResponses or -1 if command wasn't found.</returns>
        public int SendCommandCheckResponse(string command, bool retry, params string[] expectedResponses)
        {
            int index = -1;

            for (int i = 0; i < Math.Max(MaxNumRetries, 1); i++)
            {
                try
                {
                    string response = String.Empty;
                    try
                    {
                        // The inner call gets no retries; this loop owns the retries. If a later
                        // attempt runs, index is not reset.
                        response = SendCommandGetLine(command, false);
                        for (int j = 0; j < expectedResponses.Length; j++)
                        {
                            if (response == expectedResponses[j])
                            {
                                index = j;
                                break;
                            }
                        }

                        if (index == -1)
                        {
                            // Replies must match one of the expected values exactly; no trimming
                            // or case folding is done.
                            throw new UnexpectedResponse(command, response);
                        }
                    }
                    catch (ErrorResponseException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        throw new UnexpectedResponse(this, command, response, e);
                    }
                    break; // success!
                }
                catch (Exception e)
                {
                    // An ErrorResponseException from the device also ends up here and is retried
                    // when retry is true.
                    if (!retry || MaxNumRetries == 0)
                    {
                        throw;
                    }

                    if (i >= MaxNumRetries - 1)
                    {
                        throw new RetryFailedException(this, "SendCommandCheckResponse()", e, true);
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// Convenience method for sending a command expecting an integer response.
        /// </summary>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public int SendCommandGetInt(string command, bool retry)
        {
            int response = 0;
            for (int i = 0; i < Math.Max(MaxNumRetries, 1); i++)
            {
                try
                {
                    string responseString = String.Empty;
                    try
                    {
                        responseString = SendCommandGetLine(command, false);
                        // Parses the whole line with the current culture, so surrounding text
                        // makes the parse fail.
                        response = Int32.Parse(responseString);
                    }
                    catch (ErrorResponseException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        throw new UnexpectedResponse(this, command, responseString, e);
                    }
                    break; // success!
                }
                catch (Exception e)
                {
                    if (!retry || MaxNumRetries == 0)
                    {
                        throw;
                    }

                    if (i >= MaxNumRetries - 1)
                    {
                        throw new RetryFailedException(this, "SendCommandGetInt()", e, true);
                    }
                }
            }
            return response;
        }


        /// <summary>
        /// Convenience method for sending a command expecting an unsigned integer response.
        /// </summary>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public uint SendCommandGetUint(string command, bool retry)
        {
            uint response = 0;
            for (int i = 0; i < Math.Max(MaxNumRetries, 1); i++)
            {
                try
                {
                    string responseString = String.Empty;
                    try
                    {
                        responseString = SendCommandGetLine(command, false);
                        // Only the first space-separated token is parsed, so a trailing unit or
                        // extra field is ignored: "120 records" gives 120.
                        responseString = responseString.Split(' ')[0];
                        response = UInt32.Parse(responseString);
                    }
                    catch (ErrorResponseException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        throw new UnexpectedResponse(this, command, responseString, e);
                    }
                    break; // success!
                }
                catch (Exception e)
                {
                    if (!retry || MaxNumRetries == 0)
                    {
                        throw;
                    }

                    if (i >= MaxNumRetries - 1)
                    {
                        throw new RetryFailedException(this, "SendCommandGetUint()", e, true);
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Convenience method for sending a command expecting a float response.
        /// </summary>
        /// <exception cref="UnexpectedResponse"></exception>
        public float SendCommandGetFloat(string command, bool retry)
        {
            float response = 0;
            for (int i = 0; i < Math.Max(MaxNumRetries, 1); i++)
            {
                try
                {
                    string responseString = String.Empty;
                    try
                    {
                        responseString = SendCommandGetLine(command, false);
                        // Read with a decimal point whatever the current culture.
                        response = float.Parse(responseString, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch (ErrorResponseException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        throw new UnexpectedResponse(this, command, responseString, e);
                    }
                    break; // success!
                }
                catch (Exception e)
                {
                    if (!retry || MaxNumRetries == 0)
                    {
                        throw;
                    }

                    if (i >= MaxNumRetries - 1)
                    {
                        throw new RetryFailedException(this, "SendCommandGetFloat()", e, true);
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// If "ERROR" is included in response return true.
        /// </summary>
        public bool IsError(string response)
        {
            // A case-sensitive substring test, so any reply that contains "ERROR" counts as an
            // error.
            return response.Contains("ERROR");
        }

        /// <summary>
        /// Convenience method for sending a command expecting its response
        /// to only be one line.  Throws a ResponseTimeOutException if no response is
        /// received.  Throws a CommandErrorException if an error is returned.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        /// <returns>The line of text which was returned.</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public string SendCommandGetLine(string command, bool retry)
        {
            string response = String.Empty;
            for (int i = 0; i < Math.Max(MaxNumRetries, 1); i++)
            {
                try
                {
                    SendCommand(command, false);
                    response = GetSingleLineResponse();

                    // Check for "ERROR" is received
                    if (IsError(response))
                    {
                        // Thrown inside the try, so a device error is retried like a timeout when
                        // retry is true.
                        throw new ErrorResponseException(command);
                    }
                    break; // success!
                }
                catch (Exception e)
                {
                    if (!retry || MaxNumRetries == 0)
                    {
                        throw;
                    }
                    if (i >= MaxNumRetries - 1)
                    {
                        throw new RetryFailedException(this, "SendCommandGetLine()", e, true);
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Gets a single line from the port.  Do not call without first
        /// sending a command.
        /// </summary>
        /// <returns>String response from logger.</returns>
        /// <exception cref="ResponseTimeOutException"></exception>
        /// <exception cref="BelviVexException"></exception>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public string GetSingleLineResponse()
        {
            string response;
            try
            {
                // The first line is the device's echo of the command. The reply is the second
                // line.
                _DecaSerial.ReadLine();
                response = _DecaSerial.ReadLine();
                
                // Remove prompt
                _DecaSerial.ReadChar();
            }
            catch (InvalidOperationException e)
            {
                IsConnected = false;
                throw new LostConnectionException(this, _DecaSerial.PortName + " is no longer open.", e);
            }
            catch (Exception e)
            {
                throw new BelviVexException(this, "GetSingleLineResponse() failed.", e);
            }
            return response;
        }

        /// <summary>
        /// Receives the response as a list of strings.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<string> GetResponse()
        {
            List<string> responseList = new List<string>();

            try
            {
                // read the command
                _DecaSerial.ReadLine();

                // read until prompt
                StringReader sr = new StringReader(_DecaSerial.ReadTo(">"));

                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    responseList.Add(line);
                }
            }
            catch (InvalidOperationException e)
            {
                IsConnected = false;
                throw new LostConnectionException(this, _DecaSerial.PortName + " is no longer open.", e);
            }
            catch (Exception e)
            {
                throw new BelviVexException(this, "GetResponse() failed.", e);
            }
            return responseList;
        }

        #endregion
    }
}
