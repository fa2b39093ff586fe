/*
 * Connects the native katamari simulation to the Unity scene and has two jobs. First, it builds
 * the simulation's prop list from scene placements. MonoInitWithUnityPlacements resets the hit
 * counter and starts native init. MonoInitUnityPlacements then collects each area's "props" root,
 * registers the current area's props in sibling order, links parents, sizes the GlobalWork prop
 * tables and ends init. Second, Initialise stores the simulation, particle and game managers in
 * static fields and registers static callbacks. Native code then invokes these callbacks for
 * sound, effects, vibration, messages and collision queries. Collision callbacks record each query
 * into a shared CollisionEvents log.
 */
using System.Collections.Generic;
using AOT;
using MyGame;
using PMod;
using PMod.Debug;
using PMod.Recording;
using PMod.SaveState;
using PMod.Save;
using UnityEngine;

public class SimulationNativeMethods : MonoBehaviour
{
	/// <summary>
	/// Assigned only once by the first Awake, so later instances keep the same save file reference.
	/// </summary>
	private static XmlSaveFile saveFile;

	/// <summary>
	/// These static initializers read each singleton's Instance once, when the class is first
	/// initialized, and keep that reference afterward.
	/// </summary>
	private static PMod.EventBus eventBus = SingletonMonoBehaviour<PMod.EventBus>.Instance;

	private static PMod.Cursed.Randomizer randomizer = SingletonMonoBehaviour<PMod.Cursed.Randomizer>.Instance;

	/// <summary>
	/// Collects every collision query the native side makes through the hit callbacks;
	/// ResetCollisionEvents replaces it with an empty log.
	/// </summary>
	private static CollisionEvents collisionEvents = new CollisionEvents();

	private static PMod.Simulation.SimulationInputHelper simInput = SingletonMonoBehaviour<PMod.Simulation.SimulationInputHelper>.Instance;

	public static bool runOrigSim = true;

	public static bool runOpenSim = true;

	private static PS2KatamariSimulation mSimulation;

	private static ParticleManager mParticleManager;

	private static GameManager mGameManager;

	/// <summary>
	/// Sound IDs the native side passes to CallbackPlaySoundFX; PLAYER_BOOST takes the implicit
	/// value 27.
	/// </summary>
	private enum SOUND_ID
	{
		PLAYER_SPIN = 26,
		PLAYER_BOOST,
		PLAYER_BRAKE = 28,
		PLAYER_VAULT = 31,
		PLAYER_FLIP = 32,
		POLICEMAN_GUNSHOT = 49
	}

	/// <summary>
	/// Delegate types give each native callback its signature; the MonoPInvokeCallback attributes
	/// below reference them so static methods can be handed to native code under AOT.
	/// </summary>
	public delegate int myCallbackDoHitDelegate(float point0x, float point0y, float point0z, float point1x, float point1y, float point1z, int includeObjects, int drawHits, int callType);

	public delegate void myCallbackDrawDebugLineDelegate(float point0x, float point0y, float point0z, float point1x, float point1y, float point1z, int type);

	public delegate void myCallbackDrawDebugSphereDelegate(float x, float y, float z, float radius);

	public delegate void myCallbackGetCallbackLogPropCollected(int monoControlIndex);

	public delegate void myCallbackGetCallbackPlayAnimation(int playerNo, int animationID, float speed, int repeat);

	public delegate void myCallbackGetCallbackPlaySoundFX(int soundID, float volumne, int pan);

	public delegate void myCallbackGetCallbackPlayVisualFX(int vfxID, float posX, float posY, float posZ, float dirX, float dirY, float dirZ, float scale, int attachID, int playerID);

	public delegate void myCallbackGetCallbackSetCamera(float xx, float xy, float xz, float yx, float yy, float yz, float zx, float zy, float zz, float tx, float ty, float tz);

	public delegate void myCallbackGetCallbackVibration(int playerNo, float ratio, float time, int no);

	public delegate void myCallbackGetHitAttributeDelegate(int hitIndex, ref int hitAttribute);

	public delegate int myCallbackGetHitCountDelegate();

	public delegate void myCallbackGetImpactNormalDelegate(int hitIndex, ref float x, ref float y, ref float z);

	public delegate void myCallbackGetImpactPointDelegate(int hitIndex, ref float x, ref float y, ref float z);

	public delegate void myCallbackMessageRequestDelegate(int msgNo);

	public delegate void myCallbackMonoGenerateDelegate(int idx, int u16MonoNameIdx);

	public delegate int myCallbackMotionEndDelegate(int playerNo);

	public delegate void myCallbackPrintDelegate(string text);

	public delegate void myCallbackVsVolumeDiff(int f1, int f2, int f3, float ratio, float time, int recover);

