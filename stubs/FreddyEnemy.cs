// Stand-in for the add-on that the plug-in patches: Freddy's AI with its attack state and RPCs, and its
// animator's three loop sounds. HandleAttack and the Sfx*Loop methods are what the patch replaces.
using Photon.Pun;
using UnityEngine;

namespace FreddyEnemy.AI
{
    public class EnemyFreddy : MonoBehaviour
    {
        public enum State { Idle, Attack, Stun }

        public State currentState;
        public bool attackImpulse;
        public Vector3? hurtColliderPosition;
        public int zooms;
        public bool mouthLight = true;

        // The plug-in reads these fields by name.
#pragma warning disable CS0414, CS0169
        private bool _stateImpulse;
        private float _stateTimer;
#pragma warning restore CS0414, CS0169
        private Enemy _enemy;
        private PhotonView _photonView;
        private PlayerAvatar _target;

        public EnemyFreddy(Enemy enemy, PhotonView photonView)
        {
            _enemy = enemy;
            _photonView = photonView;
            photonView.component = this;
        }

        public void AttackTarget(PlayerAvatar target)
        {
            _target = target;
            UpdateState(State.Attack);
        }

        private void Update()
        {
            if (currentState == State.Attack)
                HandleAttack();
        }

        private void HandleAttack()
        {
        }

        private void UpdateState(State state)
        {
            currentState = state;
            _stateImpulse = true;
        }

        private void AttackImpulseRPC() => attackImpulse = true;

        public void ActivateHurtColliderRPC(Vector3 position) => hurtColliderPosition = position;

        private void FreddyZoomRPC() => zooms++;

        private void DisableMouthLightRPC() => mouthLight = false;
    }

    public class EnemyFreddyAnim : MonoBehaviour
    {
        public bool stunned;
        public bool haywiring;
        public bool cloaked;
        public Sound sfxStunnedLoop = new Sound();
        public Sound sfxHaywireLoop = new Sound();
        public Sound sfxCloakedLoop = new Sound();

        private void Update()
        {
            SfxStunnedLoop();
            SfxHaywireLoop();
            SfxCloakedLoop();
        }

        private void SfxStunnedLoop()
        {
        }

        private void SfxHaywireLoop()
        {
        }

        private void SfxCloakedLoop()
        {
        }
    }
}
