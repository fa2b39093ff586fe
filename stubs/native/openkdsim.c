/* Stand-in for the native simulation module (DllImport "openkdsim") and for the Windows calls the
   mod makes (kernel32 Read/WriteProcessMemory, user32 cursor): plain state kept in one zeroed memory
   block. Built as PS2KatamariSimulation.dll; Read/WriteProcessMemory at (module base + offset) read
   and write the block, so the mod's SimulationMemory finds the values at the offsets of
   src/Simulation/SimulationValues.cs. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <math.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

/* Layout of the block (offsets from the module base). */
#define BLOCK_SIZE 0x400000
#define GLOBALS_OFF 0x64000
#define MOTION_ID_ACTIONS_OFF 0x65000
#define MOVE_TYPE_TABLE_OFF 0x66000 /* one pointer per mission to the move type records */
#define MOVE_TYPES_OFF 0x66200      /* 6-byte records: backupIndex, pathIndex, motionID */
#define PATH_TABLE_OFF 0x69CE0      /* one pointer per mission to its 0x10-byte path records */
#define PATHS_OFF 0x6A000
#define PATH_POINTS_OFF 0x6A200     /* 16-byte points; a 4th float of 255 ends a path */
#define NAME_PROPS_OFF 0x8A888      /* 0x30-byte records by name index: numVaultPoints at +8 */
#define NUM_NAMES 2048
#define NUM_VAULT_POINTS 4
#define PLAYER_OFF 0x16D720         /* the player's 0x3BD0-byte record */
#define RAYS_OFF 0x16DFF0           /* the katamari's collision rays: 0x60-byte records, ends in cm */
#define NUM_INTERNAL_RAYS_OFF 0x170FF0
#define FLOOR_CONTACTS_OFF 0x171020 /* player +0x3900: int16 count, then the rays' indices */
#define NUM_INTERNAL_RAYS 4
#define PRINCE_OFF 0x171300
#define CAMERA_OFF 0x171400
#define INPUT_PTR_OFF 0x1941E8      /* pointer to the 0x28-byte input state */
#define INPUT_OFF 0x194200
#define CONTROL_PROPS_OFF 0x19B010
#define CONTROL_PROP_SIZE 0xBD0
#define NEXT_PTR_OFF 0xA30          /* in a prop record: pointer to the next collected index */
#define NEXT_IDX_OFF 0xA38
#define MAX_PROPS 700
#define NUM_MISSIONS 40
#define NUM_MOVE_TYPES 200
#define NUM_PATHS 16
#define MAX_BOOST_GAUGE 240
#define HUFF_FRAMES 240
#define BOOST_RECHARGE_STEPS 100

typedef struct {
    int32_t ticks;          /* +0x00 SIMULATION_TICKS */
    int32_t gameTimeMs;     /* +0x04 GAMETIME_MS */
    int32_t remainTime;
    int32_t freeze;
    uint32_t rng1;          /* +0x10 RNG_1 */
    int32_t rng1Calls;
    int32_t rng2;
    int32_t swChangeEffect;
    float cameraDelay;      /* +0x20 GLOBAL_CAMERA_DELAY */
    int32_t mapChangeMode;
    uint8_t speedCheck;     /* +0x28 SPEED_CHECK_OFF_CODE */
    uint8_t gameStarted, areaChange, placing;
    int32_t area, mission, placedArea, numProps, catchCount;
    int64_t firstCollectedPtr; /* +0x40 FIRST_COLLECTED_PROP_OFFSET */
    int16_t firstCollected, lastCollected;
    float gravity[3];
} Globals;

typedef struct {
    float pos[3];           /* world position in metres */
    float dir, roll, pitch; /* radians */
    float speed[3];         /* metres per tick */
    float diameter;         /* cm */
    float speedMul[4], accelMul[4], rotMul, yLimit, cameraDelay[3];
    uint8_t pad[0x100 - 0x5C];
    int16_t boostGauge;     /* +0x100 BOOST_GAUGE, then the other gauges */
    int16_t boostRecharge, isHuffing, huffFramesRemaining, gachaCount, gachaWindow, stickDirs;
    uint8_t lastGachaRight;
} Player;

