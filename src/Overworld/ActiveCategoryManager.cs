using System.Collections.Generic;
using System.Linq;
using PMod.Category;
using PMod.Save;

namespace PMod.Overworld
{
    
    /*
    // To set an active category for a level, call these methods:
    //   OnMissionHover()
    //   OnEarchObjectExit()
    */
    internal class ActiveCategoryManager
    {
        private DefineEnum.GAMEINFO_MIS? hoveredMission;
        private CATEGORY_TAG activeCategoryTag;
        private CATEGORY_TAG activeCategoryBeforeHover;
        private bool advancedCategoryDuringHover = false;

        // Used to reset active category when playing recording while overworld is open
        private DefineEnum.GAMEINFO_MIS? hoveredPrePlayback;
        private CATEGORY_TAG categoryPrePlayback;
        private bool inPlayback = false;

        private GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
        private XmlSaveFile saveFile = SingletonMonoBehaviour<XmlSaveFile>.Instance;
        private EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;

        /// <summary>
        /// Starts on the first category of the enabled groups and its first mission. Any failure,
        /// such as an empty list, falls back to ANY and MAS1.
        /// </summary>
        public ActiveCategoryManager()
        {
            try
            {
                activeCategoryTag = CategoryHelper.CategoriesInActiveGroups()[0];
                DefineEnum.GAMEINFO_MIS firstMission = CategoryHelper.GetCategoryMissions(activeCategoryTag)[0];
                gWork.playMission = firstMission;
            }
            catch
            {
                activeCategoryTag = CATEGORY_TAG.ANY;
                gWork.playMission = DefineEnum.GAMEINFO_MIS.MAS1;
            }
        }

        public void OnMissionHover(DefineEnum.GAMEINFO_MIS mission)
        {
            // Assumes this function is called even if the mission doesn't change upon hover
            hoveredMission = mission;

            // Sometimes the levels are selected for the purpose of viewing scores, e.g. in the PC dlc levels or armor/essence levels.
            // In this case we want to update the 
            //   gWork.playMission
            //   activeCategoryTag
            // to match the selected level.
            // Saves the category so that leaving the hovered object can restore it.
            activeCategoryBeforeHover = activeCategoryTag;
            if (!CategoryHelper.IsMissionInCategory(activeCategoryTag, mission))
            {
                CATEGORY_TAG categoryForMission = CategoryHelper.GetInitialCategoryTag(
                    ActiveCategoryGroupTags(), mission
                );
                SetActiveCategory(categoryForMission);
            }
            
            // Resets on every hover, so only advances made after this hover count.
            advancedCategoryDuringHover = false;
        }

        public void OnEarchObjectExit()
        {
            CATEGORY_TAG nextCategoryTag = activeCategoryTag;

            // Clears the hover so that ActiveMission falls back to gWork.playMission.
            hoveredMission = default(DefineEnum.GAMEINFO_MIS?);
            if (!advancedCategoryDuringHover)
            {
                nextCategoryTag = activeCategoryBeforeHover;
            }

            // The first category relevant to the mission is used, so
            // GetCategoriesRelevantToMission must not return an empty list here.
            if (!CategoryHelper.IsMissionInCategory(nextCategoryTag, ActiveMission()))
            {
                // When you return to earth, the active category tag defaults to category
                // relevant to mission in global scope.
                nextCategoryTag = CategoryHelper.GetCategoriesRelevantToMission(
                    ActiveCategoryGroupTags(),
                    ActiveMission()
                )[0];
            }

            // Emits the change event only when the tag actually changes.
            if (nextCategoryTag != activeCategoryTag)
            {
                SetActiveCategory(nextCategoryTag);
            }
        }

        public void OnMissionConfirm(DefineEnum.GAMEINFO_MIS mission)
        {
            hoveredMission = null;
            gWork.playMission = mission;
        }

        public void OnOverworldStart()
        {
            if (inPlayback)
            {
                EndPlayback();
            }
        }

