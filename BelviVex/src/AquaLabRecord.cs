/*
 * Turns one comma-separated record line from the device into an AquaLabRecord, and a record back
 * into a short summary line. ParseRecord reads fixed fields in order and unpacks a 16-bit flags
 * field into the sensor, reading-mode, record-type and event enums. It then reads the measurement
 * fields and, on longer lines, the moisture and model fields, and rethrows any failure as
 * BadRecordException. ParseRecords applies it to a list, and AquaLabString decodes the device's
 * character codes in the text fields.
 */
using MoistureSorptionIsotherm;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BelviVex { 
    /// <summary>
    /// CALIB_RESET is 1, LOW_AW is 2 and BAD_MC is 4, and each combined name is the sum of its
    /// parts; ParseRecord reads the value from bits 4 to 6 of the flags field.
    /// </summary>
    public enum EventTypes { 
        NONE = 0, 
        CALIB_RESET = 1, 
        LOW_AW = 2, 
        CALIB_RESET_LOW_AW = 3, 
        BAD_MC = 4, 
        CALIB_RESET_BAD_MC = 5, 
        LOW_AW_BAD_MC = 6, 
        CALIB_RESET_LOW_AW_BAD_MC = 7
    }

    public enum OnOff { 
        ON = 0, 
        OFF = 1
    }

    /// <summary>
    /// SINGLE and CONTINUOUS come from flag bit 1; NONE is only set by ParseRecord, for
    /// calibration-reset event lines.
    /// </summary>
    public enum ReadingModes { 
        SINGLE = 0, 
        CONTINUOUS = 1, 
        NONE = 2
    }

    /// <summary>
    /// Taken from flag bit 2, and forced to CALIBRATION for calibration-reset event lines.
    /// </summary>
    public enum RecordTypes { 
        MEASUREMENT = 0, 
        CALIBRATION = 1
    }

    /// <summary>
    /// Taken from flag bit 0 of the record's flags field.
    /// </summary>
    public enum SensorTypes { 
        CHILLED_MIRROR = 0, 
        CAPACITANCE = 1
    }

    /// <summary>
    /// One parsed device record; the nullable floats stay null when the line carries no
    /// measurement, and MoistureContent also stays null when the device sent -1.
    /// </summary>
    public class AquaLabRecord {
        public uint RecordID;
        public long AldatorSeconds;
        public string DeviceUser;
        public SensorTypes SensorType;
        public ReadingModes ReadingMode;
        public RecordTypes RecordType;
        public EventTypes EventInfo;
        public float? WaterActivity;
        public float? SampleTemp;
        public float? Duration;
        public string Annotation;
        public float? MoistureContent;
        public string ModelName;
        public uint ModelCreated;
        public MSIEquationType EquationType;
        public float[] EquationCoefs;

        /// <summary>
        /// Annotation starts empty, so event-only lines, which carry no annotation field, leave it
        /// empty rather than null.
        /// </summary>
        public AquaLabRecord() {
            Annotation = string.Empty;
        }
        /// <summary>
        /// Writes seconds, user and ID first, which is not the parse order. Missing floats print as
        /// 0, and the moisture and model fields are left out.
        /// </summary>
        public override string ToString() {
            return string.Format("{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}", AldatorSeconds, DeviceUser, RecordID, SensorType, ReadingMode, RecordType, EventInfo, WaterActivity.GetValueOrDefault(), SampleTemp.GetValueOrDefault(), Duration.GetValueOrDefault(), Annotation);
        }

        /// <summary>
        /// Field layout: 0 ID, 1 seconds, 2 user, 3 flags. Measurement lines add 4 water activity,
        /// 5 temperature, 6 duration and 7 annotation. Long lines add 8 moisture, 9 model name, 10
        /// model time, 11 equation type, and coefficients from 12 onward.
        /// </summary>
        public static AquaLabRecord ParseRecord(string recordString) {
            var aqualabRecord = new AquaLabRecord();
            int i;
            string[] fields;
            ushort binaryFlags;
            bool hasCalibrationEventOnly;
            int eventInfo;
            float moistureContent;
            int j;
            BadRecordException exception;
            try {
                i = 0;
                fields = recordString.Split(',');
                aqualabRecord.RecordID = uint.Parse(fields[i++]);
                // Parsed as uint, so a negative value or one above the uint range fails even
                // though the field is a long.
                aqualabRecord.AldatorSeconds = uint.Parse(fields[i++]);
                // An empty user field becomes Admin; fields[2] is the same field that the i++ has
                // just read.
                aqualabRecord.DeviceUser = fields[i++] == string.Empty ? "Admin" : AquaLabString.ConvertStringForUnicode(fields[2]);
                // Example: flags 29 (binary 11101) give CAPACITANCE, SINGLE, CALIBRATION and the
                // event-only bit, with event (29 & 112) >> 4 = 1, which is CALIB_RESET.
                binaryFlags = ushort.Parse(fields[i++]);
                aqualabRecord.SensorType = (SensorTypes)(((binaryFlags & 1) / 1));
                aqualabRecord.ReadingMode = (ReadingModes)(((binaryFlags & 2) / 2));
                aqualabRecord.RecordType = (RecordTypes)(((binaryFlags & 4) / 4));
                hasCalibrationEventOnly = (binaryFlags & 8) != 0;
                // Mask 112 keeps bits 4 to 6, so the event value is always 0 to 7 and maps to a
                // named EventTypes member.
                eventInfo = (binaryFlags & (112)) >> 4;
                aqualabRecord.EventInfo = (EventTypes)(eventInfo);
                // Event-only lines carry no measurement fields, so water activity, temperature and
                // duration stay null and the annotation stays empty.
                if(!hasCalibrationEventOnly) {
                    // The invariant culture makes a decimal point parse the same under any machine
                    // locale.
                    aqualabRecord.WaterActivity = float.Parse(fields[i++], CultureInfo.InvariantCulture);
                    aqualabRecord.SampleTemp = float.Parse(fields[i++], CultureInfo.InvariantCulture);
                    aqualabRecord.Duration = float.Parse(fields[i++], CultureInfo.InvariantCulture);
                    aqualabRecord.Annotation = AquaLabString.ConvertStringForUnicode(fields[i++]);
                    // Calibration records keep the device's annotation behind a fixed prefix.
                    if(aqualabRecord.RecordType == RecordTypes.CALIBRATION)
                        aqualabRecord.Annotation = "New Aw: " + aqualabRecord.Annotation;
                    
                    // A nine- to eleven-field line runs out of fields in this block and throws;
                    // twelve fields give an empty coefficient array.
                    if(fields.Length > 8) {
                        moistureContent = float.Parse(fields[i++], CultureInfo.InvariantCulture);
                        // -1 marks an absent moisture value and leaves MoistureContent null.
                        if(moistureContent != -1f)
                            aqualabRecord.MoistureContent = moistureContent;
                        aqualabRecord.ModelName = AquaLabString.ConvertStringForUnicode(fields[i++]);
                        aqualabRecord.ModelCreated = uint.Parse(fields[i++]);
                        aqualabRecord.EquationType = (MSIEquationType)(uint.Parse(fields[i++]));
                        // Every remaining field is a coefficient: a 15-field line leaves i at 12
                        // and gives three coefficients.
                        aqualabRecord.EquationCoefs = new float[fields.Length - i];
                        for(j = 0; j < aqualabRecord.EquationCoefs.Length; j++)
                            aqualabRecord.EquationCoefs[j] = float.Parse(fields[i++], CultureInfo.InvariantCulture);
                    }
                } else {
                    // An event-only line must be NONE or include the reset bit; LOW_AW, BAD_MC and
                    // LOW_AW_BAD_MC throw here and end up as a BadRecordException.
                    switch(aqualabRecord.EventInfo) {
                        case EventTypes.NONE:
                            break;
                        case EventTypes.CALIB_RESET:
                        case EventTypes.CALIB_RESET_LOW_AW:
                        case EventTypes.CALIB_RESET_BAD_MC:
                        case EventTypes.CALIB_RESET_LOW_AW_BAD_MC:
                            aqualabRecord.ReadingMode = ReadingModes.NONE;
                            aqualabRecord.RecordType = RecordTypes.CALIBRATION;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                // Lines of eight fields or fewer have no moisture content, so the BAD_MC bit is
                // cleared. For example, CALIB_RESET_BAD_MC (5) becomes CALIB_RESET (1). This
                // applies to event-only lines too.
                if(fields.Length <= 8)
                    switch(aqualabRecord.EventInfo) {
                        case EventTypes.BAD_MC:
                            if(fields.Length <= 8)
                                aqualabRecord.EventInfo = EventTypes.NONE;
                            break;
                        case EventTypes.CALIB_RESET_BAD_MC:
                            if(fields.Length <= 8)
                                aqualabRecord.EventInfo = EventTypes.CALIB_RESET;
                            break;
                        case EventTypes.CALIB_RESET_LOW_AW_BAD_MC:
                            if(fields.Length <= 8)
                                aqualabRecord.EventInfo = EventTypes.CALIB_RESET_LOW_AW;
                            break;
                        case EventTypes.LOW_AW_BAD_MC:
                            if(fields.Length <= 8)
                                aqualabRecord.EventInfo = EventTypes.LOW_AW;
                            break;
                    }
            } catch(Exception ex) {
                // Any parse, index or range error, a null recordString included, is wrapped, and
                // the raw line is kept in RecordString.
                exception = new BadRecordException("Detected an improperly formated records", ex);
                exception.RecordString = recordString;
                throw exception;
            }
            return aqualabRecord;
        }

        /// <summary>
        /// Parses every entry but the last; an empty or one-item list yields an empty list, and the
        /// first bad line throws so that no list is returned.
        /// </summary>
        public static List<AquaLabRecord> ParseRecords(List<string> recordStrings) {
            var aqualabRecords = new List<AquaLabRecord>();
            for (int i = 0; i < (recordStrings.Count - 1); i++) {
                aqualabRecords.Add(ParseRecord(recordStrings[i]));
            }
            return aqualabRecords;
        }

        /// <summary>
        /// Chains to the parameterless constructor, but the annotation argument then replaces the
        /// empty default, null included.
        /// </summary>
        public AquaLabRecord(uint recordID, long aldatorSeconds, float? waterActivity, string deviceUser, SensorTypes sensorType, ReadingModes readingMode, RecordTypes recordType, EventTypes eventInfo, float? sampleTemp, float? duration, string annotation, float? moistureContent, string modelName, uint modelCreated, MSIEquationType equationType, float[] equationCoefs)
            : this() {
            RecordID = recordID;
            AldatorSeconds = aldatorSeconds;
            WaterActivity = waterActivity;
            SampleTemp = sampleTemp;
            Duration = duration;
            SensorType = sensorType;
            ReadingMode = readingMode;
            RecordType = recordType;
            EventInfo = eventInfo;
            DeviceUser = deviceUser;
            Annotation = annotation;
            MoistureContent = moistureContent;
            ModelName = modelName;
            ModelCreated = modelCreated;
            EquationType = equationType;
            EquationCoefs = equationCoefs;
        }
    }
}