	public static CollisionEvents GetCollisionEvents()
	{
		return collisionEvents;
	}

	public static void ResetCollisionEvents()
	{
		collisionEvents = new CollisionEvents();
	}

	public void Awake()
	{
		// Fix modded saves being overwritten by loading, unloading, then loading again
		if (saveFile == null)
		{
			saveFile = SingletonMonoBehaviour<XmlSaveFile>.Instance;
		}
	}

	/// <summary>
	/// Entry point for native prop init; the hit-call counter is cleared before any placements are
	/// added, so counts start from zero for this stage.
	/// </summary>
	public static void MonoInitWithUnityPlacements(System.IntPtr monoData, int mission, int area, int stage, int kadaiFlag, int clearFlag, int endFlag)
	{
		// Reset
		CollisionHelper.doHitCalls = 0;

		// Start
		SimulationMethods.MonoInitStart(monoData, mission, area, stage, kadaiFlag, clearFlag, endFlag);
	}

	/// <summary>
	/// Must run after MonoInitWithUnityPlacements, since it adds props, sets parents and finally
	/// calls MonoInitEnd and SetKatamariSpeed on the native side.
	/// </summary>
	public static void MonoInitUnityPlacements(int nowArea)
	{
		// Find placements
		GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
		var modGameplay = SingletonMonoBehaviour<PMod.Gameplay.PModGameplay>.Instance;
		int numGeneratedProps = 0;
		int numGeneratedReserveProps = 0;
		int areaIndex = 0;
		// One slot per area; slots stay null when an area has no prop scene or its "props" root
		// isn't found.
		gWork.objSceneTop = new GameObject[gWork.areaNum];
		GameObject[] areaRoots;
		// An empty COMBINE_NAME means each area has its own prop scene; otherwise all areas are
		// roots of one combined scene.
		if (gWork.mission.COMBINE_NAME.Equals(string.Empty))
		{
			for (areaIndex = 0; areaIndex < gWork.areaNum; areaIndex++)
			{
				gWork.objSceneTop[areaIndex] = null;
				// Outside VS mode, areas after nowArea are not looked up at all; in VS mode they
				// are still found so they can be deactivated below.
				if ((gWork.u8GameInfoMode != DefineEnum.GAMEINFO_MODE.GAMEINFO_MODE_VS && areaIndex > nowArea) || gWork.missionPropSceneName[areaIndex].Equals(string.Empty)) continue;
				UnityEngine.GameObject[] rootObjects = UnityEngine.SceneManagement.SceneManager.GetSceneByName(gWork.missionPropSceneName[areaIndex]).GetRootGameObjects();
				foreach (UnityEngine.GameObject root in rootObjects)
				{
					if (root.name.Equals("props"))
					{
						gWork.objSceneTop[areaIndex] = root;
						break;
					}
				}
				if (gWork.u8GameInfoMode == DefineEnum.GAMEINFO_MODE.GAMEINFO_MODE_VS && areaIndex > nowArea)
				{
					// In VS mode the first root of each later area's scene is hidden until that
					// area is reached.
					rootObjects[0].SetActive(false);
				}
			}
		}
		else
		{
			UnityEngine.SceneManagement.Scene combinedScene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(gWork.mission.COMBINE_NAME);
			UnityEngine.GameObject[] rootGameObjects = combinedScene.GetRootGameObjects();
			for (areaIndex = 0; areaIndex < gWork.areaNum; areaIndex++)
			{
				// Only roots carrying a PropMaterialController are mapped, and they go into the
				// slot named by their areaNo rather than by their position among the roots.
				PropMaterialController propMaterialController = rootGameObjects[areaIndex].GetComponent<PropMaterialController>();
				if (propMaterialController)
				{
					gWork.objSceneTop[propMaterialController.areaNo] = rootGameObjects[areaIndex];
				}
			}
		}
		areaIndex = 0;
		areaRoots = gWork.objSceneTop;

		// Randomize before generating props so we don't have to worry about UID on every prop
		if (randomizer.SHOULD_RANDOMIZE)
		{
			// Runs before any MonoInitAddProp call, so randomized props are registered with their
			// final state.
			randomizer.Randomize();
		}

		foreach (UnityEngine.GameObject areaRoot in areaRoots)
		{
			// Null slots still advance areaIndex so later roots keep their area number.
			if (areaRoot == null)
			{
				areaIndex++;
				continue;
			}

			// Don't generate if we're not on the correct area
			if (areaIndex > nowArea)
			{
				// Areas beyond the current one are hidden and never generated.
				areaRoot.SetActive(value: false);
				continue;
			}
			if (!areaRoot.activeSelf)
			{
				areaRoot.SetActive(value: true);
			}
			// Includes inactive children so hidden props are still registered or counted.
			AttachableProp[] areaProps = areaRoot.GetComponentsInChildren<AttachableProp>(includeInactive: true);
			// Only the current area's props are sent to the simulation; earlier areas fall to the
			// else branch and are only counted.
			if (areaIndex == nowArea)
			{
				Dictionary<AttachableProp, int> propsToGenerate = new Dictionary<AttachableProp, int>();

				// By default, props are generated based on their UID in the scene.

				// To change the generation order, we store each prop's index in the scene's root
				// in a dictionary, then sort the dictionary by index values so we're generating
				// child props after their parent props based on hierarchy, not based on UID.
				foreach (AttachableProp prop in areaProps)
				{
					propsToGenerate.Add(prop, prop.gameObject.transform.GetSiblingIndex());
				}
				List<KeyValuePair<AttachableProp, int>> orderedPropsToGenerate = new List<KeyValuePair<AttachableProp, int>>(propsToGenerate);
				// Ascending sibling index; List.Sort is not stable, so props sharing a sibling
				// index have no guaranteed relative order.
				orderedPropsToGenerate.Sort((KeyValuePair<AttachableProp, int> a, KeyValuePair<AttachableProp, int> b) => {
					return a.Value - b.Value;
				});

				// Generate
				foreach (var propToGenerate in orderedPropsToGenerate)
				{
					var attachableProp = propToGenerate.Key;
					UnityEngine.Transform transform = attachableProp.gameObject.transform;
					// Reserve props are only queued in listReserveMono and counted; they get no
					// native entry here.
					if (attachableProp.isReserve)
					{
						numGeneratedReserveProps++;
						gWork.listReserveMono.Add(attachableProp);
						continue;
					}
					if (attachableProp.parentProp)
					{
						// Cached inverse of the parent's current world rotation.
						attachableProp.parentInverse = Quaternion.Inverse(attachableProp.parentProp.gameObject.transform.rotation);
					}
					// For this mission and prop index, six specific props are repositioned, chosen
					// by the highest control index seen so far (121 to 126).
					if (gWork.playMission == DefineEnum.GAMEINFO_MIS.GAMEINFO_VS_02 && attachableProp.u16MonoNameIdx == 156)
					{
						switch (numGeneratedProps)
						{
						case 121:
							transform.position = new Vector3(transform.position.x, -0.38f, transform.position.z);
							break;
						case 122:
							transform.position = new Vector3(-4.2f, -0.2f, transform.position.z);
							break;
						case 123:
							transform.position = new Vector3(transform.position.x, -0.37f, transform.position.z);
							break;
						case 124:
							transform.position = new Vector3(-2.12f, -0.16f, -3.68f);
							break;
						case 125:
							transform.position = new Vector3(transform.position.x, -0.37f, transform.position.z);
							break;
						case 126:
							transform.position = new Vector3(2.12f, -0.16f, -3.68f);
							break;
						}
					}
					// Props of this index whose Euler X is in [90, 180) and Y in (0, 90] get Y
					// forced to 180 and Z to 0 before registration.
					if (attachableProp.u16MonoNameIdx == 499 && transform.eulerAngles.x >= 90f && transform.eulerAngles.x < 180f && transform.eulerAngles.y <= 90f && transform.eulerAngles.y > 0f)
					{
						transform.rotation = Quaternion.Euler(transform.eulerAngles.x, 180f, 0f);
					}

					// Set pre-defined rotation when spawning Endless Sumo props
					if (modGameplay.IsEndlessCategoryActive())
					{
						// In Endless categories the saved initial transform, if any, replaces the
						// scene transform before the values below are read.
						attachableProp.RequestMonoRotation();

						var saveState = SingletonMonoBehaviour<SaveStateManager>.Instance;
						var initialData = saveState.GetInitialPropData(attachableProp.monoControlIndex);
						if (initialData.HasValue)
						{
							// Props with rigidbodies override their rotation after their MonoGenerate
							// callback, so we update the transform with the correct rotation data.
							attachableProp.transform.rotation = initialData.Value.rotation;
							attachableProp.transform.position = initialData.Value.position;
						}
					}

					Vector3 axis;
					// The native side takes rotation as axis plus angle; the axis is negated and
					// the angle converted from degrees to radians (90 degrees / 57.29578 =
					// 1.5708).
					transform.rotation.ToAngleAxis(out var angle, out axis);
					float offset = 0.0f;
					// This prop index is registered slightly lower than its scene position.
					if (attachableProp.u16MonoNameIdx == 1702)
					{
						offset = -0.124336f;
					}
					Vector3 position = transform.position;
					float posX = position.x;
					float posY = position.y + offset;
					float posZ = position.z;
					float rotX = 0f - axis.x;
					float rotY = 0f - axis.y;
					float rotZ = 0f - axis.z;
					float rotAngle = angle / 57.29578f;
					Vector3 localScale = transform.localScale;
					float scaleX = localScale.x;
					float scaleY = localScale.y;
					float scaleZ = localScale.y;
					// The returned control index becomes the prop's key into every GlobalWork
					// table and into later native calls.
					attachableProp.monoControlIndex = SimulationMethods.MonoInitAddProp(posX, posY, posZ, rotX, rotY, rotZ, rotAngle, scaleX, scaleY, scaleZ, attachableProp.u16MonoNameIdx, attachableProp.u8LocPosType, attachableProp.s8RandomLocGroupNo, attachableProp.s16MonoMoveTypeNo, attachableProp.s8MonoHitOnAreaNo, attachableProp.u8MonoLinkActNo, attachableProp.u8MonoExActTypeNo, attachableProp.u8MonoIdNameNo, attachableProp.s8MonoDispOffAreaNo, attachableProp.u8VsMonoDropFlag, attachableProp.s8MonoCommentNo, attachableProp.s8MonoCommentGroupNo, attachableProp.s8MonoTwinsNo, attachableProp.u8MonoShakeOffFlag);

					// Only record initial state when the category is supported (it uses SaveState)
					if (modGameplay.IsEndlessCategoryActive())
					{
						// Recorded after MonoInitAddProp so the stored data is keyed by the new
						// control index.
						var saveState = SingletonMonoBehaviour<SaveStateManager>.Instance;
						saveState.RecordInitialPropData(attachableProp.monoControlIndex, attachableProp.transform);
					}

					// numGeneratedProps tracks the highest control index seen, not a count of
					// props.
					if (numGeneratedProps < attachableProp.monoControlIndex)
					{
						numGeneratedProps = attachableProp.monoControlIndex;
					}
				}
			}
			else
			{
				// Props from earlier areas already hold control indices, so they only raise the
				// maximum and add to the reserve count.
				foreach (AttachableProp attachableProp in areaProps)
				{
					if (attachableProp)
					{
						if (numGeneratedProps < attachableProp.monoControlIndex)
						{
							numGeneratedProps = attachableProp.monoControlIndex;
						}
						if (attachableProp.isReserve)
						{
							numGeneratedReserveProps++;
						}
					}
				}
			}
			areaIndex++;
		}
		// Arrays are sized to hold index 0 through the highest index, plus one slot per reserve
		// prop. For example, a highest index of 200 with 5 reserve props gives length 206.
		gWork.monoCtrlIndex = new AttachableProp[numGeneratedProps + 1 + numGeneratedReserveProps];
		gWork.listProp = new AttachableProp[numGeneratedProps + 1 + numGeneratedReserveProps];
		gWork.activeProp = new bool[numGeneratedProps + 1 + numGeneratedReserveProps];
		int i;
		for (i = 0; i < gWork.listProp.Length; i++)
		{
			gWork.monoCtrlIndex[i] = null;
			gWork.listProp[i] = null;
			gWork.activeProp[i] = false;
		}
		areaIndex = 0;
		areaRoots = gWork.objSceneTop;
		// Second pass over all areas: parent links go to the native side and the lookup tables are
		// filled.
		foreach (UnityEngine.GameObject areaRoot in areaRoots)
		{
			if (areaRoot == null)
			{
				areaIndex++;
				continue;
			}
			AttachableProp[] areaProps = areaRoot.GetComponentsInChildren<AttachableProp>(includeInactive: true);
			foreach (AttachableProp attachableProp in areaProps)
			{
				// A control index of -1 marks a prop that was never registered, such as a reserve
				// prop.
				if (attachableProp.monoControlIndex == -1)
				{
					continue;
				}
				// Parents are only linked for the current area's props that live in the same scene
				// as that area's root; -1 tells the native side there is no parent.
				if (areaIndex == nowArea && areaRoot.scene == attachableProp.gameObject.scene)
				{
					if (attachableProp.parentProp)
					{
						SimulationMethods.MonoInitAddPropSetParent(attachableProp.monoControlIndex, attachableProp.parentProp.monoControlIndex);
						attachableProp.parentPropID = attachableProp.parentProp.monoControlIndex;
					}
					else
					{
						SimulationMethods.MonoInitAddPropSetParent(attachableProp.monoControlIndex, -1);
					}
				}
				// Only props outside a random location group (group -1) whose index fits the
				// arrays are entered into the tables.
				if (attachableProp.s8RandomLocGroupNo == -1 && attachableProp.monoControlIndex < gWork.listProp.Length)
				{
					gWork.listProp[attachableProp.monoControlIndex] = attachableProp;
					gWork.activeProp[attachableProp.monoControlIndex] = true;
					gWork.monoCtrlIndex[attachableProp.monoControlIndex] = attachableProp;
				}
			}
			areaIndex++;
		}

		SimulationMethods.MonoInitEnd();
		// The warp position is chosen by the start area offset by nowArea.
		SimulationMethods.SetKatamariSpeed(gWork.fSpeedMulRatioF, gWork.fSpeedMulRatioB, gWork.fSpeedMulRatioS, gWork.fSpeedMulRatioD, gWork.fAccelMulRatioF, gWork.fAccelMulRatioB, gWork.fAccelMulRatioS, gWork.fAccelMulRatioD, gWork.fRotMul, gWork.mission.WARP_POS[gWork.startAreaNo + nowArea], gWork.cameraDelayX, gWork.cameraDelayY, gWork.cameraDelayZ);
	}

