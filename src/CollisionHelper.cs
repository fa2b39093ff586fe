/*
 * Casts a ray between two points against a layer chosen by call type, and keeps the nearest hits
 * in static arrays that other code reads back by index. DoHit is the entry point. It picks the
 * mask and gets hits, either from Physics.RaycastNonAlloc or, during playback, from the recording
 * manager. It records live hits when recording, then fills cachePoint, cacheNormal and cacheType
 * and sets cacheNum. GetHitCount, GetImpactPoint, GetImpactNormal, GetHitAttribute and
 * GetClosestPoint read only what the most recent DoHit left, so they belong after it and before
 * the next call. When hit drawing is enabled, each DoHit also appends its ray and nearest point to
 * hitPointCache.
 */
using UnityEngine;
using PMod.Debug;
using PMod.Gameplay;
using PMod.Recording;
using PMod.Simulation;
using System.Collections.Generic;

public class CollisionHelper : MonoBehaviour {
	/// <summary>
	/// The singleton instances are fetched once, when the class is first initialized;
	/// recordingManager decides in DoHit whether hits are live, replayed or recorded.
	/// </summary>
	private static RecordingManager recordingManager = SingletonMonoBehaviour<RecordingManager>.Instance;
	/// <summary>
	/// Reset at the start of each DoHit and set only in playback, where hit types come from
	/// hitTypes instead of HitAttribute components.
	/// </summary>
	private static bool hasSerializedHits = false;
	/// <summary>
	/// Hit types read from the recording, index-aligned with allHits.
	/// </summary>
	private static int[] hitTypes = new int[10];
	private static int closestHitIdx = -1;
	private static DeterminismTest determinismTest = SingletonMonoBehaviour<DeterminismTest>.Instance;
	private static PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;
	/// <summary>
	/// Shared ten-slot buffer that RaycastNonAlloc and playback both fill; it stays null until the
	/// first DoHit, which also looks up the layer masks.
	/// </summary>
	private static RaycastHit[] allHits = null;
	private static int layerProp = 0;
	private static int layerDefault = 0;
	private static int layerStageObject = 0;
	private static int layerWater = 0;
	private static RaycastHit closestHit;

	public static bool cacheHitPoints = true;

	public struct HitData
	{
		public Vector3 point0;               //!< start point of ray
		public Vector3 point1;                //!< second point of ray
		public int includeObjects;              //!< whether to include colliders on Prop layer in raycast
		public int callType;                    //!< Default, StageObjects, or Water
		/// <summary>
		/// Nearest cached hit point at the time the entry was made, or null when that DoHit cached
		/// nothing.
		/// </summary>
		public Vector3? contactPt;

		public override string ToString()
		{
			return string.Format("DoHit(p0={0}, p1={1}, iO={2}, callType={3})",
				point0, point1, includeObjects, callType);
		}
	}

	private static List<HitData> hitPointCache = new List<HitData>();

	/// <summary>
	/// Entry type of listRaycastCache; CheckCache counts down its user field.
	/// </summary>
	private class RaycastCache {
		public Vector3 point0;           //!< start point of ray
		public Vector3 point1;                //!< stop point of ray
		public Vector3 point;                //!< hit point of ray on collider
		public Vector3 normal;
		public int  type;
		public int  layer;
		public int  user;
		public int minAttr;
	}

	#region Cache Raycast Code

	// Cache
	private static Vector3[] cachePoint = new Vector3[20];
	/// <summary>
	/// cachePoint, cacheNormal and cacheType are parallel: slot i holds one hit from the latest
	/// DoHit, only slots below cacheNum belong to it, and later slots keep values from earlier
	/// calls.
	/// </summary>
	private static Vector3[] cacheNormal = new Vector3[20];
	private static int[] cacheType = new int[20];
	private static int cacheNum = 0;
	private static List<RaycastCache> listRaycastCache = new List<RaycastCache>();
	/// <summary>
	/// Incremented inside the LogEvent argument, which is evaluated on every DoHit even though
	/// LogEvent has an empty body.
	/// </summary>
	public static int doHitCalls = 0;

	public static Vector3? GetClosestPoint()
	{
		// In the includeObjects pass slot 0 is the nearest hit; in the other pass it is the single
		// chosen hit.
		return cacheNum < 1 ? (Vector3?)null : cachePoint[0];
	}

