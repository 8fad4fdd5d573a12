/*
 * Defines an XML-serializable description of a route as a list of note lines. Each line holds a
 * note's type, its brackets, its entry and exit distances, its severity, direction, length and
 * profile, plus the comments placed before and after it.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Codriver
{
  public class Comments
  {
    public string[] Comment;

    public Comments()
    {
      // The array starts empty rather than null, so callers can iterate it without a null check.
      Comment = new string[] { };
    }
  }

  public class NotesLine
  {
    public NoteType NoteType;
    public bool IsOpenBracket;
    public bool IsCloseBracket;
    public Comments CommentsBefore;
    public int EntryElapsedDistance;
    public int ExitElapsedDistance;
    public Severity Severity;
    public Direction Direction;
    public Comments CommentsAfter;
    public CornerLength CornerLength;
    public CornerProfile CornerProfile;
    public int BrakingRefDistance;
    public string Curvatures;
    /// <summary>
    /// Leaving this field out of the XML means it is always 0 after a line is loaded from a file.
    /// </summary>
    [XmlIgnore]
    public double DistanceToNotificationPoint;
    public double CosAlpha;
    public double MaxCurvature;

    /// <summary>
    /// BrakingRefDistance, CosAlpha and MaxCurvature are not set here, so they keep the default
    /// value of 0.
    /// </summary>
    public NotesLine()
    {
      NoteType = NoteType.None;
      IsOpenBracket = false;
      IsCloseBracket = false;
      CommentsBefore = new Comments();
      EntryElapsedDistance = 0;
      ExitElapsedDistance = 0;
      Severity = Severity.None;
      Direction = Direction.None;
      CommentsAfter = new Comments();
      CornerLength = CornerLength.None;
      DistanceToNotificationPoint = 0;
      CornerProfile = CornerProfile.None;
      Curvatures = "";
    }
  }

  public class NotesData
  {
    public List<NotesLine> NotesLines;

    public NotesData()
    {
      NotesLines = new List<NotesLine>();
    }
  }
}
