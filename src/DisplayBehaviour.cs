/*
 * For a display model: on Start it plays the mode-on sound and the special "Enter" animation at
 * 1.25 speed, and it stops that sound by its playing ID when disabled.
 */
using UnityEngine;

namespace Liberator
{
    class DisplayBehaviour : MonoBehaviour
    {
        private uint ID;
        private Animator animator;

        private void Awake()
        {
            animator = base.GetComponent<Animator>();
        }

        private void Start()
        {
            
            ID = AkSoundEngine.PostEvent("Play_Liberator_Mode_On", gameObject);
            EntityStates.EntityState.PlayAnimationOnAnimator(animator, "Mode", "Enter", "Special", 1.25f, 0);
        }

        private void OnDisable()
        {
            AkSoundEngine.StopPlayingID(ID);
        }
    }
}
