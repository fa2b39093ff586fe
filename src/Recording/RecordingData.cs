
/*
 * Pairs a recording's header with its body and tracks whether it was saved.
 */
namespace PMod.Recording {
    public class RecordingData {
        public RecordingDataHeader header;
        public RecordingDataBody body;

        public bool savedToFile = false;
    }
}
