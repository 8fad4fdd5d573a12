namespace Codriver
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Recce Controller.
    /// </summary>
    public class Recce
    {
        /// <summary>
        /// The directory.
        /// </summary>
        private readonly DataDirectory _directory = new DataDirectory();

        /// <summary>
        /// The neural network.
        /// </summary>
        private NeuralNetwork _network;

        /// <summary>
        /// The notes dataset.
        /// </summary>
        private readonly NotesDataset _notesDataset = new NotesDataset();

        /// <summary>
        /// The points elapsed distance.
        /// </summary>
        public double ElapsedDistance;

        /// <summary>
        /// Name of the track.
        /// </summary>
        private readonly string _trackName;

        /// <summary>
        /// The track configuration.
        /// </summary>
        private readonly string _trackConfiguration;

        /// <summary>
        /// The voice.
        /// </summary>
        private Voice _voice;

        /// <summary>
        /// The application settings.
        /// </summary>
        private AppSettings _appSettings;

        /// <summary>
        /// The previous point.
        /// </summary>
        private Point _previousPoint;

        /// <summary>
        /// The previous elapsed distance.
        /// </summary>
        private int _previousElapsedDistance;

        /// <summary>
        /// The segment 0.
        /// </summary>
        private Segment _segment0;

        /// <summary>
        /// The segment 1.
        /// </summary>
        private Segment _segment1;

        /// <summary>
        /// The curvature.
        /// </summary>
        private double _curvature;

        /// <summary>
        /// The previous curvature.
        /// </summary>
        private double _previousCurvature;

        /// <summary>
        /// The fast line curvature data.
        /// </summary>
        private readonly TrackCurvatureData _fastLineCurvatureData = new TrackCurvatureData();

        /// <summary>
        /// The is turning.
        /// </summary>
        private bool _isTurning;

        /// <summary>
        /// The start point.
        /// </summary>
        private Point _startPoint;

        /// <summary>
        /// The heading.
        /// </summary>
        private int _heading;

        /// <summary>
        /// The track curvature data.
        /// </summary>
        private TrackCurvatureData _trackCurvatureData;

        /// <summary>
        /// Is quiet.
        /// </summary>
        private bool _isQuiet;

        /// <summary>
        /// The has fast lane file.
        /// </summary>
        private bool _hasFastLaneFile;

        /// <summary>
        /// Initializes a new instance of the Recce class.
        /// </summary>
        /// <param name="trackName">Track name.</param>
        /// <param name="voice">Voice controler.</param>
        /// <param name="appSettings">App settings.</param>
        /// <param name="trackConfiguration">Track configuration.</param>
        public Recce(string trackName, Voice voice, AppSettings appSettings, string trackConfiguration)
        {
            // Only stores the arguments; files, voice and network are first touched in
            // DoInitialize.
            _trackConfiguration = trackConfiguration;
            _trackName = trackName;
            _voice = voice;
            _appSettings = appSettings;
        }

        /// <summary>
        /// Use to initialize recce.
        /// </summary>
        /// <param name="startPoint">Start point.</param>
        /// <param name="heading">Heading.</param>
        /// <param name="doRewrite">Overwrite existing file.</param>
        /// <param name="doForceFastlane">Force to use the fastlane file.</param>
        /// <returns>Result.</returns>
        public bool DoInitialize(Point startPoint, int heading, bool doRewrite, bool doForceFastlane)
        {
            // Reset on every call and set only where fast_lane.ai was found; DoFinish runs
            // OptimizeFromFastlane only when this flag and the Optimization setting are both true.
            _hasFastLaneFile = false;
            _heading = heading;

            // Kept for DoFinish, which replaces the finish point with this one when the two are
            // less than 10 apart, so a closed loop ends on its start coordinate.
            _startPoint = new Point(startPoint);

            // New containers on every call, so a restarted recce does not append to the track
            // points, notes or curvature segments of an earlier one.
            _notesDataset.NotesData = new NotesData();
            _notesDataset.TrackData = new TrackData();
            _trackCurvatureData = new TrackCurvatureData();

            // The same path DoFinish writes to: the tracks directory, then track name and
            // configuration joined with no separator, then .xml.
            var fileName = _directory.GetTracks() + _trackName + _trackConfiguration + ".xml";

            // Without doRewrite, an existing file stops setup here with a prompt and a false
            // result, before any note or segment is created.
            if (!doRewrite && File.Exists(fileName))
            {
                MessageBoxPy.Show(MessageBoxPy.MessageType.AlreadyExists, Program.AcConnect, "A pace-notes file already exists\nfor this track.\nDo you want to overwrite ?");
                return false;
            }

            // Distance 0 marks the start; the point is built now but is added to TrackData only
            // after the fast-lane checks below have passed.
            var newTrackPoint = new TrackData.TrackPoint
            {
                ElapsedDistance = 0,
                Point = new Point(startPoint),
                Heading = _heading,
                IsSet = true
            };

            // With doForceFastlane both checks are skipped and _hasFastLaneFile stays false, so
            // DoFinish falls back to heading-based grading even when Optimization is on.
            if (!doForceFastlane)
            {
                // The path is content\tracks\<track>\ai\fast_lane.ai under the base directory
                // _directory gives for track content. When there is a configuration, its folder is
                // inserted before ai. OptimizeFromFastlane builds the same path, and the two must
                // agree.
                var fileNameFastLane = _directory.GetAssettoCorsa() + string.Format("content\\tracks\\{0}\\ai\\fast_lane.ai", _trackName);
                if (_trackConfiguration != "")
                {
                    fileNameFastLane = _directory.GetAssettoCorsa() + string.Format("content\\tracks\\{0}\\{1}\\ai\\fast_lane.ai", _trackName, _trackConfiguration);
                }
                // With Optimization on, a missing file shows a prompt and returns false with the
                // flag still false; a present file sets the flag and setup continues.
                if (_appSettings.Optimization)
                {
                    if (!File.Exists(fileNameFastLane))
                    {
                        MessageBoxPy.Show(MessageBoxPy.MessageType.Optimization, Program.AcConnect, "No Fast_lane.ai found for this track.\nA limited optimization will be done.");
                        return false;
                    }
                    _hasFastLaneFile = true;
                }
                else
                {
                    // With Optimization off, a present file sets the flag but still returns false
                    // after asking whether to continue. The containers stay empty and the segments
                    // are not created on this call.
                    if (File.Exists(fileNameFastLane))
                    {
                        MessageBoxPy.Show(MessageBoxPy.MessageType.Optimization, Program.AcConnect, "The optimization parameter\nis set to False\nContinue ?");
                        _hasFastLaneFile = true;
                        return false;
                    }
                }
            }
            // Reached only once every check has passed. The start track point and the Start note
            // go in first; the note loops in DoFinish rely on that Start note as the neighbour
            // before the first corner.
            _notesDataset.TrackData.Add(newTrackPoint);

            var newNotesLine = new NotesLine
            {
                EntryElapsedDistance = 0,
                NoteType = NoteType.Start
            };

            _notesDataset.NotesData.NotesLines.Add(newNotesLine);

            _previousPoint = new Point(startPoint);
            // Both segments begin disabled, with zero length, at the start point. CompCurvature
            // uses IsDisabled to build the first and then the second real segment from samples
            // before it measures any angle.
            _segment0 = new Segment(startPoint, startPoint, 0)
            {
                IsDisabled = true
            };
            _segment1 = new Segment(startPoint, startPoint, 0)
            {
                IsDisabled = true
            };
            _voice.SendMessage("recce1");
            _voice.SendMessage("recce2");
            _voice.SendMessage("recce3");
            // The network is created only here. GetCornerNotes uses it to profile long corners and
            // DoFinish closes it, so each recce needs its own DoInitialize.
            _network = new NeuralNetwork("");
            return true;
        }

        /// <summary>
        /// Use to execute recce routine when the car is moving.
        /// </summary>
        /// <param name="point">Point.</param>
        /// <param name="heading">Heading.</param>
        /// <param name="isQuiet">IsQuiet.</param>
        public void DoRecce(Point point, int heading, bool isQuiet)
        {
            // The quiet flag from the latest sample also decides whether a corner closed in
            // DoFinish is spoken.
            _isQuiet = isQuiet;
            _heading = heading;
            // Distance grows by the straight-line gap between consecutive samples; on the first
            // call the gap is measured from the start point stored by DoInitialize.
            ElapsedDistance += Utility.CompDistance(point, _previousPoint);
            _previousPoint = new Point(point);

            // A track point is stored when distance passes the last stored mark by more than 10,
            // at the floored multiple of 10. For example, with the mark at 20 and distance 31.4
            // the point is stored at 30. A single jump from 20 to 55 stores only 50, so no points
            // are stored at 30 or 40.
            if (ElapsedDistance > _previousElapsedDistance + 10)
            {
                var newTrackPoint = new TrackData.TrackPoint();
                _previousElapsedDistance = Convert.ToInt32(Math.Floor(ElapsedDistance / 10.0)) * 10;
                newTrackPoint.ElapsedDistance = _previousElapsedDistance;
                newTrackPoint.Point = new Point(point);
                newTrackPoint.Heading = _heading;
                newTrackPoint.IsSet = true;
                _notesDataset.TrackData.Add(newTrackPoint);
            }

            // The old value is kept so the sign test below can tell a left-right flick from a
            // continuing corner.
            _previousCurvature = _curvature;
            // CompCurvature returns the value passed in until the car has covered another sample
            // distance, so several samples in a row can report the same curvature.
            _curvature = CompCurvature(_trackCurvatureData, point, ElapsedDistance, _curvature, heading);

            // A turn opens when the magnitude rises above the discard threshold, in either
            // direction.
            if (!_isTurning)
            {
                if (Math.Abs(_curvature) > _appSettings.SteeringSeverityDiscarded)
                {
                    _isTurning = true;
                }
            }

            if (_isTurning)
            {
                // A turn closes when the magnitude falls below the threshold or the sign flips
                // between samples. For example, 300 followed by -250 closes the turn even though
                // both exceed the threshold. A later sample above the threshold then opens a new
                // turn.
                if (Math.Abs(_curvature) < _appSettings.SteeringSeverityDiscarded || _curvature * _previousCurvature < 0)
                {
                    _isTurning = false;
                    NotesLine newNotesLine;

                    // GetCornerNotes walks back from the newest curvature segments. A false result
                    // (too few segments or too little total curvature) drops the turn with no note
                    // and no message.
                    if (GetCornerNotes(out newNotesLine, _trackCurvatureData))
                    {
                        _notesDataset.NotesData.NotesLines.Add(newNotesLine);

                        if (!_isQuiet)
                        {
                            // The spoken order is severity, then length unless it is Normal, then
                            // profile unless it is None; DoFinish repeats the same sequence.
                            _voice.SendMessage(newNotesLine.Severity);
                            if (newNotesLine.CornerLength != CornerLength.Normal)
                            {
                                _voice.SendMessage(newNotesLine.CornerLength);
                            }

                            if (newNotesLine.CornerProfile != CornerProfile.None)
                            {
                                _voice.SendMessage(newNotesLine.CornerProfile);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Use to execute recce routine to finalize recce.
        /// </summary>
        /// <param name="finishPoint">Finish point.</param>
        /// <param name="heading">Heading.</param>
        public void DoFinish(Point finishPoint, int heading)
        {
            // A turn still open at the finish is closed with the same logic as in DoRecce, so a
            // corner at the line is not lost.
            if (_isTurning)
            {
                _isTurning = false;
                NotesLine newNotesLine;

                if (GetCornerNotes(out newNotesLine, _trackCurvatureData))
                {
                    _notesDataset.NotesData.NotesLines.Add(newNotesLine);

                    if (!_isQuiet)
                    {
                        _voice.SendMessage(newNotesLine.Severity);
                        if (newNotesLine.CornerLength != CornerLength.Normal)
                        {
                            _voice.SendMessage(newNotesLine.CornerLength);
                        }

                        if (newNotesLine.CornerProfile != CornerProfile.None)
                        {
                            _voice.SendMessage(newNotesLine.CornerProfile);
                        }
                    }
                }
            }

            _heading = heading;

            var newTrackPoint = new TrackData.TrackPoint();
            // Unlike DoRecce, the last point keeps the rounded distance rather than a multiple of
            // 10, so the final track point sits at the actual end.
            _previousElapsedDistance = Convert.ToInt32(ElapsedDistance);
            newTrackPoint.ElapsedDistance = _previousElapsedDistance;
            newTrackPoint.Point = finishPoint;
            newTrackPoint.Heading = _heading;

            if (Utility.CompDistance(finishPoint, _startPoint) < 10)
            {
                newTrackPoint.Point = _startPoint;
            }

            newTrackPoint.IsSet = true;
            // The TrackPoints array is then resized to the value Add returns, which fixes its
            // length before serialization.
            var i = _notesDataset.TrackData.Add(newTrackPoint);
            Array.Resize(ref _notesDataset.TrackData.TrackPoints, i);

            // The Finish note has zero length at the final distance. Together with the Start note
            // at index 0 it brackets the list, so the loops below, with k running from 1 to Count
            // - 2, always have a note on each side of the corner they read.
            var newNotesLine1 = new NotesLine();
            newNotesLine1.Direction = Direction.None;
            newNotesLine1.EntryElapsedDistance = Convert.ToInt32(ElapsedDistance);
            newNotesLine1.ExitElapsedDistance = newNotesLine1.EntryElapsedDistance;
            newNotesLine1.IsCloseBracket = false;
            newNotesLine1.IsOpenBracket = false;
            newNotesLine1.NoteType = NoteType.Finish;
            _notesDataset.NotesData.NotesLines.Add(newNotesLine1);
            // No GetCornerNotes call follows, so the network can be closed before re-grading.
            _network.Close();

            // The radius allowance used in the formula below.
            var mediumSeverity = 6.0;

            if (_appSettings.Optimization && _hasFastLaneFile)
            {
                OptimizeFromFastlane(_heading, _fastLineCurvatureData);
            }
            else
            {
                // Heading-based re-grading, pairing each corner with the next note. CosAlpha holds
                // the cosine of half the heading change (see GetCornerNotes), so rad0 and rad1 are
                // half-angles in radians. d is the gap between the two braking references.
                for (var k = 1; k < _notesDataset.NotesData.NotesLines.Count - 1; k++)
                {
                    var corner = _notesDataset.NotesData.NotesLines[k];
                    var corner1 = _notesDataset.NotesData.NotesLines[k + 1];
                    var d = corner1.BrakingRefDistance - corner.BrakingRefDistance;
                    var rad0 = Math.Acos(corner.CosAlpha);
                    var rad1 = Math.Acos(corner1.CosAlpha);

                    // A following corner in the same direction adds nothing; only one in the
                    // opposite direction widens this corner's angle.
                    if (corner.Direction == corner1.Direction)
                    {
                        rad1 = 0;
                    }

                    // The opposite corner's angle counts fully at d = 0, fades linearly and no
                    // longer counts from d = 100 on. The sum is capped at π/2. For example, rad0 =
                    // 0.4 and rad1 = 0.5 at d = 40 give 0.4 + 0.3 = 0.7, a cosine of about 0.76,
                    // which the cap below lowers to 0.5.
                    var angle = Math.Max(0, rad1 * (100 - d) / 100);
                    corner.CosAlpha = Math.Cos(Math.Min(Math.PI / 2, rad0 + angle));

                    // The cap keeps CosAlpha at most 0.5, so the half-angle is at least π/3; this
                    // sets the largest radius increase in the formula below.
                    if (corner.CosAlpha > 0.5)
                    {
                        corner.CosAlpha = 0.5;
                    }

                    // Curvature and radius convert through the same 2750 factor. The formula
                    // reduces to newRadius = radius − 3 + 6 / (1 − CosAlpha), so the radius grows
                    // by 3 at CosAlpha 0 and by 9 at 0.5. For example, MaxCurvature 275 gives
                    // radius 10; with CosAlpha 0.5 the new radius is 19 and the new curvature
                    // about 145.
                    var radius = 1 / corner.MaxCurvature * 2750;
                    var severityBasedOnRadius = radius - mediumSeverity / 2;
                    var newRadius = severityBasedOnRadius * (1 + mediumSeverity / (severityBasedOnRadius * (1 - corner.CosAlpha)));
                    var newMaxCurvature = 1 / newRadius * 2750;

                    // AdjustSeverity replaces the severity only when the new grade has a higher
                    // enum value, so this pass can raise a corner's severity value but never lower
                    // it.
                    AdjustSeverity(newMaxCurvature, corner);
                }
            }

            // Runs once from the first to the last inner note. Each step reads the note before,
            // the corner and the note after, so bracket flags set at one step are read at the
            // next.
            for (var k = 1; k < _notesDataset.NotesData.NotesLines.Count - 1; k++)
            {
                var corner0 = _notesDataset.NotesData.NotesLines[k - 1];
                var corner = _notesDataset.NotesData.NotesLines[k];
                var corner1 = _notesDataset.NotesData.NotesLines[k + 1];

                // The pair is bracketed when the next corner's severity value is lower by at least
                // the parenthesis factor, their gap is under the bracketing distance, and the
                // corner is shorter than VLong.
                if (corner1.NoteType == NoteType.Corner && 
                    corner.NoteType == NoteType.Corner && 
                    ((int)corner.Severity - (int)corner1.Severity >= _appSettings.ParenthesisSeverityFactor) && 
                    corner1.EntryElapsedDistance - corner.ExitElapsedDistance < _appSettings.BracketingDistance && 
                    corner.CornerLength < CornerLength.VLong)
                {
                    // A corner that already closes the previous bracket hands the close on to the
                    // next corner instead of opening a new bracket. For example, with A, B and C
                    // each lower by the factor, the first pair sets A open and B close, and the
                    // second clears B and closes on C, so one bracket spans all three.
                    if (!corner.IsCloseBracket)
                    {
                        corner.IsOpenBracket = true;
                        corner1.IsCloseBracket = true;
                    }
                    else
                    {
                        corner.IsCloseBracket = false;
                        corner1.IsCloseBracket = true;
                    }

                    if ((int)corner.Severity - (int)corner1.Severity >= _appSettings.ParenthesisSeverityFactor)
                    {
                        // A caution is added when the previous note's exit is more than the
                        // bracketing distance before this corner, or when the previous note's
                        // severity value exceeds the next corner's by the caution factor. The
                        // previous note can be the Start note.
                        if (corner.EntryElapsedDistance - corner0.ExitElapsedDistance > _appSettings.BracketingDistance ||
                            (int)corner0.Severity - (int)corner1.Severity >= _appSettings.CautionSeverityFactor)
                        {
                            // The comment array grows by one slot; each corner is visited once in
                            // this loop, so it gets at most one caution here.
                            var j = corner.CommentsBefore.Comment.Length;
                            Array.Resize(ref corner.CommentsBefore.Comment, j + 1);
                            corner.CommentsBefore.Comment[j] = "caution";
                        }
                    }
                }
            }

            // The whole dataset is serialized to the path checked in DoInitialize. FileMode.Create
            // replaces any existing file, and Encoding.Unicode writes the XML as UTF-16.
            var x = new XmlSerializer(typeof(NotesDataset));
            var filename = _directory.GetTracks() + _trackName + _trackConfiguration + ".xml";
            Stream fs = new FileStream(filename, FileMode.Create);
            var writer = new XmlTextWriter(fs, System.Text.Encoding.Unicode);
            x.Serialize(writer, _notesDataset);
            writer.Close();
            // The end message follows the write, so it is sent only if serialization did not
            // throw.
            _voice.SendMessage("recceEnd");
        }

        /// <summary>
        /// Use to execute an optimization based on the fastlane file.
        /// </summary>
        /// <param name="heading">Heading.</param>
        /// <param name="fastLineCurvatureData">Fast line curvature data.</param>
        /// <returns>True/False.</returns>
        private bool OptimizeFromFastlane(int heading, TrackCurvatureData fastLineCurvatureData)
        {
            // The wait box is hidden on success and in the catch; the synchronization-failure
            // return shows its own box instead.
            MessageBoxPy.Show(MessageBoxPy.MessageType.Wait, Program.AcConnect, "Optimization in progress.\nPlease wait ...");

            try
            {
                // Same path rules as in DoInitialize.
                var fileNameFastLane = _directory.GetAssettoCorsa() + string.Format("content\\tracks\\{0}\\ai\\fast_lane.ai", _trackName);
                if (_trackConfiguration != "")
                {
                    fileNameFastLane = _directory.GetAssettoCorsa() + string.Format("content\\tracks\\{0}\\{1}\\ai\\fast_lane.ai", _trackName, _trackConfiguration);
                }

                _voice.SendMessage("optimizing");

                // The file is read as 36 header bytes followed by 20-byte records of four floats
                // and an int32 id. Reading stops at the first record whose id is not one more than
                // the previous one, so the ids must run 1, 2, 3 from the first record.
                var reader = new StreamReader(fileNameFastLane);
                var binaryReader = new BinaryReader(reader.BaseStream);
                // CompCurvature keeps its segment pair in fields shared with the recce. Disabling
                // both makes it rebuild the pair from the fast-lane points and fill the fast-line
                // data passed in.
                _segment0.IsDisabled = true;
                _segment1.IsDisabled = true;
                var fastLineCurvature = 0.0;
                binaryReader.ReadBytes(36); //Skip header
                var lastPointId = 0;
                while (true)
                {
                    var x = binaryReader.ReadSingle();
                    var z = binaryReader.ReadSingle();
                    var totz = binaryReader.ReadSingle();
                    var fastElapsedDistance = binaryReader.ReadSingle();
                    var pointId = binaryReader.ReadInt32();

                    if (pointId != lastPointId + 1)
                    {
                        break;
                    }

                    lastPointId = pointId;
                    var point = new Point(x, z, totz);
                    // The previous fast-lane curvature is passed back in because CompCurvature
                    // returns it unchanged between sample distances. The file's distance field is
                    // used as the elapsed distance.
                    fastLineCurvature = CompCurvature(fastLineCurvatureData, point, fastElapsedDistance, fastLineCurvature, heading);
                }

                reader.Close();

                // The window length comes from the recce's own last stored curvature segment, not
                // from the fast lane, and the global match below is capped at the first 5000.
                var fastLineLength = 0.0;
                if (_trackCurvatureData.Index > 0)
                {
                    fastLineLength = _trackCurvatureData.TrackSegments[_trackCurvatureData.Index - 1].EntryElapsedDistance;
                }

                if (fastLineLength > 5000)
                {
                    fastLineLength = 5000;
                }

                // GetBestDelta tries every integer shift from -range to range over that window. A
                // result above range means no shift scored 0.8, and the whole optimization is
                // dropped.
                var range = Convert.ToInt32(_appSettings.OptimizationRange);
                var delta = GetBestDelta(0, 0, fastLineLength, range, fastLineCurvatureData.TrackSegments);

                if (delta > range)
                {
                    MessageBoxPy.Show(MessageBoxPy.MessageType.Ok, Program.AcConnect, "Synchronization with fastlane.ai\nimpossible.\nNo optimization will be done");
                    return false;
                }

                // The uncapped recce length is restored for the per-corner windows.
                if (_trackCurvatureData.Index > 0)
                {
                    fastLineLength = _trackCurvatureData.TrackSegments[_trackCurvatureData.Index - 1].EntryElapsedDistance;
                }

                // Every note is re-graded, Start and Finish included. Each gets a local shift
                // within ±50 of the global one, matched over a window from its entry to 1000
                // further on, capped at the recorded length.
                foreach (var corner in _notesDataset.NotesData.NotesLines)
                {
                    var curvature = 0.0;
                    var end = Math.Min(corner.EntryElapsedDistance + 1000, fastLineLength);
                    var cornerDelta = GetBestDelta(delta, corner.EntryElapsedDistance, end, 50, fastLineCurvatureData.TrackSegments);
                    // 51 means the corner found no good match: its severity is left as it is.
                    if (cornerDelta > 50)
                    {
                        continue;
                    }

                    // Fast segments are read in order, with the corner moved by the combined
                    // shift. For example, a corner from 400 to 480 with delta 12 and cornerDelta
                    // -3 uses fast segments with distance above 391 and up to 471, and keeps the
                    // largest curvature magnitude among them. A null slot ends the scan.
                    foreach (var trackSegment in fastLineCurvatureData.TrackSegments)
                    {
                        if (trackSegment == null || trackSegment.EntryElapsedDistance > corner.ExitElapsedDistance - cornerDelta - delta)
                        {
                            break;
                        }

                        if (trackSegment.EntryElapsedDistance <= corner.EntryElapsedDistance - cornerDelta - delta)
                        {
                            continue;
                        }

                        if (!(Math.Abs(trackSegment.Curvature) > curvature))
                        {
                            continue;
                        }

                        curvature = Math.Abs(trackSegment.Curvature);
                    }

                    // With no fast segment in the window, the curvature stays 0. AdjustSeverity
                    // only raises the severity's enum value, so this can change a grade in one
                    // direction only.
                    AdjustSeverity(curvature, corner);
                }
                MessageBoxPy.Hide();
            }
            catch (Exception)
            {
                // Any exception while reading or matching lands here; notes re-graded before it
                // keep their new severity.
                MessageBoxPy.Hide();
                MessageBoxPy.Show(MessageBoxPy.MessageType.Ok, Program.AcConnect, "Fastline.ai : problem reading\nthe fastline file.\nNo optimization done");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Use to adjust corner severity.
        /// </summary>
        /// <param name="maxCurvature">Max curvature.</param>
        /// <param name="corner">Corner.</param>
        private void AdjustSeverity(double maxCurvature, NotesLine corner)
        {
            // Grades against the thresholds in the order tested, SteeringSeverity7 down to 1.
            // Between two neighbouring thresholds, a corner of Normal length or more gets three
            // grades: Plus below 1.1 × the earlier threshold, the plain grade below 0.9 × the next
            // one, and Minus below the next one. A shorter corner goes straight to Minus. With
            // SteeringSeverity6 = 100 and SteeringSeverity5 = 200, a Normal corner at 105 is
            // FastPlus, at 150 Fast and at 190 FastMinus; a shorter corner at 150 is FastMinus.
            Severity newSeverity;

            // Flat is given only to corners of Normal length or less. Longer ones fall through to
            // VeryFast.
            if (maxCurvature < _appSettings.SteeringSeverity7 && corner.CornerLength <= CornerLength.Normal)
            {
                newSeverity = Severity.Flat;
            }
            else if (maxCurvature < _appSettings.SteeringSeverity6)
            {
                newSeverity = Severity.VeryFast;
            }
            else if (corner.CornerLength >= CornerLength.Normal && maxCurvature < _appSettings.SteeringSeverity6 * 1.1)
            {
                newSeverity = Severity.FastPlus;
            }
            else if (corner.CornerLength >= CornerLength.Normal && maxCurvature < _appSettings.SteeringSeverity5 * 0.9)
            {
                newSeverity = Severity.Fast;
            }
            else if (maxCurvature < _appSettings.SteeringSeverity5)
            {
                newSeverity = Severity.FastMinus;
            }
            else if (corner.CornerLength >= CornerLength.Normal && maxCurvature < _appSettings.SteeringSeverity5 * 1.1)
            {
                newSeverity = Severity.MiddlePlus;
            }
            else if (corner.CornerLength >= CornerLength.Normal && maxCurvature < _appSettings.SteeringSeverity4 * 0.9)
            {
                newSeverity = Severity.Middle;
            }
            else if (maxCurvature < _appSettings.SteeringSeverity4)
            {
                newSeverity = Severity.MiddleMinus;
            }
            else if (corner.CornerLength >= CornerLength.Normal && maxCurvature < _appSettings.SteeringSeverity4 * 1.1)
            {
                newSeverity = Severity.KayPlus;
            }
            else if (corner.CornerLength >= CornerLength.Normal && maxCurvature < _appSettings.SteeringSeverity3 * 0.9)
            {
                newSeverity = Severity.Kay;
            }
            else if (maxCurvature < _appSettings.SteeringSeverity3)
            {
                newSeverity = Severity.KayMinus;
            }
            else if (corner.CornerLength >= CornerLength.Normal && maxCurvature < _appSettings.SteeringSeverity3 * 1.1)
            {
                newSeverity = Severity.BadPlus;
            }
            else if (corner.CornerLength >= CornerLength.Normal && maxCurvature < _appSettings.SteeringSeverity2 * 0.9)
            {
                newSeverity = Severity.Bad;
            }
            else if (maxCurvature < _appSettings.SteeringSeverity2)
            {
                newSeverity = Severity.BadMinus;
            }
            else if (corner.CornerLength >= CornerLength.Normal && maxCurvature < _appSettings.SteeringSeverity2 * 1.1)
            {
                newSeverity = Severity.HairpinPlus;
            }
            else if (corner.CornerLength >= CornerLength.Normal && maxCurvature < _appSettings.SteeringSeverity1 * 0.9)
            {
                newSeverity = Severity.Hairpin;
            }
            else if (maxCurvature < _appSettings.SteeringSeverity1)
            {
                newSeverity = Severity.HairpinMinus;
            }
            else
            {
                newSeverity = Severity.TightHairpin;
            }

            // Only a higher enum value is taken, so repeated calls can raise a corner's severity
            // value but never lower it.
            if (corner.Severity < newSeverity)
            {
                corner.Severity = newSeverity;
            }
        }

        /// <summary>
        /// Use to find the best shift to do in order to synchronize our raw curvature with the fastlane curvature.
        /// </summary>
        /// <param name="delta">Delta.</param>
        /// <param name="start">Start.</param>
        /// <param name="end">End.</param>
        /// <param name="range">Range.</param>
        /// <param name="fastLineCurvatureData">Fast line curvature data.</param>
        /// <returns>Result.</returns>
        private double GetBestDelta(double delta, double start, double end, int range, TrackSegment[] fastLineCurvatureData)
        {
            // Scores each shift delta + i with ComputeSigma and returns the winning offset i
            // relative to delta; callers add delta themselves. Scores lie between -1 and 1, so the
            // first shift tried always replaces the starting score.
            var bestDelta = 0.0;
            var bestSigma = -999999.0;
            for (var i = -range; i <= range; i++)
            {
                var sigma = ComputeSigma(start, end, delta + i, fastLineCurvatureData);
                if (sigma > bestSigma || (sigma == bestSigma && Math.Abs(i) < Math.Abs(bestDelta)))
                {
                    // Among equal scores the smallest shift wins: the score counts only signs, so
                    // many shifts tie, and the most negative one would move every corner away.
                    bestSigma = sigma;
                    bestDelta = i;
                }
            }

            // A best score under 0.8 means fewer than 9 in 10 compared segments agreed in sign,
            // since (agree − disagree) / total ≥ 0.8 needs agree ≥ 9 × disagree. In that case
            // range + 1 is returned as the failure value.
            if (bestSigma < 0.8)
            {
                bestDelta = range + 1;
            }

            return bestDelta;
        }

        /// <summary>
        /// Use to compute how well our raw curvature is similar to thefastlane curvature.
        /// </summary>
        /// <param name="start">Start.</param>
        /// <param name="end">End.</param>
        /// <param name="delta">Range.</param>
        /// <param name="fastCurvatures">Fast curvature data.</param>
        /// <returns>Result.</returns>
        private double ComputeSigma(double start, double end, double delta, TrackSegment[] fastCurvatures)
        {
            var result = 0.0;
            var startIndex = 1;

            // Finds the first fast segment past start − delta, counting negative distances as 0,
            // so GetRawFastCurvature does not scan from the beginning. The search starts at 1
            // because the interpolation reads slot i − 1. A null slot met first means the fast
            // data ends too early, and the score is 0.
            for (var i = 1; i < fastCurvatures.Length; i++)
            {
                if (fastCurvatures[i] == null)
                {
                    return 0;
                }

                if (Math.Max(0, fastCurvatures[i].EntryElapsedDistance) > start - delta)
                {
                    startIndex = i;
                    break;
                }
            }

            var hit = 0;
            // Walks recce segments from slot 0 while their distance is below end. Callers pass an
            // end no larger than the distance of the segment at Index − 1, so the walk meets that
            // segment and stops there.
            for (var i = 0; _trackCurvatureData.TrackSegments[i].EntryElapsedDistance < end; i++)
            {
                if (_trackCurvatureData.TrackSegments[i].EntryElapsedDistance < start)
                {
                    continue;
                }

                var rawFastCurvature = GetRawFastCurvature(_trackCurvatureData.TrackSegments[i].EntryElapsedDistance, delta, fastCurvatures, startIndex);

                // A pair whose curvature product has magnitude under 100 is treated as straight
                // and left out. For example, 8 against 10 (80) is skipped, while 20 against -30
                // (-600) counts as a disagreement.
                if (Math.Abs(rawFastCurvature*_trackCurvatureData.TrackSegments[i].Curvature) < 100)
                {
                    continue;
                }

                hit++;
                if (rawFastCurvature * _trackCurvatureData.TrackSegments[i].Curvature < 0)
                {
                    result--;
                }
                else
                {
                    result++;
                }
            }

            if (hit == 0)
            {
                return 0;
            }

            // The score is (agreements − disagreements) / compared pairs, between -1 and 1; when
            // no pair is compared the result is 0.
            return result/hit;
        }

        /// <summary>
        /// Use to get fast curvature for a given elapsed distance.
        /// </summary>
        /// <param name="elapsed">Corner elapsed distance.</param>
        /// <param name="delta">Delta value.</param>
        /// <param name="fastCurvatures">Fast curvature data.</param>
        /// <param name="startIndex">Start point index in fastCurvatures.</param>
        /// <returns>Fast Curvature value.</returns>
        private double GetRawFastCurvature(double elapsed, double delta, TrackSegment[] fastCurvatures, int startIndex)
        {
            // Subtracting the shift maps a recce distance onto the fast lane's distance scale.
            elapsed = elapsed - delta;
            var result = 0.0;
            for (var i = startIndex; i < fastCurvatures.Length; i++)
            {
                if (fastCurvatures[i] == null)
                {
                    break;
                }

                // Finds the pair of neighbouring fast segments around the distance and
                // interpolates linearly between them. For example, curvature 200 at 100 and 300 at
                // 110 give 240 at 104. A distance outside the scanned pairs returns 0, which
                // ComputeSigma then skips as straight.
                if (!(fastCurvatures[i].EntryElapsedDistance > elapsed) || !(fastCurvatures[i - 1].EntryElapsedDistance <= elapsed))
                {
                    continue;
                }

                var f1Curvature = fastCurvatures[i - 1].Curvature;
                var f2Curvature = fastCurvatures[i].Curvature;
                var f1Distance = fastCurvatures[i - 1].EntryElapsedDistance;
                var f2Distance = fastCurvatures[i].EntryElapsedDistance;

                result = f1Curvature + ((f2Curvature - f1Curvature) * (elapsed - f1Distance)) / (f2Distance - f1Distance);
                break;
            }

            return result;
        }

        /// <summary>
        /// Use to calculate current capture point curvature.
        /// </summary>
        /// <param name="trackCurvatureData">Track curvature data.</param>
        /// <param name="point">Point.</param>
        /// <param name="elapsedDistance">Elapsed distance.</param>
        /// <param name="curvature">Curvature value.</param>
        /// <param name="heading">Heading.</param>
        /// <returns>Curvature value.</returns>
        public double CompCurvature(TrackCurvatureData trackCurvatureData, Point point, double elapsedDistance, double curvature, int heading)
        {
            // The setting is rounded to a whole number and used as the minimum spacing between
            // sample points.
            var sampleDistance = Convert.ToInt32(_appSettings.SampleDistance);
            // First phase: wait until the point is more than a sample distance from the first
            // segment's start. Then build the first real segment and store a zero-curvature
            // segment at distance 0. Every call in this phase returns 0.
            if (_segment0.IsDisabled)
            {
                var testStart = Utility.CompDistance(_segment0.P1, point);
                if (testStart > sampleDistance)
                {
                    _segment0 = new Segment(_segment0.P1, point, elapsedDistance);

                    var trackSegment = new TrackSegment
                    {
                        EntryElapsedDistance = 0,
                        Curvature = 0,
                        EntryPoint = new Point(point)
                    };

                    trackCurvatureData.Add(trackSegment);
                }

                curvature = 0;
                return curvature;
            }

            // Second phase: the next segment starts where the first one ended, once the point is a
            // sample distance away; until then 0 is returned.
            if (_segment1.IsDisabled)
            {
                var testStart = Utility.CompDistance(point, _segment0.P2);
                if (testStart > sampleDistance)
                {
                    _segment1 = new Segment(_segment0.P2, point, elapsedDistance);
                }
                else
                {
                    curvature = 0;
                    return curvature;
                }
            }

            // Steady state: until the point is a sample distance beyond the newest segment's end,
            // the incoming curvature is returned unchanged and nothing is stored. Right after the
            // second segment is built this test also returns, because that segment ends at the
            // current point, so the first angle is measured on a later call.
            var test = Utility.CompDistance(point, _segment1.P2);
            if (test < sampleDistance)
            {
                return curvature;
            }

            // The pair slides forward by one segment: the newer segment becomes the older one, and
            // a new segment runs from its end to the current point.
            _segment0 = new Segment(_segment1);
            _segment1 = new Segment(_segment1.P2, point, elapsedDistance);
            // The cosine uses only the X and Z components, while the length in the curvature
            // formula is the full three-component one.
            var cos = Segment.ScalarProductHorizontal(_segment0, _segment1)/(_segment0.HorizontalLength*_segment1.HorizontalLength);
            // Converts the angle between the segments into a scaled inverse radius. For example, a
            // 90° bend over a 10 m segment gives 2/10 × tan 45° × 2750 = 550. On a straight,
            // rounding can put the cosine just above 1, where Acos gives NaN, so it is kept at 1.
            curvature = 2 / _segment1.Length * Math.Tan(Math.Acos(Math.Min(1, cos)) / 2) * 2750;
            // The sign of the horizontal cross product sets the direction; GetCornerNotes later
            // reads a positive curvature as Right.
            var product = _segment0.P.X*_segment1.P.Z - _segment0.P.Z*_segment1.P.X;
            if (product < 0)
            {
                curvature = -curvature;
            }

            // Each measured angle is stored as a segment at the older segment's elapsed distance,
            // with its start point and the current heading. GetCornerNotes reads these headings to
            // get the heading change.
            var newTrackSegment = new TrackSegment
            {
                EntryElapsedDistance = _segment0.ElapsedDistance,
                Curvature = curvature,
                EntryPoint = new Point(_segment0.P1),
                Heading = heading
            };

            trackCurvatureData.Add(newTrackSegment);
            return curvature;
        }

        /// <summary>
        /// Use to calculate notes from a track curvature data.
        /// </summary>
        /// <param name="notesLine">Notes line.</param>
        /// <param name="curvatureData">Curvature data.</param>
        /// <returns>Result.</returns>
        public bool GetCornerNotes(out NotesLine notesLine, TrackCurvatureData curvatureData)
        {
            var curvatures = curvatureData.TrackSegments;
            notesLine = new NotesLine();

            // Index is the slot of the last stored segment, so the walk starts one slot before
            // it.
            var end = curvatureData.Index;
            var start = end - 1;

            // The walk goes back while segments stay above the threshold with the same sign as
            // slot end − 1, and stops at slot 0. After start++ and end--, slots start to end − 1
            // form the corner. For example, with end = 20 and slots 15 to 19 qualifying but 14
            // not, start stops at 14 and becomes 15, end becomes 19, and n = 4 covers slots 15 to
            // 18.
            while (Math.Abs(curvatures[start].Curvature) > _appSettings.SteeringSeverityDiscarded && curvatures[start].Curvature * curvatures[end - 1].Curvature > 0)
            {
                start--;
                if (start == 0)
                {
                    break;
                }
            }

            start++;
            end--;
            var n = end-start;

            // A walk that stops at once leaves n at -1 or 0, and no note is made.
            if (n < 1)
            {
                return false;
            }

            var maxCurvature = 0.0;
            var mediumCurvature = 0.0;
            var cornerCurvatures = new double[n];

            // middle is the integer half of n. mediumCurvature ends as the largest magnitude among
            // corner slots 0 to middle, because it copies the running maximum only while i ≤
            // middle.
            var middle = n / 2;
            var cornerCurvature = 0.0;

            for (var i = 0; i < n; i++)
            {
                cornerCurvatures[i] = curvatures[start + i].Curvature;
                cornerCurvature += Math.Abs(cornerCurvatures[i]);

                if (!(Math.Abs(cornerCurvatures[i]) > maxCurvature))
                {
                    continue;
                }

                maxCurvature = Math.Abs(cornerCurvatures[i]);
                if (i <= middle)
                {
                    mediumCurvature = maxCurvature;
                }
            }

            // The summed magnitude must reach 600 − 50 × Sensibility. For example, Sensibility 4
            // needs 400, so magnitudes 120, 150 and 110 (380) are dropped. From Sensibility 12 on
            // the limit is 0 or below, and no corner fails this test.
            var minCurvature = -50 * _appSettings.Sensibility + 600;
            if (cornerCurvature < minCurvature)
            {
                return false;
            }

            notesLine.NoteType = NoteType.Corner;
            // Entry is the distance of the first corner slot; the exit is read from slot end + 1,
            // which lies past the corner's own slots.
            notesLine.EntryElapsedDistance = Convert.ToInt32(curvatureData.TrackSegments[start].EntryElapsedDistance);

            if (end < curvatureData.TrackSegments.Length)
            {
                notesLine.ExitElapsedDistance = Convert.ToInt32(curvatureData.TrackSegments[end + 1].EntryElapsedDistance);
            }
            else
            {
                notesLine.ExitElapsedDistance = Convert.ToInt32(curvatureData.TrackSegments[end].EntryElapsedDistance);
            }

            // Direction comes from the sign of the middle slot, not from the sum; positive is
            // Right.
            notesLine.Direction = (cornerCurvatures[middle] > 0) ? Direction.Right : Direction.Left;
            notesLine.MaxCurvature = Math.Round(maxCurvature);

            var startHeading = curvatureData.TrackSegments[start].Heading;
            var endHeading = curvatureData.TrackSegments[end].Heading;
            // Heading difference in degrees. A value beyond ±180 crossed the ±180 boundary and is
            // brought back by a full turn, so 170 to -170 gives 20.
            var delta = endHeading - startHeading;

            if (Math.Abs(delta) > 180)
            {
                delta -= Math.Sign(delta) * 360;
            }

            // The angle is half the heading change, converted to radians as delta / 360 × π. For
            // example, a 90-degree change gives cos 45° ≈ 0.707. DoFinish turns this back into an
            // angle with Acos.
            notesLine.CosAlpha = Math.Cos((delta / 360.0) * Math.PI);

            // The braking reference is the distance of the first corner slot above 70% of the peak
            // magnitude, for example above 210 when the peak is 300.
            for (var i = 0; i < n; i++)
            {
                if (!(Math.Abs(curvatures[i + start].Curvature) > (0.7 * maxCurvature)))
                {
                    continue;
                }

                notesLine.BrakingRefDistance = Convert.ToInt32(curvatures[i + start].EntryElapsedDistance);
                break;
            }

            // The first grade comes from the peak magnitude alone, together with a reference
            // length longVal for that grade. Flat and VeryFast share Long6, and Hairpin and
            // TightHairpin share Long1.
            var longVal = 0.0;

            if (maxCurvature < _appSettings.SteeringSeverity7)
            {
                notesLine.Severity = Severity.Flat;
                longVal = _appSettings.Long6;
            }
            else if (maxCurvature < _appSettings.SteeringSeverity6)
            {
                notesLine.Severity = Severity.VeryFast;
                longVal = _appSettings.Long6;
            }
            else if (maxCurvature < _appSettings.SteeringSeverity5)
            {
                notesLine.Severity = Severity.Fast;
                longVal = _appSettings.Long5;
            }
            else if (maxCurvature < _appSettings.SteeringSeverity4)
            {
                notesLine.Severity = Severity.Middle;
                longVal = _appSettings.Long4;
            }
            else if (maxCurvature < _appSettings.SteeringSeverity3)
            {
                notesLine.Severity = Severity.Kay;
                longVal = _appSettings.Long3;
            }
            else if (maxCurvature < _appSettings.SteeringSeverity2)
            {
                notesLine.Severity = Severity.Bad;
                longVal = _appSettings.Long2;
            }
            else if (maxCurvature < _appSettings.SteeringSeverity1)
            {
                notesLine.Severity = Severity.Hairpin;
                longVal = _appSettings.Long1;
            }
            else
            {
                notesLine.Severity = Severity.TightHairpin;
                longVal = _appSettings.Long1;
            }

            // All length-class limits are multiples of longVal; localLength is the distance from
            // entry to exit.
            var shortLength = longVal * _appSettings.CoefShort;
            var longLength = longVal * _appSettings.CoefVeryLong;
            var xtraLongLength = longVal * _appSettings.CoefXtraLong;
            var halfLongLength = longVal * _appSettings.CoefHalfLong;
            var localLength = notesLine.ExitElapsedDistance - notesLine.EntryElapsedDistance;

            // A corner no longer than longVal × CoefDiscard is kept as a Flat, Normal note and
            // returns at once, skipping the profile and the Curvatures text.
            if (localLength > longVal * _appSettings.CoefDiscard)
            {
                // The longer classes are tested from XLong down. For example, with longVal 100,
                // CoefVeryLong 2 and CoefXtraLong 3, a length of 320 is XLong, 250 is VLong, 150
                // is Long and 90 is Normal if it is above the short limit.
                if (localLength < shortLength)
                {
                    // A short corner of VeryFast or above becomes Flat and returns before
                    // profiling.
                    if (notesLine.Severity < Severity.VeryFast)
                    {
                        notesLine.CornerLength = CornerLength.Short;
                    }
                    else
                    {
                        notesLine.Severity = Severity.Flat;
                        notesLine.CornerLength = CornerLength.Normal;
                        return true;
                    }
                }
                else if (localLength > xtraLongLength)
                {
                    notesLine.CornerLength = CornerLength.XLong;
                }
                else if (localLength > longLength)
                {
                    notesLine.CornerLength = CornerLength.VLong;
                }
                else if (localLength > longVal)
                {
                    notesLine.CornerLength = CornerLength.Long;
                }
                else
                {
                    notesLine.CornerLength = CornerLength.Normal;
                }
            }
            else
            {
                notesLine.Severity = Severity.Flat;
                notesLine.CornerLength = CornerLength.Normal;
                return true;
            }

            // A Flat grade on a corner longer than Normal is raised to VeryFastPlus.
            if (notesLine.CornerLength > CornerLength.Normal && notesLine.Severity == Severity.Flat)
            {
                notesLine.Severity = Severity.VeryFastPlus;
            }

            // Only corners longer than Normal are passed to the network for a shape profile.
            if (notesLine.CornerLength > CornerLength.Normal)
            {
                // The network input is the absolute slot curvatures as whole numbers joined by
                // ';', normalized to the network's input count. Compute returns the class number
                // used in the switch.
                var curvaturesText = "";
                foreach (var c in cornerCurvatures)
                {
                    curvaturesText += String.Format("{0:0};", Math.Abs(c));
                }
                curvaturesText = curvaturesText.TrimEnd(';');
                var neuralNetCompatibleCurvatures = NeuralNetwork.NormalizeCurvatures(curvaturesText, _network.Network.InputCount);

                var neural = _network.Compute(neuralNetCompatibleCurvatures);
                switch (neural)
                {
                    // Class 1 ends with the profile None.
                    case 1:
                        notesLine.CornerProfile = CornerProfile.Good;
                        notesLine.CornerProfile = CornerProfile.None;
                        break;
                    case 4:
                        // Class 4 grades the corner again from mediumCurvature, the peak of its
                        // first half. When that grade is more than three enum steps above the
                        // current one, the first-half grade replaces the severity. A numbered
                        // OpensTightens profile is then chosen from the current grade, only for
                        // the six grades from TightHairpin to Fast; other grades keep plain
                        // OpensTightens.
                        notesLine.CornerProfile = CornerProfile.OpensTightens;

                        Severity newSeverity;
                        if (mediumCurvature < _appSettings.SteeringSeverity7)
                        {
                            newSeverity = Severity.Flat;
                        }
                        else if (mediumCurvature < _appSettings.SteeringSeverity6)
                        {
                            newSeverity = Severity.VeryFast;
                        }
                        else if (mediumCurvature < _appSettings.SteeringSeverity5)
                        {
                            newSeverity = Severity.Fast;
                        }
                        else if (mediumCurvature < _appSettings.SteeringSeverity4)
                        {
                            newSeverity = Severity.Middle;
                        }
                        else if (mediumCurvature < _appSettings.SteeringSeverity3)
                        {
                            newSeverity = Severity.Kay;
                        }
                        else if (mediumCurvature < _appSettings.SteeringSeverity2)
                        {
                            newSeverity = Severity.Bad;
                        }
                        else
                        {
                            newSeverity = Severity.Hairpin;
                        }

                        if ((int) newSeverity > (int) notesLine.Severity + 3)
                        {
                            if (notesLine.Severity == Severity.TightHairpin)
                            {
                                notesLine.CornerProfile = CornerProfile.OpensTightens0;
                            }
                            if (notesLine.Severity == Severity.Hairpin)
                            {
                                notesLine.CornerProfile = CornerProfile.OpensTightens1;
                            }
                            if (notesLine.Severity == Severity.Bad)
                            {
                                notesLine.CornerProfile = CornerProfile.OpensTightens2;
                            }
                            if (notesLine.Severity == Severity.Kay)
                            {
                                notesLine.CornerProfile = CornerProfile.OpensTightens3;
                            }
                            if (notesLine.Severity == Severity.Middle)
                            {
                                notesLine.CornerProfile = CornerProfile.OpensTightens4;
                            }
                            if (notesLine.Severity == Severity.Fast)
                            {
                                notesLine.CornerProfile = CornerProfile.OpensTightens5;
                            }
                            notesLine.Severity = newSeverity;
                        }

                        break;
                    case 2:
                        // Class 2 only sets the profile; the severity is unchanged.
                        notesLine.CornerProfile = CornerProfile.Opens;
                        break;
                    case 3:
                        // Class 3 grades the first half with a chain that has no Flat branch, and
                        // that grade always replaces the severity. The more-than-three-steps test
                        // only chooses a numbered Tightens profile, by ranges of the current
                        // grade.
                        notesLine.CornerProfile = CornerProfile.Tightens;

                        Severity newSeverity1;
                        if (mediumCurvature < _appSettings.SteeringSeverity6)
                        {
                            newSeverity1 = Severity.VeryFast;
                        }
                        else if (mediumCurvature < _appSettings.SteeringSeverity5)
                        {
                            newSeverity1 = Severity.Fast;
                        }
                        else if (mediumCurvature < _appSettings.SteeringSeverity4)
                        {
                            newSeverity1 = Severity.Middle;
                        }
                        else if (mediumCurvature < _appSettings.SteeringSeverity3)
                        {
                            newSeverity1 = Severity.Kay;
                        }
                        else if (mediumCurvature < _appSettings.SteeringSeverity2)
                        {
                            newSeverity1 = Severity.Bad;
                        }
                        else
                        {
                            newSeverity1 = Severity.Hairpin;
                        }

                        if ((int) newSeverity1 > (int) notesLine.Severity + 3)
                        {
                            if (notesLine.Severity == Severity.TightHairpin)
                            {
                                notesLine.CornerProfile = CornerProfile.Tightens0;
                            }
                            else if (notesLine.Severity <= Severity.Hairpin)
                            {
                                notesLine.CornerProfile = CornerProfile.Tightens1;
                            }
                            else if (notesLine.Severity <= Severity.Bad)
                            {
                                notesLine.CornerProfile = CornerProfile.Tightens2;
                            }
                            else if (notesLine.Severity <= Severity.Kay)
                            {
                                notesLine.CornerProfile = CornerProfile.Tightens3;
                            }
                            else if (notesLine.Severity <= Severity.Middle)
                            {
                                notesLine.CornerProfile = CornerProfile.Tightens4;
                            }
                            else if (notesLine.Severity <= Severity.Fast)
                            {
                                notesLine.CornerProfile = CornerProfile.Tightens5;
                            }
                        }
                        notesLine.Severity = newSeverity1;
                        break;
                    default:
                        notesLine.CornerProfile = CornerProfile.None;
                        break;
                }
            }

            // The stored Curvatures text uses the same whole-number absolute values as the network
            // input, with ';' between entries.
            foreach (var c in cornerCurvatures)
            {
                if (notesLine.Curvatures != "")
                {
                    notesLine.Curvatures += ";";
                }
                notesLine.Curvatures += String.Format("{0:0}", Math.Abs(c));
            }
            return true;
        }
    }
}
