namespace AcConnectLib
{
    /// <summary>
    /// Method codes sent to the game-side app. 100 to 103 are the numbers the program sends itself,
    /// so their values must stay fixed.
    /// </summary>
    public enum AcMethod
    {
        SetSize = 1,
        SetTitle = 2,
        GetTrackConfiguration = 3,
        AddButton = 4,
        AddLabel = 5,
        SetPosition = 6,
        SetFontColor = 7,
        SetFontSize = 8,
        SetBackgroundTexture = 9,
        SetText = 10,
        SetVisible = 11,
        StartTime = 100,
        StopTime = 101,
        ReplayOn = 102,
        ReplayOff = 103
    }
}
