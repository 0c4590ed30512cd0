using System.IO.Ports;
using System.Threading;

namespace BelviVex
{
    public class AldatorSerial :
    System.IO.Ports.SerialPort
    {
        /// <summary>
        /// A new Mutex is created unowned; nothing here acquires it, so callers must take and
        /// release it themselves.
        /// </summary>
        public readonly Mutex Mutex = new Mutex();
        public SerialEventList SerialEvents = new SerialEventList();

        #region Constructors
        public AldatorSerial(string portName)
            : base(portName)
        {
            Initialize();
        }

        public AldatorSerial()
        {
            Initialize();
        }
        #endregion

        #region Backward compatibility
        /// <summary>
        /// This hides SerialPort.Open, so opening an already open port is a no-op only when called
        /// through a AldatorSerial reference.
        /// </summary>
        public void Open()
        {
            if (!IsOpen)
                base.Open();
        }

        public void Close()
        {
            if (IsOpen)
                base.Close();
        }
        #endregion

        #region Protected Functions
        void Initialize()
        {
            BaudRate = 9600;
            Parity = Parity.None;
            DataBits = 8;
            StopBits = StopBits.One;
            Handshake = Handshake.None;
            // Every ReadLine and WriteLine on this port ends at a bare carriage return, so the
            // device's line terminator must stay "\r".
            NewLine = "\r";
            // A 2500 ms read timeout applies to every read unless a caller changes it and restores
            // it afterwards.
            ReadTimeout = 2500;
            WriteTimeout = 2500;
            DtrEnable = true;

            // Set the encoding so that characters up to 255 will correctly be transported
            // Do not use System.Text.Encoding.Default, as this will cause issues on systems
            // with their current language as Arabic, for example.  Unicode characters in the range of ' '
            // to '~' will still be interpreted correctly, but anything else will not.  The system
            // will use code page 50000+ to interpret the data.  The problems start happening
            // when we get a carriage return '\r' outside of the normal range, such as 0x12C.
            // If a '\r' is encountered then the Unicode decoder will give a value of 0 back to us
            // when we decode the "0x1c 0x2C" into a Unicode character.  This is really terrible
            // and won't work for us.
            // 
            // NOTE: This comes up on systems that are not configured for English.
            Encoding = System.Text.Encoding.GetEncoding(28591);
        }
        #endregion

        #region Overrides
        /// <summary>
        /// This hides SerialPort.ReadTo rather than overriding it, so SerialEvents only sees data
        /// read through a AldatorSerial reference.
        /// </summary>
        public string ReadTo(string text)
        {
            string result = base.ReadTo(text);
            SerialEvents.HandleEvents(result);
            return result;
        }
        
        public string ReadLine()
        {
            string result = base.ReadLine();
            SerialEvents.HandleEvents(result);
            return result;
        }

        /// <summary>
        /// An empty input buffer gives an empty string at once, as on .NET; Mono's SerialPort
        /// would wait the read timeout for data and then throw.
        /// </summary>
        public string ReadExisting()
        {
            return BytesToRead > 0 ? base.ReadExisting() : string.Empty;
        }
        

        #endregion
    }
}
