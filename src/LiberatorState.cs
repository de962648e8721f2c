/*
 * Base state for the Liberator's skills. On enter it caches the Behaviour and BarBehaviour
 * components for subclasses to use.
 */
using EntityStates.Commando.CommandoWeapon;
using RoR2;
using R2API;
using UnityEngine;
using UnityEngine.Networking;
using Path = System.IO.Path;

namespace Liberator
{
    class LiberatorState : EntityStates.BaseSkillState
    {
        public Behaviour behaviour;
        public BarBehaviour barBehaviour;
        public override void OnEnter()
        {
            base.OnEnter();
            behaviour = GetComponent<Behaviour>();
            barBehaviour = GetComponent<BarBehaviour>();
        }
    }
}