	/// <summary>
	/// Stores the managers the static callbacks use; most callbacks dereference mGameManager
	/// without a null check, so this must run before the simulation fires them.
	/// </summary>
	public void Initialise(PS2KatamariSimulation simulation)
	{
		mSimulation = simulation;
		mParticleManager = Object.FindObjectOfType(typeof(ParticleManager)) as ParticleManager;
		mGameManager = Object.FindObjectOfType(typeof(GameManager)) as GameManager;


		float x = 0f;
		float y = 0f;
		float z = 0f;
		int hitAttribute = 0;

		// Sentinel values passed along with each registration; the callbacks treat -1 as "no
		// request" (see CallbackMonoGenerate and CallbackMotionEnd).
		const int CALLBACKGENERATE = -1;
		const int CALLBACKMOTIONEND = -1;
		const int CALLBACKMESSAGEREQUEST = -1;
		const int CALLBACKDOHIT = 0;
		const int CALLBACKVSVOLUMEDIFF = -1;
		const int CALLBACKLOGPROPCOLLECTED = -1;

		// Each TakesCallback call hands over a static callback together with placeholder
		// arguments; x, y, z and hitAttribute exist only to satisfy the ref parameters.
		SimulationMethods.TakesCallbackMonoGenerate(CallbackMonoGenerate, CALLBACKGENERATE, CALLBACKGENERATE);
		SimulationMethods.TakesCallbackMotionEnd(CallbackMotionEnd, CALLBACKMOTIONEND);
		SimulationMethods.TakesCallbackMessageRequest(CallbackMessageRequest, CALLBACKMESSAGEREQUEST);
		SimulationMethods.TakesCallbackDoHit(CallbackDoHit, CALLBACKDOHIT, CALLBACKDOHIT, CALLBACKDOHIT, CALLBACKDOHIT, CALLBACKDOHIT, CALLBACKDOHIT, 0, 0, 0);
		SimulationMethods.TakesCallbackGetHitCount(CallbackGetHitCount);
		SimulationMethods.TakesCallbackGetImpactPoint(CallbackGetImpactPoint, 0, ref x, ref y, ref z);
		SimulationMethods.TakesCallbackGetImpactNormal(CallbackGetImpactNormal, 0, ref x, ref y, ref z);
		SimulationMethods.TakesCallbackGetHitAttribute(CallbackGetHitAttribute, 0, ref hitAttribute);
		SimulationMethods.TakesCallbackPlaySoundFX(CallbackPlaySoundFX, 0, 0.0f, 0);
		SimulationMethods.TakesCallbackPlayVisualFX(CallbackPlayVisualFX, 0, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0, 0);
		SimulationMethods.TakesCallbackVibration(CallbackVibration, 0, 0f, 0f, 0);
		SimulationMethods.TakesCallbackPlayAnimation(CallbackPlayAnimation, 0, 0, 0f, 0);
		SimulationMethods.TakesCallbackSetCamera(CallbackSetCamera, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f);
		SimulationMethods.TakesCallbackVsVolumeDiff(CallbackVsVolumeDiff, CALLBACKVSVOLUMEDIFF, 0, 0, -1f, 0f, -1);
		SimulationMethods.TakesCallbackLogPropCollected(CallbackLogPropCollected, CALLBACKLOGPROPCOLLECTED);
	}

