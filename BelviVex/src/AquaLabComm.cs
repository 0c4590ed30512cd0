/*
 * Drives an AquaLab Series 4 instrument over its serial text protocol, using the get/set helpers
 * and standard-response handling of AquaComm. Connect opens the port and hunts for the ">" prompt
 * at 9600 and 115200 baud. It checks the "ver" type before marking the link connected and then
 * tries to move to 115200; Disconnect drops back to 9600. Several setters silently skip values
 * outside a range. Record dumps and acknowledgements are checked with an additive checksum, the
 * config word is offset by a serial-number sum, and stored isotherm equations are translated to
 * and from the MSI model classes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Dorvinex;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using MoistureSorptionIsotherm;

namespace BelviVex
{
    /// <summary>
    /// Class that controls communications for the AquaLab device.
    /// </summary>
    public class AquaLabComm : AquaComm
    {
        public AquaLabComm(string portName, Dorvinex.DecaLog log)
            : base(portName, log)
        {
        }

        /// <summary>
        /// Synchronized, so the whole probe-and-verify sequence runs under the instance lock and no
        /// other synchronized command can use the port partway through.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Connect()
        {
            try
            {
                bool foundPrompt = false;

                // Don't bother connecting again if already connected
                if (IsConnected)
                    return;

                // Open the COM port
                _DecaSerial.Open();

                // Wait for the initial prompt
                try
                {
                    // A prompt already waiting after the port opens is consumed here. A timeout is
                    // only logged, because the baud loop below makes its own attempts.
                    _DecaSerial.ReadTo(">");
                }
                catch
                {
                    // This shouldn't be much of a problem.  The only real way
                    // we should see this is if the user manually disconnects
                    // and reconnects the device when it is already powered on.
                    // That case, plus the case where the device isn't even
                    // an AquaLab device (such as an Hydra) is handled adequately
                    // with the following loop.
                    _Log.Debug("Waiting for initial prompt timed out.");
                }

                // Try to connect with known baud rates, starting with the
                // factory default
                int[] bauds = new int[] 
                { 
                    9600, 
                    115200, 
                    9600
                };

                // Each pass sends an empty line (only the port's NewLine) and waits for ">"; the
                // first rate that answers wins. The list ends with 9600 again, so a failed 115200
                // probe leaves the port at 9600 for one more try.
                for (int i = 0; i < bauds.Length; i++)
                {
                    // Change the serial port to the desired baud
                    _DecaSerial.BaudRate = bauds[i];

                    // Try the connect
                    try
                    {
                        _DecaSerial.WriteLine("");
                        _DecaSerial.ReadTo(">");

                        // If reached this far, a response from the device was recorded
                        foundPrompt = true;

                        // Get out of the loop
                        break;
                    }
                    catch (Exception)
                    {
                    }
                }

                // If foundPrompt is false, do some error handling
                if (foundPrompt)
                {
                    // Get the "ver" response
                    var version = GetVer();

                    // Only a version whose Type starts with "AS4" is accepted. Any other device
                    // raises IncompatibleDeviceException, which the handler below rethrows
                    // unwrapped so callers can tell a wrong instrument from a link failure.
                    if (!version.Type.StartsWith("AS4"))
                        throw new IncompatibleDeviceException("Connected device is not an AquaLab Series 4.");
                    // IsConnected is set only after both the prompt and the version check succeed.
                    // The early return above relies on it to make a repeated Connect a no-op,
                    // which also skips the baud change below.
                    IsConnected = true;
                }
                else
                {
                    // This no-prompt case, like any other failure except
                    // IncompatibleDeviceException, lands in the general handler below. That
                    // handler clears IsConnected and wraps the error with the AquaLab message.
                    throw new BelviVexException("Could not connect to AquaLab at any baud rate.");
                }
            }
            catch (IncompatibleDeviceException)
            {
                base.IsConnected = false;
                throw;
            }
            catch (Exception e)
            {
                base.IsConnected = false;
                throw new BelviVexException(this, "Could not connect to AquaLab.", e);
            }

            // Test setting the new baud rate
            try
            {
                // This step runs only after a successful connect. A failure to switch to 115200 is
                // logged as a warning and does not undo the connection.
                if (IsConnected)
                {
                    // Try to start transmissions using 115200
                    // If it doesn't work, don't make a big deal.  Ignore.  That way, we still
                    // connect if their PC doesn't handle 115200, but they do get the 115200 benefit
                    // if they used to handle it.
                    SetBaud(Baud.B115200);
                }
            }
            catch (Exception e)
            {
                _Log.Warning(e.Message);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Connect(string portName)
        {
            try
            {
                // Must be closed to set portName
                if (_DecaSerial.IsOpen)
                    _DecaSerial.Close();

                _DecaSerial.PortName = portName;
                Connect();
            }
            catch (RetryFailedException)
            {
                // RetryFailedException passes through as is; every other failure is wrapped in a
                // BelviVexException that names the port.
                throw;
            }
            catch (Exception e)
            {
                throw new BelviVexException(
                    this, "Coult not connect on '" + portName + "'", e);
            }
        }

        /// <summary>
        /// Disconnect from device.
        /// </summary>
        /// <exception cref="UnexpectedResponse"/>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Disconnect()
        {
            try
            {
                if (!IsConnected)
                    return;

                // Before the link is dropped, the device is put back to 9600, the first rate
                // Connect tries. Any error here is swallowed, and IsConnected is cleared in
                // finally either way.
                SetBaud(Baud.B9600);
            }
            catch (Exception)
            {
                // Ignore topside disconnect errors.  
            }
            finally
            {
                IsConnected = false;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Reset()
        {
            List<string> response;
            SendCommand("reset", false);
            // The third line of the reply must contain "AquaLab"; otherwise UnexpectedResponse is
            // thrown carrying the whole response received.
            response = GetResponse();

            // If the response isn't what we expect we'll attempt to throw 
            // an UnexpectedResponse exception
            // Be sure to pass what we may have received.
            if (!response[2].Contains("AquaLab"))
                throw new UnexpectedResponse("reset", response);
        }

        public float GetTemperature()
        {
            try
            {
                return SendCommandGetFloat("get -temp", true);
            }
            catch (Exception)
            {
                // Any failure, whether a timeout or a parse error, is replaced by a new
                // UnexpectedResponse; the original exception is not attached.
                throw new UnexpectedResponse();
            }
        }

        /// <summary>
        /// Tells the device to begin actively controlling the temperature
        /// to the given value; in VI command set.
        /// </summary>
        /// <param name="temperature">Temperature, in degrees C, to maintain.</param>
        /// <remarks>
        /// The value is only sent when it is between 15.0 and 50.0, inclusive.
        /// </remarks>
        public void SetTemperature(float temperature)
        {
            // Values outside the range are dropped without an error, so the caller gets no sign
            // that the setpoint was not sent.
            if (RangeChecker.InRange(temperature, 15.0f, 50.0f))
                SendStandardCommand("set -temp " + temperature.ToString(CultureInfo.InvariantCulture), true);
        }

        /// <summary>
        /// Tells the device to stop controlling the temperature; in VI
        /// command set.
        /// </summary>
        public void TurnTempControlOff()
        {
            SendStandardCommand("set -temp off", true);
        }

        public int GetContrast()
        {
            return SendCommandGetInt("get -contr", true);
        }

        /// <summary>
        /// Set the contrast of the LCD display.
        /// </summary>
        /// <param name="contrast">Contrast value of the LCD display.  Must be
        /// in [0, 25], 0 being low contrast, 25 being high contrast.</param>
        /// <remarks>
        /// Current documentation suggests that the contrast value should
        /// be in [0, 100].
        /// </remarks>
        public void SetContrast(uint contrast)
        {
            // No range check is made here; any uint is formatted straight into the command.
            SendStandardCommand(string.Format(
                "set -contr {0}", contrast), true);
        }

        /// <summary>
        /// Bit values of the device's config word. TempControlOff is inverted: a set bit means
        /// temperature control is off.
        /// </summary>
        [Flags]
        private enum ConfigFlags : uint
        {
            WaterPotentialOn  = 0x10,
            TempControlOff    = 0x20,
            MoistureContentOn = 0x40,
            VolatilesSensorOn = 0x80
        }

        /// <summary>
        /// Sets the configuration of the AquaLab device.
        /// </summary>
        public void SetConfig(Configuration config)
        {
            // Flags are added rather than OR-ed; each is a distinct bit added at most once, so the
            // result is the same. WaterPotential ON with TempControl OFF gives 0x10 + 0x20 = 48,
            // sent as "set -config 48".
            uint configValue = 0;
            if (config.WaterPotential == OnOff.ON)
                configValue += (uint)ConfigFlags.WaterPotentialOn;
            if (config.TempControl == OnOff.OFF)
                configValue += (uint)ConfigFlags.TempControlOff;
            if (config.MoistureContent == OnOff.ON)
                configValue += (uint)ConfigFlags.MoistureContentOn;
            if (config.VolatilesSensor == OnOff.ON)
                configValue += (uint)ConfigFlags.VolatilesSensorOn;

            SendStandardCommand("set -config " + configValue, true);
        }

        /// <summary>
        /// Gets the configuration from the AquaLab device.
        /// </summary>
        /// <param name="serialNumber">Serial number as obtained from
        /// the GetVer() command</param>
        public Configuration GetConfig(string serialNumber)
        {
            uint configValue = SendCommandGetUint("get -config", true);
            // The sum of the serial number's character codes is subtracted from the reply in uint
            // arithmetic before decoding. For serial "A1" (65 + 49 = 114), a reply of 194 leaves
            // 80 = 0x50, which means water potential and moisture content are on.
            return ParseConfigValue(configValue - GetSNSum(serialNumber));
        }

        private static uint GetSNSum(IEnumerable<char> sn)
        {
            // A plain sum of UTF-16 code units; an empty serial gives 0 and leaves the reply
            // unchanged.
            uint snSum = 0;
            foreach (char c in sn)
                snSum += c;
            return snSum;
        }

        private static Configuration ParseConfigValue(uint configValue)
        {
            // Only bits 0x10 to 0x80 are examined; any other bits left after the subtraction are
            // ignored.
            Configuration config = new Configuration();
            config.WaterPotential  = ((configValue & (uint)ConfigFlags.WaterPotentialOn)  == 0 ?
                OnOff.OFF : OnOff.ON);
            config.TempControl     = ((configValue & (uint)ConfigFlags.TempControlOff)    == 0 ?
                OnOff.ON : OnOff.OFF);
            config.MoistureContent = ((configValue & (uint)ConfigFlags.MoistureContentOn) == 0 ?
                OnOff.OFF : OnOff.ON);
            config.VolatilesSensor = ((configValue & (uint)ConfigFlags.VolatilesSensorOn) == 0 ?
                OnOff.OFF : OnOff.ON);

            return config;
        }

        public enum Language : int
        {
            English = 0, 
            German = 1,
            French = 2, 
            Italian = 3,
            Spanish = 4, 
            Swedish = 5,
            Portuguese = 6, 
            Japanese = 7,
            Polish = 8,
            Chinese = 9,
            Dutch = 10,
        }

        public Language GetLanguage()
        {
            // The cast accepts any integer, so an unlisted code from the device becomes an unnamed
            // Language value rather than an error.
            return (Language)SendCommandGetInt("get -lang", true);
        }

        public void SetLanguage(Language language)
        {
            // Sent as the numeric code, so Language.French is sent as "set -lang 2".
            SendStandardCommand("set -lang " + (uint)language, true);
        }



        public string GetBuild()
        {
            return SendCommandGetLine("get -build", true);
        }

        public void SetBuild(string build)
        {
            SendStandardCommand("set -build " + build, true);
        }


        public float GetTolerance()
        {
            return SendCommandGetFloat("get -tolerance", true);
        }

        public void SetTolerance(float tolerance)
        {
            // Values outside 0.5 to 4.0 are skipped silently.
            if (RangeChecker.InRange(tolerance, 0.5f, 4.0f))
                SendStandardCommand("set -tolerance " + tolerance.ToString(CultureInfo.InvariantCulture), true);
        }

        public float GetTempDt()
        {
            return SendCommandGetFloat("get -dt", true);
        }

        public void SetTempDt(float dt)
        {
            // Values outside -4.0 to 4.0 are skipped silently.
            if (RangeChecker.InRange(dt, -4.0f, 4.0f))
                SendStandardCommand("set -dt " + dt.ToString(CultureInfo.InvariantCulture), true);
        }

        public uint GetPID()
        {
            return SendCommandGetUint("get -pid", true);
        }

        public void SetPID(uint pid)
        {
            SendStandardCommand("set -pid " + pid, true);
        }

        public float GetPvoffset()
        {
            return SendCommandGetFloat("get -pvoffset", true);
        }

        public void SetPvoffset(float pvoffset)
        {
            SendStandardCommand("set -pvoffset " + pvoffset.ToString(CultureInfo.InvariantCulture), true);
        }

        public float[] Scan()
        {
            string line = SendCommandGetLine("scan", false);
            // The reply is one space-separated line of readings, converted to floats in order.
            return ContainerConverter.ToFloatArray(line.Split(' '));
        }

        public void SetPVValue(uint pNum, double value)
        {
            // The index and value are formatted invariantly, so SetPVValue(1, 0.25) sends "set
            // -pv1 0.25".
            SendStandardCommand(string.Format(CultureInfo.InvariantCulture, "set -pv{0} {1}", pNum, value), true);
        }

        public double GetPVValue(uint pNum)
        {
            return SendCommandGetFloat(string.Format("get -pv{0}", pNum), true);
        }

        public void SetPVValues(params double[] values)
        {
            if (values.Length > 0)
            {
                string parameters = "set -pv";
                foreach (var value in values)
                {
                    parameters += " " + value.ToString(CultureInfo.InvariantCulture);
                }

                // An empty argument list sends nothing and only raises a Trace assertion.
                SendStandardCommand(parameters, true);
            }
            else
            {
                System.Diagnostics.Trace.Assert(false);
            }
        }

        public double[] GetPVValues()
        {
            string line = SendCommandGetLine("get -pv", false);
            return ContainerConverter.ToDoubleArray(line.Split(' '));
        }

        /// <summary>
        /// Returns every line of the multi-line response unparsed.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public string[] GetScreen()
        {
            // Send command
            base.SendCommand("get -scr", false);

            // Receive response and return
            return GetResponse().ToArray();
        }

        public uint GetBuildSeconds()
        {
            return SendCommandGetUint("get -bsec", true);
        }

        /// <summary>
        /// Synchronized so that the dump command, its multi-line reply and the follow-up exchange
        /// in DumpWrite form one uninterrupted sequence. The reply is parsed before DumpWrite runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<AquaLabRecord> DumpNew(uint number)
        {
            // Send command
            base.SendCommand("dump -new", false);

            List<string> response = GetResponse();

            // Get records
            List<AquaLabRecord> records = AquaLabRecord.ParseRecords(response);

            // Transmit #S<cr><lf> and capture response.
            DumpWrite();

            return records;
        }

        /// <summary>
        /// Same exchange as DumpNew but with the count appended, so DumpAll(50) sends "dump -all
        /// 50".
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<AquaLabRecord> DumpAll(uint number)
        {
            // Send command
            base.SendCommand("dump -all " + number, false);

            // Get response
            List<string> response = GetResponse();

            // Get records
            List<AquaLabRecord> records = AquaLabRecord.ParseRecords(response);

            // Transmit #S<cr><lf> and capture response.
            DumpWrite();

            return records;
        }

        /// <summary>
        /// Sums, in a ushort that wraps modulo 65536 in the default unchecked context, every
        /// character of every line except the last, plus 13 per line for its carriage return. It
        /// then adds the first word of the last line plus 32 for the following space and compares
        /// the total with the number after it. For lines "AB" and "CS 326": 65 + 66 + 13 = 144,
        /// plus 67 + 83 = 294, plus 32 = 326, so the check passes.
        /// </summary>
        public static bool VerifyChecksum(List<string> package)
        {
            try
            {
                ushort checksum = 0;

                for (int i = 0; i < package.Count - 1; i++)
                {
                    string line = package[i];
                    for (int j = 0; j < line.Length; j++)
                    {
                        char c = line[j];
                        checksum += c;
                    }
                    checksum += 13; // '\r'
                }

                string[] split = package[package.Count - 1].Split(' ');
                string firstWord = split[0];
                for (int j = 0; j < firstWord.Length; j++)
                {
                    char c = firstWord[j];
                    checksum += c;
                }
                checksum += 32; // ' '

                ushort receivedChecksum;
                // A trailer that is not a valid ushort fails TryParse and gives false.
                if (ushort.TryParse(split[1], out receivedChecksum))
                    return receivedChecksum == checksum;
                return false;
            }
            catch (Exception)
            {
                // An empty list, a last line with no second word, or any other exception yields
                // false instead of throwing.
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<AquaLabRecord> DumpRange(uint startingRecordID, uint numRecords)
        {
            // DumpRange(100, 25) sends "dump -range 100 25". The checksum is checked before any
            // record is parsed.
            string command = string.Format("dump -range {0} {1}", startingRecordID, numRecords);
            // Send command
            base.SendCommand(command, false);

            // Get response
            List<string> response = GetResponse();

            // Check checksum
            if (!VerifyChecksum(response))
            {
                // The exception carries the requested start and count, so the caller knows which
                // range failed.
                BadChecksumException e = new BadChecksumException();
                e.FromRID = startingRecordID;
                e.NumRecords = numRecords;
                throw e;
            }

            // Get records
            List<AquaLabRecord> records = AquaLabRecord.ParseRecords(response);

            return records;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<AquaLabRecord> Ack(uint? number)
        {
            // Send command
            base.SendCommand("ack " + (number.HasValue ? number.Value.ToString() : ""), false);

            // A null number sends "ack " with no id. The reply is checksum-verified, then parsed
            // into records like a dump.
            List<string> response = GetResponse();

            if (!VerifyChecksum(response))
            {
                throw new BadChecksumException();
            }
            return AquaLabRecord.ParseRecords(response);
        }

        /// <summary>
        /// Negatively acknowledge a specific record number or all records if no record number is given
        /// </summary>
        /// <param name="number">The record number. Keep it null for all records</param>
        public List<AquaLabRecord> Nack(uint? number)
        {
            // Send command
            base.SendCommand("nack " + (number.HasValue ? number.Value.ToString() : ""), false);

            // Reply handling is the same as in Ack: a bad checksum throws, and otherwise the
            // records are parsed.
            List<string> response = GetResponse();

            // Check checksum.
            if (!VerifyChecksum(response))
            {
                throw new BadChecksumException();
            }

            return AquaLabRecord.ParseRecords(response);
        }

        /// <summary>
        /// Bit flags of the device's access word; GetAccess tests each one.
        /// </summary>
        [Flags]
        public enum Privilages : int
        {
            Calibration = 0x01,
            Temperature = 0x02,
            Tolerance = 0x04,
            Sensor = 0x08,
            Mode = 0x10,
            DateTime = 0x20,
            Regional = 0x40,
            Password = 0x80,
            AutoSave = 0x100,
            Beeps = 0x200,
            Contrast = 0x400,
            Delete = 0x800,
            Moisture = 0x1000
        }

        public void Login(string password, uint? mode)
        {
            // The mode number follows the password only when present, giving "login <password> 2"
            // for mode 2.
            string command = "login " + password;
            if (mode.HasValue)
                command += " " + mode;
            SendStandardCommand(command, true);
        }

        public void NewAw()
        {
            // A result of 1 is treated as failure and raised as a plain Exception with no message;
            // any other result returns normally.
            int result = SendCommandCheckResponse("new -aw", true, new string[] { "OK", "ERROR" });
            if (result == 1)
                throw new Exception();
        }

        public void CalP3(float delta1, float delta2)
        {
            // Invariant formatting keeps '.' decimals, so deltas 0.5 and 1.25 give "cal -p3 0.5
            // 1.25". The parameterless overload sends the bare command.
            SendStandardCommand(string.Format(CultureInfo.InvariantCulture,
                "cal -p3 {0} {1}", delta1, delta2), true);
        }

        public void CalP3()
        {
            SendStandardCommand("cal -p3", true);
        }


        public void Cal(float std1, float std2, float std3, float std4)
        {
            // The four standards are formatted invariantly and space-separated, for example "cal
            // 0.25 0.5 0.76 0.98".
            SendStandardCommand(string.Format(CultureInfo.InvariantCulture, "cal {0} {1} {2} {3}",
                std1, std2, std3, std4), true);
        }

        public void Cal()
        {
            SendStandardCommand("cal", true);
        }

        public OnOff TempControl
        {
            set
            {
                string command;
                // The property is write-only. OnOff.ON sends "te on", and any other value sends
                // "te off".
                if (value == OnOff.ON)
                    command = "te on";
                else
                    command = "te off";
                SendStandardCommand(command, true);
            }
        }

        /// <summary>
        /// Set the state of the Serial data transmission. It's used in stream
        /// mode (ON) and in scan or terminal mode (OFF).
        /// </summary>
        /// <param name="state">Sets the data transmission state</param>
        public void PrintToSerial(OnOff state)
        {
            // The enum name is lower-cased, so OnOff.ON sends "print on" and OnOff.OFF sends
            // "print off".
            SendStandardCommand("print " + state.ToString().ToLower(), true);
        }
        

        public void NumPad1Press()
        {
        }

        public void NumPad2Press()
        {
        }

        public void NumPad3Press()
        {
        }

        public void NumPad4Press()
        {
        }

        public void NumPad5Press()
        {
        }

        public void NumPad6Press()
        {
        }

        public void NumPad8Press()
        {
        }

        /// <summary>
        /// One field per Privilages flag, filled by GetAccess.
        /// </summary>
        public struct AccessPrivilages
        {
            public bool Calibration;
            public bool Temperature;
            public bool Tolerance;
            public bool Sensor;
            public bool Mode;
            public bool DateTime;
            public bool Regional;
            public bool Password;
            public bool AutoSave;
            public bool Beeps;
            public bool Contrast;
            public bool Delete;
            public bool Moisture;
        }

        public AccessPrivilages GetAccess()
        {
            int accessBits = SendCommandGetInt("get -access", true);

            AccessPrivilages result = new AccessPrivilages();
            // Each flag bit maps to one field. A reply of 0x805 (0x800 + 0x4 + 0x1) sets
            // Calibration, Tolerance and Delete and leaves the rest false.
            result.Calibration = (accessBits & (int)Privilages.Calibration) == 0 ? false : true;
            result.Temperature = (accessBits & (int)Privilages.Temperature) == 0 ? false : true;
            result.Tolerance = (accessBits & (int)Privilages.Tolerance) == 0 ? false : true;
            result.Sensor = (accessBits & (int)Privilages.Sensor) == 0 ? false : true;
            result.Mode = (accessBits & (int)Privilages.Mode) == 0 ? false : true;
            result.DateTime = (accessBits & (int)Privilages.DateTime) == 0 ? false : true;
            result.Regional = (accessBits & (int)Privilages.Regional) == 0 ? false : true;
            result.Password = (accessBits & (int)Privilages.Password) == 0 ? false : true;
            result.AutoSave = (accessBits & (int)Privilages.AutoSave) == 0 ? false : true;
            result.Beeps = (accessBits & (int)Privilages.Beeps) == 0 ? false : true;
            result.Contrast = (accessBits & (int)Privilages.Contrast) == 0 ? false : true;
            result.Delete = (accessBits & (int)Privilages.Delete) == 0 ? false : true;
            result.Moisture = (accessBits & (int)Privilages.Moisture) == 0 ? false : true;

            return result;
        }


        public enum Sensor : int
        {
            ChilledMirrorDewPoint = 0,
            Volatiles = 1
        }

        public void SetVolatilePValue(uint pNum, double value)
        {
            // Uses the same "set -pv" command text as SetPVValue.
            SendStandardCommand(string.Format(CultureInfo.InvariantCulture, "set -pv{0} {1}", pNum, value), true);
        }

        public double GetVolatilePValue(uint pNum)
        {
            return SendCommandGetFloat(string.Format("get -pv{0}", pNum), true);
        }

        public void SetVolatilePValues(params double[] values)
        {
            if (values.Length > 0)
            {
                string parameters = "set -pv";
                foreach (var value in values)
                {
                    parameters += " " + value.ToString(CultureInfo.InvariantCulture);
                }

                SendStandardCommand(parameters, true);
            }
            else
            {
                Trace.Assert(false);
            }
        }

        public double[] GetVolatilePValues()
        {
            string line = SendCommandGetLine("get -pv", false);
            return ContainerConverter.ToDoubleArray(line.Split(' '));
        }

        public void SetVolatileP1Offset(float p1offset)
        {
            // Uses the same "set -p1offset" command text as SetP1Offset in the base class.
            SendStandardCommand("set -p1offset " + p1offset.ToString(CultureInfo.InvariantCulture), true);
        }

        public float GetVolatileP1Offset()
        {
            return SendCommandGetFloat("get -p1offset", true);
        }

        public float GetHysteresisCorrection()
        {
            return SendCommandGetFloat("get -hadj", true);
        }

        public void SetHysteresisCorrection(float hadj)
        {
            // Values outside -10 to 10 are skipped silently.
            if (RangeChecker.InRange(hadj, -10f, 10f))
                SendStandardCommand("set -hadj " + hadj.ToString(CultureInfo.InvariantCulture), true);
        }

        public Sensor GetSensor()
        {
            // As with GetLanguage, an unlisted code becomes an unnamed Sensor value rather than an
            // error.
            return (Sensor)SendCommandGetInt("get -sensor", true);
        }

        public void SetSensor(Sensor sensor)
        {
            SendStandardCommand("set -sensor " + (int)sensor, true);
        }

        public void ResetEquations()
        {
            SendStandardCommand("reset -eqn", true);
        }

        public void SetEquation(int index, string name, int type, uint aldatorDateTime, float temperature, float[] coefs)
        {
            // Name should ONLY contain ASCII characters less than 255 for the time being
            name = AquaLabString.ConvertStringForAquaLab(name);
            // Don't let the name be longer than 20 characters
            // Remember, the name must not contain any spaces.  That will break the device
            if (name.Length > 20)
                name = name.Remove(20);
            // Fields go out space-separated in the order GetEquation reads them back: index, name,
            // type, creation seconds and temperature. Each coefficient follows after a space in
            // invariant format, for example "set -eqn 0 Name <type> <seconds> 25 c1 c2".
            string parameters = string.Format(CultureInfo.InvariantCulture,
                "set -eqn {0} {1} {2} {3} {4}",
                index, name, type, aldatorDateTime, temperature);
            for (int i = 0; i < coefs.Length; i++)
                parameters += " " + coefs[i].ToString(CultureInfo.InvariantCulture);
            SendStandardCommand(parameters, true);
        }

        public void SetEquation(int index, MSIModel equation)
        {
            float[] coefs;
            int type;
            // The coefficient order for each model must match GetEquation: DLP sends B0 to B3, GAB
            // sends C1, Mo and K, and BET sends C and Mo.
            if (equation is DLPModel)
            {
                DLPModel model = (DLPModel)equation;
                coefs = new float[4];
                type = (int)MSIEquationType.DLP;
                coefs[0] = Convert.ToSingle(model.B0);
                coefs[1] = Convert.ToSingle(model.B1);
                coefs[2] = Convert.ToSingle(model.B2);
                coefs[3] = Convert.ToSingle(model.B3);
            }
            else if (equation is GABModel)
            {
                GABModel model = (GABModel)equation;
                coefs = new float[3];
                type = (int)MSIEquationType.GAB;
                coefs[0] = Convert.ToSingle(model.C1);
                coefs[1] = Convert.ToSingle(model.Mo);
                coefs[2] = Convert.ToSingle(model.K);
            }
            else
            {
                // Any model that is neither DLP nor GAB is cast to BETModel, so another MSIModel
                // subtype raises InvalidCastException here.
                BETModel model = (BETModel)equation;
                coefs = new float[2];
                type = (int)MSIEquationType.BET;
                coefs[0] = Convert.ToSingle(model.C);
                coefs[1] = Convert.ToSingle(model.Mo);
            }
            // The creation time is converted by DecaTime.GetAldatorTime and then to uint; the
            // temperature is narrowed to float.
            SetEquation(index, equation.Name, type, Convert.ToUInt32(Dorvinex.DecaTime.GetAldatorTime(equation.Created)),
                Convert.ToSingle(equation.Temperature), coefs);
        }

        public void SetEquation(MSIModelCollection equations)
        {
            // The device list is cleared first and the collection written from index 0 in
            // enumeration order. Indices therefore run contiguously from 0, which is the layout
            // GetEquations walks until the first empty reply.
            ResetEquations();
            int i = 0;
            foreach (MSIModel eqn in equations)
            {
                SetEquation(i++, eqn);
            }
        }

        /// <summary>
        /// Retrieves an equation from the device
        /// </summary>
        /// <param name="index">The index of the equation</param>
        /// <returns>null if the equation doesn't exist, otherwise the equation</returns>
        public MSIModel GetEquation(int index)
        {
            string command = string.Format("get -eqn {0}", index);
            string line = SendCommandGetLine(command, false);
            
            // An empty reply means no equation at this index, and GetEquations stops on this null.
            if (string.IsNullOrEmpty(line))
                return null;

            string[] parms = line.Split(' ');
            // The reply holds the name, type, creation time and temperature, then coefficients
            // from field 4. Six fields is the BET minimum with two coefficients; the GAB and DLP
            // cases require 7 and 8.
            if (parms.Length < 6)
                throw new UnexpectedResponse(
                    this, command, line, null);
            MSIModel result;
            // uint.Parse throws FormatException for a non-numeric type field. An unknown numeric
            // type reaches the default case and throws BelviVexException.
            switch (uint.Parse(parms[1]))
            {
                case (uint)MSIEquationType.GAB:
                    if (parms.Length < 7)
                        throw new UnexpectedResponse(
                            this, command, line, null);

                    GABModel gabmodel = new GABModel();
                    gabmodel.C1 = double.Parse(parms[4], CultureInfo.InvariantCulture);
                    gabmodel.Mo = double.Parse(parms[5], CultureInfo.InvariantCulture);
                    gabmodel.K = double.Parse(parms[6], CultureInfo.InvariantCulture);

                    result = gabmodel;
                    break;

                case (uint)MSIEquationType.DLP:
                    if (parms.Length < 8)
                        throw new UnexpectedResponse(
                            this, command, line, null);

                    DLPModel dlpmodel = new DLPModel();
                    dlpmodel.B0 = double.Parse(parms[4], CultureInfo.InvariantCulture);
                    dlpmodel.B1 = double.Parse(parms[5], CultureInfo.InvariantCulture);
                    dlpmodel.B2 = double.Parse(parms[6], CultureInfo.InvariantCulture);
                    dlpmodel.B3 = double.Parse(parms[7], CultureInfo.InvariantCulture);

                    result = dlpmodel;
                    break;

                case (uint)MSIEquationType.BET:
                    BETModel betmodel = new BETModel();
                    betmodel.C = double.Parse(parms[4], CultureInfo.InvariantCulture);
                    betmodel.Mo = double.Parse(parms[5], CultureInfo.InvariantCulture);

                    result = betmodel;
                    break;

                default:
                    throw new BelviVexException();
            }

            // The name is converted with ConvertStringForUnicode, where SetEquation used
            // ConvertStringForAquaLab. The seconds value is turned into a DateTime by
            // DecaTime.GetDotNetTime.
            result.Name = AquaLabString.ConvertStringForUnicode(parms[0]);
            result.Created = Dorvinex.DecaTime.GetDotNetTime(uint.Parse(parms[2]));
            result.Temperature = double.Parse(parms[3], CultureInfo.InvariantCulture);

            return result;
        }

        public MSIModelFile GetEquations()
        {
            MSIModelFile result = new MSIModelFile();
            int i = 0;
            MSIModel eqn;
            // Reads indices 0, 1, 2 and on until the first empty reply, so a gap ends the walk.
            // Any parse error propagates, and the equations read so far are lost.
            while ((eqn = GetEquation(i)) != null)
            {
                result.Add(eqn);
                i++;
            }
            return result;
        }

        /// <summary>
        /// Holds the user-facing state of each setting. The TempControl bit is inverted in both
        /// SetConfig and ParseConfigValue.
        /// </summary>
        public struct Configuration
        {
            public OnOff WaterPotential;
            public OnOff TempControl;
            public OnOff MoistureContent;
            public OnOff VolatilesSensor;
        }
    }
}
