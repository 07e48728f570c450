// Stand-in for the Unity engine, which is not here. No physics is simulated: a Rigidbody keeps the
// force and torque added in the current step, and an ArticulationBody keeps its drive.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public float mass = 1;
        public Vector3 velocity;
        public Vector3 angularVelocity;

        private float stepTime;
        private Vector3 force;
        private Vector3 torque;

        public void AddForce(Vector3 force)
        {
            BeginStep();
            this.force = this.force + force;
        }

        public void AddTorque(Vector3 torque)
        {
            BeginStep();
            this.torque = this.torque + torque;
        }

        public Vector3 GetAccumulatedForce()
        {
            BeginStep();
            return force;
        }

        public Vector3 GetAccumulatedTorque()
        {
            BeginStep();
            return torque;
        }

        // What was added at an earlier Time.time belongs to a step that is over.
        private void BeginStep()
        {
            if (stepTime == Time.time)
                return;
            stepTime = Time.time;
            force = new Vector3(0, 0, 0);
            torque = new Vector3(0, 0, 0);
        }
    }

    public struct ArticulationDrive
    {
        public float target;
    }

    public class ArticulationBody : Component
    {
        public ArticulationDrive xDrive;
    }
}
