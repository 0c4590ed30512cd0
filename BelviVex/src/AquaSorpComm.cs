using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using Dorvinex;

namespace BelviVex
{
    /// <summary>
    /// Manages the Communication between the AquaSorp Serial Port and the Computer
    /// </summary>
    public class AquaSorpComm : AquaComm
    {
        #region declarations

        /// <summary>
        /// The integer value of each member is sent as is in "set -sorp" and cast back from "get
        /// -sorp", so the numbers must stay in step with the device.
        /// </summary>
        public enum SorptionType
        {
            DESORP = 0,
            ADSORP = 1,
            QUICK_DESORP = 2,
            QUICK_ADSORP = 3,
        };

        /// <summary>
        /// One parsed line of a record dump; fields are filled in the same order as the
        /// comma-separated columns.
        /// </summary>
        public struct Record
        {
            public uint DecaSeconds;    //64  sec starts counting with computer power on
            public double Aw;           //0.02-1.00   
            public double weight;       //0.0-inf[g]
            public double FlowRate;
            public bool IsAdsorption;   //0,1
            public AquaSorpComm.RecordFlags Flags;
            public double SampleTemp;
        }

        /// <summary>
        /// Each flag maps to one bit of the record's flag column, lowest bit first, in declaration
        /// order.
        /// </summary>
        public struct RecordFlags
        {
            public bool MSP430Reset;
            public bool ScaleReset;
            public bool SettingsChanged;
            public bool ChamberOpened;
            public bool NoWeightChange;
            public bool WrongWeightChange;
            public bool NoAwChange;
            public bool WrongAwChange;
            public bool AwOutOfRange;
            public bool DirtyMirror;
            public bool DataSpike;
        }

        /// <summary>
        /// Field order is the bit order used by ConfigToBitString and BitStringToConfig: the first
        /// field is bit 0, the last is bit 22. Inserting or moving a field shifts every later bit.
        /// </summary>
        public struct AquaSorpConfig
        {
            public bool DisableDataStorage;
            public bool IsothermRunning;
            public bool TempControlOff;
            public bool FastCrystalOn;
            public bool AdsoprtionMode;
            public bool CurrentlyTaringSample;
            public bool GettingDryWeight;
            public bool StableTemp;
            public bool TimerBEventComplete;
            public bool FastCoolHeatEnabled;
            public bool Calibrating;
            public bool UsePWMAForMirror;
            public bool LoggedIn;
            public bool InitialAWReadingComplete;
            public bool EchoingScaleCommunication;
            public bool QuickSorption;
            public bool FactoryCalibration;
            public bool ForceContinueCalibration;
            public bool KeyPressReady;
            public bool ScaleEquilibrationDone;
            public bool UserCalibrationDone;
            public bool InScaleCalibration;
            public bool ScaleCalibrationComplete;
        }

        /// <summary>
        /// SetMode sends this number, and GetMode casts the reply number back to this enum.
        /// </summary>
        public enum Mode
        {
            NO_MODE = 0,
            INC_FR_50 = 1,
            DEC_FR_50 = 2,
            INC_MAX_AW_TENTH = 3,
            DEC_MIN_AW_TENTH = 4
        }

        public struct Temperature
        {
            public double Target;
            public bool MaintainTemp;
        }

        /// <summary>
        /// Values are cast straight from the "get -state" reply.
        /// </summary>
        public enum IsothermState
        {
            NO_ISOTHERM = 0,
            RUNNING = 1,
            PAUSED = 2,
            STOPPED = 3
        }

        #endregion

        public AquaSorpComm(string portName, DecaLog log) : 
            base(portName, log)
        {
        }