        /// <summary>
        /// Saves the hover and category so EndPlayback can restore them. A second StartPlayback
        /// before EndPlayback would overwrite the saved values.
        /// </summary>
        public void StartPlayback(DefineEnum.GAMEINFO_MIS mission)
        {
            hoveredPrePlayback = hoveredMission;
            categoryPrePlayback = activeCategoryTag;

            hoveredMission = mission;
            activeCategoryTag = CategoryHelper.EndlessTagForMission(mission);

            inPlayback = true;
        }

        public void EndPlayback()
        {
            hoveredMission = hoveredPrePlayback;
            activeCategoryTag = categoryPrePlayback;

            inPlayback = false;
        }

        public void AdvanceActiveCategory()
        {
            advancedCategoryDuringHover = true;
            CATEGORY_TAG nextCategoryTag = CategoryHelper.GetNextCategoryTag(
                ActiveCategoryGroupTags(),
                ActiveMission(),
                ActiveCategoryTag()
            );
            // Updates the restore target too, so leaving the hover keeps the category the player
            // advanced to.
            activeCategoryBeforeHover = nextCategoryTag;
            SetActiveCategory(nextCategoryTag);
        }
        
        public void SetActiveCategory(CATEGORY_TAG tag)
        {
            activeCategoryTag = tag;
            eventBus.Emit(RUN_ID_EVENT.OVERWORLD_CATEGORY_CHANGE, ActiveRunID());
        }

        public List<CATEGORY_GROUP_TAG> ActiveCategoryGroupTags()
        {
            return saveFile.saveData.modOptions.enabledCategoryGroups;
        }

        /// <summary>
        /// Getters run the sanity check first, which may rewrite the category or gWork.playMission
        /// and emit an event.
        /// </summary>
        public CATEGORY_TAG ActiveCategoryTag()
        {
            SanityCheckActiveSelections();
            return activeCategoryTag;
        }
        /// <summary>
        /// A hovered mission takes precedence over the confirmed play mission.
        /// </summary>
        private DefineEnum.GAMEINFO_MIS ActiveMission()
        {
            return hoveredMission ?? gWork.playMission;
        }
        public DefineEnum.GAMEINFO_MIS SafeActiveMission()
        {
            SanityCheckActiveSelections();
            return ActiveMission();
        }

        public DefineEnum.GAMEINFO_MIS? HoveredMission()
        {
            SanityCheckActiveSelections();
            return hoveredMission;
        }

        public RunID ActiveRunID()
        {
            return new RunID(SafeActiveMission(), ActiveCategoryTag());
        }

        private void SanityCheckActiveSelections()
        {
            // Ensures selections are selected only from enabled groups,
            // and the selected mission is part of the selected category.

            List<CATEGORY_GROUP_TAG> activeCategoryGroupTags = ActiveCategoryGroupTags();
            DefineEnum.GAMEINFO_MIS mission = ActiveMission();

            CATEGORY_TAG[] openCategories = CategoryHelper.CategoriesInActiveGroups();
            if (!openCategories.Contains(activeCategoryTag))
            {
                // Falls back to the first category of the first enabled group, so at least one
                // group must be enabled. The event is emitted after the mission is set, so
                // listeners receive a consistent RunID.
                activeCategoryTag = CategoryHelper.CategoriesInGroup(activeCategoryGroupTags[0])[0];
                gWork.playMission = CategoryHelper.GetCategoryMissions(activeCategoryTag)[0];
                eventBus.Emit(RUN_ID_EVENT.OVERWORLD_CATEGORY_CHANGE, ActiveRunID());
            }
            else if (!CategoryHelper.IsMissionInCategory(activeCategoryTag, mission))
            {
                if (hoveredMission != null)
                {
                    // The hovered mission wins, so the category follows it, as on a hover.
                    SetActiveCategory(CategoryHelper.GetInitialCategoryTag(activeCategoryGroupTags, mission));
                }
                else
                {
                    gWork.playMission = CategoryHelper.GetCategoryMissions(activeCategoryTag)[0];
                }
            }
        }
    }
}
