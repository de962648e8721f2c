/*
 * Draws a highlight overlay on a body marked by Behaviour's tracker pass and records which object
 * marked it, for kill credit in Hook. The component removes itself once the tracker buff is gone,
 * the body dies, or its duration runs out, and the overlay is destroyed with it.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace Liberator
{
    class PassiveHighlightBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Set by Behaviour right after AddComponent; Hook reads it when the body dies.
        /// </summary>
        public GameObject attacker;
        CharacterBody body;
        public float duration = 60f;
        public float stopwatch = 0f;

        TemporaryOverlayInstance overlay;

        void Start()
        {
            body = base.GetComponent<CharacterBody>();
            CharacterModel characterModel = body.GetComponent<ModelLocator>().modelTransform.GetComponent<CharacterModel>();
            if (characterModel)
            {
                overlay = TemporaryOverlayManager.AddOverlay(body.gameObject);
                overlay.originalMaterial = Prefabs.passiveHighlightOverlay;
                overlay.destroyComponentOnEnd = true;
                overlay.animateShaderAlpha = true;
                overlay.alphaCurve = AnimationCurve.Constant(0, 1, 1);
                // The overlay lasts as long as this component's own timer, 60 seconds by default.
                overlay.duration = duration;
                overlay.AddToCharacterModel(characterModel);
            }
        }

        void FixedUpdate()
        {
            stopwatch += Time.fixedDeltaTime;
            // Any of the three conditions ends the mark; without the buff check, the overlay would
            // outlive the server's 120 second buff removal.
            if (!body.HasBuff(Prefabs.trackerHighlight) || !body.healthComponent.alive || stopwatch >= duration)
            {
                Destroy(this);
            }
        }

        /// <summary>
        /// The overlay only exists if a CharacterModel was found in Start, hence the null check.
        /// </summary>
        private void OnDestroy()
        {
            overlay?.Destroy();
        }
    }
}