typedef struct {
    float m[12];            /* rotation rows, then translation */
    int32_t viewMode, faceMode, alMode, alType, hitWater;
    float mapLoopRate;
} Prince;

typedef struct {
    float m[12];
    float distance;         /* cm behind the translation */
} Camera;

typedef struct {
    float bbox[8][4];       /* +0x00 boundingBox: corners in cm */
    uint8_t flags1;         /* +0x80 1 once placed */
    uint8_t flags2;         /* +0x81 1 once attached to the katamari */
    uint8_t pmotActionType; /* +0x82 */
    uint8_t pad[13];
    float pos[3], axisAngle[4], scale[3];
    int16_t info[14];       /* the 14 placement values, in MonoInitAddProp order */
    int32_t parent;
} Prop;

_Static_assert(offsetof(Globals, cameraDelay) == 0x20, "globals layout");
_Static_assert(offsetof(Globals, speedCheck) == 0x28, "globals layout");
_Static_assert(offsetof(Globals, firstCollectedPtr) == 0x40, "globals layout");
_Static_assert(offsetof(Player, boostGauge) == 0x100, "player layout");
_Static_assert(offsetof(Prop, flags1) == 0x80, "prop layout");
_Static_assert(sizeof(Prince) <= 0x80 && sizeof(Prop) < NEXT_PTR_OFF, "record sizes");

static uint8_t *blk;
static intptr_t base;
static int cursorX, cursorY;
static char nameBuffer[32];

/* Registered callbacks: SimTick and SimCollectProp call them back at the simulation's moments. */
static struct {
    void (*monoGenerate)(int, int);
    int (*motionEnd)(int);
    void (*messageRequest)(int);
    int (*doHit)(float, float, float, float, float, float, int, int, int);
    int (*getHitCount)(void);
    void (*getImpactPoint)(int, float *, float *, float *);
    void (*getImpactNormal)(int, float *, float *, float *);
    void (*getHitAttribute)(int, int *);
    void (*playSoundFX)(int, float, int);
    void (*playVisualFX)(int, float, float, float, float, float, float, float, int, int);
    void (*vibration)(int, float, float, int);
    void (*playAnimation)(int, int, float, int);
    void (*setCamera)(float, float, float, float, float, float, float, float, float, float, float, float);
    void (*vsVolumeDiff)(int, int, int, float, float, int);
    void (*logPropCollected)(int);
} cb;

#define G ((Globals *)(blk + GLOBALS_OFF))
#define P ((Player *)(blk + PLAYER_OFF))
#define PR ((Prince *)(blk + PRINCE_OFF))
#define CAM ((Camera *)(blk + CAMERA_OFF))

static int64_t addr(int64_t off) { return (int64_t)base + off; }
static void put_ptr(int64_t off, int64_t target) { int64_t a = addr(target); memcpy(blk + off, &a, 8); }
static int64_t prop_off(int i) { return CONTROL_PROPS_OFF + (int64_t)i * CONTROL_PROP_SIZE; }
static Prop *prop(int i) { return (i >= 1 && i <= G->numProps) ? (Prop *)(blk + prop_off(i)) : NULL; }