	[MonoPInvokeCallback(typeof(myCallbackMonoGenerateDelegate))]
	private static void CallbackMonoGenerate(int idx, int u16MonoNameIdx)
	{
		// An index of -1 means no prop to generate.
		if (idx != -1)
		{
			mGameManager.GenerateMono(idx, u16MonoNameIdx);
		}
	}

	[MonoPInvokeCallback(typeof(myCallbackMotionEndDelegate))]
	private static int CallbackMotionEnd(int playerNo)
	{
		// Player -1 is answered with 0 without asking the game manager.
		if (playerNo == -1)
		{
			return 0;
		}
		return mGameManager.GetMotionEnd(playerNo);
	}

	[MonoPInvokeCallback(typeof(myCallbackPrintDelegate))]
	private static void CallbackPrint(string text)
	{
	}

	[MonoPInvokeCallback(typeof(myCallbackDrawDebugLineDelegate))]
	private static void CallbackDrawDebugLine(float point0x, float point0y, float point0z, float point1x, float point1y, float point1z, int type)
	{
	}

	[MonoPInvokeCallback(typeof(myCallbackDrawDebugSphereDelegate))]
	private static void CallbackDrawDebugSphere(float x, float y, float z, float radius)
	{
	}

	[MonoPInvokeCallback(typeof(myCallbackGetCallbackPlayAnimation))]
	private static void CallbackPlayAnimation(int playerNo, int animationID, float speed, int repeat)
	{
		if (mSimulation != null)
		{
			mSimulation.PlayAnimation(playerNo, animationID, speed, repeat);
		}
	}

