/*
 * Extends the Huntress tracker for this character: it keeps a missile lock-on indicator, plays
 * looping and voice sounds, and runs a periodic marking pass. After 120 seconds, it checks every
 * 0.1 s and marks the first living enemy. That mark is a timed buff added on the server plus a
 * PassiveHighlightBehaviour pointing back at this body. Hook later turns a marked enemy's death
 * into a KillTracker increment.
 */
using RoR2;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.Networking;

namespace Liberator
{
    class Behaviour : HuntressTracker
    {
        Animator animator;

        /// <summary>
        /// Indicator drawn with the Engineer missile tracking prefab. It starts hidden, and
        /// SetTarget shows it.
        /// </summary>
        private Indicator lockon;
        public int maxMissiles;
        private uint ID;

        public ChildLocator bunkerChildLocator;

        public TankBehaviour tankBehaviour;

        /// <summary>
        /// True when a 1.1 unit ray down from the body hits world geometry. BunkerSkillDef uses
        /// this to choose its icon.
        /// </summary>
        public bool grounded
        {
            get => Physics.Raycast(base.transform.position, Vector3.down, 1.1f, LayerIndex.world.mask);
        }

        public float trackerStopwatch = 0f;
        /// <summary>
        /// Starts at 1 so the first check happens on the first tick after the 120 second wait ends.
        /// </summary>
        private float trackerSearchStopwatch = 1f;

        void Awake()
        {
            base.Awake();
            lockon = new Indicator(gameObject, Prefabs.Load<GameObject>("RoR2/Base/Engi/EngiMissileTrackingIndicator.prefab"));
            lockon.active = false;
        }

        void Start()
        {
            base.Start();
            AkBankManager.LoadBankAsync("char_railgunner");
            AkBankManager.LoadBankAsync("char_Engi");
            AkBankManager.LoadBankAsync("char_chef");
            AkBankManager.LoadBankAsync("char_Commando");
            // The returned playing ID is kept so that OnDisable can stop this looping sound.
            ID = AkSoundEngine.PostEvent("Play_Liberator_Idle_Sprint", base.gameObject);
            animator = characterBody.modelLocator.modelTransform.GetComponent<Animator>();
        }

        void FixedUpdate()
        {
            base.FixedUpdate();

            // The 120 second timer resets only when an enemy is actually marked, so with no living
            // enemy the 0.1 s checks keep repeating.
            trackerStopwatch += Time.fixedDeltaTime;
            if (trackerStopwatch >= 120)
            {
                trackerSearchStopwatch += Time.fixedDeltaTime;
                if (trackerSearchStopwatch >= 0.1f)
                {
                    trackerSearchStopwatch = 0f;

                    TeamMask enemyTeam = TeamMask.GetEnemyTeams(base.characterBody.teamComponent.teamIndex);
                    // Takes the first living body of an enemy team in list order, not the nearest.
                    foreach (CharacterBody cb in CharacterBody.instancesList)
                    {
                        if (cb.healthComponent.alive && enemyTeam.HasTeam(cb.teamComponent.teamIndex))
                        {
                            if (NetworkServer.active)
                            {
                                // The buff is added only on the server and lasts 120 seconds. Its
                                // presence is what Hook's death handler and
                                // PassiveHighlightBehaviour check.
                                cb.AddTimedBuff(Prefabs.trackerHighlight, 120);
                            }
                            // Added on every peer so each one can draw the overlay, with attacker
                            // recording who gets the kill credit.
                            cb.gameObject.AddComponent<PassiveHighlightBehaviour>().attacker = base.gameObject;
                            trackerStopwatch = 0f;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Voice lines play only when the config option is on and this peer has authority over the
        /// body.
        /// </summary>
        public void PlayVO(string sound)
        {
            if (!MainPlugin.enableVO.Value || !base.characterBody.hasAuthority)
            {
                return;
            }
            AkSoundEngine.PostEvent(sound, base.gameObject);
        }

        private void OnDisable()
        {
            AkSoundEngine.StopPlayingID(ID);
            base.OnDisable();
        }

        public float knockbackCoeff = 45;
        /// <summary>
        /// Pins the indicator to the tracker's current target, stores the missile count the caller
        /// allows, and returns the target's transform.
        /// </summary>
        public Transform SetTarget(int maxMis)
        {
            lockon.targetTransform = base.trackingTarget.transform;
            lockon.active = true;
            maxMissiles = maxMis;
            return lockon.targetTransform;
        }

        /// <summary>
        /// Hides the indicator and clears its target.
        /// </summary>
        public void ResetTarget()
        {
            lockon.targetTransform = null;
            lockon.active = false;
        }
    }
}
