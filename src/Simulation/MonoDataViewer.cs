/*
 * Draws collision data parsed from the game's mono data. Level zone collision, made of AABBs in
 * red and triangle groups in green, is rebuilt when physics starts or the area changes and is
 * cleared when physics stops. Per-prop AABBs and collision meshes are drawn for one selected
 * control index, and GeometryViewer also calls DrawPropCollisionMesh for every nearby prop.
 * Toggles register batch callbacks with GLRenderer. Prop geometry is transformed by the prop's
 * current world matrix on every batch, so it follows the prop as it moves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PMod.Renderer;
using PMod.Simulation.MonoData;

namespace PMod.Simulation {
    /// <summary>
    /// Interface for viewing prop collision & hitspheres
    /// </summary>
    class MonoDataViewer : SingletonMonoBehaviour<MonoDataViewer>{
        private static GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
        private static EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;
        private static GLRenderer glRenderer = SingletonMonoBehaviour<GLRenderer>.Instance;

        GLRenderer.VertexMap zoneVertexMap = null;
        private readonly Color AABB_COLOR = Color.red;
        private readonly Color TRIANGLE_COLOR = Color.green;

        bool shouldDrawZones = false;
        public void ToggleDrawZones() {
            shouldDrawZones = !shouldDrawZones;
            if (shouldDrawZones) {
                glRenderer.AddSource(BatchZones);
            } else {
                glRenderer.RemoveSource(BatchZones);
            }
            glRenderer.ForceRerender();
        }

        void BatchZones(GlBatch batch) {
            batch.AddSegments(GetZoneVertexMap().points);
        }

        GLRenderer.VertexMap GetZoneVertexMap() {
            // This returns null while zones are off. BatchZones is registered only while they are
            // on.
            if (!shouldDrawZones) return null;
            return zoneVertexMap;
        }

        public MonoDataViewer() {
            string name = this.GetType().ToString();
            // Physics start and area changes both trigger a full rebuild, while physics stop only
            // empties the map.
            eventBus.On(VOID_EVENT.GAME_PHYSICS_START, name, 0, UpdateZoneVertexMap);
            eventBus.On(VOID_EVENT.GAME_AREA_CHANGED, name, 0, UpdateZoneVertexMap);
            eventBus.On(VOID_EVENT.GAME_PHYSICS_STOP, name, 0, ClearZoneVertexMap);

            zoneVertexMap = new GLRenderer.VertexMap(new Dictionary<Color, List<Vector3>>(){
                { AABB_COLOR, new List<Vector3>() },
                { TRIANGLE_COLOR, new List<Vector3>() },
            });
        }

        public void UpdateZoneVertexMap() {
            // ComputeMapCollision fills and returns the same map instance, so this assignment
            // keeps the object that BatchZones reads.
            zoneVertexMap = ComputeMapCollision(gWork.playMission, gWork.playArea);
        }

        public void ClearZoneVertexMap() {
            zoneVertexMap.Clear();
        }

        public GLRenderer.VertexMap ComputeMapCollision(DefineEnum.GAMEINFO_MIS mission, int maxArea) {
            // Clearing first stops segments from an earlier area from piling up with the new ones.
            ClearZoneVertexMap();
            byte[] monoData = gWork.monoData[(int)mission];
            // The Int32 at byte 4 of the mission's mono data gives the offset of the area
            // collision data.
            var areaCollisionOffset = BitConverter.ToInt32(monoData, 4);
            var meshes = MonoDataParser.ParseAreaCollision(mission, areaCollisionOffset);
            // When parsing returns null, the map is returned empty.
            if (meshes == null) return zoneVertexMap;
            foreach (var sector in meshes) {
                zoneVertexMap.AddSegments(AABB_COLOR, sector.aabb.ToLevelGlVertices(renderAsSegments: true, scaleFactor: 0.005f));
                foreach (var group in sector.triangleGroups) {
                    zoneVertexMap.AddSegments(TRIANGLE_COLOR, group.ToGlVertices(yBoost: 0.005f));
                }
            }
            return zoneVertexMap;
        }

        // For drawing prop AABBs
        public int ctrlIdx;
        public PropOffsets? offsets;
        public MeshSector[] meshes;
        public AABB[] aabbs;
        bool shouldDrawPropCollision = false;
        bool shouldDrawAabbs = false;

        public void ToggleDrawPropAabbs(int ctrlIdx) {
            shouldDrawAabbs = !shouldDrawAabbs;
            // Turning the toggle off only removes the callback. The parsed AABBs stay cached until
            // the next time it is enabled.
            if (!shouldDrawAabbs) {
                glRenderer.RemoveSource(BatchAabbs);
            } else {
                this.ctrlIdx = ctrlIdx;
                AttachableProp prop = gWork.listProp[ctrlIdx];
                offsets = MonoDataParser.ParsePropOffsets(gWork.playMission, prop.u16MonoNameIdx);
                aabbs = MonoDataParser.ParsePropAabbs(gWork.playMission, offsets.Value.aabbs);
                // The flag is reset here so the next toggle tries to enable drawing again instead
                // of disabling it.
                if (aabbs == null) {
                    shouldDrawAabbs = false;
                } else {
                    glRenderer.AddSource(BatchAabbs);
                }
            }
        }

        void BatchAabbs(GlBatch batch) {
            // The matrix is recomputed for every batch and is null when the prop cannot be found.
            Matrix4x4? mtxMono = GetPropMatrix(ctrlIdx);
            foreach (var aabb in aabbs) {
                aabb.Draw(batch, Color.red, mtxMono);
            }
        }

        public void ToggleDrawPropCollisionMesh(int ctrlIdx) {
            shouldDrawPropCollision = !shouldDrawPropCollision;
            if (!shouldDrawPropCollision) {
                glRenderer.RemoveSource(BatchPropCollisionMesh);
            } else {
                this.ctrlIdx = ctrlIdx;
                AttachableProp prop = gWork.listProp[ctrlIdx];
                offsets = MonoDataParser.ParsePropOffsets(gWork.playMission, prop.u16MonoNameIdx);
                meshes = MonoDataParser.ParseAreaCollision(gWork.playMission, offsets.Value.collisionMesh);
                Matrix4x4? mtxMono = GetPropMatrix(ctrlIdx);
                if (meshes == null) {
                    shouldDrawPropCollision = false;
                } else {
                    glRenderer.AddSource(BatchPropCollisionMesh);
                }
            }
        }

        void BatchPropCollisionMesh(GlBatch batch) {
            // The mesh is drawn in a fixed translucent green with alpha 0.3.
            DrawPropCollisionMesh(batch, meshes, ctrlIdx, new Color(0.3f, 0.8f, 0.3f, 0.3f));
        }

        public void DrawPropCollisionMesh(GlBatch batch, MeshSector[] meshes, int ctrlIdx, Color color) {
            Matrix4x4? mtxMono = GetPropMatrix(ctrlIdx);
            foreach (var sector in meshes) {
                foreach (var group in sector.triangleGroups) {
                   group.Draw(batch, color, mtxMono);
               }
            }
        }

        Matrix4x4? GetPropMatrix(int monoCtrlIndex) {
            // Returns null when listProp itself or the entry at this index is null.
            AttachableProp prop = gWork.listProp?[monoCtrlIndex];
            if (prop == null) return null;
            GameObject propObj = prop.gameObject;
            Matrix4x4 mtxMono = propObj.transform.localToWorldMatrix;
            if (prop.isMultiMesh) {
                // Multi-mesh props are post-multiplied by the inverse of their first monoRotation,
                // which is applied to points in local space first.
                Quaternion inv = Quaternion.Inverse(prop.monoRotation[0]);
                mtxMono *= Matrix4x4.Rotate(inv);
            }
            return mtxMono;
        }
    }
}