/* Prince and camera follow the katamari: same heading, prince behind the ball, camera above it. */
static void update_views(void) {
    float s = sinf(P->dir), c = cosf(P->dir), r = P->diameter / 200.0f;
    float rot[9] = { c, 0, -s, 0, 1, 0, s, 0, c };
    memcpy(PR->m, rot, sizeof rot);
    PR->m[9] = P->pos[0] - s * (r + 0.05f);
    PR->m[10] = P->pos[1];
    PR->m[11] = P->pos[2] - c * (r + 0.05f);
    memcpy(CAM->m, rot, sizeof rot);
    CAM->m[9] = P->pos[0];
    CAM->m[10] = P->pos[1] + r * 1.5f;
    CAM->m[11] = P->pos[2];
    CAM->distance = P->diameter * 3.0f;
    /* Collision rays from the centre: 0 straight down (on the floor), then the internal ones
       around the heading. */
    int16_t rays = NUM_INTERNAL_RAYS, contacts = 1;
    memcpy(blk + NUM_INTERNAL_RAYS_OFF, &rays, 2);
    memcpy(blk + FLOOR_CONTACTS_OFF, &contacts, 2);
    for (int i = 0; i <= NUM_INTERNAL_RAYS; i++) {
        float a = P->dir + i * 6.2831853f / NUM_INTERNAL_RAYS, *end = (float *)(blk + RAYS_OFF + 0x60 * i);
        end[0] = (P->pos[0] + (i ? sinf(a) * r : 0)) * 100.0f;
        end[1] = (P->pos[1] - (i ? 0 : r)) * 100.0f;
        end[2] = (P->pos[2] + (i ? cosf(a) * r : 0)) * 100.0f;
    }
}

static void reset_block(void) {
    memset(blk, 0, BLOCK_SIZE);
    G->rng1 = 0x12345678; /* SimulationRng.INITIAL_RNG */
    G->rng2 = 0x2A;
    G->cameraDelay = 1.0f;
    G->speedCheck = 1;
    G->gravity[1] = -1.0f;
    put_ptr(GLOBALS_OFF + offsetof(Globals, firstCollectedPtr), GLOBALS_OFF + offsetof(Globals, firstCollected));
    put_ptr(INPUT_PTR_OFF, INPUT_OFF);
    for (int m = 0; m < NUM_MISSIONS; m++) {
        put_ptr(MOVE_TYPE_TABLE_OFF + 8 * m, MOVE_TYPES_OFF);
        put_ptr(PATH_TABLE_OFF + 8 * m, PATHS_OFF);
    }
    /* Only move type 0 has a path and motion: path 0, a square loop (points in cm, axes negated,
       a 4th float of 255 ends it); every other path is empty. */
    memset(blk + MOVE_TYPES_OFF, 0xFF, 6 * NUM_MOVE_TYPES);
    memcpy(blk + MOVE_TYPES_OFF, (int16_t[]){ -1, 0, 0 }, 6);
    for (int i = 0; i < NUM_PATHS; i++) put_ptr(PATHS_OFF + 0x10 * i + 4, PATH_POINTS_OFF);
    float loop[6][4] = { { 0, 0, 0, 255 }, { -50, 0, -150, 1 }, { 50, 0, -150, 1 }, { 50, 0, -250, 1 }, { -50, 0, -250, 1 }, { 0, 0, 0, 255 } };
    memcpy(blk + PATH_POINTS_OFF, loop, sizeof loop);
    memcpy(blk + PATHS_OFF, &(float){ 1.0f }, 4);
    put_ptr(PATHS_OFF + 4, PATH_POINTS_OFF + 0x10);
    for (int i = 0; i < NUM_NAMES; i++) blk[NAME_PROPS_OFF + 0x30 * i + 8] = NUM_VAULT_POINTS;
    P->diameter = 10.0f;
    for (int i = 0; i < 4; i++) P->speedMul[i] = P->accelMul[i] = 1.0f;
    P->rotMul = 1.0f;
    P->boostGauge = MAX_BOOST_GAUGE;
    update_views();
}

__attribute__((constructor)) static void load(void) {
    Dl_info info;
    if (dladdr((void *)&load, &info)) base = (intptr_t)info.dli_fbase;
    blk = calloc(1, BLOCK_SIZE);
    if (blk) reset_block();
}

