/*
 * Shared static lap progress and the last label text, starting at lap zero of one.
 */
using AcConnectLib;

namespace Codriver
{
  public static class Lap
  {
    public static int CurrentLap = 0;
    public static int FinalLap = 1;
    public static string PreviousLabel = "";
  }
}
