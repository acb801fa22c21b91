/// <summary>
/// Five character states; DEFAULT is zero, so an unset field holds it.
/// </summary>
public enum RPGCharacterState
{
    DEFAULT,
    BLOCKING,
    STRAFING,
    CLIMBING,
    SWIMMING
}