        /// <summary>
        /// The retry command.
        /// </summary>
        /// <remarks>This method is more verbose and accepts recoverable errors. The
        /// only way this function can effectively throw an error is when too many retries
        /// have happened.</remarks>
        /// <param name="command">The command to send to the logger</param>
        /// <param name="retry">A boolean to flag the command for retry upon error.i.e. retry
        /// the command until success or MaxRetries has been reached! </param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void SendStandardCommand(string command, bool retry)
        {
            // Runs at least once; with MaxNumRetries at zero the one attempt is not retried.
            for (int i = 0; i < Math.Max(MaxNumRetries, 1); i++)
            {
                try
                {
                    try
                    {
                        SendCommand(command, false);
                        GetStandardResponse();
                    }
                    catch (UnexpectedResponse e)
                    {
                        // Attach the command to the exception so the caller sees which command
                        // failed, then rethrow unchanged for the outer handler.
                        e.Command = command;
                        throw;
                    }
                    catch (ErrorResponseException e)
                    {
                        e.Command = command;
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    // if retry was not authorized or max number of retries is 0
                    if (!retry || this.MaxNumRetries == 0)
                    {
                        // Without retry permission, the original exception propagates unwrapped on
                        // the first failure.
                        throw;
                    }

                    // Last permitted attempt failed: wrap the final exception instead of looping
                    // again. With MaxNumRetries of 3, attempts 0, 1 and 2 are made and the third
                    // failure throws.
                    if (i >= this.MaxNumRetries - 1)
                    {
                        throw new RetryFailedException(this, "SendStandardCommand()", ex, true);
                    }

                    continue;   // try the command again
                }

                // Reached only when both send and response succeed.
                break;  // success
            }
        }

        /// <summary>
        /// Wrapper to open a connection using the global port name
        /// to a specified comm port.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Connect()
        {
            try
            {
                // Repeated calls on an open connection do nothing, so Open is never called twice.
                if (IsConnected)
                {
                    return;
                }

                _DecaSerial.Open();

                //Weird first response ">", chew it up
                try
                {
                    // Failure here is only logged; the baud probe below still runs.
                    _DecaSerial.ReadTo(">");
                }
                catch
                {
                    _Log.Debug("Waiting for initial prompt timed out.");
                }

                //try different baud rates
                int[] baudRates = { 9600, 115200, 57600, 38400, 19200, 9600 };
                foreach (int baud in baudRates)
                {
                    _DecaSerial.BaudRate = baud;
                    try
                    {
                        _DecaSerial.WriteLine("");
                        _DecaSerial.ReadTo(">");
                        break;
                    }
                    catch (Exception)
                    {
                    }
                }

                // The version query decides compatibility; IsConnected is only set after it
                // succeeds.
                if (!GetVer().Type.StartsWith("ASIG"))
                {
                    throw new IncompatibleDeviceException("Connected device is not an AquaLab Series 4.");
                }
                // Set before SetBaud so the baud switch runs as a connected command.
                IsConnected = true;

                //When we talk to an echo 3 exclusively must use native baud rates
                SetBaud(Baud.B115200);
            }
            catch (IncompatibleDeviceException)
            {
                IsConnected = false;
                // Rethrown as is so callers can tell a wrong device from a communication failure,
                // which is wrapped below.
                throw;
            }
            catch (Exception e)
            {
                // Any other failure, including in SetBaud, leaves the object marked disconnected.
                IsConnected = false;
                throw new BelviVexException(this, "Could not connect to AquaSorp.", e);
            }
        }

        /// <summary>
        /// Wrapper for closing connection to the AquaSorp and hides
        /// the cleanup process of setting baud rates and checking for
        /// login/logout state.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Disconnect()
        {
            // set the baud rate and then try to logout.
            if (IsConnected)
            {
                // The device is told to switch first, then the local port follows, so logout is
                // sent at the rate both ends now share.
                SetBaud(Baud.B9600);
                _DecaSerial.BaudRate = 9600;
                this.Logout();
                // Cleared only after logout; if Logout throws, the object still reports connected.
                IsConnected = false;
            }
        }

        /// <summary>
        /// Calculates a record checksum.
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns> 
        public int CalculateRecordChecksum(Record record)
        {
            // Always returns 0; the record argument is not read.
            return 0;
        }

        /// <summary>
        /// use -p to see the card, manufacturer name, serial number and pump interval.
        /// this info is sent back in a string with commas, separating each element.
        /// </summary>
        /// <returns>string</returns>
        public string[] ShowPumpInfo()
        {
            string pumpInfo = SendCommandGetLine("show -p", true);

            // An empty reply yields a single empty element, never an empty array.
            return pumpInfo.Split(',');
        }

        /// <summary>
        /// The Aw Scale card manufacture, model, serial number is sent back in string with commas
        /// seperating each element.
        /// </summary>
        /// <returns>string</returns>
        public string[] ShowScaleInfo()
        {
            // -s names the scale card, as in "cal -s".
            string info = SendCommandGetLine("show -s", true);

            // Parse the resulting array
            return info.Split(',');
        }

        /// <summary>
        /// accepted parameters: 0 = desorption, 1 = adsorption (affects state as well)
        /// </summary>
        /// <param name="sorption">The sorption type.</param>
        public void SetSorp(SorptionType sorption)
        {
            // Sent as the enum's integer, e.g. QUICK_ADSORP sends "set -sorp 3".
            this.SendStandardCommand("set -sorp " + (int)sorption, true);
        }

        /// <summary>
        /// Returns the current sorption mode.
        /// </summary>
        /// <returns>SorptionType</returns>
        public SorptionType GetSorp()
        {
            return (SorptionType)this.SendCommandGetInt("get -sorp", true);
        }

        /// <summary>
        /// a Aw range (0.100-1.000) is needed to set the min/max Aw's for the
        /// current stage
        /// </summary>
        /// <param name="minAw">The min Aw.</param>
        /// <param name="maxAw">The max Aw.</param>
        /// <returns></returns>
        public void SetStage(double minAW, double maxAW, double adsorpFlowRate, double desorpFlowRate)
        {
            // Numbers are formatted with a decimal point whatever the current culture.
            this.SendStandardCommand(string.Format(CultureInfo.InvariantCulture, "set -stage {0} {1} {2} {3}",
                minAW, maxAW, adsorpFlowRate, desorpFlowRate), true);
        }

        /// <summary>
        /// Returns the current stage settings in an array. The array is set up so the min Aw is
        /// double min = (double)word[0] then the max Aw is
        /// double max = (double)word[1].
        /// </summary>
        /// <returns><c>double</c>double </returns>
        public double[] GetStage()
        {
            string reply = this.SendCommandGetLine("get -stage", false);
            // Split on single spaces; the first element is the min Aw and the second the max Aw.
            return ContainerConverter.ToDoubleArray(reply.Split(' '));
        }

        /// <summary>
        /// The current sample weight is sent back as a float through a Aqua Sorp class.
        /// </summary>
        /// <returns>double</returns>
        public double GetWt()
        {
            return this.SendCommandGetFloat("get -wt", true);
        }

        /// <summary>
        /// This sets the mode for the AquaSorp
        /// 0x02 Increase Chamber Flowrate by 50 (up to 500)
        /// 0x03 Decrease Chamber Flowrate by 50 (down to 200)
        /// 0x04 Increase Max Aw by Tenth (up to 900 or 0.900)
        /// 0x05 Decrease Min Aw by Tenth (down to progress aw)
        /// </summary>
        /// <param name="mode">The mode.</param>
        public void SetMode(Mode mode)
        {
            this.SendStandardCommand("set -mode " + (int)mode, true);
        }

        /// <summary>
        /// Sets the target temperature of the AquaSorp.
        /// </summary>
        /// <param name="temperature">The temperature.</param>
        /// <param name="maintainTempAfterTest">if set to <c>true</c> [maintain temp after test].</param>
        public void SetTemp(double temperature, bool? maintainTempAfterTest)
        {
            string command = "set -temp " + temperature.ToString(CultureInfo.InvariantCulture);
            // When null the maintain flag is left out entirely, so the device keeps its current
            // setting.
            if (maintainTempAfterTest != null)
            {
                command += maintainTempAfterTest == true ? " 1" : " 0";
            }

            // Sent without retry, so the first failure propagates to the caller.
            this.SendStandardCommand(command, false);
        }

        /// <summary>
        /// This gets the target temp and if the temp is to be maintained.
        /// </summary>
        /// <returns>AquaSorp.Temperature</returns>
        public Temperature GetTemperature()
        {
            string reply = this.SendCommandGetLine("get -temp", false);
            string[] words = reply.Split(' ');
            Temperature temperature = new Temperature();

            // TryParse leaves 0 in the field on a bad value instead of throwing; a reply with
            // fewer than two words throws IndexOutOfRangeException at words[1].
            Double.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out temperature.Target);

            temperature.MaintainTemp = words[1] == "1";

            return temperature;
        }

