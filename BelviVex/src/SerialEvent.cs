/*
 * Pairs a callback with a piece of text. The list scans a buffer and runs each callback whose text
 * appears in it, in list order, so one buffer can fire several handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelviVex
{
    public class SerialEvent
    {
        public delegate void SerialEventHandler();

        public SerialEventHandler HandleSerialEvent;
        public string Text;

        public SerialEvent(SerialEventHandler handleSerialEvent, string text)
        {
            this.HandleSerialEvent = handleSerialEvent;
            this.Text = text;
        }
    }

    public class SerialEventList : List<SerialEvent>
    {
        /// <summary>
        /// Does not do any parsing. It literally searches the serial port buffer for specific strings.
        /// </summary>
        public void HandleEvents(string inBuffer)
        {
            foreach (SerialEvent serialEvent in this)
            {
                // This is a plain ordinal substring test. An entry whose text occurs anywhere in
                // the buffer fires, even inside longer output.
                if (inBuffer.Contains(serialEvent.Text))
                {
                    serialEvent.HandleSerialEvent();
                }
            }
        }
    }

}
