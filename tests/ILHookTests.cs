/*
 * Checks the instruction lists of method bodies that the plug-in's IL hooks recorded in
 * HookIL.Bodies, keyed as "Type::Method". Each test finds an anchor instruction and asserts the
 * exact opcodes and operands that follow it.
 */
using System.Linq;
using IL;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Collections.Generic;
using Xunit;

namespace EclipseExtended.Tests
{
    /// <summary>The bodies that the tiers' IL hooks rewrote when the plug-in loaded.</summary>
    public class ILHookTests : GameTest
    {
        static Collection<Instruction> Rewritten(string method) => HookIL.Bodies[method].Body.Instructions;

        [Fact]
        public void J18_PermanentDamageComparesTheDifficultyAgainstEclipse16()
        {
            Collection<Instruction> instrs = Rewritten("RoR2.HealthComponent::orig_TakeDamage");
            // Single also requires exactly one call to the difficulty getter. The constant after
            // it is 18, because Eclipse(level) is level + 2, so Eclipse 16 is index 18. Blt_S
            // branches when the difficulty is lower.
            int at = instrs.IndexOf(instrs.Single(i => i.Operand is MethodReference m && m.Name == "get_selectedDifficulty"));
            Assert.Equal(OpCodes.Ldc_I4, instrs[at + 1].OpCode);
            Assert.Equal(18, instrs[at + 1].Operand);
            Assert.Equal(OpCodes.Blt_S, instrs[at + 2].OpCode);
        }

        [Fact]
        public void J14_VisionLimitIs400WithSlowerSmoothing()
        {
            float[] constants = Rewritten("RoR2.PostProcessing.VisionLimitEffect::LateUpdate").Where(i => i.OpCode == OpCodes.Ldc_R4).Select(i => (float)i.Operand).ToArray();
            // Compares every float constant in the body, in order, so any added, removed or
            // reordered constant fails.
            Assert.Equal(new[] { 0f, 400f, 1f, 0.4f, 0.4f }, constants);
        }

        [Fact]
        public void J11_SquadDefeatFlagIsOredWithTheExtraWaveCheck()
        {
            Collection<Instruction> instrs = Rewritten("RoR2.CombatSquad::FixedUpdate");
            // The first ldc.i4.0 starts the pattern: store false in local 0, then load this and
            // local 0, call a bool-returning ExtraBossWave method, and store its result back into
            // local 0. StartsWith also accepts a nested type of ExtraBossWave.
            int at = instrs.IndexOf(instrs.First(i => i.OpCode == OpCodes.Ldc_I4_0));
            Assert.Equal(OpCodes.Stloc_0, instrs[at + 1].OpCode);
            Assert.Equal(OpCodes.Ldarg_0, instrs[at + 2].OpCode);
            Assert.Equal(OpCodes.Ldloc, instrs[at + 3].OpCode);
            Assert.Equal(0, ((VariableDefinition)instrs[at + 3].Operand).Index);
            var check = (MethodReference)instrs[at + 4].Operand;
            Assert.StartsWith(typeof(ExtraBossWave).FullName, check.DeclaringType.FullName);
            Assert.Equal("System.Boolean", check.ReturnType.FullName);
            Assert.Equal(OpCodes.Stloc, instrs[at + 5].OpCode);
            Assert.Equal(0, ((VariableDefinition)instrs[at + 5].Operand).Index);
        }
    }
}
