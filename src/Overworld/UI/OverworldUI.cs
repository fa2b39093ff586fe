
namespace PMod.Overworld.UI {
    // A panel of the earth screen, shown for a run and hidden together with the others.
    public interface OverworldUI {
        void Show(RunID runId);
        void Hide();
    }
}