        /// <summary>
        /// Returns the cur chamber flowrate and sorp direction
        /// </summary>
        /// <returns>AquaSorp.Mode</returns>
        public Mode GetMode()
        {
            return (Mode)this.SendCommandGetInt("get -mode", true);
        }

        /// <summary>
        /// Returns the most recent moisture content between 0 and 100 (valid with Aqualab Advanced clienly only)
        /// </summary>
        /// <returns></returns>
        public double GetMCCalc()
        {
            return this.SendCommandGetFloat("get -mccalc", true);
        }

        /// <summary>
        /// Returns the units of measurement the moisture content is being measured in.
        /// </summary>
        /// <returns></returns>
        public int GetMCType()
        {
            return this.SendCommandGetInt("get -mctype", true);
        }

        /// <summary>
        /// The state of the AquaSorp is either 0, 1, 2, or 3 for not started, running, paused or stopped.
        /// </summary>
        /// <returns>AquaSorp.IsothermState</returns>
        public IsothermState GetState()
        {
            return (IsothermState)this.SendCommandGetInt("get -state", true);
        }

        /// <summary>
        /// set the experiment name. Any nonalpha-numeric char. will be cut. No spaces allowed between
        /// characters, so if there is a space in the name, quotes are needed around it, and If
        /// there are quotes in the name they need to have a backslash before them.
        /// </summary>
        /// <param name="name">The name.></param>
        public void SetExperimentName(string name)
        {
            // Only spaces trigger quoting; quotes inside the name get a backslash.
            name = name.Replace("\"", "\\\"");
            if (name.Contains(" "))
            {
                name = "\"" + name + "\"";
            }

            this.SendStandardCommand("set -name " + name, true);
        }

        /// <summary>
        /// Gets the experiment name when not logged in. The AquaLab only returns
        /// non-space characters and numbers.
        /// </summary>
        /// <returns>a string of no more than 30 characters</returns>
        public string GetExperimentName()
        {
            return this.SendCommandGetLine("get -name", true);
        }

        /// <summary>
        /// The set function starts the procedure for calibrating the Aw Engine.
        /// </summary>
        public void SetUserCal()
        {
            this.SendStandardCommand("set -usercal", true);
        }

        /// <summary>
        /// Returns the user cal, will be sent back as two floats between 0 and 1 representing
        /// the Aw in the chamber the first user calibration standard and the Aw the
        /// second user calibration standard. The values must be 0.3 to 0.8 and in ascending
        /// order. If there is no user cal, or it is deleted, the reply will be 0.343 0.795.
        /// </summary>
        /// <returns><c>double</c>Array of doubles </returns>
        public double[] GetUserCal()
        {
            string reply = this.SendCommandGetLine("get -usercal", false);
            return ContainerConverter.ToDoubleArray(reply.Split(' '));
        }

        /// <summary>
        /// Starts the calibration procedure for the scale of the AquaSorpComm
        /// </summary>
        public void SetScaleCal()
        {
            this.SendStandardCommand("set -scal", true);
        }

        /// <summary>
        /// Returns a pair of 3 floats representing the ADC value, ADC Mapped value and Weight
        /// in grams. If there is no Scale cal, the reply will be 0.000 0.000 0.001.
        /// </summary>
        /// <returns><c>double</c>Array of doubles with 3 elements. </returns>
        public double[] GetScaleCal()
        {
            string reply = this.SendCommandGetLine("get -scal", false);
            return ContainerConverter.ToDoubleArray(reply.Split(' '));
        }

