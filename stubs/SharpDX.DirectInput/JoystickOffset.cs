// Stands in for SharpDX.DirectInput's JoystickOffset: only the buttons AppSettings.GetRepeat names,
// each valued by its button number.
namespace SharpDX.DirectInput
{
    /// <summary>
    /// Button of the wheel
    /// </summary>
    public enum JoystickOffset
    {
        Buttons0 = 0,
        Buttons1 = 1,
        Buttons2 = 2,
        Buttons3 = 3,
        Buttons4 = 4,
        Buttons5 = 5,
        Buttons6 = 6,
        Buttons7 = 7,
        Buttons8 = 8,
        Buttons9 = 9,
        Buttons10 = 10,
        Buttons11 = 11,
        Buttons12 = 12,
        Buttons13 = 13,
        Buttons14 = 14,
        Buttons100 = 100
    }
}
