/*
 * Drives a tank model that follows baseBody. Each physics tick it picks the nearest living enemy
 * within a speed-scaled radius and drops it when it dies or leaves that radius. LateUpdate then
 * turns the turret bone toward that target. It also copies movement parameters from baseAnimator,
 * scrolls the tread texture in the direction of travel, and shows sprint effects while moving.
 */
using RoR2;
using UnityEngine;

namespace Liberator
{
    class TankBehaviour : MonoBehaviour
    {
        public float baseTextureSpeed = 2f;

        Animator animator;
        public Animator baseAnimator;
        public CharacterBody baseBody;
        public ChildLocator childLocator;
        public HurtBox target;
        Material treadsMat;
        PrintController printController;
        GameObject sprintEffectPositions;
        Transform turretBone;

        float stopwatch = 1f;
        SphereSearch search = new SphereSearch();

        /// <summary>
        /// Scales with the speed ratio: with a base radius of 25, a move speed of 14 and a base of
        /// 7, the radius is 50.
        /// </summary>
        float radius
        {
            get
            {
                return baseRadius * (baseBody.moveSpeed / baseBody.baseMoveSpeed);
            }
        }
        public float baseRadius = 25f;

        void Awake()
        {
            animator = base.GetComponent<Animator>();
            childLocator = base.GetComponent<ChildLocator>();
        }

        void Start()
        {
            // Start runs after Awake has found the ChildLocator, which both lookups depend on.
            this.turretBone = this.childLocator.FindChild("turretBone");
            this.sprintEffectPositions = this.childLocator.FindChild("sprintEffectPositions").gameObject;
            this.printController = base.GetComponent<PrintController>();
            // Treads are scrolled only if the print controller has at least one renderer pair, and
            // the first material is used.
            if (this.printController.rendererMaterialPairs != null && this.printController.rendererMaterialPairs.Length > 0)
            {
                this.treadsMat = this.printController.rendererMaterialPairs[0].material;
            }
        }

        public bool disableByDistance = false;

        /// <summary>
        /// Aiming in LateUpdate applies the turret direction after the animator has posed the
        /// bones.
        /// </summary>
        void LateUpdate()
        {
            if (target)
            {
                turretBone.forward = (target.transform.position - turretBone.position).normalized;
            }
        }

        public float attentionTime = 3f;

        void FixedUpdate()
        {
            // Extra drop when disableByDistance is set; the check below drops far targets either
            // way.
            if (target && disableByDistance)
            {
                if (Vector3.Distance(target.transform.position, baseBody.transform.position) > radius)
                {
                    target = null;
                }
            }
            
            // The timer resets only when a search runs, so with a target held it keeps growing and
            // a search happens right away once the target is lost.
            stopwatch += Time.fixedDeltaTime;

            // A dead or out-of-range target is cleared before the search, so it can be replaced on
            // the same tick.
            bool dead = target && !target.healthComponent.alive;
            bool far = target && Vector3.Distance(baseBody.transform.position, target.transform.position) > radius;
            if (dead || far)
            {
                target = null;
            }

            // Searches at most every 0.1 s and only when there is no target.
            if (stopwatch >= 0.1f && !target)
            {
                stopwatch = 0f;
                search.origin = baseBody.transform.position;
                search.radius = radius;
                search.mask = LayerIndex.entityPrecise.mask;
                // Enemy hurt boxes, one per entity, sorted by distance, so the loop below picks
                // the nearest one still alive.
                HurtBox[] hurtBoxes = search.RefreshCandidates().FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(this.baseBody.teamComponent.teamIndex)).FilterCandidatesByDistinctHurtBoxEntities().OrderCandidatesByDistance().GetHurtBoxes();

                foreach (HurtBox hurtBox in hurtBoxes)
                {
                    if (hurtBox.healthComponent.alive)
                    {
                        target = hurtBox;
                        break;
                    }
                }
            }

            // Without a base animator, the animation, tread and sprint effect updates are skipped.
            if (baseAnimator)
            {
                bool isMoving = baseAnimator.GetBool("isMoving");
                animator.SetBool("isMoving", isMoving);
                animator.SetFloat("walkSpeed", baseAnimator.GetFloat("walkSpeed"));
                if (treadsMat && isMoving)
                {
                    bool moveDir = baseAnimator.GetFloat("forwardSpeed") > 0;
                    // The offset grows with the speed ratio: at base speed with a texture speed of
                    // 2, it moves 2 × 1 × fixedDeltaTime per tick, backwards when forwardSpeed is
                    // not positive.
                    Vector2 offset = Vector2.up * baseTextureSpeed * (baseBody.moveSpeed / baseBody.baseMoveSpeed) * Time.fixedDeltaTime;
                    treadsMat.SetTextureOffset("_MainTex", treadsMat.GetTextureOffset("_MainTex") + (offset * (moveDir ? 1 : -1)));
                }
                // Sprint effect positions are shown exactly while the base animator reports
                // movement.
                sprintEffectPositions.SetActive(isMoving);
            }
        }
    }
}
