/*
 * Defines four key states, each with an explicit integer value from zero to three.
 */
namespace Glow
{
    public enum KeyState
    {
        Pressed=0,
        Released=1,
        PressedIn=2,
        PressedOut=3
    }
}