/* Absolute address -> place in the block, or NULL outside it. */
static uint8_t *translate(const void *address, int size) {
    int64_t off = (int64_t)(intptr_t)address - (int64_t)base;
    if (!blk || size < 0 || off < 0 || off + size > BLOCK_SIZE) return NULL;
    return blk + off;
}

/* kernel32 */
EXPORT int ReadProcessMemory(void *process, const void *address, void *buffer, int size, intptr_t *done) {
    uint8_t *p = translate(address, size);
    if (done) *done = p ? size : 0;
    if (!p) return 0;
    memcpy(buffer, p, size);
    return 1;
}

EXPORT int WriteProcessMemory(void *process, void *address, const void *buffer, int size, intptr_t *done) {
    uint8_t *p = translate(address, size);
    if (done) *done = p ? size : 0;
    if (!p) return 0;
    memcpy(p, buffer, size);
    return 1;
}

/* user32 */
EXPORT int GetCursorPos(int *point) { point[0] = cursorX; point[1] = cursorY; return 1; }
EXPORT int SetCursorPos(int x, int y) { cursorX = x; cursorY = y; return 1; }

/* Simulation */
EXPORT void Init(int player, float value, int mode) { reset_block(); }

EXPORT void OpenSimTest(void) {
    fprintf(stderr, "openkdsim: tick %d, %d props (%d collected), katamari %.1f cm at (%.3f, %.3f, %.3f)\n",
        G->ticks, G->numProps, G->catchCount, P->diameter, P->pos[0], P->pos[1], P->pos[2]);
}

/* Placement numbers props from 1 (0 ends the collected chain). A later area of the same mission
   keeps the earlier areas' props and numbering; anything else starts over. */
EXPORT void MonoInitStart(void *monoData, int mission, int area, int stage, int kadaiFlag, int clearFlag, int endFlag) {
    if (mission != G->mission || area <= G->placedArea || G->numProps == 0) {
        memset(blk + CONTROL_PROPS_OFF, 0, (size_t)MAX_PROPS * CONTROL_PROP_SIZE);
        G->numProps = G->catchCount = 0;
        G->firstCollected = G->lastCollected = 0;
    }
    G->mission = mission;
    G->placedArea = area;
    G->placing = 1;
}

EXPORT int MonoInitAddProp(float posX, float posY, float posZ, float rotX, float rotY, float rotZ, float rotW,
    float sclX, float sclY, float sclZ, unsigned short u16MonoNameIdx, unsigned short u8LocPosType,
    short s8RandomLocGroupNo, short s16MonoMoveTypeNo, short s8MonoHitOnAreaNo, unsigned short u8MonoLinkActNo,
    unsigned short u8MonoExActTypeNo, unsigned short u8MonoIdNameNo, short s8MonoDispOffAreaNo,
    unsigned short u8VsMonoDropFlag, short s8MonoCommentNo, short s8MonoCommentGroupNo, short s8MonoTwinsNo,
    unsigned short u8MonoShakeOffFlag) {
    if (G->numProps + 1 >= MAX_PROPS) return -1;
    int idx = ++G->numProps;
    Prop *p = (Prop *)(blk + prop_off(idx));
    float pos[3] = { posX, posY, posZ }, scale[3] = { sclX, sclY, sclZ }, aa[4] = { rotX, rotY, rotZ, rotW };
    int16_t info[14] = { u16MonoNameIdx, u8LocPosType, s8RandomLocGroupNo, s16MonoMoveTypeNo, s8MonoHitOnAreaNo,
        u8MonoLinkActNo, u8MonoExActTypeNo, u8MonoIdNameNo, s8MonoDispOffAreaNo, u8VsMonoDropFlag,
        s8MonoCommentNo, s8MonoCommentGroupNo, s8MonoTwinsNo, u8MonoShakeOffFlag };
    memcpy(p->pos, pos, sizeof pos);
    memcpy(p->scale, scale, sizeof scale);
    memcpy(p->axisAngle, aa, sizeof aa);
    memcpy(p->info, info, sizeof info);
    /* The prop's box in its own frame (a unit cube, in cm), corners in the order the mod reads them. */
    static const float corner[8][3] = { {-1,-1,-1}, {-1,1,-1}, {1,-1,-1}, {1,1,-1}, {1,-1,1}, {1,1,1}, {-1,-1,1}, {-1,1,1} };
    for (int v = 0; v < 8; v++)
        for (int k = 0; k < 3; k++)
            p->bbox[v][k] = corner[v][k] * 50.0f;
    p->flags1 = 1;
    p->parent = -1;
    put_ptr(prop_off(idx) + NEXT_PTR_OFF, prop_off(idx) + NEXT_IDX_OFF);
    return idx;
}

