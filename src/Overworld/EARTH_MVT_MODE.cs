
namespace PMod.Overworld
{
/// <summary>
/// Stages of the earth movement timer: flying in, timing, and showing the result.
/// </summary>
public enum EARTH_MVT_MODE
{
    INACTIVE,
    FLYING_BEFORE_TIMER,
    TIMER_ON,
    TIMER_COMPLETED,
}
}
