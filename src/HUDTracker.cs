/*
 * Attached to the HUD, it looks for the BarBehaviour on the body the HUD follows and gives it the
 * bar's UI objects. Until one is found it keeps the bar root hidden. After that, BarBehaviour's
 * Enable and Disable control the bar's visibility.
 */
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

namespace Liberator
{
    class HUDTracker : MonoBehaviour
    {
        public GameObject barRoot;
        public Image bar;
        public TextMeshProUGUI currentText;
        public TextMeshProUGUI fullText;

        public HUD hud;

        private BarBehaviour behaviour;

        private void Awake()
        {
            hud = base.GetComponent<HUD>();
        }

        /// <summary>
        /// Does nothing once a behaviour is cached, so the handoff happens only once per HUD.
        /// </summary>
        private void FixedUpdate()
        {
            if (!behaviour)
            {
                // Only a body this peer has effective authority over gets the UI, so each player's
                // HUD drives only their own bar.
                if (hud && hud.targetBodyObject && Util.HasEffectiveAuthority(hud.targetBodyObject))
                {
                    behaviour = hud.targetBodyObject.GetComponent<BarBehaviour>();
                    if (behaviour)
                    {
                        behaviour.bar = barRoot;
                        behaviour.currentBar = currentText;
                        behaviour.fullBar = fullText;
                        behaviour.barImage = bar;
                    }
                }
                // Runs whether or not the lookup above just succeeded, so the bar starts hidden
                // even for the body that is now bound.
                if (barRoot.activeInHierarchy)
                {
                    barRoot.SetActive(false);
                }
            }
        }
    }
}
