/*
 * A category that is complete once the country scroller reports at least 195 attached objects. It
 * is scored by elapsed time and is tied only to the ending mission. CheckCompleted looks up the
 * CountryScroller lazily. The first call only stores the lookup and returns false, and later calls
 * compare the scroller's count with the limit.
 */
using System;
using PMod.Score;

namespace PMod.Category {
    public class AllCountries : AbstractCategory {
        
        public override CATEGORY_TAG GetCategoryTag() { return CATEGORY_TAG.ALL_COUNTRIES; }

        private const int MAX_COUNTRIES = 195;

        public override string GetName(RunID runId) { return GetBaseName();  }

        /// <summary>
        /// The localized format string gets the same 195 that CheckCompleted uses as its threshold,
        /// so the shown count and the completion rule always agree.
        /// </summary>
        public override string GetBaseName() { return String.Format(PModStrings.GetLocalString("PMOD_040"), MAX_COUNTRIES); }

        private CountryScroller countryScroller = null;

        private DefineEnum.GAMEINFO_MIS[] relevantMissions = { DefineEnum.GAMEINFO_MIS.ENDING };

        public override DefineEnum.GAMEINFO_MIS[] GetRelevantMissions() { return this.relevantMissions; }

        public override AbstractScore GetScore() { return gameplay.CurrentTimeScore(); }

        public override SCORE_TAG GetScoreTag() { return SCORE_TAG.TIME; }

        public override bool CheckCompleted() {
            if (this.countryScroller == null) {
                // If no CountryScroller exists yet, the field stays null and the lookup is tried
                // again on the next call.
                this.countryScroller = UnityEngine.Object.FindObjectOfType<CountryScroller>();
                return false;              
            } else {

                return this.countryScroller.GetAttachedMonoCount() >= AllCountries.MAX_COUNTRIES;
            }
        

        }
        
    }
    
}
