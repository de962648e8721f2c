// Stand-in for the game's body parts, models, skins, overlays, camera and HUD components. Not the
// game: the motor moves on a flat floor at y = 0, the rest mostly hold their values.
using System;
using System.Collections.Generic;
using System.Linq;
using KinematicCharacterController;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public struct CharacterGravityParameters { public int channeledAntiGravityGranterCount; }
    public struct CharacterFlightParameters { public int channeledFlightGranterCount; }
    public interface ICharacterGravityParameterProvider { CharacterGravityParameters gravityParameters { get; set; } }
    public interface ICharacterFlightParameterProvider { CharacterFlightParameters flightParameters { get; set; } }

    /// <summary>Moves toward move direction x move speed x walk penalty (in three dimensions while
    /// flying), falls unless flying or held by anti-gravity, adds root motion, and stands on y = 0.</summary>
    public class CharacterMotor : MonoBehaviour, ICharacterController, ICharacterGravityParameterProvider, ICharacterFlightParameterProvider
    {
        public float walkSpeedPenaltyCoefficient = 1f, mass = 100f, airControl = 0.25f;
        public CharacterDirection characterDirection;
        public bool muteWalkMotion, disableAirControlUntilCollision, generateParametersOnAwake;
        public Vector3 velocity, rootMotion, moveDirection;
        public bool isGrounded { get; private set; }
        public CharacterGravityParameters gravityParameters { get; set; }
        public CharacterFlightParameters flightParameters { get; set; }
        public bool isFlying => flightParameters.channeledFlightGranterCount > 0;
        public KinematicCharacterMotor Motor => GetComponent<KinematicCharacterMotor>();

        void FixedUpdate()
        {
            var body = GetComponent<CharacterBody>();
            float dt = Time.fixedDeltaTime;
            Vector3 target = moveDirection * body.moveSpeed * walkSpeedPenaltyCoefficient;
            if (isFlying) velocity = Vector3.MoveTowards(velocity, target, body.acceleration * dt);
            else
            {
                Vector3 h = Vector3.MoveTowards(new Vector3(velocity.x, 0, velocity.z), new Vector3(target.x, 0, target.z), body.acceleration * dt);
                float vy = velocity.y + (gravityParameters.channeledAntiGravityGranterCount > 0 ? 0f : Physics.gravity.y * dt);
                velocity = new Vector3(h.x, vy, h.z);
            }
            Vector3 p = transform.position + velocity * dt + rootMotion;
            rootMotion = moveDirection = Vector3.zero;
            if (p.y <= 0f)
            {
                p.y = 0f;
                velocity.y = Math.Max(0f, velocity.y);
                disableAirControlUntilCollision = false;
            }
            isGrounded = p.y <= 0f && velocity.y <= 0f;
            transform.position = p;
        }

        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            velocity += force / mass;
            this.disableAirControlUntilCollision |= disableAirControlUntilCollision;
        }
        internal void Unground() => isGrounded = false;
    }

    public class RigidbodyMotor : MonoBehaviour { public float mass = 1f; }

    /// <summary>Turns toward the move vector at turnSpeed degrees a second, turning its target.</summary>
    public class CharacterDirection : MonoBehaviour
    {
        public Transform targetTransform;
        public Animator modelAnimator;
        public float turnSpeed = 360f;
        public Vector3 moveVector;
        public Vector3 forward { get; private set; }

        void Start() => forward = new Vector3(transform.forward.x, 0, transform.forward.z).normalized;
        void FixedUpdate()
        {
            Vector3 want = new Vector3(moveVector.x, 0, moveVector.z).normalized;
            if (turnSpeed <= 0 || want == Vector3.zero) return;
            float angle = Vector3.Angle(forward, want), step = Math.Min(angle, turnSpeed * Time.fixedDeltaTime);
            forward = Quaternion.AngleAxis(Vector3.Cross(forward, want).y < 0 ? -step : step, Vector3.up) * forward;
            if (targetTransform) targetTransform.rotation = Quaternion.LookRotation(forward);
        }
    }

    public struct InputButtonState
    {
        public bool down;
        bool wasDown;
        public bool justPressed => down && !wasDown;
        public void PushState(bool newState) { wasDown = down; down = newState; }
    }

    public class InputBankTest : MonoBehaviour
    {
        public Vector3 moveVector, aimDirection = Vector3.forward;
        public InputButtonState skill1, skill2, skill3, skill4, jump, sprint;
        public Vector3 aimOrigin
        {
            get { var body = GetComponent<CharacterBody>(); return body.aimOriginTransform ? body.aimOriginTransform.position : transform.position; }
        }
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    public static class TeleportHelper
    {
        public static void TeleportGameObject(GameObject gameObject, Vector3 newPosition)
        {
            gameObject.transform.position = newPosition;
            var motor = gameObject.GetComponent<CharacterMotor>();
            if (motor) motor.velocity = Vector3.zero;
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform, modelBaseTransform;
        public bool dontReleaseModelOnDeath, autoUpdateModelTransform = true, dontDetatchFromParent, noCorpse, normalizeToFloor, preserveModel;
    }

    public class ChildLocator : MonoBehaviour
    {
        public struct NameTransformPair { public string name; public Transform transform; }
        public NameTransformPair[] transformPairs = new NameTransformPair[0];
        public int FindChildIndex(string childName) => Array.FindIndex(transformPairs, p => p.name == childName);
        public Transform FindChild(string childName) => FindChildIndex(childName) < 0 ? null : transformPairs[FindChildIndex(childName)].transform;
    }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public UnityEngine.Rendering.ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }
        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public bool autoPopulateLightInfos;
        public List<TemporaryOverlayInstance> temporaryOverlays = new List<TemporaryOverlayInstance>();
        public SkinnedMeshRenderer mainSkinnedMeshRenderer;

        void FixedUpdate()
        {
            foreach (TemporaryOverlayInstance o in temporaryOverlays.ToList())
                if ((o.stopwatch += Time.fixedDeltaTime) >= o.duration && o.destroyComponentOnEnd) o.Destroy();
        }
    }

    public static class TemporaryOverlayManager
    {
        public static TemporaryOverlayInstance AddOverlay(GameObject owner) => new TemporaryOverlayInstance();
    }

    public class TemporaryOverlayInstance
    {
        public Material originalMaterial;
        public float duration;
        public bool animateShaderAlpha, destroyComponentOnEnd;
        public AnimationCurve alphaCurve;
        internal float stopwatch;
        CharacterModel model;
        public void AddToCharacterModel(CharacterModel characterModel) { model = characterModel; model.temporaryOverlays.Add(this); }
        public void Destroy() { if (model) model.temporaryOverlays.Remove(this); }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
        void Start()
        {
            CharacterBody body = GetComponent<CharacterModel>()?.body;
            if (body && body.skinIndex < skins.Length) skins[body.skinIndex].Apply(gameObject);
        }
    }

    public class SkinDef : ScriptableObject
    {
        public struct GameObjectActivation { public GameObject gameObject; public bool shouldActivate; }
        public string nameToken;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos;
        public GameObjectActivation[] gameObjectActivations;

        /// <summary>Switches the model's objects at the same paths as those named under rootObject.</summary>
        public void Apply(GameObject model)
        {
            // Only the object activations are applied, and rendererInfos goes unused, unlike the
            // game, where applying a skin also sets the model's renderer materials.
            foreach (GameObjectActivation a in gameObjectActivations)
            {
                var path = new List<string>();
                for (Transform t = a.gameObject.transform; t != rootObject.transform; t = t.parent) path.Insert(0, t.name);
                Transform target = path.Count == 0 ? model.transform : model.transform.Find(string.Join("/", path));
                if (target) target.gameObject.SetActive(a.shouldActivate);
            }
        }
    }

    public class HurtBox : MonoBehaviour
    {
        public enum DamageModifier { Normal }
        public HealthComponent healthComponent;
        public bool isBullseye;
        public DamageModifier damageModifier;
        public HurtBoxGroup hurtBoxGroup;
        public int indexInGroup;
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
        public int bullseyeCount;
    }

    public class PrintController : MonoBehaviour
    {
        public struct RendererMaterialPair { public Renderer renderer; public Material material; }
        public float printTime, age, startingPrintHeight, maxPrintHeight, startingPrintBias, maxPrintBias;
        public bool disableWhenFinished = true;
        public AnimationCurve printCurve;
        public RendererMaterialPair[] rendererMaterialPairs;

        void Awake() => rendererMaterialPairs = GetComponentsInChildren<Renderer>().Select(r => new RendererMaterialPair { renderer = r, material = r.material }).ToArray();
        void Update()
        {
            age += Time.deltaTime;
            if (age >= printTime && disableWhenFinished) enabled = false;
        }
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        float age;
        void FixedUpdate() { if ((age += Time.fixedDeltaTime) >= duration) Destroy(gameObject); }
    }

    /// <summary>Every interval, gives its buff to the members of its filter's team within radius.</summary>
    public class BuffWard : MonoBehaviour
    {
        public BuffDef buffDef;
        public float radius, interval = 0.2f, buffDuration = 0.4f;
        float stopwatch;
        void FixedUpdate()
        {
            if ((stopwatch -= Time.fixedDeltaTime) > 0) return;
            stopwatch = interval;
            foreach (TeamComponent t in TeamComponent.GetTeamMembers(GetComponent<TeamFilter>().teamIndex))
                if (Vector3.Distance(t.transform.position, transform.position) <= radius) t.body.AddTimedBuff(buffDef, buffDuration);
        }
    }

    public class NetworkedBodyAttachment : MonoBehaviour
    {
        public bool hasEffectiveAuthority;
        public GameObject attachedBodyObject;
        public void AttachToGameObjectAndSpawn(GameObject newAttachedBodyObject)
        {
            attachedBodyObject = newAttachedBodyObject;
            transform.SetParent(newAttachedBodyObject.transform);
            transform.localPosition = Vector3.zero;
            NetworkServer.Spawn(gameObject);
        }
    }

    public class EffectComponent : MonoBehaviour
    {
        public string soundName = "";
        public bool parentToReferencedTransform, positionAtReferencedTransform, applyScale;
    }
    public class VFXAttributes : MonoBehaviour { }
    public class ScaleParticleSystemDuration : MonoBehaviour { public float newDuration; }
    public class Tracer : MonoBehaviour { public float length, speed; }
    public class ShakeEmitter : MonoBehaviour { public float radius = 10f; }
    public class LineBetweenTransforms : MonoBehaviour
    {
        public Vector3[] vertexList;
        public LineRenderer lineRenderer;
        public Transform[] transformNodes;
    }
    public class AnimationEvents : MonoBehaviour { public GameObject soundCenter; }
    public class RagdollController : MonoBehaviour { public Transform[] bones; }
    public class Interactor : MonoBehaviour { public float maxInteractionDistance; }
    public class InteractionDriver : MonoBehaviour { public bool highlightInteractor; }
    public class SfxLocator : MonoBehaviour { public string deathSound, barkSound, openSound, landingSound, fallDamageSound, aliveLoopStart, aliveLoopStop; }
    public class FootstepHandler : MonoBehaviour
    {
        public string baseFootstepString, sprintFootstepOverrideString;
        public bool enableFootstepDust;
        public GameObject footstepDustPrefab;
    }

    public class CharacterCameraParams : ScriptableObject { public CharacterCameraParamsData data; }
    public struct CharacterCameraParamsData
    {
        public float minPitch, maxPitch, pivotVerticalOffset, fov;
        public Vector3 idealLocalCameraPos;
    }

    /// <summary>The body's camera parameters, with overrides by priority and aim requests.</summary>
    public class CameraTargetParams : MonoBehaviour
    {
        public enum AimType { Standard, Aura }
        public CharacterCameraParams cameraParams;
        public Transform cameraPivotTransform;
        public Vector2 recoil;
        public bool dontRaycastToPivot;
        readonly List<AimRequest> aimRequests = new List<AimRequest>();
        readonly List<(int id, CameraParamsOverrideRequest request)> overrides = new List<(int, CameraParamsOverrideRequest)>();
        int lastId;

        public class AimRequest : IDisposable
        {
            internal CameraTargetParams owner;
            public AimType aimType;
            public void Dispose() => owner.aimRequests.Remove(this);
        }
        public struct CameraParamsOverrideRequest { public CharacterCameraParamsData cameraParamsData; public float priority; }
        public struct CameraParamsOverrideHandle { internal int id; public bool isValid => id != 0; }

        public AimType aimType => aimRequests.Count > 0 ? aimRequests.Last().aimType : AimType.Standard;
        public CharacterCameraParamsData currentCameraParamsData =>
            overrides.Count > 0 ? overrides.OrderBy(o => o.request.priority).Last().request.cameraParamsData : cameraParams ? cameraParams.data : default;

        public AimRequest RequestAimType(AimType aimType)
        {
            var request = new AimRequest { owner = this, aimType = aimType };
            aimRequests.Add(request);
            return request;
        }
        /// <summary>
        /// transitionDuration is ignored and the override counts from the next read of
        /// currentCameraParamsData, unlike the game, which blends toward the new parameters over
        /// that time.
        /// </summary>
        public CameraParamsOverrideHandle AddParamsOverride(CameraParamsOverrideRequest request, float transitionDuration)
        {
            overrides.Add((++lastId, request));
            return new CameraParamsOverrideHandle { id = lastId };
        }
        /// <summary>
        /// The removal also takes effect at once, whatever transitionDuration is given.
        /// </summary>
        public void RemoveParamsOverride(CameraParamsOverrideHandle handle, float transitionDuration) => overrides.RemoveAll(o => o.id == handle.id);
    }

    public struct CameraState
    {
        public Vector3 position;
        public Quaternion rotation;
        public float fov;
    }

    public interface ICameraStateProvider
    {
        void GetCameraState(CameraRigController cameraRigController, ref CameraState cameraState);
    }

    public class ForcedCamera : MonoBehaviour, ICameraStateProvider
    {
        public void GetCameraState(CameraRigController cameraRigController, ref CameraState cameraState)
        {
            cameraState.position = transform.position;
            cameraState.rotation = transform.rotation;
        }
    }

    /// <summary>Follows its target by the target's camera parameters, or takes an override's state.</summary>
    public class CameraRigController : MonoBehaviour
    {
        static readonly List<CameraRigController> instancesList = new List<CameraRigController>();
        public static IReadOnlyList<CameraRigController> readOnlyInstancesList => instancesList;
        public GameObject target;
        public ICameraStateProvider overrideCam { get; private set; }
        public float fov { get; private set; }
        public bool hasOverride => overrideCam is UnityEngine.Object o ? (bool)o : overrideCam != null;

        void OnEnable() => instancesList.Add(this);
        void OnDisable() => instancesList.Remove(this);
        /// <summary>
        /// The new override cam is used from the next LateUpdate, and lerpDuration is ignored,
        /// unlike the game, which blends the camera toward it over that duration.
        /// </summary>
        public void SetOverrideCam(ICameraStateProvider newOverrideCam, float lerpDuration = 1f) => overrideCam = newOverrideCam;
        public bool IsOverrideCam(ICameraStateProvider cameraStateProvider) => overrideCam == cameraStateProvider;

        void LateUpdate()
        {
            var state = new CameraState { position = transform.position, rotation = transform.rotation, fov = 60f };
            var targetParams = target ? target.GetComponent<CameraTargetParams>() : null;
            if (targetParams)
            {
                CharacterCameraParamsData data = targetParams.currentCameraParamsData;
                state.rotation = Quaternion.LookRotation(target.GetComponent<InputBankTest>().aimDirection);
                state.position = target.transform.position + Vector3.up * data.pivotVerticalOffset + state.rotation * data.idealLocalCameraPos;
                if (data.fov > 0) state.fov = data.fov;
            }
            if (hasOverride) overrideCam.GetCameraState(this, ref state);
            transform.position = state.position;
            transform.rotation = state.rotation;
            fov = state.fov;
        }
    }
}

namespace RoR2.UI
{
    public class HUD : MonoBehaviour { public GameObject targetBodyObject; }
    public class HUDScaleController : MonoBehaviour { }
    public class HealthBar : MonoBehaviour
    {
        public RectTransform barContainer;
        public TextMeshProUGUI currentHealthText, fullHealthText;
    }
}
