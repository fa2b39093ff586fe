/*
 * Stores recordings as files in a local recordings directory and keeps an in-memory list of their
 * headers. Each file holds the header XML on its first line, then a newline, then the body XML.
 * Header scans read only that first line, while ReadRecording reads both parts. The constructor
 * creates the directory and fills the cache; writes, single deletes and downloads then patch
 * cachedHeaders in place, and lastSavedHeader tracks the latest WriteRecording.
 */
using PMod.Score;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace PMod.Recording
{
    class RecordingFileManager : SingletonMonoBehaviour<RecordingFileManager>
    {
        public const string REC_DIR = "recordings";
        public const string REC_FILE_EXTN = ".kdrinput";

        public readonly string TEST_FILE_PATH = Path.Combine(REC_DIR, "test.kdrinput");
        private XmlSerializer headerSerializer;
        private XmlSerializer bodySerializer;
        private XmlWriterSettings headerSettings = new XmlWriterSettings() { Indent = false };
        /// <summary>
        /// Shared by header and body parsing: DTDs are rejected and no external resources are
        /// resolved.
        /// </summary>
        private XmlReaderSettings readerSettings = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };

        public RecordingData testRecording;
        private List<RecordingDataHeader> cachedHeaders = null;
        private RecordingDataHeader lastSavedHeader = null;

        public RecordingFileManager()
        {
            // Registers these types so the header serializer recognises them inside a header; the
            // body serializer gets none.
            Type[] extraTypes = { typeof(TimeScore), typeof(CountScore), typeof(SizeScore), typeof(GameTime) };
            headerSerializer = new XmlSerializer(typeof(RecordingDataHeader), extraTypes);
            bodySerializer = new XmlSerializer(typeof(RecordingDataBody));

            // The directory has to exist before the scan below, since Directory.GetFiles throws
            // when it is missing.
            if (!Directory.Exists(REC_DIR))
            {
                Directory.CreateDirectory(REC_DIR);
            }

            ReadRecordingHeaders();
        }

        public RecordingDataHeader GetLastSavedHeader()
        {
            return lastSavedHeader;
        }

        public IEnumerable<RecordingDataHeader> GetCachedRecordingHeaders()
        {
            // Returns the live cache list, not a copy; it rescans only if no scan has happened
            // yet.
            return (cachedHeaders != null) ? cachedHeaders : ReadRecordingHeaders();
        }

        public IEnumerable<RecordingDataHeader> ReadRecordingHeaders()
        {
            var headers = new List<RecordingDataHeader>();

            var files = this.RecordingFileList();
            foreach (string file in files)
            {
                // Only names with the recording extension are read, and a file whose header fails
                // to parse is left out rather than stopping the scan.
                if (!file.EndsWith(REC_FILE_EXTN))
                {
                    continue;
                }
                var header = ReadRecordingHeader(file);
                if (header != null)
                {
                    headers.Add(header);
                }
            }
            cachedHeaders = headers;

            return headers;
        }

        public RecordingDataHeader FindCachedHeaderWithId(Guid guid)
        {
            return GetCachedRecordingHeaders().FirstOrDefault(h => h.guid.Equals(guid));
        }

        public bool DeleteRecording(RecordingDataHeader header)
        {
            // Returns true whenever File.Delete does not throw; the cache entry is matched by
            // guid, not by path.
            File.Delete(header.filePath);
            if (cachedHeaders != null)
            {
                var pos = cachedHeaders.FindIndex(h => h.guid == header.guid);
                if (pos >= 0)
                {
                    cachedHeaders.RemoveAt(pos);
                }
            }
            return true;
        }

        public void DeleteAllUnsavedRecordings()
        {
            // Rescanning first also rebuilds the cache, so the RemoveAll below works on the fresh
            // list and keeps only doNotDelete headers.
            foreach (var h in ReadRecordingHeaders())
            {
                if (!h.doNotDelete)
                {
                    File.Delete(h.filePath);
                }
            }
            cachedHeaders.RemoveAll(h => !h.doNotDelete);
        }

        public void WriteRecordingHeader(RecordingDataHeader header)
        {
            // Rewrites a file with a new header by reading the existing body back; if the file
            // can't be read, nothing happens.
            var oldRecording = ReadRecording(header.filePath);
            if (oldRecording == null)
                return;

            // A new object is built because ReadRecording marks its result savedToFile, which
            // would make WriteRecording return ALREADY_SAVED.
            var newRecording = new RecordingData()
            {
                header = header,
                body = oldRecording.body,
            };
            WriteRecording(newRecording, header.filePath);
        }

        public WRITE_REC_RESULT WriteRecording(RecordingData recording, string forceFilePath=null)
        {
            if (recording == null) return WRITE_REC_RESULT.NO_DATA;
            if (recording.savedToFile == true) return WRITE_REC_RESULT.ALREADY_SAVED;

            // With forceFilePath that file is overwritten (append is false); otherwise a free name
            // is chosen so existing files survive.
            string filePath = forceFilePath ?? this.GetUniqueFilePath(recording.header);
            using (var w = new StreamWriter(filePath, append: false))
            {
                XmlWriterSettings settings = new XmlWriterSettings() { Indent = false };
                XmlWriter xmlWriter = XmlWriter.Create(w, settings);
                headerSerializer.Serialize(xmlWriter, recording.header);
                // Readers take the first line as the whole header XML, so this newline must
                // separate the parts; the unindented header stays on one line.
                w.Write("\n"); // separate header from recording data

                bodySerializer.Serialize(w, recording.body);
                recording.savedToFile = true;

                recording.header.filePath = filePath;
                // Removing by guid before adding means a rewritten recording replaces its cache
                // entry instead of duplicating it.
                cachedHeaders.RemoveAll(h => h.guid == recording.header.guid);
                cachedHeaders.Add(recording.header);
                lastSavedHeader = recording.header;

                return WRITE_REC_RESULT.SUCCESS;
            }
        }

        public string GetUniqueFilePath(RecordingDataHeader header)
        {
            // For example, if run.kdrinput exists, the result is run (1).kdrinput, then run
            // (2).kdrinput, and so on; the loop stops at the first name not on disk.
            string baseName = header.DefaultFileBaseName();
            string filePath = Path.Combine(REC_DIR, baseName + REC_FILE_EXTN);
            var counter = 1;
            while (File.Exists(filePath))
            {
                filePath = Path.Combine(REC_DIR, String.Format("{0} ({1}){2}", baseName, counter, REC_FILE_EXTN));
                counter++;
            }
            return filePath;
        }

        public void DownloadRecording(string url, Action<DownloadRecordingResult> onComplete = null)
        {
            StartCoroutine(WebRequest.GetText(url, (string data) =>
            {
                // Null text from the request is reported as INVALID_URL; only the first line is
                // parsed as the header, and with no path passed, it gets a fresh unique local
                // path.
                if (data == null)
                {
                    onComplete?.Invoke(new DownloadRecordingResult() { type = DOWNLOAD_REC_RESULT.INVALID_URL });
                    return;
                }
                using (StringReader reader = new StringReader(data))
                {
                    var header = this.ParseRecordingHeader(reader.ReadLine());
                    if (header == null || header.filePath == null)
                    {
                        onComplete?.Invoke(new DownloadRecordingResult() { type = DOWNLOAD_REC_RESULT.PARSE_ERROR });
                        return;
                    }

                    // A guid that is already cached counts as a duplicate and is not written, even
                    // under a different file name.
                    var maybeReplay = FindCachedHeaderWithId(header.guid);
                    if (maybeReplay != null)
                    {
                        onComplete?.Invoke(new DownloadRecordingResult() { type = DOWNLOAD_REC_RESULT.DUPLICATE });
                        return;
                    }
                    // The text is saved unchanged, keeping the header-line-plus-body layout the
                    // read methods expect.
                    File.WriteAllText(header.filePath, data);
                    cachedHeaders.Add(header);

                    onComplete?.Invoke(new DownloadRecordingResult() { type = DOWNLOAD_REC_RESULT.SUCCESS, header = header });
                 }
            }));
        }

        /// <summary>
        /// Any failure, such as a missing file or bad XML, is logged and turned into null, which
        /// ReadRecordingHeaders uses to skip the file.
        /// </summary>
        public RecordingDataHeader ReadRecordingHeader(string filePath)
        {
            try
            {
                using (StreamReader reader = new StreamReader(filePath))
                {
                    var headerStr = reader.ReadLine();
                    return this.ParseRecordingHeader(headerStr, filePath);
                }
            }
            catch (Exception e)
            {
                PMod.Debug.DebugUtil.DebugLog("`ReadRecordingHeader` error:\n\n" + e);
                return null;
            }
        }

        public RecordingDataHeader ParseRecordingHeader(string headerLine, string filePath=null)
        {
            try
            {
                using(var headerReader = new StringReader(headerLine))
                using(var xmlReader = XmlReader.Create(headerReader, readerSettings))
                {
                    var header = (RecordingDataHeader)headerSerializer.Deserialize(xmlReader);
                    header.filePath = filePath ?? GetUniqueFilePath(header);
                    return header;
                }
            }
            catch (Exception e)
            {
                PMod.Debug.DebugUtil.DebugLog("\n\n`ParseRecordingHeader` error:\n\n" + e);
                return null;
            }
        }

        public RecordingData ReadRecording(string recordingFilePath)
        {
            try
            {
            using (StreamReader reader = new StreamReader(recordingFilePath))
            {
                var headerStr = reader.ReadLine();
                StringReader headerReader = new StringReader(headerStr);
                var header = (RecordingDataHeader)headerSerializer.Deserialize(XmlReader.Create(headerReader, readerSettings));
                // The body is read from the same reader after the header line has been consumed,
                // so it parses only what follows the first newline.
                var body = (RecordingDataBody)bodySerializer.Deserialize(XmlReader.Create(reader, readerSettings));
                return new RecordingData()
                {
                    header = header,
                    body = body,
                    savedToFile = true,
                };
            }
            }
            catch (Exception e)
            {
                PMod.Debug.DebugUtil.DebugLog(String.Format("\n\n`ReadRecording` error (@ '{0}'):\n\n{1}", recordingFilePath, e));
                return null;
            }
        }

        public string[] RecordingFileList()
        {
            return Directory.GetFiles(REC_DIR);
        }

        public void OpenRecordingDirectory(RecordingDataHeader header = null)
        {
            try
            {
                // Without a header the directory itself is opened; otherwise explorer.exe starts
                // with /select on the header's file. Errors are only logged.
                if (header == null) // open recordings directory
                {
                    System.Diagnostics.Process.Start(REC_DIR);
                }
                else
                {
                    System.Diagnostics.Process.Start("explorer.exe", String.Format("/select, \"{0}\"", header.filePath));
                }
            }
            catch (Exception e)
            {
                PMod.Debug.DebugUtil.DebugLog("\n\n`OpenRecordingDirectory` error:\n\n" + e);
            }
        }
    }
}
