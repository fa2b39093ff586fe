
/*
 * Simulation value tags: INT is zero, HEX one, DECIMAL two, SIMULATION_PTR three.
 */
namespace PMod.Simulation
{
public enum SIMULATION_VALUE_TAG
{
    INT,
    HEX,
    DECIMAL,
    SIMULATION_PTR,
}
}
