/*
 * Draws debug geometry for the simulation through the shared GLRenderer and WorldTextRenderer
 * singletons: prop bounding boxes, prop collision meshes, prop vault points, rays from the
 * katamari centre to its boundary points, index labels on those points, and simulation hit
 * segments. Each Toggle method flips a flag, and most of them also add or remove a batch callback
 * that fills a GlBatch; every Toggle then forces a rerender. The callbacks read raw simulation
 * memory at fixed offsets and scale positions by 1/100. Prop positions are also moved by the
 * prop's world matrix. Hit batching and label generation are registered once in the constructor
 * and check their own settings on each call.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using PMod.Renderer;
using PMod.Gameplay;
using PMod.Simulation.MonoData;


namespace PMod.Simulation {
    /// <summary>
    /// Renders simulation bounding boxes
    /// </summary>
    public class GeometryViewer: SingletonMonoBehaviour<GeometryViewer> {
        #region Singleton references

        /// <summary>
        /// These are resolved once, when the type is first initialised, and every instance shares
        /// them.
        /// </summary>
        static GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
        static SimulationMemory simulationMemory = SingletonMonoBehaviour<SimulationMemory>.Instance;
        static EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;
        static PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;
        static GLRenderer glRenderer = SingletonMonoBehaviour<GLRenderer>.Instance;
        static MonoDataViewer monoDataViewer = SingletonMonoBehaviour<MonoDataViewer>.Instance;
        static PMod.Renderer.WorldTextRenderer textRenderer = SingletonMonoBehaviour<PMod.Renderer.WorldTextRenderer>.Instance;

        #endregion // Singleton references

        #region Constants

        /// <summary>
        /// This is the number of stored bounding box corners. ReadBoundingBox reads one 16-byte
        /// record per corner.
        /// </summary>
        const int NUM_BOX_VERTICES = 8;
        /// <summary>
        /// CanDrawPropGeometry multiplies this by the katamari diameter to get the draw radius in
        /// simulation units.
        /// </summary>
        const float PROP_GEOMETRY_DRAW_DISTANCE = 25.0f;
        readonly Color UNATTACHED_OBJ_BBOX_COLOR = Color.cyan;
        readonly Color ATTACHED_OBJ_BBOX_COLOR = Color.magenta;
        readonly Color BOTTOM_KAT_RAY_COLOR = Color.black;
        readonly Color INTERNAL_KAT_RAY_COLOR = Color.red;
        readonly Color PROP_KAT_RAY_COLOR = Color.blue;
        readonly Color FLOOR_KAT_RAY_COLOR = Color.green;
        readonly Color COLLISION_MESH_COLOR = Color.green;
        readonly Color PROP_VAULT_POINT_COLOR = Color.green;
        readonly Color KAT_FACING_COLOR = Color.green;
        readonly Color KAT_VELOCITY_COLOR = Color.red;
        /// <summary>
        /// Each corner coordinate is shifted by this amount. The sign for each axis comes from the
        /// matching NUDGE_SIGNS row.
        /// </summary>
        const float NUDGE_MAG = 0.0001f;
        readonly int[][] NUDGE_SIGNS = new int[][] {
            new int[] {-1, -1, -1},
            new int[] {-1,  1, -1},
            new int[] { 1, -1, -1},
            new int[] { 1,  1, -1},
            new int[] { 1, -1,  1},
            new int[] { 1,  1,  1},
            new int[] {-1, -1,  1},
            new int[] {-1,  1,  1},
        };
        readonly int[] TRIANGLE_BOX_VERTICES = new int[] {
            0, 1,
            1, 2,
            2, 0,

            2, 1,
            1, 3,
            3, 2,

            3, 2,
            2, 3,
            4, 3,

            4, 5,
            5, 6,
            6, 4,

            6, 5,
            5, 7,
            7, 6,

            7, 6,
            6, 0,
            0, 7,

            0, 7,
            7, 1,
            1, 0,

            1, 7,
            7, 3,
            3, 1,

            3, 7,
            7, 5,
            5, 3,

            5, 3,
            3, 4,
            4, 5,

            4, 2,
            2, 6,
            6, 4,

            6, 0,
            0, 2,
            2, 6,
        };
        /// <summary>
        /// These are pairs of corner indices, one pair per line segment. The 13 pairs give the 13
        /// segments that BatchPropBboxes draws for each prop box.
        /// </summary>
        readonly int[] MINIMAL_BOX_VERTICES = new int[] {
            0, 1,
            1, 3,
            3, 2,
            2, 0,

            0, 6,
            6, 4,
            4, 2,

            1, 7,
            7, 6,
            6, 0,

            3, 5,
            5, 7,

            4, 5,
        };

        /// <summary>
        /// Connections between simulation bbox vertices.
        /// </summary>
        int[] meshTriangulationIndices = new int[] {
            0, 1, 2,
            1, 2, 3,
            2, 3, 4,

            0, 2, 4,
            3, 4, 5,
            4, 5, 6,
            5, 6, 7,
            6, 7, 8,

            4, 6, 8,
            0, 4, 8,
            7, 8, 9,
            8, 9, 10,
            9, 10, 11,

            0, 1, 11,
            0, 10, 11,
            1, 3, 12,
            3, 12, 13,
            3, 5, 13,

            12, 13, 14,
            5, 13, 14,
            7, 14, 15,
            7, 9, 15,
            14, 15, 16,

            12, 14, 16,
            9, 15, 16,
            9, 11, 16,
            11, 16, 17,
            12, 16, 17,

            1, 12, 17,
        };

        #endregion // Constants

        #region Properties

        /// <summary>
        /// The public Toggle methods flip these flags. The flags for unattached boxes, the katamari
        /// boundary, collision meshes and vault points also decide whether the matching batch
        /// callback is registered with glRenderer.
        /// </summary>
        bool shouldDrawUnattachedBbox = false;
        bool shouldDrawAttachedBbox = false;
        bool shouldDrawKatBoundary = false;
        bool shouldDrawCollisionMesh = false;
        bool shouldDrawPropVaultPoints = false;

        bool shouldDrawKatMotionVectors = false;

        /// <summary>
        /// The same list is handed back to the text renderer every time, and
        /// LabelKatamariMeshBoundaryPoints clears and refills it on each call.
        /// </summary>
        bool shouldDrawKatMeshLabels = false;
        List<WorldText> meshLabels = new List<WorldText>();

        GLRenderer.VertexMap hitVertexMap;
        GLRenderer.VertexMap contactWallNormalVertexMap;
        #endregion // Properties

        public GeometryViewer() : base() {
            // The map starts with one empty list under the cyan colour. ComputeHitsVertexMap
            // clears and refills it for each batch.
            hitVertexMap = new GLRenderer.VertexMap(new Dictionary<Color, List<Vector3>>(){
                { UNATTACHED_OBJ_BBOX_COLOR, new List<Vector3>() },
            });
            contactWallNormalVertexMap = new GLRenderer.VertexMap(new Dictionary<Color, List<Vector3>>(){
                { ATTACHED_OBJ_BBOX_COLOR, new List<Vector3>() },
            });
            // The labels are empty while they are off.
            textRenderer.AddSource(LabelKatamariMeshBoundaryPoints);
            // Stays registered: it draws nothing while hit drawing is off.
            glRenderer.AddSource(BatchHits);
        }


        public bool IsDqableGeometryDrawn() {
            // Returns true when any of six draw flags is set. The mesh label flag is not one of
            // them.
            return shouldDrawUnattachedBbox || shouldDrawAttachedBbox
                || shouldDrawCollisionMesh || shouldDrawKatBoundary || shouldDrawPropVaultPoints
                || shouldDrawKatMotionVectors;
        }


        public void ToggleDrawUnattachedBbox() {
            shouldDrawUnattachedBbox = !shouldDrawUnattachedBbox;
            if (shouldDrawUnattachedBbox) {
                // The same callback also draws boxes for attached props, choosing per prop by
                // shouldDrawAttachedBbox.
                glRenderer.AddSource(BatchPropBboxes);
            } else {
                glRenderer.RemoveSource(BatchPropBboxes);
            }
            glRenderer.ForceRerender();
        }


        public void ToggleDrawAttachedBbox() {
            // Only the flag changes here. BatchPropBboxes reads it per prop while that callback is
            // registered.
            shouldDrawAttachedBbox = !shouldDrawAttachedBbox;
            glRenderer.ForceRerender();
        }


        public void ToggleDrawKatamariMesh() {
            shouldDrawKatBoundary = !shouldDrawKatBoundary;
            if (shouldDrawKatBoundary) {
                glRenderer.AddSource(BatchKatCollisionRays);
            }
            else {
                glRenderer.RemoveSource(BatchKatCollisionRays);
            }
            // Both visibility arguments are 0 while the boundary rays are shown, and 1 once they
            // are turned off.
            gameplay.SetPlayerVisibility(shouldDrawKatBoundary ? 0 : 1, shouldDrawKatBoundary ? 0 : 1);
            glRenderer.ForceRerender();
        }


        public void ToggleDrawCollisionMesh() {
            shouldDrawCollisionMesh = !shouldDrawCollisionMesh;
            if (shouldDrawCollisionMesh) {
                glRenderer.AddSource(BatchPropCollisionMeshes);
            } else {
                glRenderer.RemoveSource(BatchPropCollisionMeshes);
            }
            glRenderer.ForceRerender();
        }

        public void ToggleDrawPropVaultPoints() {
            shouldDrawPropVaultPoints = !shouldDrawPropVaultPoints;
            if (shouldDrawPropVaultPoints) {
                glRenderer.AddSource(BatchPropVaultPoints);
            } else {
                glRenderer.RemoveSource(BatchPropVaultPoints);
            }
            glRenderer.ForceRerender();
        }

        public void ToggleDrawKatMotionVectors() {
            shouldDrawKatMotionVectors = !shouldDrawKatMotionVectors;
            // The turn gauge follows the flag. The first visibility argument is 0 while the flag
            // is on and 1 while it is off.
            gameplay.showTurnGauge = shouldDrawKatMotionVectors;
            gameplay.SetPlayerVisibility(shouldDrawKatMotionVectors ? 0 : 1, shouldDrawKatMotionVectors ? 1 : 1);
            glRenderer.ForceRerender();
        }

        public void ToggleDrawKatMeshLabels() {
            shouldDrawKatMeshLabels = !shouldDrawKatMeshLabels;
            glRenderer.ForceRerender();
        }


        Vector3[] ReadBoundingBox(int monoCtrlIndex) {
            // Records are CONTROL_PROPS_0XBD0_BYTES long and are indexed by control index. The
            // boundingBox field offset is added on top of the start of the record.
            long boundingBoxOffset = SimulationValues.CONTROL_PROPS_0XBD0.offset + SimulationValues.CONTROL_PROPS_0XBD0_BYTES * monoCtrlIndex;
            SimulationValue boundingBoxField = SimulationValues.CONTROL_PROP_0xBD0_FIELDS["boundingBox"];

            byte[] boundingBoxBytes = simulationMemory.Read(boundingBoxField.AddOffset(boundingBoxOffset));
            var bbox = new Vector3[NUM_BOX_VERTICES];
            // Corner i occupies bytes i*16 to i*16+15, with x, y and z stored as floats at +0, +4
            // and +8. For example, corner 2 reads bytes 32, 36 and 40, and a raw x of 250.0 with
            // sign +1 becomes 2.5001.
            for (int i = 0; i < NUM_BOX_VERTICES; i++) {
                int [] signs = NUDGE_SIGNS[i];
                // Operation order matters
                bbox[i] = new Vector3(
                    signs[0] * NUDGE_MAG + System.BitConverter.ToSingle(boundingBoxBytes, i * 16) / 100f,
                    signs[1] * NUDGE_MAG + System.BitConverter.ToSingle(boundingBoxBytes, i * 16 + 4) / 100f,
                    signs[2] * NUDGE_MAG + System.BitConverter.ToSingle(boundingBoxBytes, i * 16 + 8) / 100f
                );
            }
            return bbox;
        }

        Matrix4x4 GetPropMatrix(int monoCtrlIndex) {
            // This indexes listProp directly by control index, so the index must be a valid
            // position in that list.
            AttachableProp prop = gWork.listProp[monoCtrlIndex];
            GameObject propObj = prop.gameObject;
            Matrix4x4 mtxMono = propObj.transform.localToWorldMatrix;
            // Multi-mesh props get an extra rotation by their first monoRotation entry, which is
            // applied to points in local space before the transform's matrix.
            if (prop.isMultiMesh) {
                mtxMono *= Matrix4x4.Rotate(prop.monoRotation[0]);
            }
            return mtxMono;
        }

        Vector3[] GetBoundingBoxVertices(int[] vertexIndices, int monoCtrlIndex) {
            // All 8 corners are moved to world space before the selection step, so the returned
            // array can repeat a corner. For example, MINIMAL_BOX_VERTICES yields 26 points from 8
            // corners.
            Vector3[] unsortedBbox = ReadBoundingBox(monoCtrlIndex);

            Matrix4x4 mtxMono = GetPropMatrix(monoCtrlIndex);

            for (int i = 0; i < unsortedBbox.Length; i++) {
                unsortedBbox[i] = mtxMono.MultiplyPoint(unsortedBbox[i]);
            }

            var bbox = new Vector3[vertexIndices.Length];
            for (int i = 0; i < bbox.Length; i++) {
                bbox[i] = unsortedBbox[vertexIndices[i]];
            }
            return bbox;
        }

        bool CanDrawPropGeometry(AttachableProp prop) {
            // A prop without a control index has no simulation record to read.
            if (prop == null || prop.monoControlIndex < 0) {
                return false;
            }
            // The world distance times 100 is compared with 25 diameters. With a diameter of 10
            // and a prop 2.0 units away, 200 < 250, so the prop is drawn if isDisp is also true.
            float distanceToKat = Vector3.Magnitude(gWork.katamariPosition - prop.transform.position) * 100f;
            return distanceToKat < PROP_GEOMETRY_DRAW_DISTANCE * gWork.katamariDiameter[0] && prop.isDisp;
        }


        void BatchPropBboxes(GlBatch batch) {
            foreach (var prop in gWork.listProp) {
                if (!CanDrawPropGeometry(prop)) {
                    continue;
                }

                // Attached and unattached props are filtered by separate flags and coloured
                // magenta or cyan.
                bool displayBbox = prop.IsAttachedToKatamari ? shouldDrawAttachedBbox : shouldDrawUnattachedBbox;
                if (!displayBbox) {
                    continue;
                }

                Vector3[] bb = GetBoundingBoxVertices(MINIMAL_BOX_VERTICES, prop.monoControlIndex);

                Color bboxColor = prop.IsAttachedToKatamari ? ATTACHED_OBJ_BBOX_COLOR : UNATTACHED_OBJ_BBOX_COLOR;
                // Each consecutive pair of points forms one line.
                GlLine[] bboxLines = new GlLine[bb.Length / 2];
                for (int i = 0; i < bboxLines.Length; i++) {
                    bboxLines[i] = new GlLine() {
                        color = bboxColor,
                        p0 = bb[i * 2],
                        p1 = bb[i * 2 + 1],
                    };
                }
                batch.lines.AddRange(bboxLines);
            }
        }

        void BatchPropCollisionMeshes(GlBatch batch) {
            foreach (var prop in gWork.listProp) {
                if (!CanDrawPropGeometry(prop)) {
                    continue;
                }
                // Offsets and meshes are parsed afresh for every prop on every batch. Props whose
                // collision mesh parses to null are skipped.
                PropOffsets offsets = MonoDataParser.ParsePropOffsets(gWork.playMission, prop.u16MonoNameIdx);
                MeshSector[] meshes = MonoDataParser.ParseAreaCollision(gWork.playMission, offsets.collisionMesh);
                if (meshes != null) {
                    monoDataViewer.DrawPropCollisionMesh(batch, meshes, prop.monoControlIndex, COLLISION_MESH_COLOR);
                }
            }
        }

        void BatchPropVaultPoints(GlBatch batch) {
            foreach (var prop in gWork.listProp) {
                if (!CanDrawPropGeometry(prop)) {
                    continue;
                }
                Matrix4x4 mtxMono = GetPropMatrix(prop.monoControlIndex);
                // The count read from the prop's name record tells ParseVaultPoints how many
                // points to read. Each point is moved by the prop matrix and drawn as a cube of
                // size 0.005.
                int numVaultPoints = GetNumPropVaultPoints(prop.u16MonoNameIdx);
                foreach (Vector3 point in MonoDataParser.ParseVaultPoints(gWork.playMission, prop.u16MonoNameIdx, numVaultPoints)) {
                    batch.AddCube(PROP_VAULT_POINT_COLOR, mtxMono.MultiplyPoint(point), 0.005f);
                }
            }
        }

        struct KatBdryPoint {
            /// <summary>
            /// This is the end of one ray from the katamari centre, already scaled by 1/100.
            /// </summary>
            public Vector3 endpoint;
            public bool isVaultPoint;
            public bool isFloorContact;
            /// <summary>
            /// This is set for vault points that are not among the floor contact rays.
            /// </summary>
            public bool isWallContact;
        }

        public int GetNumInternalKatamariBoundaryPoints() {
            // This is a signed 16-bit count read from a fixed address. GetKatamariBoundaryPoints
            // always keeps this many points plus one.
            return System.BitConverter.ToInt16(simulationMemory.Read(new SimulationValue() {
                offset=0x170ff0, bytes=2
            }), 0);
        }

        KatBdryPoint[] GetKatamariBoundaryPoints(int numInternalPoints) {
            // Each boundary record is 0x60 bytes long, and at most 63 of them are read, starting
            // at a fixed offset.
            const int KAT_BDRY_POINT_BYTES = 0x60;
            const int MAX_NUM_BDRY_POINTS = 63;
            SimulationValue katBdryPoints = new SimulationValue() {
                offset=0x16dff0, bytes=KAT_BDRY_POINT_BYTES
            };

            var points = new List<KatBdryPoint>();

            int numFloorContacts = System.BitConverter.ToInt16(simulationMemory.ReadPlayer0x3bd0Field("numFloorContacts"), 0);
            // The first numFloorContacts bytes of contactRayIndices are the indices of rays
            // touching the floor. ToDictionary throws if two of them are equal.
            Dictionary<int, bool> floorRayIdxs = simulationMemory.ReadPlayer0x3bd0Field("contactRayIndices")
                .Take(numFloorContacts)
                .ToDictionary(idx => (int)idx, idx => true);

            for (int i = 0; i < MAX_NUM_BDRY_POINTS; i++) {
                byte[] buf = simulationMemory.Read(katBdryPoints.AddOffset(i * KAT_BDRY_POINT_BYTES));
                // Records 0 to numInternalPoints are always kept; after that, the list ends at the
                // first record whose 8 bytes at 0x50 are zero. With 4 internal points, records 0
                // to 4 are kept, and from record 5 on, reading stops at the first zero.
                if (i >= numInternalPoints + 1 && System.BitConverter.ToInt64(buf, 0x50) == 0) {
                    break;
                }
                Vector3 end = new Vector3(
                    System.BitConverter.ToSingle(buf, 0) / 100f,
                    System.BitConverter.ToSingle(buf, 4) / 100f,
                    System.BitConverter.ToSingle(buf, 8) / 100f
                );
                // The byte at 0x5d is read as a bool, so any nonzero value marks a vault point.
                bool isVaultPoint = System.BitConverter.ToBoolean(buf, 0x5d);
                points.Add(new KatBdryPoint() {
                    endpoint = end,
                    isVaultPoint = isVaultPoint,
                    isFloorContact = floorRayIdxs.ContainsKey(i),
                    isWallContact = isVaultPoint && !floorRayIdxs.ContainsKey(i),
                });
            }

            return points.ToArray();
        }

        void BatchKatCollisionRays(GlBatch batch) {
            // Index 0 is the bottom ray, indices 1 to numInternalPoints are the internal rays, and
            // later indices are prop rays.
            int numInternalPoints = GetNumInternalKatamariBoundaryPoints();

            Vector3 origin = gWork.katamariPosition;
            KatBdryPoint[] points = GetKatamariBoundaryPoints(numInternalPoints);

            for (int i = 0; i < points.Length; i++) {
                Color c;
                // The vault flag takes priority over position, so a vault point at any index,
                // including 0, gets the floor colour. With 4 internal points, a non-vault ray 3 is
                // red and ray 6 is blue.
                if (points[i].isVaultPoint) {
                    c = FLOOR_KAT_RAY_COLOR;
                } else if (i == 0) {
                    c = BOTTOM_KAT_RAY_COLOR;
                } else if (i <= numInternalPoints) {
                    c = INTERNAL_KAT_RAY_COLOR;
                } else {
                    c = PROP_KAT_RAY_COLOR;
                }
                batch.lines.Add(new GlLine() {
                    color=c,
                    p0=origin,
                    p1=points[i].endpoint,
                });
            }
        }

        List<WorldText> LabelKatamariMeshBoundaryPoints() {
            meshLabels.Clear();
            if (!shouldDrawKatMeshLabels) return meshLabels;

            int numInternalPoints = GetNumInternalKatamariBoundaryPoints();
            KatBdryPoint[] points = GetKatamariBoundaryPoints(numInternalPoints);
            // Each label carries its ray index, in the same order BatchKatCollisionRays uses, so a
            // label can be matched to its ray's colour class.
            for (int i = 0; i < points.Length; i++) {
                meshLabels.Add(new WorldText() {
                    text=i.ToString(),
                    worldPosition=points[i].endpoint,
                });
            }
            return meshLabels;
        }

        void BatchHits(GlBatch batch) {
            // A null map means hit drawing is disabled in DebugConfig, and then nothing is added
            // to the batch.
            GLRenderer.VertexMap hits = ComputeHitsVertexMap();
            if (hits != null) batch.AddSegments(hits.points);
        }

        GLRenderer.VertexMap ComputeHitsVertexMap() {
            if (!PMod.Debug.DebugConfig.settings.drawSimulationHitEvents) {
                return null;
            }

            // The same map is cleared and reused for every batch, so it only ever holds the
            // current hit cache.
            hitVertexMap.Clear();
            List<CollisionHelper.HitData> hitCache = CollisionHelper.GetHitDataCache();
            foreach (CollisionHelper.HitData hit in hitCache) {
                Color color = Color.clear;
                // Hits that exclude objects or have call type 0 are green, call type 1 hits are
                // blue, and any other call type keeps Color.clear.
                if (hit.includeObjects == 0 || hit.callType == 0) {
                    color = COLLISION_MESH_COLOR;
                } else if (hit.callType == 1) {
                    color = Color.blue;
                }

                // Color.clear has alpha 0 and is each hit's starting value, so only hits that have
                // matched a colour branch are drawn.
                if (color.a > 0) {
                    hitVertexMap.AddSegment(color, hit.point0, hit.point1);
                    if (hit.contactPt != null) {
                        // When a hit has a contact point, it is marked with a cyan cube of size
                        // 0.01.
                        hitVertexMap.AddCube(Color.cyan, hit.contactPt.Value, 0.01f);
                    }
                }
            }
            return hitVertexMap;
        }

        GLRenderer.VertexMap ComputeContactWallNormal() {
            return null;
        }

        /// <summary>
        /// Read the vault point count field from the control_only prop definition structure.
        /// </summary>
        public int GetNumPropVaultPoints(int monoNameIndex) {
            const int NAME_PROP_TOTAL_BYTES = 0x30;
            // Name records are 0x30 bytes each, starting at 0x8A888, so index 2 starts 0x60 bytes
            // further on. The field offset is added to that.
            SimulationValue numVaultPointsField = SimulationValues.NAME_PROPS_0x30_FIELDS["numVaultPoints"].AddOffset(
                0x8A888 + NAME_PROP_TOTAL_BYTES * monoNameIndex
            );
            // Only the first byte of the field is used as the count.
            return simulationMemory.Read(numVaultPointsField)[0];
        }
    }
}