EXPORT void MonoInitAddPropSetParent(int idx, int parent) {
    Prop *p = prop(idx);
    if (p) p->parent = parent;
}

EXPORT void MonoInitEnd(void) { G->placing = 0; }

EXPORT const char *MonoGetPlacementMonoDataName(int idx) {
    Prop *p = prop(idx);
    if (p) snprintf(nameBuffer, sizeof nameBuffer, "mono_%04d", (unsigned short)p->info[0]);
    else nameBuffer[0] = 0;
    return nameBuffer;
}

/* Column-major 4x4 (Unity's memory order): rotation about the given axis, scale, translation. */
EXPORT void GetPropMatrix(int idx, float *m) {
    Prop *p = prop(idx);
    memset(m, 0, 16 * sizeof(float));
    m[15] = 1.0f;
    if (!p) { m[0] = m[5] = m[10] = 1.0f; return; }
    float x = p->axisAngle[0], y = p->axisAngle[1], z = p->axisAngle[2], a = p->axisAngle[3];
    float n = sqrtf(x * x + y * y + z * z);
    if (n > 0) { x /= n; y /= n; z /= n; } else { x = 0; y = 1; z = 0; }
    float c = cosf(a), s = sinf(a), t = 1 - c;
    float r[3][3] = {
        { t * x * x + c, t * x * y - s * z, t * x * z + s * y },
        { t * x * y + s * z, t * y * y + c, t * y * z - s * x },
        { t * x * z - s * y, t * y * z + s * x, t * z * z + c } };
    for (int col = 0; col < 3; col++) {
        for (int row = 0; row < 3; row++) m[col * 4 + row] = r[row][col] * p->scale[col];
        m[12 + col] = p->pos[col];
    }
}

/* Three status bytes per control index from 0: placed, attached, motion action. */
EXPORT int GetPropAttached(uint8_t *out) {
    for (int i = 0; i <= G->numProps; i++) {
        Prop *p = prop(i);
        out[3 * i] = p ? p->flags1 : 0;
        out[3 * i + 1] = p ? p->flags2 : 0;
        out[3 * i + 2] = p ? p->pmotActionType : 0;
    }
    return G->numProps + 1;
}

EXPORT int GetKatamariCatchCountB(void) { return G->catchCount; }

EXPORT void SetKatamariSpeed(float spF, float spB, float spS, float spD, float acF, float acB, float acS, float acD,
    float rot, float yLimit, float delayX, float delayY, float delayZ) {
    float sp[4] = { spF, spB, spS, spD }, ac[4] = { acF, acB, acS, acD }, delay[3] = { delayX, delayY, delayZ };
    memcpy(P->speedMul, sp, sizeof sp);
    memcpy(P->accelMul, ac, sizeof ac);
    memcpy(P->cameraDelay, delay, sizeof delay);
    P->rotMul = rot;
    P->yLimit = yLimit;
}

EXPORT void GetKatamariMatrix(int player, float *xx, float *xy, float *xz, float *yx, float *yy, float *yz,
    float *zx, float *zy, float *zz) {
    float s = sinf(P->dir), c = cosf(P->dir);
    *xx = c; *xy = 0; *xz = -s;
    *yx = 0; *yy = 1; *yz = 0;
    *zx = s; *zy = 0; *zz = c;
}

