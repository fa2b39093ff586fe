
namespace Rewired {
    /// <summary>
    /// Flight Pedals Template interface
    /// </summary>
    public interface IFlightPedalsTemplate : IControllerTemplate {
        /// <summary>
        /// Each pedal is its own axis.
        /// </summary>
        IControllerTemplateAxis leftPedal { get; }
        IControllerTemplateAxis rightPedal { get; }
        /// <summary>
        /// slide is a third axis, separate from the two pedals.
        /// </summary>
        IControllerTemplateAxis slide { get; }
    }
}
