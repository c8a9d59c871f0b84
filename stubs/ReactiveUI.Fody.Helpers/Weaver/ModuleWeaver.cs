// Stand-in for the ReactiveUI.Fody weaver written for this project, from what WpfSelvaVio (043) needs:
// each auto-property marked [Reactive] in a ReactiveUI.IReactiveObject gets a setter that sets the
// backing field and raises PropertyChanging/PropertyChanged only when the value changed.
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;

public class ModuleWeaver : BaseModuleWeaver
{
    public override IEnumerable<string> GetAssembliesForScanning()
    {
        yield return "ReactiveUI";
    }

    public override void Execute()
    {
        // this.RaiseAndSetIfChanged(ref field, value, "Name"): compares, raises Changing, sets, raises Changed.
        var raiseAndSetIfChanged = ModuleDefinition.ImportReference(FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions")
            .Methods.Single(m => m.Name == "RaiseAndSetIfChanged"));

        foreach (var type in ModuleDefinition.GetTypes())
        {
            foreach (var property in type.Properties.Where(p => p.CustomAttributes.Any(a => a.AttributeType.FullName == "ReactiveUI.Fody.Helpers.ReactiveAttribute")))
            {
                var setter = property.SetMethod;
                var field = type.Fields.FirstOrDefault(f => f.Name == "<" + property.Name + ">k__BackingField");
                // Interface members and properties whose setter is written by hand are left as they are.
                if (setter == null || !setter.HasBody || field == null)
                    continue;
                if (setter.IsStatic)
                {
                    WriteError($"[Reactive] {type.FullName}.{property.Name}: a static property can't raise change notifications.");
                    continue;
                }
                if (!IsReactiveObject(type))
                {
                    WriteError($"[Reactive] {type.FullName}.{property.Name}: the class must derive from ReactiveObject or implement IReactiveObject.");
                    continue;
                }

                TypeReference self = type;
                FieldReference backingField = field;
                if (type.HasGenericParameters)
                {
                    var instance = new GenericInstanceType(type);
                    foreach (var parameter in type.GenericParameters)
                        instance.GenericArguments.Add(parameter);
                    self = instance;
                    backingField = new FieldReference(field.Name, field.FieldType, instance);
                }
                var call = new GenericInstanceMethod(raiseAndSetIfChanged);
                call.GenericArguments.Add(self);
                call.GenericArguments.Add(property.PropertyType);

                var body = setter.Body;
                body.Instructions.Clear();
                body.Variables.Clear();
                body.ExceptionHandlers.Clear();
                setter.DebugInformation.SequencePoints.Clear();
                setter.DebugInformation.Scope = null;
                var il = body.GetILProcessor();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldflda, backingField);
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Ldstr, property.Name);
                il.Emit(OpCodes.Call, call);
                il.Emit(OpCodes.Pop);
                il.Emit(OpCodes.Ret);
            }
        }
    }

    static bool IsReactiveObject(TypeDefinition type)
    {
        for (var t = type; t != null; t = t.BaseType?.Resolve())
            if (t.Interfaces.Any(i => i.InterfaceType.FullName == "ReactiveUI.IReactiveObject"))
                return true;
        return false;
    }
}
