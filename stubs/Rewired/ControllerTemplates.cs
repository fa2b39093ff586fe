// Stand-in for the input library's controller template interfaces (Rewired): type-only, no members are used.
namespace Rewired {
    public interface IControllerTemplate {
    }

    public interface IControllerTemplateAxis {
    }
}
