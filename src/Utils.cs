/*
 * Builds the plug-in's content and hands each piece to R2API's ContentAddition as it is made, so
 * the helpers return objects that are already registered. NewGenericSkill wraps each skill
 * definition from NewSkillDef in a one-variant family. Those definitions name, by string, the
 * machines that NewStateMachine adds. Effects, buffs, skins and the character-select display are
 * prepared the same way, and the last two helpers snap a point to a navigation node or flatten a
 * direction. No helper keeps state between calls.
 */
using System.Linq;
using System.Reflection;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Navigation;
using RoR2.Skills;
using UnityEngine;

namespace Liberator
{
    /// <summary>
    /// Helpers that build and register the character's skills, state machines, buffs, effects, skins
    /// and display model.
    /// </summary>
    class Utils
    {
        /// <summary>
        /// nameToken serves as the asset name, the skill name and the name token at once, and
        /// NewGenericSkill derives its family name from it; machine should equal the customName of
        /// a machine on the body, as NewStateMachine sets it.
        /// </summary>
        internal static T NewSkillDef<T>(System.Type state, string machine, int baseMaxStock, float baseRechargeInterval, bool beginSkillCooldownOnSkillEnd, bool canceledFromSprinting, bool fullRestockOnAssign, InterruptPriority interruptPriority, bool isCombatSkill, bool mustKeyPress, bool cancelSprintingOnActivation, int rechargeStock, int requiredStock, int stockToConsume, Sprite icon, string descriptionToken, string nameToken) where T : SkillDef
        {
            T skillDef = ScriptableObject.CreateInstance<T>();
            skillDef.name = nameToken;
            skillDef.skillName = nameToken;
            skillDef.skillNameToken = nameToken;
            skillDef.skillDescriptionToken = descriptionToken;
            skillDef.icon = icon;
            // state is typed only as System.Type, so nothing here checks that it derives from
            // EntityState.
            skillDef.activationState = new SerializableEntityStateType(state);
            skillDef.activationStateMachineName = machine;
            skillDef.baseMaxStock = baseMaxStock;
            skillDef.baseRechargeInterval = baseRechargeInterval;
            skillDef.beginSkillCooldownOnSkillEnd = beginSkillCooldownOnSkillEnd;
            skillDef.canceledFromSprinting = canceledFromSprinting;
            skillDef.fullRestockOnAssign = fullRestockOnAssign;
            skillDef.interruptPriority = interruptPriority;
            skillDef.isCombatSkill = isCombatSkill;
            skillDef.mustKeyPress = mustKeyPress;
            skillDef.cancelSprintingOnActivation = cancelSprintingOnActivation;
            skillDef.rechargeStock = rechargeStock;
            skillDef.requiredStock = requiredStock;
            skillDef.stockToConsume = stockToConsume;
            ContentAddition.AddSkillDef(skillDef);
            return skillDef;
        }

        /// <summary>
        /// Adds a skill slot whose own family holds only the given skill.
        /// </summary>
        internal static GenericSkill NewGenericSkill(GameObject obj, SkillDef skill)
        {
            GenericSkill generic = obj.AddComponent<GenericSkill>();
            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            // skillName is the name token from NewSkillDef, so a token X gives a family named
            // XFamily; two slots made from one skill get two families with that same name.
            family.name = skill.skillName + "Family";
            family.variants = new[] { new SkillFamily.Variant { skillDef = skill } };
            generic._skillFamily = family;
            ContentAddition.AddSkillFamily(family);
            return generic;
        }

        /// <summary>
        /// The machine starts in T and keeps T as its main state, which SetNextStateToMain returns
        /// to, as MeleeSkillState does once its duration is up; name becomes customName, which a
        /// skill's machine name must match.
        /// </summary>
        internal static EntityStateMachine NewStateMachine<T>(GameObject obj, string name) where T : EntityState
        {
            EntityStateMachine machine = obj.AddComponent<EntityStateMachine>();
            machine.customName = name;
            machine.initialStateType = new SerializableEntityStateType(typeof(T));
            machine.mainStateType = new SerializableEntityStateType(typeof(T));
            return machine;
        }

        internal static BuffDef NewBuffDef(string name, bool canStack, bool isHidden, Sprite icon, Color color)
        {
            BuffDef buff = ScriptableObject.CreateInstance<BuffDef>();
            buff.name = name;
            buff.canStack = canStack;
            buff.isHidden = isHidden;
            buff.iconSprite = icon;
            buff.buffColor = color;
            ContentAddition.AddBuffDef(buff);
            return buff;
        }