	public static void LogEvent(string eventType, string s)
	{
	}

	private static void WriteSerializedHits(SerializedRaycastHit[] hits)
	{
		// Rebuilt hits carry only normal, distance and point, so DoHit takes their types from
		// hitTypes rather than from a component on the hit object.
		for (int i=0; i<hits.Length; i++)
		{
			SerializedRaycastHit hit = hits[i];
			allHits[i] = new RaycastHit()
			{
				normal = hit.normal,
				distance = hit.distance,
				point = hit.point
			};
			hitTypes[i] = hit.hitType;
		}
	}

	public static void LogDoHitResult(string outPath, HitData hitData)
	{
		// Writes the call description first, then one record per hit cached by the latest DoHit.
		DebugUtil.Log(outPath, hitData.ToString() + "\n\n");

		LogCache(outPath);
	}

	public static void LogCacheEvents(CollisionEvents events)
	{
		// Copies only the first cacheNum entries, so the events get the current hits and none of
		// the stale slots; with no hits nothing is recorded.
		if (cacheNum > 0)
		{
			Vector3[] points = new Vector3[cacheNum];
			Vector3[] normals = new Vector3[cacheNum];
			int[] types = new int[cacheNum];
			for (int i = 0; i < cacheNum; i++)
			{
				points[i] = cachePoint[i];
				normals[i] = cacheNormal[i];
				types[i] = cacheType[i];
			}
			events.RecordCachedPoints(points);
			events.RecordCachedNormals(normals);
			events.RecordCachedAttributes(types);
		}
	}

	public static void LogCache(string outPath)
	{
		for (int i = 0; i < cacheNum; i++)
			DebugUtil.AppendRecord(outPath,
				string.Format("hit {0}", i),
				cachePoint[i].ToString("F8"),
				cacheNormal[i].ToString("F8"),
				cacheType[i]);
	}

	public static int[] GetCacheType()
	{
		// Returns the array itself, including stale slots, so reads must be bounded by
		// GetHitCount.
		return cacheType;
	}

	private static void PrintRaycastHit(int hitIdx, RaycastHit hit)
	{
		DebugUtil.AppendRecord("hits.log", hitIdx, gameplay.CurrentGameTime().igtFrames,
			hit.distance, hit.normal.ToString("F7"), hit.point.ToString("F7"));
	}

	// -----------------------------------------------------------------
	/*! \fn	GetHitDataCache
	 *   \brief	Get hit data cache
	 * 
	 *   \param[in]	none
	 *   \return	List<HitData>
	 *   \exception	none
	 *	
	 *   \sa	GetHitData
	 *			AddToCache
	 *			ClearCache
	 */
	// -----------------------------------------------------------------
	public static List<HitData> GetHitDataCache()
	{
		return hitPointCache;
	}

	// -----------------------------------------------------------------
	/*! \fn	AddToCache
		*   \brief	Add hit data to cache
		* 
		*   \param[in]	HitData hitData
		*   \return	none
		*   \exception	none
		*	
		*   \sa	GetHitDataCache
		*			ClearCache
		*/
	// -----------------------------------------------------------------
	public static void AddToCache(HitData hitData)
	{
		hitPointCache.Add(hitData);
	}

	// Keeps the ray of the DoHit that just ran, with its nearest hit, while hits are drawn.
	private static void CacheHitData(Vector3 point0, Vector3 point1, bool includeObjects, int callType)
	{
		// Nothing is kept unless hit drawing is enabled in the debug settings, so hitPointCache
		// otherwise stays empty.
		if (DebugConfig.settings.drawSimulationHitEvents)
			AddToCache(new HitData() { point0 = point0, point1 = point1, includeObjects = includeObjects ? 1 : 0, callType = callType, contactPt = GetClosestPoint() });
	}

	public static void ClearHitPointCache()
	{
		hitPointCache.Clear();
	}

	public static void ClearCache()
	{
		// Replaces listRaycastCache only; hitPointCache is emptied separately by
		// ClearHitPointCache.
		listRaycastCache = new List<RaycastCache>();
	}