        /// <summary>
        /// Puts values from AquaLab Aw-Echo3 calibration into two arrays.
        /// GetCal[0] is isotherm calibration and GetCal[1] is user calibration.
        /// </summary>
        /// <returns><c>double[][]</c>Array of sizeof(double)[2][100]</returns>
        public double[][] GetCal()
        {
            SendCommand("get -cal", false);
            List<string> response = GetResponse();
            // One row per response line; each line becomes its own array, so row lengths follow
            // the reply.
            double[][] calibrations = new double[response.Count][];
            for (int i = 0; i < response.Count; ++i)
            {
                // Commas separate values like spaces do.
                calibrations[i] = ContainerConverter.ToDoubleArray(response[i].Replace(',', ' ').Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            }
            return calibrations;
        }

        /// <summary>
        /// Returns the low water activity. 
        /// If we are in adsorption mode the lowest acceptable Aw is read, but in 
        /// desorption mode a constant 0.400 is read.
        /// </summary>
        /// <returns>double</returns>
        public double GetAW()
        {
            return this.SendCommandGetFloat("get -aw", true);
        }

        /// <summary>
        /// This gets the number of manual pump actuations and pauses between each stage.
        /// </summary>
        /// <returns>int</returns>
        public int GetPumpInterval()
        {
            return this.SendCommandGetInt("get -int", true);
        }

        /// <summary>
        /// gets the kind of sorption before adsorption and quick adsorption were added.
        /// </summary>
        /// <returns>int</returns>
        public SorptionType GetInitialSorp()
        {
            return (SorptionType)this.SendCommandGetInt("get -initsorp", true);
        }

        /// <summary>
        /// This sets the MC that is displayed on the screen.
        /// </summary>
        /// <param name="moistureContent">The moisture content.</param>
        /// <returns></returns>
        public void SetMCcalc(double moistureContent)
        {
            this.SendStandardCommand("set -mccalc " + moistureContent.ToString(CultureInfo.InvariantCulture), true);
        }

        /// <summary>
        /// This sets the unit type that MC is displayed in (percent, wet basis ...)
        /// </summary>
        /// <param name="type">The moisture content type.</param>
        /// <returns></returns>
        public void SetMCtype(byte type)
        {
            this.SendStandardCommand("set -mctype " + type, true);
        }

        #region Weighing and Weights

       
        /// <summary>
        /// This set function sets the parameter WtCal to the weight in grams of the
        /// Scale Calibration weight.
        /// </summary>
        /// <param name="weight">The weight.</param>
        public void SetWtCal(double weight)
        {
            this.SendStandardCommand("set -wtcal " + weight.ToString(CultureInfo.InvariantCulture), true);
        }

        public double GetWtCal()
        {
            return this.SendCommandGetFloat("get -wtcal", true);
        }

        /// <summary>
        /// This lets the AquaSorpComm know how often to update the weight.
        /// </summary>
        /// <param name="minutes">The minutes.</param>
        public void SetScaleEQTime(double minutes)
        {
            this.SendStandardCommand("set -eq " + minutes.ToString(CultureInfo.InvariantCulture), true);
        }

        /// <summary>
        /// This gets the update weight.
        /// </summary>
        /// <returns>double</returns>
        public double GetScaleEQTime()
        {
            return this.SendCommandGetFloat("get -eq", true);
        }

        /// <summary>
        /// This function is for internal diagnostic use only.
        /// </summary>
        public void SetAdcCal(uint cal1, uint cal2, uint cal3, uint cal4)
        {
            this.SendStandardCommand(string.Format("set -adccal {0} {1} {2} {3}",
                cal1, cal2, cal3, cal4), true);
        }
       
        #endregion Weighing and Weights
        
        #region System Configuration

        public AquaSorpConfig GetConfig()
        {
            // The reply integer holds one flag per bit, decoded in AquaSorpConfig field order.
            int bitString = this.SendCommandGetInt("get -config", true);
            return this.BitStringToConfig(bitString);
        }

        public void SetConfig(AquaSorpConfig config) 
        {
            this.SendStandardCommand("set -config " + ConfigToBitString(config), true);
        }

        /// <summary>
        /// Convert Configuration to Bit String
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public virtual int ConfigToBitString(AquaSorpConfig config)
        {
            int result = 0;
            // Moves left one bit after each field, so the 23 fields use bits 0 to 22, e.g.
            // LoggedIn is bit 12 (value 4096).
            uint position = 1;

            // Convert each element
            result = result | (config.DisableDataStorage ? (int)position : 0);
            position <<= 1;
            result = result | (config.IsothermRunning ? (int)position : 0);
            position <<= 1;
            result = result | (config.TempControlOff ? (int)position : 0);
            position <<= 1;
            result = result | (config.FastCrystalOn ? (int)position : 0);
            position <<= 1;
            result = result | (config.AdsoprtionMode ? (int)position : 0);
            position <<= 1;
            result = result | (config.CurrentlyTaringSample ? (int)position : 0);
            position <<= 1;
            result = result | (config.GettingDryWeight ? (int)position : 0);
            position <<= 1;
            result = result | (config.StableTemp ? (int)position : 0);
            position <<= 1;
            result = result | (config.TimerBEventComplete ? (int)position : 0);
            position <<= 1;
            result = result | (config.FastCoolHeatEnabled ? (int)position : 0);
            position <<= 1;
            result = result | (config.Calibrating ? (int)position : 0);
            position <<= 1;
            result = result | (config.UsePWMAForMirror ? (int)position : 0);
            position <<= 1;
            result = result | (config.LoggedIn ? (int)position : 0);
            position <<= 1;
            result = result | (config.InitialAWReadingComplete ? (int)position : 0);
            position <<= 1;
            result = result | (config.EchoingScaleCommunication ? (int)position : 0);
            position <<= 1;
            result = result | (config.QuickSorption ? (int)position : 0);
            position <<= 1;
            result = result | (config.FactoryCalibration ? (int)position : 0);
            position <<= 1;
            result = result | (config.ForceContinueCalibration ? (int)position : 0);
            position <<= 1;
            result = result | (config.KeyPressReady ? (int)position : 0);
            position <<= 1;
            result = result | (config.ScaleEquilibrationDone ? (int)position : 0);
            position <<= 1;
            result = result | (config.UserCalibrationDone ? (int)position : 0);
            position <<= 1;
            result = result | (config.InScaleCalibration ? (int)position : 0);
            position <<= 1;
            result = result | (config.ScaleCalibrationComplete ? (int)position : 0);

            // Only bits 0 to 22 can be set, so the result is never negative.
            return result;
        }

        /// <summary>
        /// Convert Bit String to Configuration
        /// </summary>
        /// <param name="bitString"></param>
        /// <returns></returns>
        public virtual AquaSorpConfig BitStringToConfig(int bitString)
        {
            AquaSorpConfig result = new AquaSorpConfig();
            // The shift inside each test moves to the next bit before it is masked, so each line
            // checks the next bit up from the one before.
            uint position = 1;

            // Convert to intermediate element format if possible
            result.DisableDataStorage = (bitString & position) == position;
            // Mixing int and uint promotes both to long, so a negative reply keeps its low bits
            // for the test.
            result.IsothermRunning = (bitString & (position <<= 1)) == position;
            result.TempControlOff = (bitString & (position <<= 1)) == position;
            result.FastCrystalOn = (bitString & (position <<= 1)) == position;
            result.AdsoprtionMode = (bitString & (position <<= 1)) == position;
            result.CurrentlyTaringSample = (bitString & (position <<= 1)) == position;
            result.GettingDryWeight = (bitString & (position <<= 1)) == position;
            result.StableTemp = (bitString & (position <<= 1)) == position;
            result.TimerBEventComplete = (bitString & (position <<= 1)) == position;
            result.FastCoolHeatEnabled = (bitString & (position <<= 1)) == position;
            result.Calibrating = (bitString & (position <<= 1)) == position;
            result.UsePWMAForMirror = (bitString & (position <<= 1)) == position;
            result.LoggedIn = (bitString & (position <<= 1)) == position;
            result.InitialAWReadingComplete = (bitString & (position <<= 1)) == position;
            result.EchoingScaleCommunication = (bitString & (position <<= 1)) == position;
            result.QuickSorption = (bitString & (position <<= 1)) == position;
            result.FactoryCalibration = (bitString & (position <<= 1)) == position;
            result.ForceContinueCalibration = (bitString & (position <<= 1)) == position;
            result.KeyPressReady = (bitString & (position <<= 1)) == position;
            result.ScaleEquilibrationDone = (bitString & (position <<= 1)) == position;
            result.UserCalibrationDone = (bitString & (position <<= 1)) == position;
            result.InScaleCalibration = (bitString & (position <<= 1)) == position;
            result.ScaleCalibrationComplete = (bitString & (position <<= 1)) == position;

            return result;
        }
        #endregion System Configuration

        #region Real-Time Experiment Control

        /// <summary>
        /// This sets the date as a string in the form of a date or time.
        /// </summary>
        /// <param name="date">The date. YYYY-MM-DD</param>
        /// <param name="time">The time. HR:MN:SS</param>
        public void SetDateTime(string date, string time)
        {
            // At least one of date or time is required; the other may be null and is left out of
            // the command.
            Trace.Assert((date != null || time != null));

            string command = "set -ft";

            if (date != null)
            {
                command += " " + date;
            }

            if (time != null)
            {
                command += " " + time;
            }

            this.SendStandardCommand(command, true);
        }

        /// <summary>
        /// this returns the date time string.
        /// </summary>
        /// <returns>Date Time.</returns>
        public DateTime GetDateTime()
        {
            string reply = this.SendCommandGetLine("get -ft", false);
            // Matches only an exact "YYYY-MM-DD HH:MM:SS" reply; anything else falls through to
            // DateTime(0).
            Match match = new Regex(@"^(\d{4})-(\d{2})-(\d{2})\s(\d{2}):(\d{2}):(\d{2})$").Match(reply);
            if (match.Success)
            {
                int[] dateTime = new int[6];
                for (int i = 0; i < dateTime.Length; ++i)
                {
                    int.TryParse(match.Groups[i + 1].Value, out dateTime[i]);
                }
                // Digits that pass the regex but form no valid date, such as month 13, make this
                // constructor throw ArgumentOutOfRangeException.
                return new DateTime(dateTime[0], dateTime[1], dateTime[2], dateTime[3], dateTime[4], dateTime[5]);
            }
            // Returned for an unmatched reply; callers can compare against DateTime(0) or MinValue
            // to detect it.
            return new DateTime(0);
        }

        /// <summary>
        /// This sets the number of consecutive sorps to do.
        /// </summary>
        /// <param name="numSorps">The number of sorps.</param>
        public void SetNumSorps(int numSorps)
        {
            this.SendStandardCommand("set -numsorps " + numSorps, true);
        }

        /// <summary>
        /// gets the number of sorps.
        /// </summary>
        /// <returns>int</returns>
        public int GetNumSorps()
        {
            return this.SendCommandGetInt("get -numsorps", true);
        }

        /// <summary>
        /// needed to find the number of sorps left in an isotherm
        /// </summary>
        /// <returns>int</returns>
        public int GetSorpsLeft()
        {
            return this.SendCommandGetInt("get -sorpsleft", true);
        }

        /// <summary>
        /// call when no weight is on stage
        /// </summary>
        public void TareScalePlatform()
        {
            this.SendStandardCommand("tare -zero", true);
        }

        public void TareCup()
        {
            this.SendStandardCommand("tare -cup", true);
        }

        /// <summary>
        /// Starts the experiment.
        /// </summary>
        public void RunExperiment()
        {
            this.SendStandardCommand("run", true);
        }

        public void StopExperiment() 
        {
            this.SendStandardCommand("stop", true);
        }

        public void PauseExperiment() 
        {
            this.SendStandardCommand("pause", true);
        }
        #endregion Real-Time Experiment Control
     
        #region Device Status
        /// <summary>
        /// resets AquaSorp so it goes back to the boot up state
        /// </summary>
        public void Reset()
        {
            // Passes only when the reply contains "AquaSorp", which the device sends after
            // restarting.
            this.SendCommandCheckResponse("reset", true, "AquaSorp");
        }

        public void ResetScale()
        {
            this.SendStandardCommand("reset -s", true);
        }

        /// <summary>
        /// resets the atmel procedure
        /// </summary>
        public void ResetP1Offset()
        {
            this.SendStandardCommand("reset -p1offset", true);
        }

        public void ResetWtOffset()
        {
            this.SendStandardCommand("reset -wtoffset", true);
        }

        public void ResetWtCal()
        {
            this.SendStandardCommand("reset -wtcal", true);
        }

        public void ResetUserCal() 
        {
            this.SendStandardCommand("reset -usercal", true);
        }

        public void ResetScaleCal() 
        {
            this.SendStandardCommand("reset -scal", true);
        }

        /// <summary>
        /// Will give the breakdown of reset counts of the following chips, Real-Time Clock (RTC),
        /// MSP430, Scale, Atmel Projector and Projector device.
        /// </summary>
        /// <returns>
        /// uint[]
        /// [0]=msp430 resets 
        /// [1]=scale resets
        /// [2]=atmel resets 
        /// [3]=valid temp read count
        /// [4]=invalid temp read count
        /// [5]=power outage count
        /// </returns>
        public uint[] GetStatus()
        {
            string reply = this.SendCommandGetLine("stat", false);
            return ContainerConverter.ToUintArray(reply.Split(' '));
        }
        #endregion Device Status
        
        #region Experiment
        /// <summary>
        /// cancel a user calibration before its saved into the AquaSorpComms.
        /// </summary>
        public void NewExperiment()
        {
            this.SendStandardCommand("new", true);
        }

        /// <summary>
        /// A new Aw Engine standard reading must be taken this function resets
        /// the AW Engine properties and allows for a new check.
        /// </summary>
        public void NewAw()
        {
            this.SendStandardCommand("new -aw", true);
        }

        public void NewWt()
        {
            this.SendStandardCommand("new -wt", true);
        }

        #endregion Experiment

        #region Calibration
        /// <summary>
        /// Calibrates the AquaSorp. At the end of the calibration this function returns
        /// an AW for the program to check if it falls within ± .002 Aw. 
        /// </summary>
        public void CalibrateBlock()
        {
            // Logger might echo twice.
            this.SendCommandCheckResponse("cal", true, "Insert a fresh standard and seal the chamber. (0.250) [2=OK,3=ESC]");
        }

        /// <summary>
        /// Send a string in the form of Cal -p1 actual Aw
        /// </summary>
        public void CalibrateP1(double knownAw)
        {
            this.SendStandardCommand(string.Format(CultureInfo.InvariantCulture, "cal -p1 {0}", knownAw), true);
        }
        
        /// <summary>
        /// Initiates the CalibrateScale procedure. Please see AquaSorp firmware manual entry for
        /// steps in this process.
        /// </summary>
        /// <param name="weight">The weight in grams of the Tare, L-Cal and H-Cal weights.</param>
        public void CalibrateScale(double? weight)
        {
            // With no weight, the bare "cal -s" form is sent; the expected prompt must match
            // exactly, and no retry is made.
            this.SendCommandCheckResponse(weight == null ? "cal -s" : string.Format(CultureInfo.InvariantCulture, "cal -s {0}", weight),
                false, "Remove any items from the scale platform. [2=OK],3=ESC]");
        }

        public void CalibrateWt(double? wtStandard)
        {
            string command = wtStandard == null ? "cal -wt" : string.Format(CultureInfo.InvariantCulture, "cal -wt {0}", wtStandard);
            this.SendStandardCommand(command, true);
        }

        /// <summary>
        /// This calibrate command is for internal diagnostic use only.
        /// </summary>
        public void CalAdc()
        {
            this.SendStandardCommand("cal -adc", true);
        }
        #endregion Calibration
   
        #region Data Management
        /// <summary>
        /// Erase the stage so if another isotherm is not already started
        /// a new one can be started.
        /// </summary>
        public void EraseStage() 
        {
            this.SendStandardCommand("erase -stage", true);
        }

        /// <summary>
        /// Grab records that were sent back from the AquaLab to the
        /// custom AquaSorp Record structure
        /// </summary>
        /// <remarks><strong>Lifecycle: Low</strong></remarks>
        public Record[] DumpNew(uint number)
        {
            // The number argument is not used; the device decides how many records come back.
            this.SendCommand("dump -new", false);

            return ParseRecords(this.GetResponse());
        }

        /// <summary>
        /// Grab records that were sent back from the AquaLab to the
        /// custom AquaSorp Record structure
        /// </summary>
        public Record[] DumpAll(uint number)
        {
            // The number argument is not used; every record the device returns is parsed.
            this.SendCommand("dump -all", false);
            return ParseRecords(this.GetResponse());
        }

        public Record[] DumpRange(uint startingRecordID, int numRecords)
        {
            this.SendCommand(string.Format("dump -range {0} {1}", startingRecordID, numRecords), false);
            return ParseRecords(this.GetResponse());
        }

        public Record ParseRecord(string recordString)
        {
            // A line with fewer than seven comma-separated fields throws IndexOutOfRangeException.
            string[] words = recordString.Split(',');
            
            Record record = new Record();

            // Each TryParse leaves 0 in the field on a bad value instead of throwing.
            UInt32.TryParse(words[0], out record.DecaSeconds);
            
            Double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out record.Aw);
            
            Double.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out record.weight);
            
