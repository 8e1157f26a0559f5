/*
 * Eclipse tier whose only effect is the BonusScaling of 0.5 it hands to the base class; Install
 * and Uninstall add and remove nothing.
 */
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Stats;
using UnityEngine;
using UnityEngine.Networking;

namespace EclipseExtended
{
    public class Scaling : CustomEclipseTier<Scaling>
    {
        public override string Description => "Difficulty Scaling: <style=cIsHealth>+25%</style>";
        public override float BonusScaling => 0.5f;

        public override void Install(Run run)
        {
           
        }

        public override void Uninstall(Run run)
        {
            
        }
    }
}