EXPORT unsigned char TakesCallbackOujiState(int player, void **stateData, int *dataSize) {
    *stateData = PR;
    *dataSize = sizeof(Prince);
    return 1;
}

EXPORT void SetGravity(float x, float y, float z) { G->gravity[0] = x; G->gravity[1] = y; G->gravity[2] = z; }

EXPORT void SetGameTime(int gameTime, int remainTime, int freeze, int swChangeEffect) {
    G->gameTimeMs = gameTime;
    G->remainTime = remainTime;
    G->freeze = freeze;
    G->swChangeEffect = swChangeEffect;
}

EXPORT void SetAreaChange(int player) { G->areaChange = 1; }
EXPORT void SetMapChangeMode(int mode) { G->mapChangeMode = mode; }

EXPORT void SetGameStart(int player, int area) {
    G->gameStarted = 1;
    G->areaChange = 0;
    G->area = area;
    P->dir = P->roll = P->pitch = 0; /* the katamari faces the area's start heading, unrolled */
    memset(P->speed, 0, sizeof P->speed);
    P->boostGauge = MAX_BOOST_GAUGE;
    P->boostRecharge = P->isHuffing = P->huffFramesRemaining = 0;
    update_views();
}

/* The mod passes the change of diameter in cm; the size never drops below 1 cm. */
EXPORT void AddKatamariRadius(int player, float difference) {
    P->diameter = fmaxf(1.0f, P->diameter + difference);
    update_views();
}

EXPORT void SetKatamariTranslation(int player, float x, float y, float z) {
    P->pos[0] = x; P->pos[1] = y; P->pos[2] = z;
    memset(P->speed, 0, sizeof P->speed);
    update_views();
}

EXPORT void GetKatamariTranslation(int player, float *x, float *y, float *z, float *dir, float *roll, float *pitch) {
    *x = P->pos[0]; *y = P->pos[1]; *z = P->pos[2];
    *dir = P->dir; *roll = P->roll; *pitch = P->pitch;
}

EXPORT void GetSpeed(int player, float *x, float *y, float *z) { *x = P->speed[0]; *y = P->speed[1]; *z = P->speed[2]; }

EXPORT void GetCamera(int player, float *m00, float *m01, float *m02, float *m10, float *m11, float *m12,
    float *m20, float *m21, float *m22, float *m30, float *m31, float *m32, float *distance) {
    float *out[12] = { m00, m01, m02, m10, m11, m12, m20, m21, m22, m30, m31, m32 };
    for (int i = 0; i < 12; i++) *out[i] = CAM->m[i];
    *distance = CAM->distance;
}

EXPORT void GetPrince(int player, float *m00, float *m01, float *m02, float *m10, float *m11, float *m12,
    float *m20, float *m21, float *m22, float *m30, float *m31, float *m32,
    int *viewMode, int *faceMode, int *alMode, int *alType, int *hitWater, float *mapLoopRate) {
    float *out[12] = { m00, m01, m02, m10, m11, m12, m20, m21, m22, m30, m31, m32 };
    for (int i = 0; i < 12; i++) *out[i] = PR->m[i];
    *viewMode = PR->viewMode; *faceMode = PR->faceMode; *alMode = PR->alMode;
    *alType = PR->alType; *hitWater = PR->hitWater; *mapLoopRate = PR->mapLoopRate;
}

/* Registration keeps the callback. The values passed with it are the callback's "no event"
   arguments; the stand-in has no use for them. */
