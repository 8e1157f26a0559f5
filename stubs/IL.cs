// Stand-in for the hook assembly's IL.* events (not the real one): `IL.<Type>.<Method> += m` reads that stand-in game method's IL with Mono.Cecil and runs m on it. The rewritten body is kept in HookIL.Bodies; nothing puts it into the running method.
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Cecil;
using MonoMod.Cil;

namespace IL
{
    public static class HookIL
    {
        static ModuleDefinition module;

        /// <summary>The rewritten bodies, by "Type.FullName::Method".</summary>
        public static readonly Dictionary<string, MethodDefinition> Bodies = new Dictionary<string, MethodDefinition>();

        internal static void Apply(Type type, string methodName, ILContext.Manipulator manipulator)
        {
            module = module ?? ModuleDefinition.ReadModule(type.Assembly.Location);
            string key = type.FullName + "::" + methodName;
            if (!Bodies.TryGetValue(key, out MethodDefinition method))
                Bodies[key] = method = module.GetType(type.FullName).Methods.Single(m => m.Name == methodName);
            manipulator(new ILContext(method));
        }
    }
}

namespace IL.RoR2
{
    public static class CombatSquad
    {
        public static event ILContext.Manipulator FixedUpdate { add => HookIL.Apply(typeof(global::RoR2.CombatSquad), "FixedUpdate", value); remove { } }
    }

    public static class HealthComponent
    {
        /// <summary>The stand-in keeps the game's body of TakeDamage in orig_TakeDamage.</summary>
        public static event ILContext.Manipulator TakeDamage { add => HookIL.Apply(typeof(global::RoR2.HealthComponent), "orig_TakeDamage", value); remove { } }
    }
}

namespace IL.RoR2.PostProcessing
{
    public static class VisionLimitEffect
    {
        public static event ILContext.Manipulator LateUpdate { add => HookIL.Apply(typeof(global::RoR2.PostProcessing.VisionLimitEffect), "LateUpdate", value); remove { } }
    }
}
