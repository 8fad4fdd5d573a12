/*
 * Pairs an elapsed distance with an array of note strings.
 */
namespace Codriver
{
  public class NotesCalled
  {
    public double ElapsedDistance;
    public string[] Notes;
  }
}
