/*
 * Describes one recorded run for XML serialization. The header carries metadata used for previews
 * and default file names. The body carries what a replay needs: RNG start values, tick numbers of
 * toggles and map calls, raycasts and per-tick inputs. Raycasts and inputs are marked XmlIgnore
 * and travel through string properties, which pack them to bytes and encode them with PModUtil, so
 * the serializer only sees text.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System;

using PMod.Score;
using PMod.Simulation;
using PMod.Gameplay;

namespace PMod.Recording {
    public class RecordingDataHeader {

        /// <summary>
        /// Left out of the XML, so the path does not come from the file's content.
        /// </summary>
        [XmlIgnore]
        public string filePath;

        public string player;
        public string comment;
        public DateTime time;
        public RunID runId;
        public int ticks;

        public bool completed;
        public bool initialRng;
        public AbstractScore score;
        public Loadout.Loadout loadout;

        public bool doNotDelete;
        public Guid guid;

        public GAMEPLAY_MOD_TAG[] gameplayMods;

        /// <summary>
        /// Formats the time with dashes instead of colons, then removes characters illegal in file
        /// names from the whole string, including any in the player or run name.
        /// </summary>
        public string DefaultFileBaseName() {
            string runStr = PModStrings.GetLocalRunIDName(runId);
            string dateStr = time.ToString("yyyy-MM-dd HH-mm-ss");
            string fname = String.Format("[{0}] {1} ({2})", player, runStr, dateStr);
            return PModUtil.RemoveIllegalFileNameChars(fname);
        }

        public string MissionPreviewString() {
            var runStr = PModStrings.GetLocalRunIDName(runId);
            // The initial-RNG marker is appended to the run line only.
            if(initialRng) {
                runStr += String.Format(" [{0}]", PModStrings.GetLocalString("PMOD_103"));
            }
            var playerStr = String.Format(PModStrings.GetLocalString("PMOD_102"), player);
            // A null score falls back to a localized placeholder.
            var scoreStr = score != null ? score.ToString() : PModStrings.GetLocalString("PMOD_087");
            return string.Format("{0}\n{1}\n{2}", runStr, scoreStr, playerStr);
        }

        public override string ToString() {
            return string.Format("{0}/{1}/{2}/{3}/{4}", player, time, ticks, completed, doNotDelete);
        }
    }

    /// <summary>
    /// Replay payload: list fields hold tick numbers at which each toggle or call happened.
    /// </summary>
    public class RecordingDataBody {

        // rng
        public SimulationRngValues initRng;

        // controls
        public int firstPlayStateTick;

        // input events
        public List<int> keySkipTicks;
        public List<int> freezeToggleTicks;
        public List<int> swChangeToggleTicks;
        public List<int> cringeyIgtToggleTicks;

        // map events
        public List<int> setAreaChangeCalls;
        public List<int> setMapChangeModeCalls;
        public List<int> gameStartCalls;

        [XmlIgnore]
        public RunRaycasts runRaycasts;

        /// <summary>
        /// Reading requires runRaycasts to be set; assigning replaces it with a newly decoded
        /// instance.
        /// </summary>
        public string compressedRunRaycasts {
            get {
                return PModUtil.EncodeBytesToString(runRaycasts.Serialize());
            }
            set {
                runRaycasts = RunRaycasts.Deserialize(PModUtil.DecodeStringToBytes(value));
            }
        }

        [XmlIgnore]
        public List<TickInput> inputs;

        /// <summary>
        /// Each input fills its own TickInput.WIDTH slot in order, so three inputs give 30 bytes
        /// before encoding; inputs must be set before this is read.
        /// </summary>
        public string compressedInputs {
            get {
                byte[] bytes = new byte[inputs.Count * TickInput.WIDTH];
                for(var i=0; i<inputs.Count; ++i) {
                    inputs[i].Serialize().CopyTo(bytes, i*TickInput.WIDTH);
                }
                return PModUtil.EncodeBytesToString(bytes);
            }
            // Decoding steps through the bytes WIDTH at a time, so 30 bytes give inputs at offsets
            // 0, 10 and 20. The byte length must be a multiple of WIDTH.
            set {
                var tickInputs = new List<TickInput>();
                var bytes = PModUtil.DecodeStringToBytes(value);
                int i = 0;
                while(i < bytes.Length) {
                    tickInputs.Add(TickInput.Deserialize(bytes, i));
                    i += TickInput.WIDTH;
                }
                this.inputs = tickInputs;
            }
        }
    }
}
