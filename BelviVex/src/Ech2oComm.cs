using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Ech2oProbes;
using Dorvinex;

namespace BelviVex
{
    /// <summary>
    /// Command set for loggers with a fixed number of sensor ports. The port count sets how
    /// calibration and port settings are built and parsed.
    /// </summary>
    public class Ech2oComm : DecaComm
    {
        #region Types

        public struct Calibration
        {
            public int[] Slopes;
            public int[] Offsets;
            public int CheckSum;
        }

        public struct Status
        {
            public int Battery;
            public int RSSI;
        }
        #region Enumeration
        public class LoggerInfo
        {
            public String LoggerType;
            public String CopyrightInfo;
            public String LoggerName;
            public String FirmwareVersion;
            public int RadioMode;
            public int WakeInterval;
            public int NumResets;
        }
        #endregion

        public enum Cycle
        {
            FIFTYHTZ = 50,
            SIXTYHTZ = 60
        }

        #endregion

        #region Instance Variables
        protected readonly int _NumPorts;
        private RadioComm _Radio;
        protected bool _HasRadio;
        #endregion

        #region Properties
        /// <summary>
        /// Returns null when the device has no radio, even if one was created before.
        /// </summary>
        public RadioComm Radio { get { return (_HasRadio) ? _Radio : null; } }

        public bool HasRadio
        {
            get { return _HasRadio; }
            set
            {
                // Changing the flag creates a new radio object or drops the old one. Setting it to
                // its current value keeps the existing object.
                if (value == true && _HasRadio == false)
                {
                    _Radio = new RadioComm(this, _Log);
                }
                else if (value == false && _HasRadio == true)
                {
                    _Radio = null;
                }
                _HasRadio = value;
            }
        }
        #endregion



        #region Constructors

        public Ech2oComm(string portName, DecaLog log, int numPorts, bool hasRadio)
            : base(portName, log)
        {
            _NumPorts = numPorts;
            this.HasRadio = hasRadio;
        }


        #endregion

        #region SendCommands

        /// <summary>
        /// Convenience method for sending standard commands which return "OK" or "ERROR".
        /// </summary>
        /// <param name="command">The command to send to the device.</param>
        /// <param name="retry">Whether or the communications layer can retry command if an exception is thrown..</param>
        /// <exception cref="ErrorResponseException"> If an "ERROR" is response.</exception>
        /// <exception cref="UnexpectedResponse"> If a response other than "OK" or "ERROR" is received.</exception>
        /// <exception cref="RetryFailedException"> If the command failed to receive "OK" and </exception>
        public override void SendStandardCommand(string command, bool retry)
        {
            for (int i = 0; i < Math.Max(MaxNumRetries, 1); i++)
            {
                try
                {
                    string response = SendCommandGetLine(command, false);

                    if (IsError(response))
                    {
                        // This check is normally never reached: SendCommandGetLine already throws
                        // on "ERROR" before this point.
                        throw new ErrorResponseException();
                    }

                    // Exact match: "OK" followed by trailing spaces is rejected.
                    if (response != "OK")
                    {
                        throw new UnexpectedResponse(command, response);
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
                        throw new RetryFailedException(this, "SendStandardCommand()", e, true);
                    }
                }
            }
        }

        #endregion
        
        #region Informational Methods

        /// <summary>
        /// Returns the logger battery level in millivolts.
        /// </summary>
        public int CheckBattery()
        {
            return SendCommandGetInt("get -batt", true);
        }

        #region DateTime

        public DateTime GetDate()
        {
            string reply = SendCommandGetLine("get -d", false);
            // Expects year-month-day, matching SetDate's format. A malformed reply throws
            // FormatException or IndexOutOfRangeException without being wrapped.
            string[] dateSplit = reply.Split('-');
            return new DateTime(int.Parse(dateSplit[0]), int.Parse(dateSplit[1]), int.Parse(dateSplit[2]));
        }

        #endregion

        /// <summary>
        /// Clears the error byte.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="LostConnectionException"></exception>
        /// <exception cref="RetryFailedException"></exception>
        public void ClearErrors()
        {
            SendStandardCommand("set -error 0", true);
        }

