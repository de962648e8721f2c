// Stand-in for the Kinematic Character Controller: the motor that hands movement to its controller.
namespace KinematicCharacterController
{
    public interface ICharacterController { }

    public class KinematicCharacterMotor : UnityEngine.MonoBehaviour
    {
        public ICharacterController CharacterController;
        public bool playerCharacter;
        public void ForceUnground() => (CharacterController as RoR2.CharacterMotor)?.Unground();
    }
}
