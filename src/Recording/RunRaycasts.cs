/*
 * Holds the per-frame raycast results of a run and converts them to and from one byte array. The
 * layout is a 4-byte frame count from BitConverter followed by each frame's bytes in order. Width
 * adds the header to each frame's AddWidth so Serialize can allocate the array before filling it
 * through each frame's Serialize with a shared index, and Deserialize reads the same order back.
 * Equals compares frame by frame and logs mismatches, and DebugCheckSerialization round-trips the
 * data and logs any byte differences.
 */
using System;
using System.Linq;
using PMod.Debug;

namespace PMod.Recording
{
    // Class to hold all the raycast information for a run (potentially multiple gameplay frames)
    public class RunRaycasts
    {
        public FrameRaycasts[] resultsByFrame;

        public int Width()
        {
            // Starts at 4 for the frame count header; each AddWidth adds its frame's size through
            // the ref.
            int byteCount = 4;
            for (int i = 0; i < resultsByFrame.Length; i++)
            {
                resultsByFrame[i].AddWidth(ref byteCount);
            }
            return byteCount;
        }
    
        public byte[] Serialize()
        {
            byte[] bytes = new byte[Width()];

            int frameCount = resultsByFrame.Length;
            // The count is written in the machine's byte order by BitConverter, and Deserialize
            // reads it back the same way.
            Array.Copy(BitConverter.GetBytes(frameCount), bytes, 4);

            int dataIdx = 4;
            for (int i = 0; i < frameCount; i++)
            {
                // Each frame advances dataIdx, so frames are packed back to back after the header.
                resultsByFrame[i].Serialize(bytes, ref dataIdx);
            }

            return bytes;
        }

        public static RunRaycasts Deserialize(byte[] bytes)
        {
            int idx = 0;

            // For example, the first four bytes 02 00 00 00 on a little-endian machine give 2
            // frames.
            int frameCount = BitConverter.ToInt32(bytes, idx);
            idx += 4;

            FrameRaycasts[] resultsByFrame = new FrameRaycasts[frameCount];
            for (int i = 0; i < frameCount; i++)
            {
                // Each frame reads from idx and advances it, so the next frame begins where the
                // previous one ended.
                resultsByFrame[i] = FrameRaycasts.Deserialize(bytes, ref idx);
            }

            return new RunRaycasts {
                resultsByFrame = resultsByFrame
            };
        }

        public override string ToString()
        {
            string s = "";
            for (int i = 0; i < resultsByFrame.Count(); i++)
            {
                // Each line starts with the frame index in braces, such as {0}.
                s += $"{{{i}}} " + resultsByFrame[i].ToString() + "\n";
            }
            return s;
        }

        /// <summary>
        /// An overload, not an override of object.Equals; other is dereferenced at once, so a null
        /// argument throws.
        /// </summary>
        public bool Equals(RunRaycasts other)
        {
            if (other.resultsByFrame.Length != resultsByFrame.Length)
            {
                DebugUtil.DebugLog("`AllRaycasts` length mismatch");
                return false;
            }

            bool same = true;
            // The loop goes on past the first mismatch so every differing frame is logged.
            for (int i = 0; i < resultsByFrame.Length; i++)
            {
                if (!resultsByFrame[i].Equals(other.resultsByFrame[i]))
                {
                    DebugUtil.DebugLog($"`AllRaycasts` frame mismatch (frame {i})");
                    same = false;
                }
            }

            return same;
        }

        public void DebugCheckSerialization()
        {
            var serial = Serialize();

            // This should always pass but is useful for debugging serialization bugs
            var deserialized = Deserialize(serial);
            var reserial = deserialized.Serialize();

            // When the lengths differ, only the shared prefix is compared byte by byte.
            var minLength = serial.Length;
            if (serial.Length != reserial.Length)
            {
                DebugUtil.DebugLog($"`serial` and `reserial` have different lengths: {serial.Length} and {reserial.Length}.");
                if (reserial.Length < serial.Length)
                {
                    minLength = reserial.Length;
                }
            }

            var mismatchList = "mismatch indices: ";
            bool anyMismatches = false;
            for (int i = 0; i < minLength; i++)
            {
                if (serial[i] != reserial[i])
                {
                    mismatchList += $"{i}({serial[i]},{reserial[i]}), ";
                    anyMismatches = true;
                }
            }

            // Checks the objects as well as the bytes, using the frame-level comparison.
            if (!deserialized.Equals(this))
            {
                DebugUtil.DebugLog($"error when deserializing");
            }

            if (anyMismatches)
            {
                DebugUtil.DebugLog(mismatchList);
            }
            else {
                DebugUtil.DebugLog($"raycasts correctly serialized");
            }
        }
    }
}
