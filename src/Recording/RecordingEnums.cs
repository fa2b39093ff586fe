namespace PMod.Recording
{
    public enum RECORDING_MODE
    {
        DISABLED,
        RECORD,
        PLAYBACK,
        PLAYBACK_ENDED,
    }

    /// <summary>
    /// How the game moved to a new area, so playback can repeat the same native calls.
    /// </summary>
    public enum AREA_CHANGE_METHOD
    {
        GAME_START,
        SET_AREA_CHANGE,
        SET_MAP_CHANGE_MODE,
    }

    public enum WRITE_REC_RESULT
    {
        NO_DATA,
        ALREADY_SAVED,
        SUCCESS,
    }

    public enum DOWNLOAD_REC_RESULT
    {
        INVALID_URL,
        PARSE_ERROR,
        DUPLICATE,
        SUCCESS,
    }

    /// <summary>
    /// header is set only on SUCCESS.
    /// </summary>
    public struct DownloadRecordingResult
    {
        public DOWNLOAD_REC_RESULT type;
        public RecordingDataHeader header;
    }
}