        /// <summary>
        /// Gives the effect what the effect manager needs and registers it; a positive duration
        /// removes each spawned copy after that time.
        /// </summary>
        internal static void RegisterEffect(GameObject effect, float duration = -1, string soundName = "", bool parentToReferencedTransform = true, bool positionAtReferencedTransform = true, bool applyScale = false)
        {
            EffectComponent component = effect.GetComponent<EffectComponent>();
            // An EffectComponent already on the prefab is reused, so only the four settings below
            // change and its other fields keep their values.
            if (!component)
            {
                component = effect.AddComponent<EffectComponent>();
            }
            if (!effect.GetComponent<VFXAttributes>())
            {
                effect.AddComponent<VFXAttributes>();
            }
            // A duration of 0 or the default -1 adds no timer, so spawned copies stay; each call
            // with a positive duration adds one more DestroyOnTimer to the prefab.
            if (duration > 0)
            {
                effect.AddComponent<DestroyOnTimer>().duration = duration;
            }
            component.soundName = soundName;
            component.parentToReferencedTransform = parentToReferencedTransform;
            component.positionAtReferencedTransform = positionAtReferencedTransform;
            component.applyScale = applyScale;
            ContentAddition.AddEffect(effect);
        }

        internal static Material InstantiateMaterial(Material material)
        {
            // Unity's copy constructor gives an independent material, so edits to the result leave
            // the source unchanged.
            return new Material(material);
        }

        /// <summary>
        /// A skin that shows only the renderer named rendererName.
        /// </summary>
        internal static SkinDefInfo CreateNewSkinDefInfo(SkinnedMeshRenderer[] renderers, GameObject root, string nameToken, string rendererName, CharacterModel.RendererInfo[] rendererInfos)
        {
            // Every renderer gets an activation entry that is true only on an exact name match:
            // with renderers A, B and C and rendererName B, B is switched on and A and C off,
            // while a name that matches none switches all of them off.
            return new SkinDefInfo
            {
                Name = nameToken,
                NameToken = nameToken,
                RootObject = root,
                RendererInfos = rendererInfos,
                GameObjectActivations = renderers.Select(r => new SkinDef.GameObjectActivation { gameObject = r.gameObject, shouldActivate = r.name == rendererName }).ToArray()
            };
        }

        /// <summary>
        /// A copy of the model base for character select; DisplayBehaviour goes on the object that
        /// holds its Animator.
        /// </summary>
        internal static GameObject NewDisplayModel(GameObject modelBase, string name)
        {
            GameObject display = PrefabAPI.InstantiateClone(modelBase, name, false);
            // modelBase must hold an Animator on its root or on an active child; the first one
            // GetComponentInChildren finds is the object that receives DisplayBehaviour.
            display.GetComponentInChildren<Animator>().gameObject.AddComponent<DisplayBehaviour>();
            return display;
        }

        internal static T CopyComponent<T>(T original, GameObject destination) where T : Component
        {
            System.Type type = original.GetType();
            Component copy = destination.AddComponent(type);
            // The copy uses the runtime type, which may be a subclass of T, and copies only public
            // instance fields: properties and non-public fields keep fresh defaults, and reference
            // fields end up sharing the original's objects.
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                field.SetValue(copy, field.GetValue(original));
            }
            return copy as T;
        }

        internal static Vector3 FindNearestNodePosition(Vector3 position, MapNodeGroup.GraphType graphType)
        {
            NodeGraph graph = SceneInfo.instance.GetNodeGraph(graphType);
            NodeIndex node = graph.FindClosestNode(position, HullClassification.Human);
            // The success flag is discarded, so a lookup that finds no node is not reported to the
            // caller.
            graph.GetNodePosition(node, out Vector3 nodePosition);
            return nodePosition;
        }

        /// <summary>
        /// The direction flattened onto the horizontal plane.
        /// </summary>
        internal static Vector3 GetForwardDirection(Vector3 direction)
        {
            // The vertical part is dropped before normalizing: (3, 5, 4) becomes (0.6, 0, 0.8). A
            // direction straight up or down leaves a zero vector, for which Unity's normalized
            // returns (0, 0, 0).
            return new Vector3(direction.x, 0f, direction.z).normalized;
        }
    }
}
