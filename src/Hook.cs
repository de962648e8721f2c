/*
 * Hooks registers game event and method hooks that connect this character's parts. Damage taken by
 * a highlighted enemy is raised, the character's own hits may critically double, and damage taken
 * fills the victim's BarBehaviour. Knockback is cancelled while the bunker buff is active, marked
 * kills count toward KillTracker, and stat recalculation turns kills, buffs and jump stats into
 * bonuses.
 */
using Mono.Cecil.Cil;
using MonoMod.Cil;
using RoR2;
using UnityEngine;

namespace Liberator
{
    class Hook
    {
        internal static void Hooks()
        {
            R2API.RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
            On.RoR2.HealthComponent.TakeDamage += HealthComponent_TakeDamage;
            On.RoR2.HealthComponent.TakeDamageForce_DamageInfo_bool_bool += HealthComponent_TakeDamageForce_DamageInfo_bool_bool;
            On.RoR2.HealthComponent.TakeDamageForce_Vector3_bool_bool += HealthComponent_TakeDamageForce_Vector3_bool_bool;
            GlobalEventManager.onCharacterDeathServer += GlobalEventManager_onCharacterDeathServer;
        }

        /// <summary>
        /// Server death event: a victim still carrying the tracker buff credits one kill to the
        /// master of the body recorded in its PassiveHighlightBehaviour.
        /// </summary>
        private static void GlobalEventManager_onCharacterDeathServer(DamageReport damageReport)
        {
            if (damageReport.victimBody)
            {
                if (damageReport.victimBody.HasBuff(Prefabs.trackerHighlight))
                {
                    PassiveHighlightBehaviour ph = damageReport.victimBody.GetComponent<PassiveHighlightBehaviour>();
                    if (ph)
                    {
                        if (ph.attacker)
                        {
                            CharacterBody cb = ph.attacker.GetComponent<CharacterBody>();
                            if (cb)
                            {
                                KillTracker kt = cb.master.GetComponent<KillTracker>();
                                if (kt)
                                {
                                    // Goes through the SyncVar setter, so the new count is flagged
                                    // for replication.
                                    kt.NetworkkillCount++;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While the bunker buff is active, the force becomes zero and air control is not disabled;
        /// the original method still runs.
        /// </summary>
        private static void HealthComponent_TakeDamageForce_Vector3_bool_bool(On.RoR2.HealthComponent.orig_TakeDamageForce_Vector3_bool_bool orig, HealthComponent self, Vector3 force, bool alwaysApply, bool disableAirControlUntilCollision)
        {
            if (self.body)
            {
                if (self.body.HasBuff(Prefabs.bunkerBuff))
                {
                    force = Vector3.zero;
                    disableAirControlUntilCollision = false;
                }
            }
            orig(self, force, alwaysApply, disableAirControlUntilCollision);
        }

        /// <summary>
        /// Same rule as the Vector3 overload, applied to the force carried inside the DamageInfo.
        /// </summary>
        private static void HealthComponent_TakeDamageForce_DamageInfo_bool_bool(On.RoR2.HealthComponent.orig_TakeDamageForce_DamageInfo_bool_bool orig, HealthComponent self, DamageInfo damageInfo, bool alwaysApply, bool disableAirControlUntilCollision)
        {
            if (self.body)
            {
                if (self.body.HasBuff(Prefabs.bunkerBuff))
                {
                    damageInfo.force = Vector3.zero;
                    disableAirControlUntilCollision = false;
                }
            }
            orig(self, damageInfo, alwaysApply, disableAirControlUntilCollision);
        }

        

        private static void HealthComponent_TakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damageInfo)
        {
            // Bodies with the bunker highlight buff take 25% more damage, for example 40 becomes
            // 50.
            if (self.body.HasBuff(Prefabs.passiveHighlight))
            {
                damageInfo.damage *= 1.25f;
            }
            if (damageInfo.attacker)
            {
                if (damageInfo.procCoefficient > 0)
                {
                    CharacterBody attacker = damageInfo.attacker.GetComponent<CharacterBody>();
                    if (attacker)
                    {
                        if (attacker.baseNameToken == "LIBERATOR_NAME")
                        {
                            // Crit chance is 30% plus 5% of the attacker's full shield: a
                            // 400-point shield gives 30 + 20 = 50%. A successful roll doubles the
                            // damage, and it is applied after the highlight bonus.
                            float crit = 30;
                            crit += attacker.healthComponent.fullShield * 0.05f;
                            float multi = 2;
                            if (RoR2.RoR2Application.rng.RangeFloat(0, 100) <= crit)
                            {
                                damageInfo.damage *= multi;
                            }
                        }
                    }
                }
            }
            orig(self, damageInfo);
            // Runs after the original call so that rejected hits, such as blocked ones, don't
            // charge the bar.
            if (!damageInfo.rejected && damageInfo.procCoefficient > 0)
            {
                BarBehaviour barBehaviour = self.GetComponent<BarBehaviour>();
                if (barBehaviour)
                {
                    if (barBehaviour.barActive && !barBehaviour.maxBar)
                    {
                        // Every accepted hit with a positive proc coefficient adds 5 to the
                        // damaged body's own bar, so about 20 hits fill it from empty. AddBar
                        // itself returns early off the server.
                        barBehaviour.AddBar(5);
                    }
                }
            }
        }

        private static void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, R2API.RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (sender.master)
            {
                KillTracker kt = sender.master.GetComponent<KillTracker>();
                if (kt && kt.killCount > 0)
                {
                    // Each credited kill adds 2% to health, damage, move speed and attack speed:
                    // 10 kills give +0.2 to each.
                    int kills = kt.killCount;
                    float bonus = 0.02f * kills;
                    args.healthMultAdd += bonus;
                    args.damageMultAdd += bonus;
                    args.moveSpeedMultAdd += bonus;
                    args.attackSpeedMultAdd += bonus;
                    Debug.LogWarning(kt.killCount);
                }
            }
            // The invis buff adds 0.75 to the move speed reduction.
            if (sender.HasBuff(Prefabs.invisBuff))
            {
                args.moveSpeedReductionMultAdd += 0.75f;
            }
            // The bunker buff adds 100 armor and 0.75 regen; the armor also widens
            // BunkerBehaviour's radius.
            if (sender.HasBuff(Prefabs.bunkerBuff))
            {
                args.armorAdd += 100f;
                args.regenMultAdd += 0.75f;
            }
            if (sender.baseNameToken == "LIBERATOR_NAME")
            {
                // Base shield is raised by the body's full health as read when the hook runs.
                args.baseShieldAdd += sender.healthComponent.fullHealth;
                args.moveSpeedMultAdd += 0.1f * sender.maxJumpCount;
                if (sender.inventory)
                {
                    // With 1 max jump and 2 jump boost items, move speed gains 0.1 above plus 0.3
                    // + 0.1 here, for a total of +0.5.
                    args.moveSpeedMultAdd += sender.inventory.GetItemCount(RoR2.RoR2Content.Items.JumpBoost) * 0.15f + 0.1f * sender.maxJumpCount;
                }
            }
        }
    }
}