            Double.TryParse(words[3], NumberStyles.Float, CultureInfo.InvariantCulture, out record.FlowRate);
            
            record.IsAdsorption = words[4] == "1";
            
            uint flags;
            UInt32.TryParse(words[5], out flags);

            Double.TryParse(words[6], NumberStyles.Float, CultureInfo.InvariantCulture, out record.SampleTemp);

            // Bits are read from 1 upward; the shift inside each test moves to the next bit before
            // masking, e.g. flags 5 sets MSP430Reset and SettingsChanged.
            uint position = 1;
            record.Flags.MSP430Reset = ((flags & position) == position);
            record.Flags.ScaleReset = ((flags & (position <<= 1)) == position);
            record.Flags.SettingsChanged = ((flags & (position <<= 1)) == position);
            record.Flags.ChamberOpened = ((flags & (position <<= 1)) == position);
            record.Flags.NoWeightChange = ((flags & (position <<= 1)) == position);
            record.Flags.WrongWeightChange = ((flags & (position <<= 1)) == position);
            record.Flags.NoAwChange = ((flags & (position <<= 1)) == position);
            record.Flags.WrongAwChange = ((flags & (position <<= 1)) == position);
            record.Flags.AwOutOfRange = ((flags & (position <<= 1)) == position);
            record.Flags.DirtyMirror = ((flags & (position <<= 1)) == position);
            record.Flags.DataSpike = ((flags & (position <<= 1)) == position);

