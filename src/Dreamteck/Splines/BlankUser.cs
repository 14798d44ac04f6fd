/*
 * A SplineUser whose overrides only call the base versions and whose Start is empty, so it behaves
 * as the base class.
 */
using UnityEngine;
using Dreamteck.Splines;

namespace Dreamteck.Splines
{
    public class BlankUser : SplineUser
    {
        void Start()
        {

        }
        override protected void LateRun()
        {
            base.LateRun();
        }

        protected override void Build()
        {
            base.Build();
        }

        override protected void PostBuild()
        {
            base.PostBuild();
        }
    }
}