EXPORT void TakesCallbackMonoGenerate(void (*f)(int, int), int idx, int nameIdx) { cb.monoGenerate = f; }
EXPORT void TakesCallbackMotionEnd(int (*f)(int), int player) { cb.motionEnd = f; }
EXPORT void TakesCallbackMessageRequest(void (*f)(int), int msgNo) { cb.messageRequest = f; }
EXPORT void TakesCallbackDoHit(int (*f)(float, float, float, float, float, float, int, int, int),
    float p0x, float p0y, float p0z, float p1x, float p1y, float p1z, int includeObjects, int drawHits, int callType) { cb.doHit = f; }
EXPORT void TakesCallbackGetHitCount(int (*f)(void)) { cb.getHitCount = f; }
EXPORT void TakesCallbackGetImpactPoint(void (*f)(int, float *, float *, float *), int i, float *x, float *y, float *z) { cb.getImpactPoint = f; }
EXPORT void TakesCallbackGetImpactNormal(void (*f)(int, float *, float *, float *), int i, float *x, float *y, float *z) { cb.getImpactNormal = f; }
EXPORT void TakesCallbackGetHitAttribute(void (*f)(int, int *), int i, int *attribute) { cb.getHitAttribute = f; }
EXPORT void TakesCallbackPlaySoundFX(void (*f)(int, float, int), int id, float volume, int pan) { cb.playSoundFX = f; }
EXPORT void TakesCallbackPlayVisualFX(void (*f)(int, float, float, float, float, float, float, float, int, int),
    int id, float px, float py, float pz, float dx, float dy, float dz, float scale, int attach, int player) { cb.playVisualFX = f; }
EXPORT void TakesCallbackVibration(void (*f)(int, float, float, int), int player, float ratio, float time, int no) { cb.vibration = f; }
EXPORT void TakesCallbackPlayAnimation(void (*f)(int, int, float, int), int player, int id, float speed, int repeat) { cb.playAnimation = f; }
EXPORT void TakesCallbackSetCamera(void (*f)(float, float, float, float, float, float, float, float, float, float, float, float),
    float xx, float xy, float xz, float yx, float yy, float yz, float zx, float zy, float zz, float tx, float ty, float tz) { cb.setCamera = f; }
EXPORT void TakesCallbackVsVolumeDiff(void (*f)(int, int, int, float, float, int), int f1, int f2, int f3, float ratio, float time, int recover) { cb.vsVolumeDiff = f; }
EXPORT void TakesCallbackLogPropCollected(void (*f)(int), int idx) { cb.logPropCollected = f; }

static int wasSpinning;

/* The katamari's ray ahead along its path (props included): a bump rumbles and throws up dust; with
   objects attached it plays the crumble sound (16). */
static void probe_ahead(float step) {
    float r = P->diameter / 200.0f, reach = (r + fabsf(step)) * (step > 0 ? 1 : -1), x, y, z, nx, ny, nz;
    int attr;
    if (!cb.doHit || cb.doHit(P->pos[0], P->pos[1], P->pos[2], P->pos[0] + sinf(P->dir) * reach, P->pos[1],
            P->pos[2] + cosf(P->dir) * reach, 1, 0, 0) <= 0 || !cb.getHitCount) return;
    for (int i = 0, n = cb.getHitCount(); i < n; i++) {
        cb.getImpactPoint(i, &x, &y, &z);
        cb.getImpactNormal(i, &nx, &ny, &nz);
        cb.getHitAttribute(i, &attr);
        if (i == 0 && cb.vibration) cb.vibration(0, 0.3f, 5.0f, 0);
        if (i == 0 && G->catchCount > 0 && cb.playSoundFX) cb.playSoundFX(16, 1.0f, 0);
        if (i == 0 && cb.playVisualFX) cb.playVisualFX(2, x, y, z, nx, ny, nz, r, -1, 0);
    }
}

/* Host side (stub-only): one physics tick. Tank controls from the input state: both sticks
   forward roll the katamari forward, opposite sticks turn it. */
