/*
 * Records a log of collision-query calls and per-tick data, and renders that log as text. Each
 * Record method wraps its arguments in a small private struct and passes it to AddEvent. AddEvent
 * appends it to the shared events list only while enableRecording is true. ToString on the class
 * joins each event's own text with newlines, so the output order is the call order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PMod.Recording
{
    public class CollisionEvents
    {
        /// <summary>
        /// Keeps the two ray endpoints as six separate floats; ToString rebuilds them as Vector3
        /// values only for formatting.
        /// </summary>
        private struct DoHitEvent
        {
            public float point0x;
            public float point0y;
            public float point0z;
            public float point1x;
            public float point1y;
            public float point1z;
            public int includeObjects;
            public int drawHits;
            public int callType;
            public int hitCount;

            public override string ToString()
            {
                var p0 = new Vector3(point0x, point0y, point0z);
                var p1 = new Vector3(point1x, point1y, point1z);
                // The abbreviations iO, cT and hC stand for includeObjects, callType and hitCount,
                // in that order.
                return string.Format("DoHit(v0={0}, v1={1}, iO={2}, cT={3}, hC={4})",
                    ByteString.Vector3(p0), ByteString.Vector3(p1),
                    includeObjects, callType, hitCount);
            }
        }

        private struct GetHitCountEvent
        {
            public int count;
            public override string ToString()
            {
                return string.Format("GetHitCount({0})", count);
            }
        }
        private struct GetImpactPointEvent
        {
            public int hitIndex;
            public float x;
            public float y;
            public float z;
            public override string ToString()
            {
                var v = new Vector3(x, y, z);
                return string.Format("GetImpactPoint({0}, {1})", hitIndex, ByteString.Vector3(v));
            }
        }
        private struct GetImpactNormalEvent
        {
            public int hitIndex;
            public float x;
            public float y;
            public float z;
            public override string ToString()
            {
                var v = new Vector3(x, y, z);
                return string.Format("GetImpactNormal({0}, {1})", hitIndex, ByteString.Vector3(v));
            }
        }
        private struct GetHitAttributeEvent
        {
            public int hitIndex;
            public int hitAttribute;
            public override string ToString()
            {
                return string.Format("GetHitAttribute({0},{1})", hitIndex, hitAttribute);
            }
        }
        private struct StartTickEvent
        {
            public int tickNum;
            public override string ToString()
            {
                return string.Format("StartTick({0})", tickNum);
            }
        }
        /// <summary>
        /// The sequence is stored as passed, not copied, and is enumerated only when ToString runs:
        /// once for Count, then again for Select.
        /// </summary>
        private struct CachedPointsEvent
        {
            public IEnumerable<Vector3> points;
            public override string ToString()
            {
                // An empty sequence yields an empty string rather than no line, so the class-level
                // join still emits a blank line: StartTick(3), empty points, GetHitCount(2) format
                // as three lines, the middle one empty.
                if (points.Count() == 0)
                    return "";

                return string.Join("\n", points.Select(p => string.Format("CachedPoint({0})", ByteString.Vector3(p))).ToArray());
            }
        }
        /// <summary>
        /// Follows the same format and empty-sequence rule as CachedPointsEvent, with one
        /// CachedNormal line per normal.
        /// </summary>
        private struct CachedNormalsEvent
        {
            public IEnumerable<Vector3> normals;
            public override string ToString()
            {
                if (normals.Count() == 0)
                    return "";

                return string.Join("\n", normals.Select(p => string.Format("CachedNormal({0})", ByteString.Vector3(p))).ToArray());
            }
        }
        /// <summary>
        /// Follows the same rule, with one CachedAttribute line per attribute.
        /// </summary>
        private struct CachedAttributesEvent
        {
            public IEnumerable<int> attributes;
            public override string ToString()
            {
                if (attributes.Count() == 0)
                    return "";

                return string.Join("\n", attributes.Select(p => string.Format("CachedAttribute({0})", p)).ToArray());
            }
        }
        private struct PlayerStateEvent
        {
            public Vector3 position;
            public Vector3 speed;
            public int gameTimeMs;
            public override string ToString()
            {
                return string.Format("PlayerState(pos={0},spd={1}, gtms={2})",
                    ByteString.Vector3(position), ByteString.Vector3(speed), gameTimeMs);
            }
        }

        /// <summary>
        /// Defaults to false, so Record calls are discarded until a caller switches this on;
        /// nothing is buffered while it is off.
        /// </summary>
        public bool enableRecording = false;
        /// <summary>
        /// Holds the boxed event structs in call order; it is public, so callers can read or clear
        /// it directly.
        /// </summary>
        public List<object> events = new List<object>();

        public override string ToString()
        {
            return string.Join("\n", events.Select(a => a.ToString()).ToArray());
        }

        /// <summary>
        /// Acts as the single gate for every Record method: each one builds its struct first and
        /// relies on this check to drop it.
        /// </summary>
        private void AddEvent(object o)
        {
            if (enableRecording)
            {
                events.Add(o);
            }
        }

        public void RecordDoHit(
            float point0x, float point0y, float point0z,
            float point1x, float point1y, float point1z,
            int includeObjects,
            int drawHits,
            int callType,
            int hitCount)
        {
            AddEvent(new DoHitEvent
            {
                point0x = point0x,
                point0y = point0y,
                point0z = point0z,
                point1x = point1x,
                point1y = point1y,
                point1z = point1z,
                includeObjects = includeObjects,
                drawHits = drawHits,
                callType = callType,
                hitCount = hitCount
            });
        }

        public void RecordGetHitCount(int count)
        {
            AddEvent(new GetHitCountEvent { count = count });
        }

        public void RecordGetImpactPoint(int hitIndex, float x, float y, float z)
        {
            AddEvent(new GetImpactPointEvent { hitIndex = hitIndex, x = x, y = y, z = z });
        }

        public void RecordGetImpactNormal(int hitIndex, float x, float y, float z)
        {
            AddEvent(new GetImpactNormalEvent { hitIndex = hitIndex, x = x, y = y, z = z });
        }

        public void RecordGetHitAttribute(int hitIndex, int hitAttribute)
        {
            AddEvent(new GetHitAttributeEvent { hitIndex = hitIndex, hitAttribute = hitAttribute });
        }

        public void RecordStartTick(int tickNum)
        {
            AddEvent(new StartTickEvent { tickNum = tickNum });
        }

        /// <summary>
        /// Because only the reference is kept, later changes to the caller's backing collection
        /// show up in the formatted log.
        /// </summary>
        public void RecordCachedPoints(IEnumerable<Vector3> points)
        {
            AddEvent(new CachedPointsEvent { points = points });
        }

        public void RecordCachedNormals(IEnumerable<Vector3> normals)
        {
            AddEvent(new CachedNormalsEvent { normals = normals });
        }

        public void RecordCachedAttributes(IEnumerable<int> attributes)
        {
            AddEvent(new CachedAttributesEvent { attributes = attributes });
        }

        public void RecordPlayerState(Vector3 position, Vector3 speed, int gameTimeMs)
        {
            AddEvent(new PlayerStateEvent { position = position, speed = speed, gameTimeMs = gameTimeMs});
        }

    }

}
