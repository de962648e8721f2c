/*
 * Custom skill definitions. Each one caches a component from the skill's owner when the skill is
 * assigned and reads it later. BunkerSkillDef picks its icon from the sprinting and grounded
 * states. BarSkillDef lets its skill run only when BarBehaviour's value has reached 100.
 */
using UnityEngine;
using RoR2.Skills;
using JetBrains.Annotations;
using RoR2;
using BepInEx.Configuration;
using System.Diagnostics;
using UnityEngine.Networking;

namespace Liberator
{
    internal class BunkerSkillDef : SkillDef
    {
        /// <summary>
        /// Called when the skill is put in a slot; the owner's Behaviour is fetched once here
        /// instead of every frame.
        /// </summary>
        public override BaseSkillInstanceData OnAssigned([NotNull] GenericSkill skillSlot)
        {
            return new InstanceData
            {
                behaviour = skillSlot.GetComponent<Behaviour>()
            };
        }

        /// <summary>
        /// Both icons are looked up in the asset bundle on each access.
        /// </summary>
        private static Sprite groundedIcon => Assets.Load<Sprite>("bunkerSpecial");
        private static Sprite sprintingIcon => Assets.Load<Sprite>("tankSpecial");

        public override Sprite GetCurrentIcon(GenericSkill skillSlot)
        {
            var currentData = (InstanceData)skillSlot.skillInstanceData;
            var behaviour = currentData.behaviour;

            // Sprinting takes priority over being grounded when both are true.
            if (skillSlot.characterBody.isSprinting)
            {
                return sprintingIcon;
            }

            // Uses Behaviour's downward raycast; in the air the base icon is used.
            if (behaviour.grounded)
            {
                return groundedIcon;
            }

            return base.GetCurrentIcon(skillSlot);
        }

        private class InstanceData : BaseSkillInstanceData
        {
            public Behaviour behaviour;
        }
    }

    class BarSkillDef : SkillDef
    {
        public override BaseSkillInstanceData OnAssigned([NotNull] GenericSkill skillSlot)
        {
            return new InstanceData
            {
                behaviour = skillSlot.GetComponent<BarBehaviour>()
            };
        }

        /// <summary>
        /// A value of 100 is the bar's maximum, so the skill is executable only with a full bar.
        /// </summary>
        internal static bool IsExecutable([NotNull] GenericSkill skillSlot)
        {
            var currentData = (InstanceData)skillSlot.skillInstanceData;
            var behaviour = currentData.behaviour;
            
            return behaviour.CurrentBarValue() >= 100;
        }

        /// <summary>
        /// Both the bar check and the normal skill checks must pass, for firing and for the ready
        /// display alike.
        /// </summary>
        public override bool CanExecute([NotNull] GenericSkill skillSlot)
        {
            return IsExecutable(skillSlot) && base.CanExecute(skillSlot);
        }

        public override bool IsReady([NotNull] GenericSkill skillSlot)
        {
            return base.IsReady(skillSlot) && IsExecutable(skillSlot);
        }

        private class InstanceData : BaseSkillInstanceData
        {
            public BarBehaviour behaviour;
        }
    }
}
