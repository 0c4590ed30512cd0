/*
 * Provides the command layer shared by AquaLab-style instruments on top of DecaComm. Settings are
 * read with "get -name" commands through the base class's SendCommandGet* helpers and written with
 * "set -name value" commands through SendStandardCommand, which expects a single "OK" line back.
 * SendStandardCommand and EraseWithConfirm run their exchange inside a retry loop governed by
 * MaxNumRetries. Values that may carry a fraction are formatted with the invariant culture, so the
 * device sees a '.' decimal separator. Methods marked Synchronized lock on the instance, so
 * another synchronized call on the same object cannot interleave with a command and its response.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Runtime.CompilerServices;

namespace BelviVex
{
    /// <summary>
    /// Declared abstract, so only subclasses such as AquaLabComm are created; they override the
    /// parameterless Connect that Connect(string) relies on.
    /// </summary>
    public abstract class AquaComm : DecaComm
    {
        public AquaComm(string portName, Dorvinex.DecaLog log)
            : base(portName, log)
        {
        }

        /// <summary>
        /// Synchronized holds the instance lock for the whole call, including every retry, so no
        /// other synchronized command can slip between the send and its OK line. The lock is
        /// reentrant, so nested calls on the same thread do not deadlock.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void SendStandardCommand(string command, bool retry)
        {
            // Math.Max guarantees one attempt even when MaxNumRetries is 0; with MaxNumRetries of
            // 3 the loop tries at i = 0, 1 and 2.
            for (int i = 0; i < Math.Max(MaxNumRetries, 1); i++)
            {
                // When retry is false or MaxNumRetries is 0, the original exception escapes
                // unchanged. Otherwise a failure before the last pass falls through to the next
                // pass, and a failure on the last one (i = 2 for 3 retries) is wrapped in
                // RetryFailedException with that error as its cause.
                try
                {
                    // The inner handlers record the failed command on the exception and rethrow
                    // the same object, so the outer handler sees it with Command already filled
                    // in.
                    try
                    {
                        // Send command
                        base.SendCommand(command, false);

                        // Get response
                        GetStandardResponse();
                    }
                    catch (UnexpectedResponse e)
                    {
                        e.Command = command;
                        throw;
                    }
                    catch (ErrorResponseException e)
                    {
                        e.Command = command;
                        throw;
                    }

                    // Exit loop
                    break;
                }
                catch (Exception e)
                {
                    // If retry setting is false, or max number of retries is 0
                    // let exception go out
                    if (!retry || MaxNumRetries == 0)
                        throw;

                    // If we've hit the max number of retires, throw a 
                    // RetryFailedException
                    if (i >= MaxNumRetries - 1)
                        throw new RetryFailedException(this, "SendStandardCommand()",
                            e, true);

                    // Retry
                }
            }
        }


        [MethodImpl(MethodImplOptions.Synchronized)]
        public void GetStandardResponse()
        {
            // The error test runs before the "OK" test, so an error line becomes
            // ErrorResponseException rather than a generic UnexpectedResponse. Any other text that
            // is not exactly "OK" is reported with the text received.
            string response = base.GetSingleLineResponse();
            if (IsError(response))
                throw new ErrorResponseException();
            if (response != "OK")
                throw new UnexpectedResponse(null, response);
        }

        public string[] ShowDeviceInfo()
        {
            string line = base.SendCommandGetLine("show", true);
            // The reply is a single comma-separated line; fields are returned in device order and
            // are not trimmed.
            return line.Split(',');
        }

        public void GetInstInfo()
        {
        }

        public void SetInstInfo()
        {
        }


        public long GetLang()
        {
            return SendCommandGetInt("get -lang", true);
        }

        public void SetLang(int lang)
        {
            SendStandardCommand("set -lang " + lang, true);
        }

        public long GetContr()
        {
            return SendCommandGetInt("get -contr", true);
        }

        public void SetContr(uint contr)
        {
            // Nothing is sent and no error is raised unless RangeChecker.InRange accepts the value
            // against 25, so a caller cannot tell a rejected value from a sent one.
            if (Dorvinex.RangeChecker.InRange(contr, 25u))
                SendStandardCommand("set -contr " + contr, true);
        }

        public string GetFvals()
        {
            return SendCommandGetLine("get -fvals", true);
        }

        public void SetFvals(string fvals)
        {
            SendStandardCommand("set -fvals " + fvals, true);
        }

        public string GetUvals()
        {
            return SendCommandGetLine("get -uvals", true);
        }

        public void SetUvals(string uvals)
        {
            SendStandardCommand("set -uvals " + uvals, true);
        }

        public long GetUnits()
        {
            return SendCommandGetInt("get -units", true);
        }

        public void SetUnits(int units)
        {
            SendStandardCommand("set -units " + units, true);
        }

        public long GetInterval()
        {
            return SendCommandGetInt("get -interval", true);
        }

        public void SetAdc(string adc)
        {
            SendStandardCommand("set -adc " + adc, true);
        }

        public int[] GetAdccal()
        {
            string line = SendCommandGetLine("get -adccal", false);
            return Dorvinex.ContainerConverter.ToIntArray(line.Split(' '));
        }

        public void SetAdccal(uint[] adccals)
        {
            string command = "set -adccal ";
            // Each value is appended after a space in array order; an empty array sends only the
            // prefix.
            foreach (uint adccal in adccals)
                command += " " + adccal;
            SendStandardCommand(command, true);
        }

        public double GetWtOffset()
        {
            return SendCommandGetFloat("get -wtoffset", true);
        }

        public void SetWtOffset(double wtoffset)
        {
            // InvariantCulture keeps '.' as the decimal separator, so 1.5 is sent as "1.5" even
            // where the current culture would write "1,5". The float setters below follow the same
            // rule.
            SendStandardCommand("set -wtoffset " + wtoffset.ToString(CultureInfo.InvariantCulture), true);
        }

        public double GetWtFactory()
        {
            return SendCommandGetFloat("get -wtfactory", true);
        }

        public void SetWtFactory(double wtfactory)
        {
            SendStandardCommand("set -wtfactory " + wtfactory.ToString(CultureInfo.InvariantCulture), true);
        }

        public string GetPloffset()
        {
            return SendCommandGetLine("get -ploffset", true);
        }

        public void SetPloffset(string ploffset)
        {
            SendStandardCommand("set -ploffset " + ploffset, true);
        }

        public void SetAutoRestart(uint autoRestartValue)
        {
            SendStandardCommand("set -auto " + autoRestartValue, true);
        }

        public uint GetAutoRestart()
        {
            // The signed reply is cast to uint without a range check, so in the default unchecked
            // context a reply of -1 becomes 4294967295.
            return (uint)SendCommandGetInt("get -auto", true);
        }

        public string GetCalprefs()
        {
            return SendCommandGetLine("get -calprefs", true);
        }

        public void SetCalprefs(string calprefs)
        {
            SendStandardCommand("set -calprefs " + calprefs, true);
        }

        public string GetSensorlist()
        {
            return SendCommandGetLine("get -sensorlist", true);
        }

        public void SetSensorlist(string sensorlist)
        {
            SendStandardCommand("set -sensorlist " + sensorlist, true);
        }

        public string GetAdc15()
        {
            return SendCommandGetLine("get -adc15", true);
        }

        public void SetAdc15(string adc15)
        {
            SendStandardCommand("set -adc15 " + adc15, true);
        }

        public string GetAdc30()
        {
            return SendCommandGetLine("get -adc30", true);
        }

        public void SetAdc30(string adc30)
        {
            SendStandardCommand("set -adc30 " + adc30, true);
        }

        public string GetCal(int calIndex)
        {
            return SendCommandGetLine("get -cal " + calIndex, true);
        }

        public void SetCal(int calIndex, string cal)
        {
            SendStandardCommand("set -cal " + calIndex + " " + cal, true);
        }

        public void ConfirmErase(uint? recordId)
        {
            string command;
            // Record id 12 sends "yes 12"; without an id the bare "yes" is sent.
            if (recordId.HasValue)
                command = string.Format("yes {0}", recordId);
            else
                command = "yes";
            SendStandardCommand(command, true);
        }
        
        public void EraseBurn()
        {
            SendStandardCommand("erase -burn", true);
        }

        /// <summary>
        /// This method also changes the port's ReadTimeout for a while. Holding the instance lock
        /// keeps other synchronized calls from running while the longer timeout is in force.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void EraseWithConfirm(uint? rid)
        {
            // There is no retry flag here: a failure before the last pass is swallowed and
            // retried. Math.Max again ensures one attempt when MaxNumRetries is 0.
            for (int i = 0; i < Math.Max(MaxNumRetries, 1); i++)
            {
                try
                {
                    string command;
                    if (rid.HasValue)
                        command = string.Format("erase -y {0}", rid);
                    else
                        command = "erase -y";

                    SendCommand(command, false);

                    // Change timeout, saving off old timeout value for later
                    int oldTimeout = _DecaSerial.ReadTimeout;
                    try
                    {
                        // The reply to an erase is given 60000 ms instead of the port's usual
                        // timeout.
                        _DecaSerial.ReadTimeout = 60000;

                        // Get response
                        GetStandardResponse();
                    }
                    finally
                    {
                        // Restoring in finally means a failed or timed-out erase does not leave
                        // the 60-second timeout in place for later commands.
                        _DecaSerial.ReadTimeout = oldTimeout;
                    }
                    
                    break;// Exit the for loop
                }
                catch (Exception e)
                {
                    // When MaxNumRetries is 0 the first pass is also the last (0 >= -1), and the
                    // original exception is rethrown. Otherwise it is wrapped in
                    // RetryFailedException.
                    if (i >= MaxNumRetries - 1)
                    {
                        if (MaxNumRetries == 0)
                            throw;
                        throw new RetryFailedException(this, "GetVer()", e, true);
                    }
                }
            }
        }

        public void SetP1Offset(float p1offset)
        {
            SendStandardCommand("set -p1offset " + p1offset.ToString(CultureInfo.InvariantCulture), true);
        }

        public float GetP1Offset()
        {
            return SendCommandGetFloat("get -p1offset", true);
        }

        public double GetBlockTemp()
        {
            return SendCommandGetFloat("get -btemp", true);
        }

        public double GetChamberTemp()
        {
            return SendCommandGetFloat("get -ctemp", true);
        }

        public double GetSampleTemp()
        {
            return SendCommandGetFloat("get -stemp", true);
        }

        public double GetDewTemp()
        {
            return SendCommandGetFloat("get -dtemp", true);
        }

        public void SetPValue(uint pNum, double value)
        {
            // Both the index and the value are formatted invariantly, so SetPValue(2, 0.5) sends
            // "set -p2 0.5".
            SendStandardCommand(string.Format(CultureInfo.InvariantCulture, "set -p{0} {1}", pNum, value), true);
        }

        public double GetPValue(uint pNum)
        {
            return SendCommandGetFloat(string.Format("get -p{0}", pNum), true);
        }

        public void SetPValues(params double[] values)
        {
            // With values 1 and 2.5 the command is "set -p 1 2.5". An empty argument list sends
            // nothing and only raises a Trace assertion.
            if (values.Length > 0)
            {
                string parameters = "set -p";
                foreach (var value in values)
                {
                    parameters += " " + value.ToString(CultureInfo.InvariantCulture);
                }

                SendStandardCommand(parameters, false);
            }
            else
            {
                System.Diagnostics.Trace.Assert(false);
            }
        }

        public double[] GetPValues()
        {
            string line = SendCommandGetLine("get -p", false);
            return Dorvinex.ContainerConverter.ToDoubleArray(line.Split(' '));
        }

        /// <summary>
        /// Connect to device over given COM port.
        /// </summary>
        /// <param name="portName">Optional COM port name.</param>
        /// <exception cref="OpenPortException">If there is a problem
        /// opening the com port.</exception>
        /// <exception cref="InitialPromptException">If there is
        /// a problem receiving the device's initial prompt.</exception>
        /// <exception cref="UnexpectedResponse"/>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Connect(string portName)
        {
            // Sets the port name on the serial object and then runs the subclass's parameterless
            // Connect. AquaLabComm overrides this to close an open port first.
            _DecaSerial.PortName = portName;
            Connect();
        }
    }
}
