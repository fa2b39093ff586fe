/*
 * Holds hand-written route guides, each a list of GuideStep objects built from object control
 * indices, path coordinates and size thresholds. GetRouteGuideData picks the builder for a
 * mission, and each call builds fresh step and hint objects.
 */
using UnityEngine;
using System.Collections.Generic;


namespace PMod.Guide.Data
{
     static class AnyPctGuides
    {
        private static RouteGuideData Mas1()
        {
            RouteGuideData data = new RouteGuideData();
            // RouteGuide runs these five steps in order. A step ends as soon as any one of its
            // conditions is satisfied, so the first and last steps finish on size alone even
            // though they tint objects. Indices passed as omitFromPath are still tinted but left
            // out of the drawn line. The second step's path is a fixed list of world positions.
            // The last step draws through only four of its ten tinted objects.
            var stepsList = new List<GuideStep>()
            {
                new GuideStep(
                    GuideStepHelper.ObjectsHints(new int[]{
                        235, 301, 190, 208, 636, 637, 638, 639, 210, 209, 194
                    }, omitFromPath: new int[] { 637, 638, 639 }),
                    new SizeCondition(5.8f)
                ),
                new GuideStep(
                    new List<GuideHint>
                    {
                        new TintedObjectsGuideHint(new int[] {191, 646, 647, 648, 649, 650, 651, 652, 653}),
                        new PathGuideHint(new List<Vector3>() {
                            new Vector3(.053f, -.255f, -.561f),
                            new Vector3(.530f, -.255f, -1.036f),
                            new Vector3(1.467f, -.593f, -1.923f),
                        })
                    },
                    new List<GameCondition>
                    {
                        new ObjectsCondition(new int[] {646, 647, 648, 649, 650, 651, 652, 653}),
                        new SizeCondition(7),
                    }
                ),
                GuideStepHelper.ObjectsStep(new int[]{
                    100, 656, 98, 664, 406, 350, 351, 349, 352, 353
                }, omitFromPath: new int[] {98, 406}),
                GuideStepHelper.ObjectsStep(new int[]{
                    64, 66, 63, 177, 178, 180, 181, 325,
                }),
                new GuideStep(
                    new List<GuideHint>
                    {
                        new TintedObjectsGuideHint(new int[] {162, 170, 161, 312, 311, 310, 309, 308, 307, 306}),
                        new ObjectPathGuideHint(new int[] {162, 170, 161, 311}),
                    },
                    new SizeCondition(10)
                ),
            };
            data.steps = stepsList;
            return data;
        }

        public static RouteGuideData? GetRouteGuideData(DefineEnum.GAMEINFO_MIS mission) {
            // Only MAS1 has a guide; every other mission returns null.
            switch (mission) {
                case DefineEnum.GAMEINFO_MIS.MAS1:
                    return Mas1();
            }
            return null;
        }
    }
}
