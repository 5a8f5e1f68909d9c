/*
 * Declares serializable enums that name gamepad buttons and sticks, so a selected input can be
 * stored as a plain enum value.
 */
namespace HutongGames.PlayMaker
{
    //----------------- Gamepad
    [System.Serializable]
    public enum GamepadButton
    {
        ButtonNorth,
        ButtonEast,
        ButtonWest,
        ButtonSouth,
        LeftTrigger,
        RightTrigger,
        LeftShoulder,
        RightShoulder,
        SelectButton,
        StartButton,
    }

    [System.Serializable]
    public enum GamepadStick
    {
        LeftStick,
        RightStick,
        DPad,
    }
}