	[MonoPInvokeCallback(typeof(myCallbackMessageRequestDelegate))]
	private static void CallbackMessageRequest(int u16MonoCtrlIdx)
	{
		if (u16MonoCtrlIdx != -1)
		{
			GlobalWork gWork = mGameManager.gWork;
			// The prop is flagged for its first-message check only while the success or failure
			// first-message flag is still 0 and the control index maps to a prop.
			if ((gWork.u8Sw1stMvMonoSuccess == 0 || gWork.u8Sw1stMvMonoFailure == 0) && gWork.monoCtrlIndex[u16MonoCtrlIdx] != null)
			{
				AttachableProp obj = gWork.monoCtrlIndex[u16MonoCtrlIdx];
				obj.isCheck1StMessage = true;
			}
		}
	}

	[MonoPInvokeCallback(typeof(myCallbackDoHitDelegate))]
	private static int CallbackDoHit(float point0x, float point0y, float point0z, float point1x, float point1y, float point1z, int includeObjects, int drawHits, int callType)
	{
		Vector3 point0 = new Vector3(point0x, point0y, point0z);
		Vector3 point1 = new Vector3(point1x, point1y, point1z);
		bool shouldIncludeObjects = false;
		bool shouldDrawHits = false;
		int result;
		if (includeObjects == 1)
		{
			shouldIncludeObjects = true;
		}
		if (drawHits == 1)
		{
			shouldDrawHits = true;
		}
		// The event count is taken before the query so only events added by this call are logged.
		int firstEvent = collisionEvents.events.Count;
		result = CollisionHelper.DoHit(point0, point1, shouldIncludeObjects, shouldDrawHits, callType);
		// Records the query and the resulting hit count, then appends the helper's cache events so
		// the log reflects this call.
		collisionEvents.RecordDoHit(point0x, point0y, point0z, point1x, point1y, point1z, includeObjects, drawHits, callType, CollisionHelper.GetHitCount());
		CollisionHelper.LogCacheEvents(collisionEvents);
		LogHitEvents(firstEvent);
		return result;
	}

