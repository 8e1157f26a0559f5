// Stand-in for MonoMod (namespaces MonoMod, MonoMod.Cil, MonoMod.RuntimeDetour): a small working MonoMod.Cil on Mono.Cecil, with what the plug-in calls; it is not MonoMod, and it puts no rewritten IL into a running method.
using System;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Collections.Generic;

namespace MonoMod
{
    public class MonoModIgnore : Attribute { }
}

namespace MonoMod.RuntimeDetour
{
    public class Hook { }
}

namespace MonoMod.Cil
{
    /// <summary>A method body being rewritten.</summary>
    public class ILContext
    {
        public delegate void Manipulator(ILContext il);

        public ILContext(MethodDefinition method) => Method = method;

        public MethodDefinition Method { get; }
        public MethodBody Body => Method.Body;
        public Collection<Instruction> Instrs => Body.Instructions;
        public ModuleDefinition Module => Method.Module;
    }

    public enum MoveType { Before, After }

    public class ILLabel
    {
        public Instruction Target;
    }

    /// <summary>A position between two instructions of the body; Prev is the one before it.</summary>
    public class ILCursor
    {
        public ILCursor(ILContext context) => Context = context;

        public ILContext Context { get; }
        public int Index { get; set; }
        public Instruction Prev => Index > 0 ? Context.Instrs[Index - 1] : null;

        /// <summary>Moves to the first run of instructions from here on that the predicates match in turn: before it, or after it.</summary>
        public bool TryGotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates)
        {
            Collection<Instruction> instrs = Context.Instrs;
            // The search starts at Index itself, so after a match with MoveType.Before, a repeat
            // call with the same predicates stops on that same run again; MonoMod's cursor starts
            // such a repeat search one instruction further on.
            for (int i = Index; i + predicates.Length <= instrs.Count; i++)
            {
                int matched = 0;
                while (matched < predicates.Length && predicates[matched](instrs[i + matched])) matched++;
                if (matched < predicates.Length) continue;
                Index = moveType == MoveType.After ? i + predicates.Length : i;
                return true;
            }
            return false;
        }

        public ILCursor Emit(OpCode opcode) => Insert(Instruction.Create(opcode));

        /// <summary>With ldloc or stloc, the int names that local; otherwise it is the operand.</summary>
        public ILCursor Emit(OpCode opcode, int value) => Insert(opcode == OpCodes.Ldloc || opcode == OpCodes.Stloc
            ? Instruction.Create(opcode, Context.Body.Variables[value])
            : Instruction.Create(opcode, value));

        /// <summary>Emits a call of the delegate's method where the cursor stands, taking its arguments from the stack.</summary>
        public ILCursor EmitDelegate<T>(T callback) where T : Delegate => Insert(Instruction.Create(OpCodes.Call, Context.Module.ImportReference(callback.Method)));

        public ILCursor Remove()
        {
            Context.Instrs.RemoveAt(Index);
            return this;
        }

        ILCursor Insert(Instruction instruction)
        {
            Context.Instrs.Insert(Index++, instruction);
            return this;
        }
    }

    /// <summary>Instruction matchers; the short forms count as their long ones.</summary>
    public static class ILPatternMatchingExt
    {
        public static bool MatchLdcI4(this Instruction instr, int value) => instr.MatchLdcI4(out int found) && found == value;

        public static bool MatchLdcI4(this Instruction instr, out int value)
        {
            Code code = instr.OpCode.Code;
            if (code >= Code.Ldc_I4_M1 && code <= Code.Ldc_I4_8) value = code - Code.Ldc_I4_0;
            else if (code == Code.Ldc_I4_S) value = (sbyte)instr.Operand;
            else if (code == Code.Ldc_I4) value = (int)instr.Operand;
            else
            {
                value = 0;
                return false;
            }
            return true;
        }

        public static bool MatchLdcR4(this Instruction instr, float value) => instr.MatchLdcR4(out float found) && found == value;

        public static bool MatchLdcR4(this Instruction instr, out float value)
        {
            bool matched = instr.OpCode.Code == Code.Ldc_R4;
            value = matched ? (float)instr.Operand : 0f;
            return matched;
        }

        public static bool MatchLdarg(this Instruction instr, int value)
        {
            Code code = instr.OpCode.Code;
            if (code >= Code.Ldarg_0 && code <= Code.Ldarg_3) return code - Code.Ldarg_0 == value;
            return (code == Code.Ldarg_S || code == Code.Ldarg) && ((ParameterDefinition)instr.Operand).Sequence == value;
        }

        public static bool MatchLdloc(this Instruction instr, out int value) => MatchLocal(instr, Code.Ldloc_0, Code.Ldloc_3, Code.Ldloc_S, Code.Ldloc, out value);

        public static bool MatchStloc(this Instruction instr, out int value) => MatchLocal(instr, Code.Stloc_0, Code.Stloc_3, Code.Stloc_S, Code.Stloc, out value);

        static bool MatchLocal(Instruction instr, Code first, Code last, Code shortForm, Code longForm, out int value)
        {
            Code code = instr.OpCode.Code;
            if (code >= first && code <= last) value = code - first;
            else if (code == shortForm || code == longForm) value = ((VariableDefinition)instr.Operand).Index;
            else
            {
                value = -1;
                return false;
            }
            return true;
        }

        public static bool MatchLdfld<T>(this Instruction instr, string name) => instr.OpCode.Code == Code.Ldfld && IsMember<T>(instr.Operand as FieldReference, name);

        public static bool MatchLdflda<T>(this Instruction instr, string name) => instr.OpCode.Code == Code.Ldflda && IsMember<T>(instr.Operand as FieldReference, name);

        public static bool MatchCall<T>(this Instruction instr, string name) => instr.OpCode.Code == Code.Call && IsMember<T>(instr.Operand as MethodReference, name);

        public static bool MatchCallvirt<T>(this Instruction instr, string name) => instr.OpCode.Code == Code.Callvirt && IsMember<T>(instr.Operand as MethodReference, name);

        static bool IsMember<T>(MemberReference member, string name) => member != null && member.Name == name && member.DeclaringType.FullName == typeof(T).FullName;

        public static bool MatchBneUn(this Instruction instr, out ILLabel value)
        {
            bool matched = instr.OpCode.Code == Code.Bne_Un || instr.OpCode.Code == Code.Bne_Un_S;
            // Wraps the target in a new label on each match, and nothing keeps that label in step
            // with the body; MonoMod's context instead holds one label per branch target and hands
            // back that shared label.
            value = matched ? new ILLabel { Target = (Instruction)instr.Operand } : null;
            return matched;
        }
    }
}
