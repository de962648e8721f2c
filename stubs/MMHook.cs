// Stand-in for MMHook's generated On.* hooks: each event keeps its handlers, and the game's method
// runs through them, the last added outermost. Not MMHook.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace On.RoR2
{
    /// <summary>
    /// Each of the three hook events keeps its handlers in its own list. Chain folds a list so that
    /// each handler wraps the delegate built from the handlers added before it, and returns the
    /// original unchanged when the list is empty. hookCount totals all three lists.
    /// </summary>
    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void orig_TakeDamageForce_DamageInfo_bool_bool(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo, bool alwaysApply, bool disableAirControlUntilCollision);
        public delegate void hook_TakeDamageForce_DamageInfo_bool_bool(orig_TakeDamageForce_DamageInfo_bool_bool orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo, bool alwaysApply, bool disableAirControlUntilCollision);
        public delegate void orig_TakeDamageForce_Vector3_bool_bool(global::RoR2.HealthComponent self, Vector3 force, bool alwaysApply, bool disableAirControlUntilCollision);
        public delegate void hook_TakeDamageForce_Vector3_bool_bool(orig_TakeDamageForce_Vector3_bool_bool orig, global::RoR2.HealthComponent self, Vector3 force, bool alwaysApply, bool disableAirControlUntilCollision);

        static readonly List<hook_TakeDamage> takeDamage = new List<hook_TakeDamage>();
        static readonly List<hook_TakeDamageForce_DamageInfo_bool_bool> forceInfo = new List<hook_TakeDamageForce_DamageInfo_bool_bool>();
        static readonly List<hook_TakeDamageForce_Vector3_bool_bool> forceVector = new List<hook_TakeDamageForce_Vector3_bool_bool>();
        public static int hookCount => takeDamage.Count + forceInfo.Count + forceVector.Count;

        public static event hook_TakeDamage TakeDamage { add => takeDamage.Add(value); remove => takeDamage.Remove(value); }
        public static event hook_TakeDamageForce_DamageInfo_bool_bool TakeDamageForce_DamageInfo_bool_bool { add => forceInfo.Add(value); remove => forceInfo.Remove(value); }
        public static event hook_TakeDamageForce_Vector3_bool_bool TakeDamageForce_Vector3_bool_bool { add => forceVector.Add(value); remove => forceVector.Remove(value); }

        internal static orig_TakeDamage Chain(orig_TakeDamage orig) => takeDamage.Aggregate(orig, (o, h) => (s, d) => h(o, s, d));
        internal static orig_TakeDamageForce_DamageInfo_bool_bool Chain(orig_TakeDamageForce_DamageInfo_bool_bool orig) => forceInfo.Aggregate(orig, (o, h) => (s, d, a, c) => h(o, s, d, a, c));
        internal static orig_TakeDamageForce_Vector3_bool_bool Chain(orig_TakeDamageForce_Vector3_bool_bool orig) => forceVector.Aggregate(orig, (o, h) => (s, f, a, c) => h(o, s, f, a, c));
    }
}
