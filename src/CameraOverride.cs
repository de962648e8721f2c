/*
 * A camera state provider that takes over every camera rig that has no override yet and renders
 * from this object's transform. When the component is disabled, it passes each rig it owns on to
 * nextCamera, using the exit blend time.
 */
using RoR2;
using UnityEngine;

namespace Liberator
{
    public class CameraOverride : MonoBehaviour, ICameraStateProvider
    {
        public float entryLerpDuration = 1f;
        public float exitLerpDuration = 1f;
        public float fovOverride = -1f;
        public bool allowUserLook;
        [Tooltip("Next camera in a series of camera cuts. Prevents popping between cuts.")]
        public ForcedCamera nextCamera;

        /// <summary>
        /// Runs every frame, so rigs created later, or ones whose override was cleared, are claimed
        /// again; rigs that already have an override are left alone.
        /// </summary>
        void Update()
        {
            foreach (CameraRigController cameraRigController in CameraRigController.readOnlyInstancesList)
            {
                if (!cameraRigController.hasOverride)
                {
                    cameraRigController.SetOverrideCam(this, entryLerpDuration);
                }
            }
        }

        /// <summary>
        /// Only rigs whose override is this object are handed on; with no nextCamera set, the
        /// override is passed as null.
        /// </summary>
        void OnDisable()
        {
            foreach (CameraRigController cameraRigController in CameraRigController.readOnlyInstancesList)
            {
                if (cameraRigController.IsOverrideCam(this))
                {
                    cameraRigController.SetOverrideCam(nextCamera, exitLerpDuration);
                }
            }
        }

        /// <summary>
        /// The field of view is replaced only when fovOverride is positive, so the default of -1
        /// keeps the rig's own value.
        /// </summary>
        public void GetCameraState(CameraRigController cameraRigController, ref CameraState cameraState)
        {
            cameraState.position = base.transform.position;
            cameraState.rotation = base.transform.rotation;
            if (this.fovOverride > 0f)
            {
                cameraState.fov = this.fovOverride;
            }
        }

        public bool IsUserLookAllowed(CameraRigController cameraRigController)
        {
            return allowUserLook;
        }

        /// <summary>
        /// Player input and the HUD stay enabled, while free looking follows allowUserLook.
        /// </summary>
        public bool IsUserControlAllowed(CameraRigController cameraRigController)
        {
            return true;
        }

        public bool IsHudAllowed(CameraRigController cameraRigController)
        {
            return true;
        }
    }
}