EXPORT void SimTick(void) {
    int64_t inputAddr;
    memcpy(&inputAddr, blk + INPUT_PTR_OFF, 8);
    int8_t *in = (int8_t *)translate((void *)(intptr_t)inputAddr, 0x28);
    if (!G->freeze && in) {
        float ly = in[6], ry = in[10];
        float push = -(ly + ry) / 254.0f, turn = (ry - ly) / 254.0f;
        /* Sticks going opposite ways start a spin (sound 26); both sticks clicked (L3 and R3 press
           bytes) flip the prince (sound 32); pulling back while rolling forward brakes (sound 28,
           dust, a rumble). */
        int spinning = push == 0 && turn != 0;
        if (spinning && !wasSpinning && cb.playSoundFX) cb.playSoundFX(26, 1.0f, 0);
        if (spinning && !wasSpinning && cb.playAnimation) cb.playAnimation(0, 1, 1.0f, 1);
        wasSpinning = spinning;
        if (in[12] && in[16] && cb.playSoundFX) cb.playSoundFX(32, 1.0f, 0);
        if (in[12] && in[16] && cb.playAnimation) cb.playAnimation(0, 2, 1.0f, 0);
        if (push < 0 && P->speed[0] * sinf(P->dir) + P->speed[2] * cosf(P->dir) > 0) {
            if (cb.playSoundFX) cb.playSoundFX(28, 1.0f, 0);
            if (cb.playVisualFX) cb.playVisualFX(1, P->pos[0], P->pos[1], P->pos[2], 0, 1, 0, 1.0f, -1, 0);
            if (cb.vibration) cb.vibration(0, 0.5f, 15.0f, 0);
        }
        P->dir += turn * 0.05f * P->rotMul;
        float step = push * P->diameter * 0.0015f * (push >= 0 ? P->speedMul[0] : P->speedMul[1]);
        P->speed[0] = sinf(P->dir) * step;
        P->speed[1] = 0;
        P->speed[2] = cosf(P->dir) * step;
        for (int k = 0; k < 3; k++) P->pos[k] += P->speed[k];
        P->roll += step / (P->diameter / 200.0f);
        if (step != 0) probe_ahead(step);
        /* Boosting (the B byte) drains the gauge a unit a tick; empty, the prince huffs, then it is
           full again. Otherwise it recharges a unit every BOOST_RECHARGE_STEPS ticks. */
        if (P->isHuffing) {
            if (--P->huffFramesRemaining <= 0) { P->isHuffing = 0; P->boostGauge = MAX_BOOST_GAUGE; }
        } else if (in[36]) {
            if (--P->boostGauge <= 0) { P->isHuffing = 1; P->huffFramesRemaining = HUFF_FRAMES; }
        } else if (P->boostGauge < MAX_BOOST_GAUGE && ++P->boostRecharge >= BOOST_RECHARGE_STEPS) {
            P->boostRecharge = 0;
            P->boostGauge++;
        }
    }
    G->ticks++;
    update_views();
}

/* Host side (stub-only): the katamari picks up a placed prop; it joins the end of the collected
   chain and the LogPropCollected callback is told. Returns 0 if it can't be collected. */
EXPORT int SimCollectProp(int idx) {
    Prop *p = prop(idx);
    if (!p || p->flags2) return 0;
    p->flags2 = 1;
    if (G->lastCollected == 0) G->firstCollected = (int16_t)idx;
    else memcpy(blk + prop_off(G->lastCollected) + NEXT_IDX_OFF, &(int16_t){ (int16_t)idx }, 2);
    G->lastCollected = (int16_t)idx;
    G->catchCount++;
    if (cb.logPropCollected) cb.logPropCollected(idx);
    /* A moving prop (one with a move type) asks for the first-moving-object message. */
    if (p->info[3] >= 0 && cb.messageRequest) cb.messageRequest(idx);
    return 1;
}

/* Host side (stub-only): the katamari's diameter in cm. */
EXPORT float SimGetKatamariDiameter(int player) { return P->diameter; }
