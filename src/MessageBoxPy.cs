/*
 * Shows a single on-screen message box built from two labels: a textured background label and a
 * text label drawn over it. Show places both labels beside the clock according to the configured
 * clock position, scaled by the UI size. It creates the labels on the first call and reuses them
 * after that. Each message type picks a background texture and, for most types, switches the
 * program status. Hide later restores the status that was saved when Show began. Status is read
 * and written under Program.Lock.
 */
using AcConnectLib;

namespace Codriver
{
  internal static class MessageBoxPy
  {
    public enum MessageType
    {
      None,
      Ok,
      Optimization,
      AlreadyExists,
      BestTime,
      Wait,
      End
    }

    private static MainStatus _previousStatus;
    private static readonly DataDirectory Directory = new DataDirectory();
    private static AcLabel _labelMessageBox = null;
    private static AcLabel _labelText = null;
    private static MessageType _messageType;

    /// <summary>
    /// The current status is saved before SetBackground overwrites it, so Hide can return to it.
    /// </summary>
    public static void Show(MessageType messageType, AcConnect acConnect, string msg)
    {
      lock (Program.Lock)
        _previousStatus = Program.Status;

      int x = 0;
      int y = 0;
      double scale = Program.AppSettings.UiSize;

      // These offsets are relative to the clock. For example, Right with UiSize 1.5 gives a box at
      // (600, 0) and text at (760, 15). A position not listed leaves the box at (0, 0).
      switch (Program.AppSettings.ClockPosition)
      {
        case ClockPosition.Right:
          x = 400;
          y = 0;
          break;
        case ClockPosition.Left:
          x = -700;
          y = 0;
          break;
        case ClockPosition.Top:
          x = -70;
          y = -220;
          break;
        case ClockPosition.Bottom:
          x = -70;
          y = 220;
          break;
      }

      x = System.Convert.ToInt32(x * scale);
      y = System.Convert.ToInt32(y * scale);

      _messageType = messageType;
      // The first call creates and styles both labels. Later calls only move them, replace the
      // text and make them visible again, because Hide leaves them hidden.
      if (_labelMessageBox == null)
      {
        _labelMessageBox = new AcLabel(acConnect, Program.Name, "labelMessageBox", "");
        _labelMessageBox.SetPosition(x, y);
        _labelMessageBox.SetFontColor(1, 1, 1, 1);
        _labelMessageBox.SetFontSize(System.Convert.ToInt32(30 * scale));

        _labelMessageBox.SetSize(650 * scale, 200 * scale);

        SetBackground(messageType);

        _labelText = new AcLabel(acConnect, Program.Name, "labelPlus", msg);
        _labelText.SetPosition(x + 160 * scale, y + 10 * scale);
        _labelText.SetFontColor(1, 1, 1, 1);
        _labelText.SetFontSize(System.Convert.ToInt32(30 * scale));
      }
      else
      {
        SetBackground(messageType);
        _labelMessageBox.SetPosition(x, y);

        _labelText.SetPosition(x + 160 * scale, y + 10 * scale);
        _labelText.SetText(msg);
        _labelMessageBox.SetVisible(1);
        _labelText.SetVisible(1);
      }
    }

    /// <summary>
    /// Ok, Optimization, AlreadyExists and BestTime each set a matching status. Wait only changes
    /// the texture. None and End change neither the texture nor the status.
    /// </summary>
    private static void SetBackground(MessageType messageType)
    {
      if (messageType == MessageType.Ok)
      {
        _labelMessageBox.SetBackgroundTexture(Directory.GetImages() + "MessageBox1.bmp");

        lock (Program.Lock)
          Program.Status = MainStatus.MessageBoxOk;
      }
      else if (messageType == MessageType.Optimization)
      {
        _labelMessageBox.SetBackgroundTexture(Directory.GetImages() + "MessageBox2.bmp");

        lock (Program.Lock)
          Program.Status = MainStatus.MessageBoxOptimization;
      }
      else if (messageType == MessageType.AlreadyExists)
      {
        _labelMessageBox.SetBackgroundTexture(Directory.GetImages() + "MessageBox2.bmp");

        lock (Program.Lock)
          Program.Status = MainStatus.MessageBoxAlreadyExists;
      }
      else if (messageType == MessageType.BestTime)
      {
        _labelMessageBox.SetBackgroundTexture(Directory.GetImages() + "MessageBox2.bmp");

        lock (Program.Lock)
          Program.Status = MainStatus.MessageBoxBestTime;
      }
      else if (messageType == MessageType.Wait)
      {
        _labelMessageBox.SetBackgroundTexture(Directory.GetImages() + "MessageBox3.bmp");
      }
    }

    /// <summary>
    /// The labels must already exist, so Show has to run first. After a Wait message the status is
    /// left alone, because showing it never changed the status.
    /// </summary>
    public static void Hide()
    {
      _labelMessageBox.SetVisible(0);
      _labelText.SetVisible(0);
      lock (Program.Lock)
      {
        if (_messageType != MessageType.Wait)
        {
          Program.Status = _previousStatus;
        }
      }
    }

    /// <summary>
    /// Lets callers choose which status Hide will restore.
    /// </summary>
    public static void SetPreviousStatus(MainStatus previousStatus)
    {
      _previousStatus = previousStatus;
    }
  }
}
