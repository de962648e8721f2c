/*
 * Plays the standard death sequence, then spawns three explosion effects at the model's "center"
 * child.
 */
using EntityStates;
using UnityEngine;
using RoR2;

namespace Liberator
{
    class DeathState : EntityStates.Commando.DeathState 
    {
        public override void OnEnter()
        {
            base.OnEnter();
            Vector3 pos = FindModelChild("center").position;
            // The false argument keeps these effects from being sent over the network, so each
            // machine spawns its own copy.
            EffectManager.SimpleEffect(Prefabs.Load<GameObject>("RoR2/Base/Common/VFX/OmniExplosionVFXDroneDeath.prefab"), pos, Quaternion.identity, false);
            EffectManager.SimpleEffect(Prefabs.Load<GameObject>("RoR2/Base/LemurianBruiser/OmniExplosionVFXLemurianBruiserFireballImpact.prefab"), pos, Quaternion.identity, false);
            EffectManager.SimpleEffect(Prefabs.Load<GameObject>("RoR2/Base/Toolbot/CryoCanisterExplosionPrimary.prefab"), pos, Quaternion.identity, false);
        }
    }
}