            return record;
        }

        public Record[] ParseRecords(List<string> recordStrings)
        {
            // An empty list gives an empty array.
            Record[] records = new Record[recordStrings.Count];

            for (int i = 0; i < recordStrings.Count; ++i)
            {
                records[i] = ParseRecord(recordStrings[i]);
            }

            return records;
        }

        #endregion Data Management

        #region Advanced

        // logs into the AquaEcho3 to do advanced functions like setting the time.
        public void Login1615()
        {
            this.SendStandardCommand("login *1615", true);
        }

        /// <summary>
        /// Boots the firmware.
        /// </summary>
        public bool Boot()
        {
            // Returns true only when the first expected response, "$", matched (index 0).
            return this.SendCommandCheckResponse("boot MOOF", true, "$", "DecaBSL MISSING") == 0;
        }

        public void EchoScale()
        {
            this.SendStandardCommand("echo -s", true);
        }

        /// <summary>
        /// These are here for legacy support.
        /// Should make more sense in a manufacturing class or something.
        /// </summary>
        public void TestLED()
        {
            this.SendStandardCommand("test led", true);
        }
        #endregion Advanced

        #region Routines
        public void TurnOnOffTempControl(bool turnOn)
        {
            if (turnOn)
            {
                this.SendStandardCommand("temp -on", true);
            }
            else
            {
                this.SendStandardCommand("temp -off", true);
            }
        }

