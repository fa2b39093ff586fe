using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using PMod.Save;

namespace PMod {
    public static class PModUtil {
        // Separate from the simulation's RNG, so loadout and music picks never change a run.
        internal static readonly Random random = new Random();

        private static readonly char[] ILLEGAL_FILE_NAME_CHARS =
            "<>:\"/\\|?*".Concat(Enumerable.Range(0, 32).Select(i => (char)i)).ToArray();

        public static int ControlIndexToNameIndex(int monoControlIndex) {
            var props = GlobalWork.Instance.listProp;
            AttachableProp prop = monoControlIndex >= 0 && monoControlIndex < props.Length ? props[monoControlIndex] : null;
            return prop != null ? prop.u16MonoNameIdx : 0;
        }

        /// <summary>
        /// Position in play order (MAS3 before MAS4, unlike the enum values); missions outside
        /// allMissions sort after it.
        /// </summary>
        public static int SaneMissionIndex(DefineEnum.GAMEINFO_MIS mission) {
            int index = Array.IndexOf(PModConstants.allMissions, mission);
            return index >= 0 ? index : PModConstants.allMissions.Length + (int)mission;
        }

        // One of the models the katamari model option lists, never DEFAULT or RANDOM.
        public static KATAMARI_MODEL_TAG RandomKatamariModel() {
            return (KATAMARI_MODEL_TAG)random.Next((int)KATAMARI_MODEL_TAG.MAS1, (int)KATAMARI_MODEL_TAG.RANDOM);
        }

        // One of the cousins the cousin option lists (values 1 to 25), never RANDOM.
        public static COUSIN_TAG RandomCousin() {
            var cousins = Enumerable.Range(1, 25).Select(i => (COUSIN_TAG)i).Where(c => c != COUSIN_TAG.RANDOM).ToArray();
            return cousins[random.Next(cousins.Length)];
        }

        /// <summary>
        /// Gzip then base64, so recording bodies fit in an XML text node.
        /// </summary>
        public static string EncodeBytesToString(byte[] bytes) {
            using (var output = new MemoryStream()) {
                using (var gzip = new GZipStream(output, CompressionLevel.Optimal)) {
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static byte[] DecodeStringToBytes(string str) {
            using (var input = new GZipStream(new MemoryStream(Convert.FromBase64String(str)), CompressionMode.Decompress))
            using (var output = new MemoryStream()) {
                input.CopyTo(output);
                return output.ToArray();
            }
        }

        // Drops the characters Windows refuses in file names, whatever the running system allows.
        public static string RemoveIllegalFileNameChars(string fileName) {
            return new string(fileName.Where(c => !ILLEGAL_FILE_NAME_CHARS.Contains(c)).ToArray());
        }
    }
}
