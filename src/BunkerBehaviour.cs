/*
 * Runs on a deployed bunker tied to baseBody. Every 0.25 s it does two things. It heals allies
 * within armor / 2 units, with a line drawn to each one. It also marks enemies in the same radius
 * with a short highlight buff and overlay. The heal lines are kept in a dictionary keyed by health
 * component; entries are added when an ally enters range and destroyed when it leaves or
 * disappears. The heal amount and the buff are applied only on the server, while the lines and
 * overlays are created on every peer.
 */
using RoR2;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Liberator
{
    class BunkerBehaviour : MonoBehaviour
    {
        public Material bunkerMat;
        
        private float stopwatch = 0f;
        private float healStopwatch = 0f;

        /// <summary>
        /// One line object per healed ally. The key is what stops a second line from being made on
        /// later ticks.
        /// </summary>
        private Dictionary<HealthComponent, GameObject> heals = new Dictionary<HealthComponent, GameObject>();

        /// <summary>
        /// Without a base body the whole update is skipped, since both the radius and the healing
        /// come from its stats.
        /// </summary>
        public CharacterBody baseBody;

        private void Start()
        {
        }

        void FixedUpdate()
        {
            if (!baseBody)
            {
                return;
            }
            healStopwatch += Time.fixedDeltaTime;
            if (healStopwatch >= 0.25f)
            {
                healStopwatch = 0f;
                // The radius grows with the owner's armor. With the +100 armor that Hook grants
                // under the bunker buff, for example, it becomes at least 50 units.
                float healRadius = baseBody.armor / 2;
                foreach (TeamComponent member in TeamComponent.GetTeamMembers(baseBody.teamComponent.teamIndex))
                {
                    if (member.body.healthComponent.alive && (Vector3.Distance(member.transform.position, base.transform.position) <= healRadius))
                    {
                        // Only allies not yet tracked get a line, so each ally has at most one at
                        // a time.
                        if (!heals.ContainsKey(member.body.healthComponent))
                        {
                            GameObject line = GameObject.Instantiate<GameObject>(Prefabs.healLine);
                            // The line runs from the owner's core to the ally's core transform,
                            // falling back to the ally's root transform.
                            line.GetComponent<LineBetweenTransforms>().transformNodes = new Transform[] { baseBody.coreTransform, member.body.coreTransform ? member.body.coreTransform : member.body.transform };
                            heals.Add(member.body.healthComponent, line);
                        }
                    }
                    
                }
                // Removals are collected first and applied after the loop, because the dictionary
                // cannot be changed while it is being enumerated.
                List<HealthComponent> toRemove = new List<HealthComponent>();
                foreach (KeyValuePair<HealthComponent, GameObject> kvp in heals)
                {
                    // Entries go when the ally object is gone or has moved beyond the radius.
                    if (!kvp.Key || Vector3.Distance(kvp.Key.transform.position, base.transform.position) > healRadius)
                    {
                        toRemove.Add(kvp.Key);
                    }
                    else if (NetworkServer.active)
                    {
                        // The heal scales with the owner's health plus shield relative to twice
                        // its base max health. For example, with base 100, health 300 and shield
                        // 300: cap 200, healMod 3, and healingAmount 240. A 500-health ally gets
                        // min(240, 500 × 0.01 × 3) = 15 per tick.
                        float maxHealCap = baseBody.baseMaxHealth * 2;
                        float fullHealth = baseBody.healthComponent.fullHealth + baseBody.healthComponent.fullShield;
                        float healingAmount = fullHealth * 0.4f;
                        float healMod = fullHealth / maxHealCap;
                        // Passing a fresh ProcChainMask and true as the final argument to Heal.
                        kvp.Key.Heal(Math.Min(healingAmount, kvp.Key.fullCombinedHealth * 0.01f * healMod), new ProcChainMask(), true);
                    }
                }
                foreach (HealthComponent hc in toRemove)
                {
                    GameObject.Destroy(heals[hc]);
                    heals.Remove(hc);
                }
            }
            
            // Separate timer for the enemy marking pass, using the same 0.25 s period and the same
            // armor-based radius.
            stopwatch += Time.fixedDeltaTime;
            if (stopwatch >= 0.25f)
            {
                stopwatch = 0f;
                SphereSearch sphereSearch = new SphereSearch();
                sphereSearch.origin = base.transform.position;
                sphereSearch.radius = baseBody.armor / 2;
                sphereSearch.mask = LayerIndex.entityPrecise.mask;
                HurtBox[] hurtBoxes = sphereSearch.RefreshCandidates().FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(baseBody.teamComponent.teamIndex)).FilterCandidatesByDistinctHurtBoxEntities().GetHurtBoxes();

                foreach (HurtBox hurtBox in hurtBoxes)
                {

                    if (hurtBox.healthComponent.alive)
                    {
                        if (NetworkServer.active)
                        {
                            // The 0.25 s buff matches the pass period, so an enemy stays marked
                            // only while it stays in range. Hook makes marked enemies take 25%
                            // more damage.
                            hurtBox.healthComponent.body.AddTimedBuff(Prefabs.passiveHighlight, 0.25f);
                        }
                        ModelLocator modelLocator = hurtBox.healthComponent.GetComponent<ModelLocator>();
                        if (modelLocator)
                        {
                            if (modelLocator.modelTransform)
                            {
                                CharacterModel characterModel = modelLocator.modelTransform.GetComponent<CharacterModel>();
                                if (characterModel)
                                {
                                    // The overlay needs a CharacterModel on the enemy's model, so
                                    // enemies without one get the buff but no visual.
                                    TemporaryOverlayInstance temporaryOverlay = TemporaryOverlayManager.AddOverlay(hurtBox.healthComponent.gameObject);
                                    temporaryOverlay.originalMaterial = Prefabs.bunkerHighlightOverlay;
                                    temporaryOverlay.destroyComponentOnEnd = true;
                                    temporaryOverlay.animateShaderAlpha = true;
                                    temporaryOverlay.alphaCurve = AnimationCurve.Constant(0, 1, 1);
                                    // Lasting 0.27 s, slightly longer than the 0.25 s period, so
                                    // the overlay from the next pass starts before the previous
                                    // one ends.
                                    temporaryOverlay.duration = 0.27f;
                                    temporaryOverlay.AddToCharacterModel(characterModel);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Destroys every remaining heal line and the bunker material along with the bunker.
        /// </summary>
        void OnDestroy()
        {
            foreach (KeyValuePair<HealthComponent, GameObject> kvp in heals)
            {
                UnityEngine.Object.Destroy(kvp.Value);
            }
            UnityEngine.Object.Destroy(bunkerMat);
        }
    }
}
