using System.Collections.Generic;
using UnityEngine;

namespace PMod.Cursed
{
    /// <summary>
    /// Shuffles where the loaded areas' props stand before the simulation places them: every prop
    /// that is not a reserve prop or a child of another prop takes the place of another one.
    /// </summary>
    class Randomizer : SingletonMonoBehaviour<Randomizer>
    {
        private GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
        private System.Random random = new System.Random();

        public bool SHOULD_RANDOMIZE = false;

        public void Randomize()
        {
            var props = new List<AttachableProp>();
            foreach (GameObject area in gWork.objSceneTop)
            {
                if (area == null)
                {
                    continue;
                }
                foreach (AttachableProp prop in area.GetComponentsInChildren<AttachableProp>(true))
                {
                    if (!prop.isReserve && !prop.parentProp)
                    {
                        props.Add(prop);
                    }
                }
            }

            // Fisher-Yates over the positions; each prop keeps its own rotation and scale.
            var positions = props.ConvertAll(p => p.transform.position);
            for (int i = positions.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                (positions[i], positions[j]) = (positions[j], positions[i]);
            }
            for (int i = 0; i < props.Count; i++)
            {
                props[i].transform.position = positions[i];
            }
        }
    }
}