	public static void CheckCache() {
		int unused = 0;
		// Decrements each positive user counter by one, so counters fall toward zero and stay
		// there.
		for(int i = 0; i < listRaycastCache.Count; ++i) {
			RaycastCache rc = listRaycastCache[i];
			if(rc.user > 0) {
				--rc.user;
				++unused;
			}
		}
	}

	// point0 = starting point of ray
	// point1 = ending point of ray
	// includeObjects = whether to include colliders on Prop layer in raycast
	// drawHits = for debugging purposes
	// Returns int indicating whether colliding with object
	public static int DoHit(Vector3 point0, Vector3 point1, bool includeObjects, bool drawHits, int callType)
	{
		LogEvent("DoHit", string.Format("${0} calls", doHitCalls++));
		LogEvent("point0", point0.ToString("F10"));
		LogEvent("point1", point1.ToString("F10"));
		LogEvent("includeObjects", includeObjects.ToString());
		LogEvent("callType", callType.ToString());

		// Cleared before playback may set it, so a live call never reads recorded types.
		hasSerializedHits = false;

		// Cache mask
		if (allHits==null)
		{
			allHits = new RaycastHit[10];
			layerProp = LayerMask.GetMask("Prop");
			layerDefault = LayerMask.GetMask("Default");
			layerStageObject = LayerMask.GetMask("StageObject");
			layerWater = LayerMask.GetMask("Water");
			closestHit = new RaycastHit();
		}

		int mask = 0;
		// Example: callType 1 with includeObjects false casts only against Default, and any
		// callType other than 0 or 1 casts against Water whatever includeObjects is.
		switch (callType) {
			case 0:
				mask = includeObjects ? layerProp : layerDefault;
				break;

			case 1:
				mask = includeObjects ? layerStageObject : layerDefault;
				break;

			default:
				mask = layerWater;
				break;
		}

		// The ray length equals the segment length, so only colliders between the two points are
		// hit; Ray normalizes the direction itself.
		Vector3 rayVec = point1 - point0;
		float rayLen = rayVec.magnitude;
		Ray ray = new Ray(point0, rayVec);

		// Call raycast

		cacheNum = 0;
		// cacheNum is cleared first, so a call with no hits leaves the count at zero and the
		// getters return zeros.
		int numHits = 0;

		RECORDING_MODE mode = recordingManager.GetRecordingMode();
		if (mode == RECORDING_MODE.PLAYBACK)
		{
			SerializedRaycastHit[] hits;

			// Reads a recorded result instead of casting; when none comes back numHits stays zero
			// and nothing is cached.
			RaycastCallResult? result = recordingManager.NextRaycastResult();
			hasSerializedHits = true;
			if (result.HasValue)
			{
				hits = result.Value.hits;
				numHits = hits.Length;
				WriteSerializedHits(hits);
			}
		}
		else
		{
			numHits = Physics.RaycastNonAlloc(ray, allHits, rayLen, mask, QueryTriggerInteraction.Ignore);
		}

		LogEvent("numHits", string.Format("{0}", numHits));

		if (mode == RECORDING_MODE.RECORD)
		{
			// In record mode the live hits of this call go to the recording manager before any
			// filtering.
			recordingManager.RecordRaycastHits(allHits, numHits, callType);
		}

		if (includeObjects)
		{
			// Selection pass: each outer iteration picks the nearest hit strictly farther than the
			// last one picked, so the cache ends up sorted by distance. Example: distances 3, 1, 2
			// give cache order 1, 2, 3 and a return of 3; two hits both at distance 2 are cached
			// once, because the next pass needs a distance above 2.
			float hmin = -1.0f;
			for (int j = 0; j < numHits; j++)
			{
				float minHit = -1;
				bool gotHit = false;
				closestHitIdx = -1;

				for (int i = 0; i < numHits; i++)
				{
					// Get distance of hit locations from starting point of ray
					RaycastHit nextHit = allHits[i];
					float d = nextHit.distance;

					// Save closest hit of the bunch-of-hits evaluated each frame
					if ( d > hmin && (minHit == -1 || d < minHit) ) {
						minHit = nextHit.distance;
						closestHit = nextHit;
						closestHitIdx = i;
						gotHit = true;
					}
				}

				if (gotHit)
				{
					// set hmin = the closest hit we found for this bunch-of-hits
					hmin = closestHit.distance;
					cachePoint[cacheNum] = closestHit.point;
					cacheNormal[cacheNum] = closestHit.normal;

					int hitType = 0;
					if (hasSerializedHits)
					{
						hitType = hitTypes[closestHitIdx];
					}
					else
					{
						HitAttribute hitAttribute = closestHit.transform.gameObject.GetComponent<HitAttribute>();
						if (hitAttribute != null)
							hitType = (int)hitAttribute.Attribute;
					}

					cacheType[cacheNum] = hitType;
					cacheNum++;
				}
			}
			LogEvent("includeObjects: closestHitIdx", $"{closestHitIdx}");
			LogEvent("includeObjects: cacheNum", $"{cacheNum}");
			// Called after the cache is filled so contactPt is this call's nearest point.
			CacheHitData(point0, point1, includeObjects, callType);
			// A count of distinct hit distances, zero when nothing was hit.
			return cacheNum;
		}
		else
		{
			// Keeps the nearest hit whose type passes the filter; hmin is only compared once
			// minHitIdx is set, so its start value has no effect.
			float hmin = 0.0f;
			int minHitIdx = -1;
			int minHitType = -1;

			for (int i=0; i<numHits; i++)
			{
				RaycastHit nextHit = allHits[i];
				int hitType = 0;
				if (hasSerializedHits)
				{
					hitType = hitTypes[i];
				}
				else
				{
					HitAttribute hitAttribute = nextHit.transform.gameObject.GetComponent<HitAttribute>();
					if (hitAttribute != null)
						hitType = (int)hitAttribute.Attribute;
				}
				// At equal distance the earlier hit is kept.
				if (minHitIdx != -1 && nextHit.distance >= hmin) continue;
				// KingWarp and the types after it are skipped, except CameraHit.
				if (hitType >= (int)HitAttribute.eHitAttribute.KingWarp && hitType != (int)HitAttribute.eHitAttribute.CameraHit) continue;
				hmin = nextHit.distance;
				minHitIdx = i;
				minHitType = hitType;
			}

			// This branch caches at most one entry.
			if (minHitIdx != -1)
			{
				cachePoint[cacheNum] = allHits[minHitIdx].point;
				cacheNormal[cacheNum] = allHits[minHitIdx].normal;
				cacheType[cacheNum] = minHitType;
				cacheNum++;
			}
			LogEvent("noObjects: closestHitIdx", $"minHitIdx={minHitIdx}, cacheNum={cacheNum}");
			CacheHitData(point0, point1, includeObjects, callType);
			// The chosen hit's type, or -1 when no hit passed the filter; unlike the other branch,
			// this is not a count.
			return minHitType;
		}
	}

