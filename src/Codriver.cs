/*
 * Declares the shared enumerations for the game and program states, the display pages and options,
 * and the parts of a pace note such as severity, distance, corner length, profile and direction.
 * No member has an explicit value, so each counts up from zero in declaration order. Most begin
 * with None at zero, and nine of them end with an End member placed after the last real value.
 */
namespace Codriver
{
    /// <summary>
    /// AcOff is zero, so an AcStatus field that was never set reads as AcOff.
    /// </summary>
    public enum AcStatus
    {
        AcOff,
        AcReplay,
        AcLive,
        AcPause,
    }

    public enum MainStatus
    {
        None,
        Wait,
        RecceInitialisation,
        Recce,
        RecceFinish,
        AutoRecce,
        Race,
        RaceFinished,
        Countdown,
        FalseStart,
        Edit,
        Help,
        MessageBoxOk,
        MessageBoxOptimization,
        MessageBoxAlreadyExists,
        MessageBoxBestTime,
        Ending,
    }

    /// <summary>
    /// End is 17, the count of the members before it with None included.
    /// </summary>
    public enum DisplayStatus
    {
        None,
        Countdown,
        Laps,
        AudioVolume,
        TrackType,
        BrakeFactor,
        BestTime,
        CAS1,
        CAS2,
        UiSize,
        NotesMode,
        Language,
        Optimization,
        Sensibility,
        Quiet,
        Clock,
        RepeatButton,
        End
    }

    public enum NotesMode
    {
        None,
        DESC,
        NUM,
        ANG,
        CST,
        End
    }

    public enum TrackType
    {
        None,
        Tarmac,
        Dirt,
        End
    }
    /// <summary>
    /// Values rise in declaration order from None at 0 through TightHairpin at 1 to Flat at 20,
    /// with End at 21, so numeric comparisons follow this order.
    /// </summary>
    public enum Severity
    {
        None,
        TightHairpin,
        HairpinMinus,
        Hairpin,
        HairpinPlus,
        BadMinus,
        Bad,
        BadPlus,
        KayMinus,
        Kay,
        KayPlus,
        MiddleMinus,
        Middle,
        MiddlePlus,
        FastMinus,
        Fast,
        FastPlus,
        VeryFastMinus,
        VeryFast,
        VeryFastPlus,
        Flat,
        End
    }

    /// <summary>
    /// A member's numeric value is its position, not the figure in its name: In is 1, D40 is 4 and
    /// D500 is 19.
    /// </summary>
    public enum Distance
    {
	    None,
	    In,
	    For,
		And,
		D40,
		D50,
		D60,
		D70,
		D80,
		D90,
		D100,
		D110,
		D120,
		D130,
		D150,
		D200,
        D250,
		D300,
	    D400,
	    D500,
        End
    }

    public enum CornerLength
    {
        None,
        Short,
        Normal,
        HalfLong,
        Long,
        VLong,
        XLong,
        End
    }

    public enum CornerProfile
    {
        None,
        Good,
        Tightens,
        Tightens0,
        Tightens1,
        Tightens2,
        Tightens3,
        Tightens4,
        Tightens5,
        Opens,
        OpensTightens,
        OpensTightens0,
        OpensTightens1,
        OpensTightens2,
        OpensTightens3,
        OpensTightens4,
        OpensTightens5,
        Chicane,
        End
    }

    public enum Direction
    {
        None,
        Left,
        Right,
        End
    }

    public enum NoteType
    {
        None,
        Corner,
        Start,
        Finish,
        Comment
    }

	/// <summary>
	/// This enum has no None member, so Right is zero and is what an unset ClockPosition holds.
	/// </summary>
	public enum ClockPosition
	{
		Right,
		Left,
		Top,
		Bottom,
        End
	}
}