	/// <summary>
	/// While hit logging is on (debug loghits, which also turns the collision event recording on),
	/// logs the events a hit callback recorded from firstEvent on.
	/// </summary>
	private static void LogHitEvents(int firstEvent)
	{
		if (DebugConfig.settings.logSimulationHitEvents)
		{
			for (int i = firstEvent; i < collisionEvents.events.Count; i++)
			{
				DebugUtil.DebugLog("Simulation hit event: " + collisionEvents.events[i]);
			}
		}
	}

	[MonoPInvokeCallback(typeof(myCallbackGetHitCountDelegate))]
	private static int CallbackGetHitCount()
	{
		// Like the other query callbacks, reads the value first, then records it and logs only the
		// newly added events.
		int hitCount = CollisionHelper.GetHitCount();
		int firstEvent = collisionEvents.events.Count;
		collisionEvents.RecordGetHitCount(hitCount);
		LogHitEvents(firstEvent);
		return hitCount;
	}

	[MonoPInvokeCallback(typeof(myCallbackGetImpactPointDelegate))]
	private static void CallbackGetImpactPoint(int hitIndex, ref float x, ref float y, ref float z)
	{
		// The helper fills x, y and z in place; the recorded values are the ones returned to
		// native code.
		CollisionHelper.GetImpactPoint(hitIndex, ref x, ref y, ref z);
		int firstEvent = collisionEvents.events.Count;
		collisionEvents.RecordGetImpactPoint(hitIndex, x, y, z);
		LogHitEvents(firstEvent);
	}