        /// <summary>
        /// Returns the number of R, M, and S errors the flash logger has thrown.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public int[] GetErrors()
        {
            string response = SendCommandGetLine("get -error", false);

            // Expects the counts packed together, as in "R1M0S2". A reply that does not match
            // returns null instead of throwing.
            Regex r = new Regex(@"R(\d+)M(\d+)S(\d+)");

            Match m = r.Match(response);

            if (m.Success)
            {
                return new int[] { Int32.Parse(m.Groups[1].Value), Int32.Parse(m.Groups[2].Value), Int32.Parse(m.Groups[3].Value) };
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the ADC results of each port on the logger.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public int[] Scan()
        {
            return ParseScan(SendCommandGetLine("scan", false));
        }

        /// <summary>
        /// Returns the ADC results of each port on the logger.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public int[] ScanR()
        {
            return ParseScan(SendCommandGetLine("scan -r", false));
        }

        /// <summary>
        /// Returns an array of 5 ints, each one representing the ADC-30 reading
        /// for each sensor port.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public int[] ScanAdc30()
        {
            return ParseScan(SendCommandGetLine("scan -adc30", false));
        }

        /// <summary>
        /// Returns an array of 5 ints, each one representing the 
        /// ADC-15 reading for each sensor port.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public int[] ScanAdc15()
        {
            return ParseScan(SendCommandGetLine("scan -adc15", false));
        }

        protected static int[] ParseScan(string scan)
        {
            // Values must be separated by single spaces. Doubled spaces give empty tokens, and how
            // they are handled is left to ToIntArray.
            return scan.Split(' ').ToIntArray();
        }

        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public Status GetStatus()
        {
            SendCommand("ping -stat", false);

            List<string> statusMessage = GetResponse();

            Status status = new Status();

            // Battery and RSSI are taken from reply lines 1 and 3. A value that does not parse
            // stays 0 instead of throwing, and a shorter reply throws ArgumentOutOfRangeException.
            Int32.TryParse(statusMessage[1], out status.Battery);

            Int32.TryParse(statusMessage[3], out status.RSSI);

            return status;
        }

        /// <summary>
        /// Returns a set of information about the logger in the following structure.
        /// Echo 10b. V3.5D Copyright (c) 2006-2007
        /// Echo Logger 23
        /// Radio: 0 Wake: 15 Resets: 5
        /// with the following assignments:
        /// LoggerType = "Echo 10b."
        /// CopyrightInfo = ".V3.5D Copyright (c) 2006-2007"
        /// LoggerName = "Echo Logger"
        /// FirmwareVersion = "13 "
        /// Returns null if the response cannot be parsed.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public LoggerInfo Show()
        {
            SendCommand("show", false);
            List<string> show = GetResponse();

            // Requires at least five reply lines. Line 4 holds the radio, wake and reset counts,
            // and line 3 the name and version.
            if (show.Count >= 5)
            {
                // If the reply does not match, the method returns null.
                Regex r = new Regex(@"Radio:\s(\d+)\sWake:\s(\d+)\sResets:\s(\d+)");

                Match m = r.Match(show[4]);

                if (m.Success)
                {
                    // The firmware version is taken from 9 characters after the start of
                    // "Version:".
                    int versionStart = show[3].IndexOf("Version:");
                    return new LoggerInfo
                    {
                        LoggerType = show[0], // LoggerType = "Echo 10b."
                        CopyrightInfo = show[1], //CopyrightInfo = ".V3.5D Copyright (c) 2006-2007"
                        LoggerName = show[3].Substring(3, versionStart - 3), //LoggerName = "Echo Logger"
                        FirmwareVersion = show[3].Substring(versionStart + 9, show[3].Length - (versionStart + 9)), //FirmwareVersion = "13 "
                        RadioMode = Int32.Parse(m.Groups[1].Value),
                        WakeInterval = Int32.Parse(m.Groups[2].Value),
                        NumResets = Int32.Parse(m.Groups[3].Value)
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the battery voltage.
        /// </summary>
        public int GetBattVoltage()
        {
            return SendCommandGetInt("volt", true);
        }
        #endregion
        
        #region Set Methods
                
        /// <summary>
        /// Sets the wake count.  An out of range reading sets the value to 0 and does
        /// not allow for logger to wake up.  Acceptable range is 0 - 1440.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public void SetWake(int wake)
        {
            SendStandardCommand("set -w " + wake, true);
        }
        /// <summary>
        /// returns the logger wake count
        /// </summary>
        public int GetWake()
        {
            return SendCommandGetInt("get -w", true);
        }

        /// <summary>
        /// Sets the cycling frequency.  Probably not documented.
        /// </summary>
        public void SetPADC(Cycle padc)
        {
            SendStandardCommand("set -padc " + (int)padc, true);
        }

        /// <summary>
        /// Gets the cycling frequency.  Probably not documented.
        /// </summary>
        public Cycle GetPADC()
        {
            return (Cycle)SendCommandGetInt("get -padc", false);
        }

        /// <summary>
        /// When the number of values differs from the port count, nothing is sent and no error is
        /// raised. Each value is sent as its integer code.
        /// </summary>
        public void SetPorts(params Ech2oProbes.ProbeTypes[] values)
        {
            if (values.Length == _NumPorts)
            {
                string command = "set -ports";
                foreach (Ech2oProbes.ProbeTypes type in values)
                {
                    command += " " + (int)type;
                }
                SendStandardCommand(command, true);
            }
        }

        public Ech2oProbes.ProbeTypes[] GetPorts()
        {
            // This cast goes from int[] to an enum array through object, which the runtime accepts
            // only because the enum is backed by int.
            return (Ech2oProbes.ProbeTypes[])(object)ParseScan(SendCommandGetLine("get -ports", false));
        }

        #region Serial Number

        /// <summary>
        /// Sets a serial number of up to 15 characters on the logger.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public void SetSN(String sn)
        {
            // database limits serial number to 15 chars
            if (sn.Length > 15)
                throw new BelviVexException(sn + " is longer than" + 15 + " characters");
            else
                SendStandardCommand("set -sn " + (sn.Contains(" ") ? ("\"" + sn + "\"") : sn), true);
        }
        public string GetSN()
        {
            return SendCommandGetLine("get -sn", true);
        }


        #endregion

        #region Measurement Interval
        /// <summary>
        /// Reads the same "get -w" setting as GetWake.
        /// </summary>
        public int GetMeasurementInterval()
        {
            return SendCommandGetInt("get -w", true);
        }

        /// <summary>
        /// Sets the measurement interval for a device.
        /// </summary>
        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public void SetMeasurementInterval(uint interval)
        {
            // Out-of-range values are not sent. Because ThrowException is set in the base
            // constructor, the range checker may throw instead of returning false.
            if (RangeChecker.InRange(interval, 1440))
            {
                SendStandardCommand("set -w " + interval, true);
            }
        }
        #endregion

        #region Calibration

        #region ADC15

        /// <summary>
        /// Sets the ADC-15 calibration values.
        /// </summary>
        public void SetAdc15(Calibration calibration)
        {
            this.SetAdc(calibration, "15");
        }

        /// <summary>
        /// Gets the ADC-15 calibration values.
        /// </summary>
        public Calibration GetAdc15()
        {
            return ParseCalibration(SendCommandGetLine("get -adc15", false));
        }

        #endregion

        #region ADC30

        /// <summary>
        /// Sets the ADC30 calibration values.
        /// </summary>
        public void SetAdc30(Calibration calibration)
        {
            this.SetAdc(calibration, "30");
        }

        /// <summary>
        /// Gets the ADC30 calibration values.
        /// </summary>
        public Calibration GetAdc30()
        {
            return ParseCalibration(SendCommandGetLine("get -adc30", false));
        }

        #endregion

        /// <summary>
        /// Sends slope and offset for each port, then a checksum. Calibration arrays must have at
        /// least _NumPorts entries.
        /// </summary>
        private void SetAdc(Calibration calibration, string type)
        {
            string command = "set -adc" + type;

            for (int i = 0; i < _NumPorts; i++)
            {
                command += " " + calibration.Slopes[i] + " " + calibration.Offsets[i];
            }

            // A checksum of 0 means "compute it". A stored checksum that really is 0 gets
            // recomputed, which gives 0 again.
            command +=
                " " + ((calibration.CheckSum == 0) ? CalculateCalibrationChecksum(calibration) : calibration.CheckSum);

            SendStandardCommand(command, true);
        }

        /// <summary>
        /// Parses the ADC-15 or ADC-30 output strings.
        /// </summary>
        /// <param name="calibrationString">Should be the output from
        /// either Ech2oComm.GetAdc15() or Ech2oComm.GetAdc30().</param>
        protected Calibration ParseCalibration(string calibrationString)
        {
            string section = string.Empty;

            // Builds one slope/offset pair per port plus a trailing checksum. With 3 ports this
            // gives 6 groups + 1 checksum + group 0 = 8, which matches _NumPorts * 2 + 2.
            for (int i = 0; i < _NumPorts - 1; i++)
            {
                section += "(\\d+)\\s(\\d+)\\s";
            }

            Regex r =
                new Regex("^" + section + "(\\d+)\\s(\\d+)\\s(\\d+)$");

            Match m = r.Match(calibrationString);

            Calibration calibration = new Calibration();
            calibration.Slopes = new int[_NumPorts];
            calibration.Offsets = new int[_NumPorts];

            if (m.Success && m.Groups.Count == (_NumPorts * 2 + 2))
            {
                int portNum = 0;
                for (int i = 1; i < m.Groups.Count - 1; i += 2)
                {
                    Int32.TryParse(m.Groups[i].Value, out calibration.Slopes[portNum]);
                    Int32.TryParse(m.Groups[i + 1].Value, out calibration.Offsets[portNum]);
                    portNum++;
                }

                int checksumVal;
                Int32.TryParse(m.Groups[m.Groups.Count - 1].Value, out checksumVal);
                // A checksum that does not match is stored as 0. SetAdc then recomputes it from
                // the values instead of resending the bad one.
                calibration.CheckSum = (checksumVal == CalculateCalibrationChecksum(calibration)) ? checksumVal : 0;
            }

            return calibration;
        }

        protected int CalculateCalibrationChecksum(Calibration calibration)
        {
            int sum = 0;
            for (int i = 0; i < _NumPorts; i++)
            {
                sum += calibration.Slopes[i] + calibration.Offsets[i];
            }
            // Sum of all slopes and offsets, mod 256. With slopes {100, 200} and offsets {50, 10},
            // 360 % 256 = 104. A negative sum gives a negative remainder.
            return sum % 256;
        }


        #region Parameters

        public int GetParameter()
        {

            return SendCommandGetInt("get -data", true);
        }

        /// <exception cref="ErrorResponseException"></exception>
        /// <exception cref="UnexpectedResponse"></exception>
        /// <exception cref="RetryFailedException"></exception>
        /// <exception cref="LostConnectionException"></exception>
        public void SetParameter(int parameter)
        {
            SendStandardCommand("set -data " + parameter, true);
        }

        #endregion
        #endregion

        #region Team reset
        public string GetBuild()
        {
            return SendCommandGetLine("get -build", true);
        }

        public void SetBuild(string build)
        {
            SendStandardCommand("set -build " + build, true);
        }
        #endregion

        /// <summary>
        /// Checks the name of the device.  Currently accepts any name.
        /// </summary>
        public void IsValidDeviceName(string deviceName)
        {
        }

        #region Miscellaneous Commands

        /// <summary>
        /// Connect to echo device using the current port name.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Connect()
        {
            if (IsConnected)
                return;
            _DecaSerial.Open();
            GetPrompt();
            IsConnected = true;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Connect(string portName)
        {
            // The new port name takes effect only through the parameterless Connect.
            _DecaSerial.PortName = portName;
            Connect();
        }

        public override void Disconnect()
        {
            IsConnected = false;
        }
        #endregion

        #endregion
    }
}