	// return total number of hits cached by the last CollisionHelper.DoHit
	public static int GetHitCount() {
		return cacheNum;
	}

	/// <summary>
	/// An index at or past the count of the last DoHit gives a zero vector; GetImpactNormal follows
	/// the same rule.
	/// </summary>
	public static void GetImpactPoint(int hitIndex, ref float x, ref float y, ref float z)
	{
		if (hitIndex < cacheNum)
		{
			Vector3 point = cachePoint[hitIndex];
			x = point.x;
			y = point.y;
			z = point.z;
		}
		else
		{
			x = 0.0f;
			y = 0.0f;
			z = 0.0f;
		}
	}

	public static void GetImpactNormal(int hitIndex, ref float x, ref float y, ref float z)
	{
		if (hitIndex < cacheNum)
		{
			Vector3 normal = cacheNormal[hitIndex];
			x = normal.x;
			y = normal.y;
			z = normal.z;
		}
		else
		{
			x = 0.0f;
			y = 0.0f;
			z = 0.0f;
		}
	}

	//hitIndex	= index of the hit cached by the last CollisionHelper.DoHit
	//hitAttribute	= receives the attribute of object hit by ray
	public static void GetHitAttribute(int hitIndex, ref int hitAttribute) {
		// Set to 0 first, so an out-of-range index reports attribute 0.
		hitAttribute = 0;
		if (hitIndex < cacheNum) {
			hitAttribute = cacheType[hitIndex];
		}
	}

	#endregion
}