        #endregion Routines

        
        #region HotKeys
        /// <summary>
        /// Set this to change options.
        /// key codes for commands when in the run menu, these are to be sent in ascii
        /// </summary>
        /// <param name="hotkey"></param>
        public void SendHotKey(uint hotkey)
        {
            // The key code is sent as decimal digits, e.g. 2 sends "2".
            this.SendStandardCommand("" + hotkey, true);
        }
        #endregion HotKeys

        #region Error Decoder

        protected static String GetGeneralErrorString(uint errorCode)
        {
            String errorMessage;
            // Codes 0 to 255 name invalid parameters, one bit per parameter.
            if (errorCode <= 255)
            {
                errorMessage = "Parameter ";
                // Tests bits 1, 2, 4 ... 128 in turn; each set bit appends one number to the
                // message.
                for (uint i = 0x01, parameter = 1; i < 0xFF; i <<= 1, parameter++)
                {
                    // The number appended is the bit's position, so bits 1, 2, 4, 8 give 1, 2, 3, 4;
                    // several set bits run together with no separator, e.g. 3 gives "Parameter 12
                    // is invalid.".
                    if ((errorCode & i) == i)
                        errorMessage += parameter.ToString();
                }

                return errorMessage + " is invalid.";
            }

            // Only single-bit codes match a case; combined bits fall to the default message.
            switch (errorCode)
            {
                case 0x0200:
                    errorMessage = "No aw available";
                    break;
                case 0x0400:
                    errorMessage = "Temperature not stable (only valid while running)";
                    break;
                case 0x0800:
                    errorMessage = "Unrecognized command";
                    break;
                case 0x1000:
                    errorMessage = "Invalid string length";
                    break;
                case 0x2000:
                    errorMessage = "Bad crosscheck";
                    break;
                case 0x4000:
                    errorMessage = "BSL Missing";
                    break;
                case 0x8000:
                    errorMessage = "Fatal Firmware Error";
                    break;
                case 0x10000:
                    errorMessage = "Trying to access a stage that has not been set";
                    break;
                case 0x20000:
                    errorMessage = "Isotherm not running (only set if a command specifically asks for something requiring a running AquaSorp)";
                    break;
                case 0x40000:
                    errorMessage = "Invalid min/max Aw";
                    break;
                case 0x80000:
                    errorMessage = "Serial number already exists";
                    break;
                case 0x100000:
                    errorMessage = "No experiment in flash memory";
                    break;
                case 0x200000:
                    errorMessage = "Chamber is open";
                    break;
                case 0x400000:
                    errorMessage = "Unable to reach temperature equilibrium";
                    break;
                case 0x800000:
                    errorMessage = "Isotherm running. Changes can’t be made until paused or stopped";
                    break;
                case 0x1000000:
                    errorMessage = "Water Activity reading is running, can't run pump";
                    break;
                case 0x2000000:
                    errorMessage = "Full timestamp required for real-time clock (coin cell battery could be bad)";
                    break;
                case 0x4000000:
                    errorMessage = "Not logged in (login required before previous function will work)";
                    break;
                case 0x8000000:
                    errorMessage = "No user calibration in memory (i.e. user cal doesn’t exist / user cal already saved or cancelled)";
                    break;
                case 0x10000000:
                    errorMessage = "No scale calibration in memory (i.e. scale cal doesn’t exist / scale cal already saved or cancelled)";
                    break;
                default:
                    errorMessage = "Unknown general error: " + errorCode;
                    break;
            }

            return errorMessage;
        }

