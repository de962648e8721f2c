/*
 * Holds a resource bar from 0 to 100 whose value is replicated from server to clients through a
 * hand-written SyncVar. Only the server changes it: Hook's damage hook calls AddBar on the damaged
 * body, and ConsumeBar spends it. HUDTracker hands it the UI objects, and FixedUpdate draws the
 * value while the bar is active. BarSkillDef reads CurrentBarValue to decide whether its skill can
 * fire.
 */
using RoR2;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

namespace Liberator
{
    class BarBehaviour : NetworkBehaviour
    {
        public GameObject bar;
        public TextMeshProUGUI currentBar;
        public TextMeshProUGUI fullBar;
        public Image barImage;
        /// <summary>
        /// Dirty bit 1 is this field. Writes go through NetworkbarValue so the change is flagged
        /// for OnSerialize.
        /// </summary>
        [SyncVar]
        private int barValue = 0;
        private int maxBarValue = 100;

        public bool barActive = false;
        public bool canCharge = false;

        /// <summary>
        /// Fraction of the bar that is filled, for example 40 / 100 = 0.4.
        /// </summary>
        public float barPercentage
        {
            get
            {
                return (float)barValue / maxBarValue;
            }
        }
        public bool maxBar
        {
            get
            {
                return barValue >= maxBarValue;
            }
        }
        public int CurrentBarValue()
        {
            return barValue;
        }

        /// <summary>
        /// SetSyncVar stores the value and marks dirty bit 1, which is what makes OnSerialize send
        /// it.
        /// </summary>
        public int NetworkbarValue
        {
            get
            {
                return barValue;
            }
            set
            {
                SetSyncVar(value, ref barValue, 1u);
            }
        }

        public void Enable()
        {
            barActive = true;
            if (bar)
            {
                bar.SetActive(true);
            }

        }

        public void Disable()
        {
            barActive = false;
            if (bar)
            {
                bar.SetActive(false);
            }
        }

        [Server]
        public void ConsumeBar(int value)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Liberator.BarBehaviour::ConsumeBar(System.Int32)' called on client");
                return;
            }
            // A cost larger than the current value consumes nothing, rather than part of it. For
            // example, 30 with a cost of 50 leaves 30.
            if (barValue < value)
            {
                return;
            }
            NetworkbarValue = barValue - value;

        }
        [Server]
        public void AddBar(int value)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Liberator.BarBehaviour::AddBar(System.Int32)' called on client");
                return;
            }
            // Charging needs the bar to be enabled, not yet full, and canCharge to be set;
            // otherwise the call does nothing.
            if (!(barActive && !maxBar && canCharge))
            {
                return;
            }

            // Clamped at the maximum: 98 + 5 gives min(103, 100) = 100.
            NetworkbarValue = Math.Min(barValue + value, maxBarValue);
        }

        /// <summary>
        /// The UI fields are only set once HUDTracker has found this component, so without barImage
        /// nothing is drawn.
        /// </summary>
        private void FixedUpdate()
        {
            if (!barActive || !barImage)
            {
                return;
            }
            barImage.fillAmount = barPercentage;
            currentBar.text = barValue.ToString();
        }

        /// <summary>
        /// A full sync writes only the value. A delta sync first writes the dirty mask, then the
        /// value if bit 1 is set. The return value tells the networking layer whether anything
        /// changed.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            if (forceAll)
            {
                writer.WritePackedUInt32((uint)barValue);
                return true;
            }
            bool wroteDirtyBits = false;
            // The mask is written ahead of the value so OnDeserialize can tell whether a value
            // follows.
            if ((syncVarDirtyBits & 1u) != 0u)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                wroteDirtyBits = true;
                writer.WritePackedUInt32((uint)barValue);
            }
            // Even with no change, the mask is still written so that the reader finds one packed
            // integer to consume.
            if (!wroteDirtyBits)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
            }
            return wroteDirtyBits;
        }

        /// <summary>
        /// Mirrors OnSerialize: the initial state carries the bare value, and a delta carries the
        /// mask first, then the value only when bit 1 is set.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (initialState)
            {
                barValue = (int)reader.ReadPackedUInt32();
                return;
            }
            int dirtyBits = (int)reader.ReadPackedUInt32();
            if ((dirtyBits & 1) != 0)
            {
                barValue = (int)reader.ReadPackedUInt32();
            }
        }
    }
}