	[MonoPInvokeCallback(typeof(myCallbackGetImpactNormalDelegate))]
	private static void CallbackGetImpactNormal(int hitIndex, ref float x, ref float y, ref float z)
	{
		CollisionHelper.GetImpactNormal(hitIndex, ref x, ref y, ref z);
		int firstEvent = collisionEvents.events.Count;
		collisionEvents.RecordGetImpactNormal(hitIndex, x, y, z);
		LogHitEvents(firstEvent);
	}

	[MonoPInvokeCallback(typeof(myCallbackGetHitAttributeDelegate))]
	private static void CallbackGetHitAttribute(int hitIndex, ref int hitAttribute)
	{
		CollisionHelper.GetHitAttribute(hitIndex, ref hitAttribute);
		int firstEvent = collisionEvents.events.Count;
		collisionEvents.RecordGetHitAttribute(hitIndex, hitAttribute);
		LogHitEvents(firstEvent);
	}

	[MonoPInvokeCallback(typeof(myCallbackGetCallbackPlaySoundFX))]
	private static void CallbackPlaySoundFX(int soundID, float volume, int pan)
	{
		// No sound effects play once the game is cleared.
		if (mGameManager.gWork.u8State == DefineEnum.GAMEINFO_STATE.GAMEINFO_STATE_GAMECLEAR)
		{
			return;
		}
		float pitch = 1f;
		// IDs 16 to 20 also trigger the GAMEMSG_1ST_KUZURE first-time message; IDs 120 and up are
		// pitched up by stage (stage 3 uses 1.1333, stage 2 uses 1.0666, any other stage 1).
		if (soundID >= 16 && soundID <= 20)
		{
			mGameManager.sMsgSys.gYm_GameMsg_1st(DefineEnum.GAMEMSG_1ST.GAMEMSG_1ST_KUZURE);
		}
		else if (soundID >= 120)
		{
			switch (mGameManager.gWork.stageNo)
			{
			case 3:
				pitch = 1.1333f;
				break;
			case 2:
				pitch = 1.0666f;
				break;
			}
		}
		// Gunshot volume is scaled by the player's gun volume option; a volume of 0.8 with the
		// option at 0.5 plays at 0.4.
		if (soundID == (int)SOUND_ID.POLICEMAN_GUNSHOT)
		{
			volume *= saveFile.saveData.gameOptions.gunVolume;
		}
		// Spin, flip and brake sounds also emit game events; the sound still plays afterward.
		switch (soundID)
		{
		case (int)SOUND_ID.PLAYER_SPIN:
			eventBus.Emit(VOID_EVENT.GAME_PLAYER_SPIN);
			break;
		case (int)SOUND_ID.PLAYER_FLIP:
			eventBus.Emit(VOID_EVENT.GAME_PLAYER_FLIP);
			break;
		case (int)SOUND_ID.PLAYER_BRAKE:
			eventBus.Emit(VOID_EVENT.GAME_PLAYER_BRAKE);
			break;
		}
		if (DebugConfig.settings.logSimulationSfxEvents)
		{
			DebugUtil.DebugLog(string.Format("Simulation SFX event: ID={0}, volume={1}, pan={2}, pitch={3}", soundID, volume, pan, pitch));
		}
		SingletonMonoBehaviour<SoundController>.Instance.Play(SoundController.eChannel.SE, SoundData.eClipGroup.GameBank, soundID, loop: false, pitch, 0f, volume);
	}

	[MonoPInvokeCallback(typeof(myCallbackGetCallbackPlayVisualFX))]
	private static void CallbackPlayVisualFX(int vfxID, float posX, float posY, float posZ, float dirX, float dirY, float dirZ, float scale, int attachID, int playerID)
	{
		if (DebugConfig.settings.logSimulationVfxEvents)
		{
			DebugUtil.DebugLog(string.Format("Simulation VFX event: ID={0}, scale={1}, attachID={2}, position=({3},{4},{5}), direction=({6},{7},{8})", vfxID, scale, attachID, posX, posY, posZ, dirX, dirY, dirZ));
		}
		// No effect plays when no ParticleManager was found in Initialise.
		if (mParticleManager)
		{
			mParticleManager.PlayVisualFX(vfxID, posX, posY, posZ, dirX, dirY, dirZ, scale, attachID, playerID);
		}
	}

	/// <summary>
	/// Lets debug code play an effect through the same logging path native code uses.
	/// </summary>
	public static void DebugPlayVisualFX(int vfxID, float posX, float posY, float posZ, float dirX, float dirY, float dirZ, float scale, int attachID, int playerID)
	{
		CallbackPlayVisualFX(vfxID, posX, posY, posZ, dirX, dirY, dirZ, scale, attachID, playerID);
	}

