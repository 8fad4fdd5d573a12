/*
 * Holds the program's tunable settings as public fields that XmlSerializer reads from and writes
 * to Settings.xml in the documents data directory. Load seeds that file from the install
 * directory's copy the first time, then deserializes it, and Rewrite serializes the current
 * instance back over it. RaceProcess reads the distance buckets, the anticipation and split
 * factors, and either the Tarmac or the Dirt braking group, chosen by TrackType. GetRepeat turns
 * the stored RepeatButton number into a DirectInput joystick button offset.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Codriver {
    /// <summary>
    /// XmlSerializer fills these public fields through the implicit parameterless constructor, so
    /// an element absent from the XML leaves its field at the initializer. Sensibility,
    /// PauseDuration, MaxDistanceCalled, UiSize and TrackType then keep the values set here, and
    /// every other field stays zero, false or null.
    /// </summary>
    public class AppSettings {
        //Ordinary Distance Call Out
        public double MaxDistInto;
        /// <summary>
        /// MaxDistInto and the MaxDist fields below are upper bounds tested in this order by
        /// RaceProcess.CallDistance and CallCorner. A distance gets the first bucket whose bound it
        /// is below, so the values must rise down the list for every bucket to be reachable.
        /// </summary>
        public double MaxDistFor;
        public double MaxDistAnd;
        public double MaxDist40;
        public double MaxDist50;
        public double MaxDist60;
        public double MaxDist70;
        public double MaxDist80;
        public double MaxDist90;
        public double MaxDist100;
        public double MaxDist110;
        public double MaxDist120;
        public double MaxDist130;
        public double MaxDist150;
        public double MaxDist200;
        public double MaxDist250;
        public double MaxDist300;
        public double MaxDist400;
        public double MaxDist500;
        public double SteeringSeverityDiscarded;
        public double SteeringSeverity7;
        public double SteeringSeverity6;
        public double SteeringSeverity5;
        public double SteeringSeverity4;
        public double SteeringSeverity3;
        public double SteeringSeverity2;
        public double SteeringSeverity1;
        public double Long1;
        public double Long2;
        public double Long3;
        public double Long4;
        public double Long5;
        public double Long6;
        public double CoefDiscard;
        public double CoefShort;
        public double CoefHalfLong;
        public double CoefVeryLong;
        public double CoefXtraLong;

        public string Language;
        public string ServerIpa;
        public string ServerIpaDebug;
        public NotesMode NotesMode;
        public double Sensibility = 7;
        public double PauseDuration = 0.5;
        public double SynchStep;
        /// <summary>
        /// RaceProcess computes a speed-dependent lead as
        /// 0.278*speed*((speed/100)*CallAnticipationSpan2 + CallAnticipationSpan1). With speed 100,
        /// Span1 1 and Span2 0.5 the lead is 41.7.
        /// </summary>
        public double CallAnticipationSpan1;
        public double CallAnticipationSpan2;
        /// <summary>
        /// These are the fraction of a Long, VLong or XLong corner's length, measured from its
        /// entry, where RaceProcess puts its notification point. Every other length uses 0, which
        /// puts the point at the entry.
        /// </summary>
        public double NotificationDelayFactorLong;
        public double NotificationDelayFactorVlong;
        public double NotificationDelayFactorXlong;
        /// <summary>
        /// These are gap thresholds after the previous corner, beyond which a call is split into
        /// distance now and corner later. Values 1 to 5 pair with a previous-corner Severity at
        /// most Hairpin, Bad, Kay, Middle and Fast, and 6 applies to any severity.
        /// </summary>
        public double SplitNotification1;
        public double SplitNotification2;
        public double SplitNotification3;
        public double SplitNotification4;
        public double SplitNotification5;
        public double SplitNotification6;
        public bool Quiet;
        public double Countdown;
        public int AudioVolume;
        public bool Optimization;
        public ClockPosition ClockPosition;
        public int RepeatButton;
        /// <summary>
        /// When the gap from the previous corner's exit to the next entry exceeds this, RaceProcess
        /// says flat out once before calling the corner.
        /// </summary>
        public double MaxDistanceCalled = 200;
        public double UiSize = 0.75;
        public TrackType TrackType = TrackType.Tarmac;

        /// <summary>
        /// This group is read instead of the Tarmac group whenever TrackType is not Tarmac. Corners
        /// 1 to 6 are the base maximum speeds that ComputeBrakePoint picks by severity.
        /// </summary>
        public double MaxSpeedCorner1Dirt;
        public double MaxSpeedCorner2Dirt;
        public double MaxSpeedCorner3Dirt;
        public double MaxSpeedCorner4Dirt;
        public double MaxSpeedCorner5Dirt;
        public double MaxSpeedCorner6Dirt;
        public double BrakingInertiaFactorDirt;
        public double BrackingAnticipationDirt;
        public double BrakingCallSpeedLimitDirt;

        public double MaxSpeedCorner1Tarmac;
        public double MaxSpeedCorner2Tarmac;
        public double MaxSpeedCorner3Tarmac;
        public double MaxSpeedCorner4Tarmac;
        public double MaxSpeedCorner5Tarmac;
        public double MaxSpeedCorner6Tarmac;
        public double BrakingInertiaFactorTarmac;
        public double BrackingAnticipationTarmac;
        public double BrakingCallSpeedLimitTarmac;

        public double OptimizationRange;
        public double ParenthesisSeverityFactor;
        public double CautionSeverityFactor;
        public double BracketingDistance;
        public double SampleDistance;
        private static DataDirectory _directory = new DataDirectory();

        /// <summary>
        /// Load returns null after showing a message box if copying or parsing throws, so callers
        /// must check for null, and the stream is closed in finally either way. The copy only runs
        /// when the documents file is missing, so an existing file is never overwritten here.
        /// </summary>
        public static AppSettings Load() {
            FileStream reader = null;
            AppSettings appSettings;
            string fileName = _directory.GetDocuments() + "Settings.xml";
            try {
                if (!File.Exists(fileName)) {
                    File.Copy(_directory.GetInstall() + "Settings.xml", fileName);
                }

                XmlSerializer serializer = new XmlSerializer(typeof (AppSettings));
                
                reader = new FileStream(fileName, FileMode.Open);
                XmlReader xmlReader = XmlReader.Create(reader);
                appSettings = (AppSettings) serializer.Deserialize(xmlReader);
            }
            catch (Exception e) {
                MessageBoxPy.Show(MessageBoxPy.MessageType.Ok, Program.AcConnect, "Settings.xml\n " + e.Message);
                appSettings = null;
            }
            finally {
                if (reader != null) {
                    reader.Close();
                }
            }
            return appSettings;
        }

        /// <summary>
        /// FileMode.Create truncates any existing file. The XML is written indented in UTF-16
        /// (Encoding.Unicode), and closing the writer flushes it.
        /// </summary>
        public void Rewrite() {
            XmlSerializer serializer = new XmlSerializer(typeof(AppSettings));
            string fileName = _directory.GetDocuments() + "Settings.xml";

            Stream fs = new FileStream(fileName, FileMode.Create);

            // Create an XmlTextWriter using the FileStream.
            XmlTextWriter writer = new XmlTextWriter(fs, System.Text.Encoding.Unicode);
            writer.Formatting = Formatting.Indented;

            // Serialize using the XmlTextWriter.
            serializer.Serialize(writer, this);
            writer.Close();
        }

        /// <summary>
        /// A stored value n from 1 to 15 maps to button n-1, so 3 gives Buttons2. The value 0 and
        /// any value outside 1 to 15 give Buttons100.
        /// </summary>
        public SharpDX.DirectInput.JoystickOffset GetRepeat() {
            switch (RepeatButton) {
                case 0:
                    return SharpDX.DirectInput.JoystickOffset.Buttons100;
                case 1:
                    return SharpDX.DirectInput.JoystickOffset.Buttons0;
                case 2:
                    return SharpDX.DirectInput.JoystickOffset.Buttons1;
                case 3:
                    return SharpDX.DirectInput.JoystickOffset.Buttons2;
                case 4:
                    return SharpDX.DirectInput.JoystickOffset.Buttons3;
                case 5:
                    return SharpDX.DirectInput.JoystickOffset.Buttons4;
                case 6:
                    return SharpDX.DirectInput.JoystickOffset.Buttons5;
                case 7:
                    return SharpDX.DirectInput.JoystickOffset.Buttons6;
                case 8:
                    return SharpDX.DirectInput.JoystickOffset.Buttons7;
                case 9:
                    return SharpDX.DirectInput.JoystickOffset.Buttons8;
                case 10:
                    return SharpDX.DirectInput.JoystickOffset.Buttons9;
                case 11:
                    return SharpDX.DirectInput.JoystickOffset.Buttons10;
                case 12:
                    return SharpDX.DirectInput.JoystickOffset.Buttons11;
                case 13:
                    return SharpDX.DirectInput.JoystickOffset.Buttons12;
                case 14:
                    return SharpDX.DirectInput.JoystickOffset.Buttons13;
                case 15:
                    return SharpDX.DirectInput.JoystickOffset.Buttons14;
            }

            return SharpDX.DirectInput.JoystickOffset.Buttons100;
        }
    }
}
