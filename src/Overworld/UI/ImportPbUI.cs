
namespace PMod.Overworld.UI {
    // A panel that also follows a PB import, from start to confirm or cancel.
    public interface ImportPbUI : OverworldUI {
        void StartPbImport(RunID runId);
        void ConfirmPbImport(RunID runId);
        void CancelPbImport(RunID runId);
        void PbImportValueChange(StringEventData data);
    }
}