	[MonoPInvokeCallback(typeof(myCallbackGetCallbackVibration))]
	private static void CallbackVibration(int playerNo, float ratio, float time, int no)
	{
		// Vibration is ignored after game clear or when time is not positive.
		if (mGameManager.gWork.u8State != DefineEnum.GAMEINFO_STATE.GAMEINFO_STATE_GAMECLEAR && time > 0f)
		{
			// The ratio is clamped to 0 to 1 and scaled to motor strength: 0.5 gives 127 after
			// truncation. The duration passed on is time divided by 30, so 15 becomes 0.5.
			SingletonMonoBehaviour<InputController>.Instance.Pad(playerNo).MotorStrengthL = (int)(Mathf.Clamp(ratio, 0f, 1f) * 255f);
			SingletonMonoBehaviour<InputController>.Instance.Pad(playerNo).MotorStrengthS = (int)(Mathf.Clamp(ratio, 0f, 1f) * 255f);
			SingletonMonoBehaviour<InputController>.Instance.Pad(playerNo).Vibration(time / 30f);
		}
	}

	[MonoPInvokeCallback(typeof(myCallbackGetCallbackLogPropCollected))]
	private static void CallbackLogPropCollected(int monoControlIndex)
	{
		// Uses mSimulation without a null check, unlike CallbackPlayAnimation.
		mSimulation.LogPropCollected(monoControlIndex);
	}

	[MonoPInvokeCallback(typeof(myCallbackGetCallbackSetCamera))]
	private static void CallbackSetCamera(float xx, float xy, float xz, float yx, float yy, float yz, float zx, float zy, float zz, float tx, float ty, float tz)
	{
	}

	[MonoPInvokeCallback(typeof(myCallbackVsVolumeDiff))]
	private static void CallbackVsVolumeDiff(int f1, int f2, int f3, float ratio, float time, int recover)
	{
		// Checked in order: a recover request wins, then a volume-diff display when f1 is set,
		// then a separation request when ratio is set; -1 marks an unused field.
		if (recover != -1)
		{
			mGameManager.SetRecover();
		}
		else if (f1 != -1)
		{
			mGameManager.gYm_VsDispRequestVolumeDiff(f1, f2, f3);
		}
		else if (ratio != -1f)
		{
			mGameManager.gYm_SepaRequest(ratio, (int)time);
		}
	}

	public static void GetCameraTransform(int pl, ref GameObject camera)
	{
		float fDistance = 0f;
		Transform transform = camera.transform;
		Matrix4x4 matrix = default(Matrix4x4);
		// The native camera fills a 3x3 rotation and a translation in rows 0 to 3 of the matrix,
		// plus a distance.
		SimulationMethods.GetCamera(pl, out matrix.m00, out matrix.m01, out matrix.m02, out matrix.m10, out matrix.m11, out matrix.m12, out matrix.m20, out matrix.m21, out matrix.m22, out matrix.m30, out matrix.m31, out matrix.m32, out fDistance);
		// Rotation is applied only when the second row is non-zero, leaving the previous rotation
		// in place for an all-zero row.
		if (matrix.m10 != 0f || matrix.m11 != 0f || matrix.m12 != 0f)
		{
			transform.rotation = MatrixHelper.ExtractRotationFromMatrix(matrix);
		}
		// A NaN translation leaves the camera's position unchanged.
		if (!float.IsNaN(matrix.m30) && !float.IsNaN(matrix.m31) && !float.IsNaN(matrix.m32))
		{
			transform.position = MatrixHelper.ExtractTranslationFromMatrix(matrix);
		}
		if (fDistance != 0f)
		{
			// The camera is pulled back along its forward axis by one hundredth of the distance; a
			// distance of 300 moves it 3 units back.
			transform.position += transform.forward * (0f - fDistance) * 0.01f;
		}
	}

	/// <summary>
	/// Copies the prince's native matrix onto the given transform; the mode and state values are
	/// written straight from the native call into the ref parameters.
	/// </summary>
	public static void GetPrinceTransform(int playerNo, ref Transform characterTransform, ref int viewMode, ref int faceMode, ref int alMode, ref int alType, ref int hitWater, ref float mapLoopRate)
	{
		Matrix4x4 matrix = default(Matrix4x4);
		SimulationMethods.GetPrince(playerNo, out matrix.m00, out matrix.m01, out matrix.m02, out matrix.m10, out matrix.m11, out matrix.m12, out matrix.m20, out matrix.m21, out matrix.m22, out matrix.m30, out matrix.m31, out matrix.m32, out viewMode, out faceMode, out alMode, out alType, out hitWater, out mapLoopRate);
		MatrixHelper.SetTransformFromMatrix(ref characterTransform, ref matrix);
	}
}