        protected static string GetDeviceErrorString(uint errorCode)
        {
            string errorMessage;
            switch (errorCode)
            {
                case 0x0020:
                    errorMessage = "Invalid / No response for the Real-Time Clock chip";
                    break;
                case 0x0040:
                    errorMessage = "Scale invalid response";
                    break;
                case 0x0080:
                    errorMessage = "Scale platform unstable.";
                    break;
                case 0x0100:
                    errorMessage = "Scale not tared";
                    break;
                case 0x0200:
                    errorMessage = "Scale weight unexpected";
                    break;
                case 0x0400:
                    errorMessage = "Scale internal failure";
                    break;
                case 0x0800:
                    errorMessage = "Scale response timeout";
                    break;
                case 0x1000:
                    errorMessage = "Atmel flash busy";
                    break;
                case 0x2000:
                    errorMessage = "Atmel flash comparison error";
                    break;
                case 0x4000:
                    errorMessage = "Atmel flash response timeout";
                    break;
                case 0x8000:
                    errorMessage = "Atmel flash unable to store data";
                    break;
                default:
                    errorMessage = "Unknown scale or data flash error: " + errorCode;
                    break;
            }
            return errorMessage;
        }

        protected static string GetInitializationErrorString(uint errorCode)
        {
            string errorMessage;
            switch (errorCode)
            {
                case 0x0002:
                    errorMessage = "No stages";
                    break;
                case 0x0020:
                    errorMessage = "No time in memory.";
                    break;
                case 0x0040:
                    errorMessage = "No cal weight in memory";
                    break;
                default:
                    errorMessage = "Unknown initialization error: " + errorCode;
                    break;
            }

            return errorMessage;
        }

        protected static String GetResetErrorString(uint errorCode)
        {
            // Low 16 bits count scale resets and high 16 bits processor resets, e.g. 0x00030002
            // gives 2 scale resets and 3 processor resets.
            return "Scale unexpectedly reset " + (errorCode & 0xFFFF) + " times.\n" +
                "Processor unexpectedly reset " + ((errorCode & 0xFFFF0000) >> 16) + " times.";
        }
        #endregion Error Decoder

    }
}
