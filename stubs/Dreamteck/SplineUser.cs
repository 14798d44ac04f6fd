// Stand-in for the Dreamteck Splines plug-in: base of the components that follow a spline. Build then PostBuild run
// when the spline's points change; LateRun runs each frame.
using UnityEngine;

namespace Dreamteck.Splines
{
    public class SplineUser : MonoBehaviour
    {
        public double clipFrom = 0;
        public double clipTo = 1;

        private SplineComputer computer;

        /// <summary>
        /// The followed spline; by default the SplineComputer on the same object.
        /// </summary>
        public SplineComputer spline
        {
            get
            {
                if (computer == null) computer = GetComponent<SplineComputer>();
                return computer;
            }
            set { computer = value; }
        }

        public void Rebuild()
        {
            Build();
            PostBuild();
        }

        protected virtual void Build()
        {
        }

        protected virtual void PostBuild()
        {
        }

        protected virtual void LateRun()
        {
        }

        void LateUpdate()
        {
            LateRun();
        }
    }
}
