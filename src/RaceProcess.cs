/*
 * Drives the spoken pace notes during a run: InitRace loads the track's notes XML and locates the
 * car, then Racing is called with each telemetry sample. Racing adds the straight-line step since
 * the last sample to the static ElapsedDistance and snaps that total to recorded track points via
 * SynchronizeDistance. It then compares the result with the current and previous note lines to
 * decide when to call a corner, a split distance, flat out, the finish or a brake warning.
 * ReadNextCurve walks the note index forward, and ResetSynchronization rebuilds position and note
 * index from scratch. CallCorner turns a note into voice messages and records it in the static
 * NotesQueue under Program.Lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Serialization;

namespace Codriver {
    public class RaceProcess {
        public DateTime FinishTime;
        private readonly Grammar _grammar;
        private readonly string _language;
        private readonly NotesMode _notesMode;
        private readonly AppSettings _appSettings;
        private readonly string _trackName;
        private readonly string _trackConfiguration;
        private NotesDataset _notesDataset = new NotesDataset();
        private int _idx = -1;
        private int _heading;
        private int _distance;
        /// <summary>
        /// This is true from a note with IsOpenBracket until a note with IsCloseBracket. While it
        /// is true, Racing calls each following note at once instead of waiting until the car is
        /// within MaxDist400.
        /// </summary>
        private bool _isInBracket;
        private bool _isFlatoutNotified;
        private bool _isFinished;
        /// <summary>
        /// This is set once the current note is called or the lap ends. Racing clears it when the
        /// car passes the called note's notification point less the speed lead. It gates the next
        /// corner call, the flat-out call and the lap count.
        /// </summary>
        private bool _isNotified;
        private bool _isFinishNotified = false;
        /// <summary>
        /// This is the match tolerance for track points. A distance sum under it, or under three
        /// times it, keeps synchronisation, and ResetSynchronization stops searching once a point
        /// is within a third of it (5).
        /// </summary>
        private readonly double _synchThreshold = 15;
        private Point _previousPoint;
        /// <summary>
        /// The queue is static, so every instance shares it, and CallCorner touches it only under
        /// Program.Lock. Each entry pairs the spoken notes with the entry distance of their corner.
        /// </summary>
        public static Queue<NotesCalled> NotesQueue = new Queue<NotesCalled>();
        /// <summary>
        /// This is the distance along the track, shared by all instances. Both the constructor and
        /// InitRace reset it to 0.
        /// </summary>
        public static double ElapsedDistance = 0;
        /// <summary>
        /// This is true while a corner's distance has been spoken but the corner itself is held in
        /// _delayedCorner until the car nears _delayedCurvedEnding.
        /// </summary>
        private bool _isSplittedNotification;
        private double _delayedCurvedEnding;
        private double _delayedCurvedEntry;
        /// <summary>
        /// _currentCorner is the next note ahead and _previousCorner the one before it. After
        /// InitRace, or when ResetSynchronization finds no note ahead, both point at note 0.
        /// </summary>
        private NotesLine _currentCorner;
        private NotesLine _previousCorner;
        private NotesLine _delayedCorner;
        private bool _isLapIncremented;
        private int _iCorner;
        /// <summary>
        /// This holds the result of the latest SynchronizeDistance call. While it is false, Racing
        /// returns before the braking and call logic.
        /// </summary>
        private bool _isSynch;
        private bool _isBraking;
        /// <summary>
        /// This is the BrakingRefDistance of the last braking point that triggered a warning, so
        /// each braking point warns only once. It starts at 0.
        /// </summary>
        private int _brakingReference;

        /// <summary>
        /// These are copied from the Tarmac or Dirt settings on every Racing call, so a TrackType
        /// change takes effect on the next sample.
        /// </summary>
        private double _maxSpeedCorner1;
        private double _maxSpeedCorner2;
        private double _maxSpeedCorner3;
        private double _maxSpeedCorner4;
        private double _maxSpeedCorner5;
        private double _maxSpeedCorner6;
        private double _brakingInertiaFactor;
        private double _brakingAnticipation;
        private double _brakingCallSpeedLimit;

        private NotesLine _brakingCorner;
        /// <summary>
        /// This is the index of the track point the car was last matched to. SynchronizeDistance
        /// reads it together with the next two points.
        /// </summary>
        private int _synchroPoint;
        private readonly Voice _voice;
        private DataDirectory _directory = new DataDirectory();

        /// <summary>
        /// The constructor only stores its inputs and resets flags; InitRace loads the notes later.
        /// It zeroes the static ElapsedDistance, which every instance shares.
        /// </summary>
        public RaceProcess(AppSettings appSettings, Grammar grammar, string language, NotesMode notesMode, Voice voice, string trackName, int heading, string trackConfiguration) {
            _isFinishNotified = false;
            _grammar = grammar;
            _language = language;
            _notesMode = notesMode;
            _trackConfiguration = trackConfiguration;
            _heading = heading;
            _appSettings = appSettings;
            _voice = voice;
            _trackName = trackName;
            _idx = -1;
            _distance = 0;
            _isInBracket = false;
            _isFlatoutNotified = false;
            _isFinished = false;
            _isNotified = false;
            _previousPoint = new Point(0, 0, 0);
            ElapsedDistance = 0;
            _isSplittedNotification = false;
            _delayedCurvedEnding = 0;
            _delayedCurvedEntry = 0;
            _synchroPoint = 0;
        }

        /// <summary>
        /// Returns false only when the notes file exists in neither the tracks directory nor the
        /// install directory, and a missing tracks copy is seeded from the install one.
        /// isFromStartLine is true when the matched track point's ElapsedDistance is under 10.
        /// </summary>
        public bool InitRace(Point startPoint, int heading, out bool isFromStartLine) {
            isFromStartLine = false;
            _isSynch = false;
            _heading = heading;

            string notesFileName = _directory.GetTracks() + _trackName + _trackConfiguration + ".xml";
            if (!File.Exists(notesFileName)) {
                string installNotesFileName = _directory.GetInstall() + _trackName + _trackConfiguration + ".xml";
                if (File.Exists(installNotesFileName))
                {
                    File.Copy(installNotesFileName, notesFileName);
                }
                else
                {
                    return false;
                }
            }
            XmlSerializer serializerCorners = new XmlSerializer(typeof (NotesDataset));
            Stream readerCorners = new FileStream(notesFileName, FileMode.Open);
            _notesDataset = (NotesDataset) serializerCorners.Deserialize(readerCorners);
            readerCorners.Close();

            double ratio;
            // Each note's notification point lies a length-dependent fraction of the way from
            // entry to exit. Entry 100, exit 300 and ratio 0.5 give 200, while other lengths keep
            // ratio 0, so their point is the entry.
            foreach (NotesLine corner in _notesDataset.NotesData.NotesLines) {
                ratio = 0;
                if (corner.CornerLength == CornerLength.Long) {
                    ratio = _appSettings.NotificationDelayFactorLong;
                }
                else if (corner.CornerLength == CornerLength.VLong) {
                    ratio = _appSettings.NotificationDelayFactorVlong;
                }
                else if (corner.CornerLength == CornerLength.XLong) {
                    ratio = _appSettings.NotificationDelayFactorXlong;
                }

                corner.DistanceToNotificationPoint = corner.EntryElapsedDistance + (corner.ExitElapsedDistance - corner.EntryElapsedDistance)*ratio;
            }


            _isFlatoutNotified = false;
            _isNotified = false;
            _isFinished = false;
            ElapsedDistance = 0;
            _previousPoint = new Point(startPoint);
            // Note 0 is read without a check, so the notes list must hold at least one line.
            // ResetSynchronization below then replaces these with position-based notes.
            _currentCorner = _notesDataset.NotesData.NotesLines[0];
            _previousCorner = _notesDataset.NotesData.NotesLines[0];
            _delayedCorner = _notesDataset.NotesData.NotesLines[0];
            _iCorner = 0;
            _isInBracket = false;
            _synchroPoint = 0;

            _previousPoint = new Point(startPoint);
            // ResetSynchronization also moves _iCorner, _currentCorner and _previousCorner to the
            // first note beyond the matched point, and _isSynch stays false until the next Racing
            // sample.
            ElapsedDistance = ResetSynchronization(startPoint);
            if (ElapsedDistance < 10) {
                isFromStartLine = true;
            }
            return true;
        }

        /// <summary>
        /// Returns false once the run is over (the final lap has been crossed, or the note index is
        /// past the list) and true otherwise. brake is the pedal value that ComputeBrakePoint
        /// compares with 0.1.
        /// </summary>
        public bool Racing(Point point, double speed, int heading, double brake, bool isReplay) {
            // The braking constants are chosen anew from TrackType on each sample.
            if (_appSettings.TrackType == TrackType.Tarmac) {
                _maxSpeedCorner1 = _appSettings.MaxSpeedCorner1Tarmac;
                _maxSpeedCorner2 = _appSettings.MaxSpeedCorner2Tarmac;
                _maxSpeedCorner3 = _appSettings.MaxSpeedCorner3Tarmac;
                _maxSpeedCorner4 = _appSettings.MaxSpeedCorner4Tarmac;
                _maxSpeedCorner5 = _appSettings.MaxSpeedCorner5Tarmac;
                _maxSpeedCorner6 = _appSettings.MaxSpeedCorner6Tarmac;
                _brakingInertiaFactor = _appSettings.BrakingInertiaFactorTarmac;
                _brakingAnticipation = _appSettings.BrackingAnticipationTarmac;
                _brakingCallSpeedLimit = _appSettings.BrakingCallSpeedLimitTarmac;
            }
            else {
                _maxSpeedCorner1 = _appSettings.MaxSpeedCorner1Dirt;
                _maxSpeedCorner2 = _appSettings.MaxSpeedCorner2Dirt;
                _maxSpeedCorner3 = _appSettings.MaxSpeedCorner3Dirt;
                _maxSpeedCorner4 = _appSettings.MaxSpeedCorner4Dirt;
                _maxSpeedCorner5 = _appSettings.MaxSpeedCorner5Dirt;
                _maxSpeedCorner6 = _appSettings.MaxSpeedCorner6Dirt;
                _brakingInertiaFactor = _appSettings.BrakingInertiaFactorDirt;
                _brakingAnticipation = _appSettings.BrackingAnticipationDirt;
                _brakingCallSpeedLimit = _appSettings.BrakingCallSpeedLimitDirt;
            }

            _heading = heading;
            // Distance grows by straight-line steps between consecutive samples before
            // SynchronizeDistance may replace it with a track-point value.
            double elapsedDistance = Utility.CompDistance(point, _previousPoint);
            _previousPoint = new Point(point);
            ElapsedDistance += elapsedDistance;
            ElapsedDistance = SynchronizeDistance(ElapsedDistance, point);
            // Reaching the Finish note marks the run finished. On the second-to-last lap
            // (CurrentLap == FinalLap - 1), the gap from the previous note's exit to the finish
            // entry and then "finish" are spoken once, which _isFinishNotified guards.
            if (_notesDataset.NotesData.NotesLines[_iCorner].NoteType == NoteType.Finish && !_isNotified) {
                _isFinished = true;
                if (!_isFinishNotified && Lap.CurrentLap == (Lap.FinalLap - 1)) {
                    double distance = _notesDataset.NotesData.NotesLines[_iCorner].EntryElapsedDistance - _notesDataset.NotesData.NotesLines[_iCorner - 1].ExitElapsedDistance;
                    CallDistance(distance);
                    _voice.SendMessage("finish");
                    _isFinishNotified = true;
                }
            }

            if (_iCorner >= _notesDataset.NotesData.NotesLines.Count) {
                return false;
            }

            double distanceToCorner = _currentCorner.EntryElapsedDistance - ElapsedDistance;
            double distanceToPreviousCorner = _currentCorner.EntryElapsedDistance - _previousCorner.ExitElapsedDistance;
            // Crossing the finish entry counts one lap, and _isLapIncremented blocks a second
            // count. With laps left, InitRace reloads the notes and resynchronises from this
            // point; otherwise FinishTime is stamped, ElapsedDistance is pinned at the finish
            // entry and false is returned.
            if (!_isNotified && _isFinished && ElapsedDistance > _currentCorner.EntryElapsedDistance && !_isLapIncremented) {
                Lap.CurrentLap++;
                _isLapIncremented = true;
                if (Lap.CurrentLap < Lap.FinalLap) {
                    _isNotified = true;
                    _isFinished = false;
                    bool isFromStartLine;
                    InitRace(point, heading, out isFromStartLine);
                    return true;
                }
                FinishTime = DateTime.UtcNow;
                _isNotified = true;
                ElapsedDistance = _currentCorner.EntryElapsedDistance;
                return false;
            }
            // Lap and finish handling run even when unsynchronised, but braking and calls wait
            // until SynchronizeDistance matches the car to the track.
            if (!_isSynch) {
                return true;
            }
            ComputeBrakePoint(speed, brake);

            // On a long straight, a gap from the previous exit to the next entry beyond
            // MaxDistanceCalled makes the code say "flatOut" once and end this sample. The corner
            // is then called on a later sample.
            if (!_isNotified && !_isFlatoutNotified && distanceToPreviousCorner > Program.AppSettings.MaxDistanceCalled) {
                _isFlatoutNotified = true;
                CallFlatout(_currentCorner.EntryElapsedDistance, 0, distanceToPreviousCorner);
                _isBraking = false;
                return true;
            }

            // The lead grows with speed: speed 100 with Span1 1 and Span2 0.5 gives
            // 0.278*100*(1*0.5+1) = 41.7.
            double callAnticipation = 0.278*speed*((speed/100)*_appSettings.CallAnticipationSpan2 + _appSettings.CallAnticipationSpan1);

            //We have some delayed notification for a Curved Section
            if (_isSplittedNotification && ElapsedDistance > _delayedCurvedEnding - callAnticipation) {
                _isSplittedNotification = false;
                // The held corner is called with distance -1, so CallCorner speaks it without a
                // distance, and its CommentsAfter text follows.
                if (_delayedCorner.NoteType == NoteType.Corner) {
                    CallCorner(_delayedCorner, -1);
                }
                if (_delayedCorner.CommentsAfter.Comment.Length > 0) {
                    _voice.SendMessage(_delayedCorner.CommentsAfter.Comment);
                }
            }

            //Call for Corner
            if ((_isInBracket && !_isSplittedNotification) || (distanceToCorner < _appSettings.MaxDist400 && !_isNotified && !_isFinished)) {
                // This is reached inside a bracket when no split is pending, or within MaxDist400
                // of the entry when nothing has been called or finished. _isNotified then blocks
                // repeats until the re-arm check below clears it.
                _isNotified = true;

                // See is a notification splitted in 2 is appropriate, considering notation "severity" and remaining distance to corner
                _isSplittedNotification = _previousCorner.Severity <= Severity.Hairpin && distanceToPreviousCorner > _appSettings.SplitNotification1 ||
                                          _previousCorner.Severity <= Severity.Bad && distanceToPreviousCorner > _appSettings.SplitNotification2 ||
                                          _previousCorner.Severity <= Severity.Kay && distanceToPreviousCorner > _appSettings.SplitNotification3 ||
                                          _previousCorner.Severity <= Severity.Middle && distanceToPreviousCorner > _appSettings.SplitNotification4 ||
                                          _previousCorner.Severity <= Severity.Fast && distanceToPreviousCorner > _appSettings.SplitNotification5 ||
                                          distanceToPreviousCorner > _appSettings.SplitNotification6;

                // The spoken distance is the shorter of the gap after the previous corner and the
                // remaining distance, capped at MaxDist250 and rounded. A gap of 320, a remaining
                // distance of 180 and a cap of 250 give 180.
                double distance = Math.Min(distanceToPreviousCorner, distanceToCorner);
                _distance = Convert.ToInt32(Math.Min(distance, _appSettings.MaxDist250));

                //Standard Coment - non curve, call comment
                if (_currentCorner.NoteType == NoteType.Comment) {
                    // Comments are never split, and they are voiced with Severity forced to None.
                    _isSplittedNotification = false;
                    _currentCorner.Severity = Severity.None;
                    CallCorner(_currentCorner, _distance);
                    ReadNextCurve();
                    _isBraking = false;
                    return true;
                }

                //Curved Section - standard notification if not motification has to be splitted in 2
                if (_isSplittedNotification) {
                    // In a split, only the distance is spoken now. The corner and the previous
                    // corner's exit and entry are saved so the delayed block above can call it as
                    // the car nears that exit.
                    CallDistance(_distance);
                    _delayedCorner = _currentCorner;
                    _delayedCurvedEnding = _previousCorner.ExitElapsedDistance;
                    _delayedCurvedEntry = _previousCorner.EntryElapsedDistance;
                }
                else {
                    if (_currentCorner.NoteType == NoteType.Corner) {
                        CallCorner(_currentCorner, _distance);
                    }
                }
                // Advancing makes the note just called become _previousCorner, and the re-arm
                // check below then reads that note.
                ReadNextCurve();
                _isBraking = false;
                return true;
            }
            if (_isNotified) {
                // The re-arm point is the called note's notification point less the same speed
                // lead, floored at 0. Passing it clears _isNotified, _isFlatoutNotified and
                // _isLapIncremented so the next note can be called.
                double backTrig = _previousCorner.DistanceToNotificationPoint - 0.278*speed*((speed/100)*_appSettings.CallAnticipationSpan2 + _appSettings.CallAnticipationSpan1);
                if (backTrig < 0) {
                    backTrig = 0;
                }
                if (ElapsedDistance > backTrig) {
                    _isLapIncremented = false;
                    _isNotified = false;
                    _isFlatoutNotified = false;
                }
            }
            return true;
        }

        /// <summary>
        /// This skips its check while the voice still has queued messages. The target is the
        /// previous corner until the car passes that corner's BrakingRefDistance, then the current
        /// one, and only Corner notes are checked.
        /// </summary>
        private void ComputeBrakePoint(double speed, double brake) {
            if (!_voice.IsMessageQueueEmpty()) {
                return;
            }
            if (ElapsedDistance < _previousCorner.BrakingRefDistance) {
                _brakingCorner = _previousCorner;
            }
            else {
                _brakingCorner = _currentCorner;
            }
            if (_brakingCorner.NoteType == NoteType.Corner) {
                double distanceBraking = _brakingCorner.BrakingRefDistance - ElapsedDistance;
                double maxSpeed;
                // The maximum speed comes from severity: base groups 1 to 6, with Minus variants
                // at 0.9 and Plus variants at 1.1 times their base. Any severity not listed uses
                // group 6, and a Chicane always uses group 1.
                if (_brakingCorner.Severity <= Severity.Hairpin) {
                    maxSpeed = _maxSpeedCorner1;
                }
                else if (_brakingCorner.Severity == Severity.HairpinPlus) {
                    maxSpeed = _maxSpeedCorner1*1.1;
                }
                else if (_brakingCorner.Severity == Severity.BadMinus) {
                    maxSpeed = _maxSpeedCorner2*0.9;
                }
                else if (_brakingCorner.Severity == Severity.Bad) {
                    maxSpeed = _maxSpeedCorner2;
                }
                else if (_brakingCorner.Severity == Severity.BadPlus) {
                    maxSpeed = _maxSpeedCorner2*1.1;
                }
                else if (_brakingCorner.Severity == Severity.KayMinus) {
                    maxSpeed = _maxSpeedCorner3*0.9;
                }
                else if (_brakingCorner.Severity == Severity.Kay) {
                    maxSpeed = _maxSpeedCorner3;
                }
                else if (_brakingCorner.Severity == Severity.KayPlus) {
                    maxSpeed = _maxSpeedCorner3*1.1;
                }
                else if (_brakingCorner.Severity == Severity.MiddleMinus) {
                    maxSpeed = _maxSpeedCorner4*0.9;
                }
                else if (_brakingCorner.Severity == Severity.Middle) {
                    maxSpeed = _maxSpeedCorner4;
                }
                else if (_brakingCorner.Severity == Severity.MiddlePlus) {
                    maxSpeed = _maxSpeedCorner4*1.1;
                }
                else if (_brakingCorner.Severity == Severity.FastMinus) {
                    maxSpeed = _maxSpeedCorner5*0.9;
                }
                else if (_brakingCorner.Severity == Severity.Fast) {
                    maxSpeed = _maxSpeedCorner5;
                }
                else if (_brakingCorner.Severity == Severity.FastPlus) {
                    maxSpeed = _maxSpeedCorner5*1.1;
                }
                else {
                    maxSpeed = _maxSpeedCorner6;
                }

                if (_brakingCorner.CornerProfile == CornerProfile.Chicane) {
                    maxSpeed = _maxSpeedCorner1;
                }

                // Dropping below the maximum speed allows a new warning.
                if (speed < maxSpeed) {
                    _isBraking = false;
                }

                // A warning needs more than 1.1 times the maximum speed and more than the call
                // speed limit. The needed distance grows with the squared speed excess plus a
                // speed term: speed 120, max 80, inertia 1 and anticipation 1 give 8000/100 +
                // 120*0.28 = 113.6.
                if (speed > maxSpeed*1.1 && !_isBraking && speed > _brakingCallSpeedLimit) {
                    double coefBraking = speed*speed - maxSpeed*maxSpeed;
                    double braking = coefBraking/100*_brakingInertiaFactor + speed*0.28*_brakingAnticipation;
                    // The braking state is set whenever the car is close enough, but "brake" is
                    // spoken only when the pedal reads under 0.1.
                    if (distanceBraking < braking && _brakingReference != _brakingCorner.BrakingRefDistance) {
                        _brakingReference = _brakingCorner.BrakingRefDistance;
                        _isBraking = true;
                        if (brake < 0.1) {
                            _voice.SendMessage("brake");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// At the last note, if a lap is left the index wraps to 1 with note 0 as previous;
        /// otherwise it stays on the last note. The wrap returns before the bracket flags are
        /// updated, and on other calls the bracket state follows the note just passed.
        /// </summary>
        public void ReadNextCurve() {
            if (_iCorner < _notesDataset.NotesData.NotesLines.Count - 1) {
                _iCorner++;
            }
            else {
                if (Lap.CurrentLap < Lap.FinalLap) {
                    _currentCorner = _notesDataset.NotesData.NotesLines[1];
                    _previousCorner = _notesDataset.NotesData.NotesLines[0];
                    _iCorner = 1;
                }
                else {
                    _iCorner = _notesDataset.NotesData.NotesLines.Count - 1;
                }
                return;
            }
            _currentCorner = _notesDataset.NotesData.NotesLines[_iCorner];
            _previousCorner = _notesDataset.NotesData.NotesLines[_iCorner - 1];
            if (_previousCorner.IsOpenBracket) {
                _isInBracket = true;
            }
            if (_previousCorner.IsCloseBracket) {
                _isInBracket = false;
            }
        }

        /// <summary>
        /// The car is compared with the matched track point and the next two points. When fewer
        /// than three points remain past _synchroPoint, the input is returned unchanged and
        /// _isSynch stays false.
        /// </summary>
        public double SynchronizeDistance(double elapsedDistance, Point point) {
            _isSynch = false;
            double synchronizedDistance = elapsedDistance;
            if (_synchroPoint > _notesDataset.TrackData.TrackPoints.LongLength - 3) {
                return synchronizedDistance;
            }
            Point point0 = new Point(_notesDataset.TrackData.TrackPoints[_synchroPoint].Point);
            Point point1 = new Point(_notesDataset.TrackData.TrackPoints[_synchroPoint + 1].Point);
            double distCur = Utility.CompDistance(point0, point);
            double distNext = Utility.CompDistance(point1, point);

            Point point2 = new Point(_notesDataset.TrackData.TrackPoints[_synchroPoint + 2].Point);
            double distNext2 = Utility.CompDistance(point2, point);
            // The car counts as in sync when its distances to the current and next points sum to
            // under 15. It also counts when it is nearer that pair than the next pair and the sum
            // is under 45, and the accumulated distance is then kept.
            if (((distCur + distNext) < _synchThreshold) || (((distCur + distNext) < (distNext + distNext2)) && ((distCur + distNext) < _synchThreshold*3))) {
                //we continue, we are correct
                _isSynch = true;
                return synchronizedDistance;
            }
            // Near the next pair (sum under 45), the code advances one point and interpolates.
            // distNext 3 and distNext2 7 give that point's ElapsedDistance plus 10*3/10, which is
            // 3.
            if ((distNext + distNext2) < (_synchThreshold*3)) {
                //we go forward, quite probably missed the exact next point
                _synchroPoint++;
                synchronizedDistance = _notesDataset.TrackData.TrackPoints[_synchroPoint].ElapsedDistance;
                synchronizedDistance += 10*(distNext/(distNext + distNext2));
                _isSynch = true;
                return synchronizedDistance;
            }

            //if those 2 conditions are met; we have just lost synchro; we try to find the nearest point on the map,
            //wathever the distance to current point
            synchronizedDistance = ResetSynchronization(point);
            _isSynch = false;
            return synchronizedDistance;
        }

        /// <summary>
        /// The scan looks for the nearest track point whose heading is within 90 degrees of the
        /// car's, stopping early below 5, and falls back to point 0 if none qualifies. It then
        /// places _currentCorner on the first note whose entry lies beyond that point and returns
        /// the point's ElapsedDistance.
        /// </summary>
        public double ResetSynchronization(Point point) {
            int arrayLength = _notesDataset.TrackData.TrackPoints.Length;
            double minimum = 999999;
            int headingDiff;
            _synchroPoint = 0;
            int i;
            for (i = 0; i < arrayLength; i++) {
                Point point0 = new Point(_notesDataset.TrackData.TrackPoints[i].Point);
                double distPoint = Utility.CompDistance(point, point0);
                // This gives the smallest angle between two headings: 350 and 10 give 180 - |340 -
                // 180| = 20.
                headingDiff = 180 - Math.Abs(Math.Abs(_heading - _notesDataset.TrackData.TrackPoints[i].Heading) - 180);
                if (headingDiff < 90 && distPoint < minimum) {
                    _synchroPoint = i;
                    minimum = distPoint;
                    if (distPoint < (_synchThreshold/3)) {
                        break;
                    }
                }
            }

            double correctElapsedDistance = _notesDataset.TrackData.TrackPoints[_synchroPoint].ElapsedDistance;
            _previousCorner = _notesDataset.NotesData.NotesLines[0];
            _iCorner = 0;
            // The loop leaves _previousCorner on the last note at or before the point, and leaves
            // _iCorner on the note it found.
            foreach (NotesLine corner in _notesDataset.NotesData.NotesLines) {
                if (corner.EntryElapsedDistance > correctElapsedDistance) {
                    _currentCorner = corner;
                    break;
                }
                _iCorner++;
                _previousCorner = corner;
            }
            // When no note lies ahead, the loop runs off the end, so index, current and previous
            // all fall back to note 0.
            if (_iCorner >= _notesDataset.NotesData.NotesLines.Count) {
                _iCorner = 0;
                _currentCorner = _notesDataset.NotesData.NotesLines[0];
                _previousCorner = _notesDataset.NotesData.NotesLines[0];
            }

            return _notesDataset.TrackData.TrackPoints[_synchroPoint].ElapsedDistance;
        }

        /// <summary>
        /// Picks the first bound the distance is below, so 95 with MaxDist90 at 90 and MaxDist100
        /// at 100 gives D100. At or beyond MaxDist500 it sends Distance.None.
        /// </summary>
        public void CallDistance(double distance) {
            Distance callDistance;
            if (distance < _appSettings.MaxDistInto) {
                callDistance = Distance.In;
            }
            else if (distance < _appSettings.MaxDistFor) {
                callDistance = Distance.For;
            }
            else if (distance < _appSettings.MaxDistAnd) {
                callDistance = Distance.And;
            }
            else if (distance < _appSettings.MaxDist40) {
                callDistance = Distance.D40;
            }
            else if (distance < _appSettings.MaxDist50) {
                callDistance = Distance.D50;
            }
            else if (distance < _appSettings.MaxDist60) {
                callDistance = Distance.D60;
            }
            else if (distance < _appSettings.MaxDist70) {
                callDistance = Distance.D70;
            }
            else if (distance < _appSettings.MaxDist80) {
                callDistance = Distance.D80;
            }
            else if (distance < _appSettings.MaxDist90) {
                callDistance = Distance.D90;
            }
            else if (distance < _appSettings.MaxDist100) {
                callDistance = Distance.D100;
            }
            else if (distance < _appSettings.MaxDist110) {
                callDistance = Distance.D110;
            }
            else if (distance < _appSettings.MaxDist120) {
                callDistance = Distance.D120;
            }
            else if (distance < _appSettings.MaxDist130) {
                callDistance = Distance.D130;
            }
            else if (distance < _appSettings.MaxDist150) {
                callDistance = Distance.D150;
            }
            else if (distance < _appSettings.MaxDist200) {
                callDistance = Distance.D200;
            }
            else if (distance < _appSettings.MaxDist250) {
                callDistance = Distance.D250;
            }
            else if (distance < _appSettings.MaxDist300) {
                callDistance = Distance.D300;
            }
            else if (distance < _appSettings.MaxDist400) {
                callDistance = Distance.D400;
            }
            else if (distance < _appSettings.MaxDist500) {
                callDistance = Distance.D500;
            }
            else {
                callDistance = Distance.None;
            }
            _voice.SendMessage(callDistance);
        }


        public void CallFlatout(double elapsedDistance, int severity, double distance) {
            _voice.SendMessage("flatOut");
        }


        /// <summary>
        /// A negative distance, as in the delayed split call, gives Distance.None. Otherwise the
        /// buckets match CallDistance, except that distances at or beyond MaxDist500 still give
        /// D500.
        /// </summary>
        public void CallCorner(NotesLine corner, double distance) {
            Distance callDistance;
            if (distance < 0) {
                callDistance = Distance.None;
            }
            else if (distance < _appSettings.MaxDistInto) {
                callDistance = Distance.In;
            }
            else if (distance < _appSettings.MaxDistFor) {
                callDistance = Distance.For;
            }
            else if (distance < _appSettings.MaxDistAnd) {
                callDistance = Distance.And;
            }
            else if (distance < _appSettings.MaxDist40) {
                callDistance = Distance.D40;
            }
            else if (distance < _appSettings.MaxDist50) {
                callDistance = Distance.D50;
            }
            else if (distance < _appSettings.MaxDist60) {
                callDistance = Distance.D60;
            }
            else if (distance < _appSettings.MaxDist70) {
                callDistance = Distance.D70;
            }
            else if (distance < _appSettings.MaxDist80) {
                callDistance = Distance.D80;
            }
            else if (distance < _appSettings.MaxDist90) {
                callDistance = Distance.D90;
            }
            else if (distance < _appSettings.MaxDist100) {
                callDistance = Distance.D100;
            }
            else if (distance < _appSettings.MaxDist110) {
                callDistance = Distance.D110;
            }
            else if (distance < _appSettings.MaxDist120) {
                callDistance = Distance.D120;
            }
            else if (distance < _appSettings.MaxDist130) {
                callDistance = Distance.D130;
            }
            else if (distance < _appSettings.MaxDist150) {
                callDistance = Distance.D150;
            }
            else if (distance < _appSettings.MaxDist200) {
                callDistance = Distance.D200;
            }
            else if (distance < _appSettings.MaxDist250) {
                callDistance = Distance.D250;
            }
            else if (distance < _appSettings.MaxDist300) {
                callDistance = Distance.D300;
            }
            else if (distance < _appSettings.MaxDist400) {
                callDistance = Distance.D400;
            }
            else if (distance < _appSettings.MaxDist500) {
                callDistance = Distance.D500;
            }
            else {
                callDistance = Distance.D500;
            }

            // Grammar.GenerateNotes fills notes by ref from the corner, notes mode, distance
            // bucket, language and direction.
            string[] notes = new string[0];
            Grammar.GenerateNotes(ref notes, _grammar, _notesMode, corner, callDistance, _language, corner.Direction);
            _voice.SendMessage(notes);
            // Under Program.Lock, entries at the front whose distance lies ahead of the car are
            // dropped until one does not. A queue of 500 and 700 is emptied at distance 400 and
            // left whole at 600, and the new entry is keyed by the corner's entry distance.
            Monitor.Enter(Program.Lock);
            while (NotesQueue.Count > 0) {
                NotesCalled value = NotesQueue.Peek();
                if (value.ElapsedDistance > ElapsedDistance) {
                    NotesQueue.Dequeue();
                }
                else {
                    break;
                }
            }
            NotesQueue.Enqueue(new NotesCalled() {
                ElapsedDistance = corner.EntryElapsedDistance,
                Notes = notes
            });
            Monitor.Exit(Program.Lock);
        }
    }
}
