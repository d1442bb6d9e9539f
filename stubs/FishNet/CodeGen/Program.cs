// Stand-in for FishNet's code generation: in each [ServerRpc] whose last parameter is a NetworkConnection, a null argument becomes the calling client's connection.
using System;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

static class Program
{
    const string ServerRpc = "FishNet.Object.ServerRpcAttribute";
    const string Connection = "FishNet.Connection.NetworkConnection";

    static int Main(string[] args)
    {
        string path = args[0];
        bool symbols = File.Exists(Path.ChangeExtension(path, ".pdb"));
        var resolver = new DefaultAssemblyResolver();
        resolver.AddSearchDirectory(Path.GetDirectoryName(path));
        using var module = ModuleDefinition.ReadModule(path, new ReaderParameters { ReadWrite = true, ReadSymbols = symbols, AssemblyResolver = resolver });
        var fishNet = module.AssemblyReferences.FirstOrDefault(a => a.Name == "FishNet");
        if (fishNet == null) return 0;
        var connectionType = new TypeReference("FishNet.Connection", "NetworkConnection", module, fishNet);
        var attributeType = new TypeReference("FishNet.Object", "ServerRpcAttribute", module, fishNet);
        var getCaller = new MethodReference("get_Caller", connectionType, attributeType);
        int changed = 0;
        foreach (var method in module.GetTypes().SelectMany(t => t.Methods))
        {
            if (!method.HasBody || !method.HasParameters || !method.CustomAttributes.Any(a => a.AttributeType.FullName == ServerRpc)) continue;
            var last = method.Parameters[method.Parameters.Count - 1];
            if (last.ParameterType.FullName != Connection) continue;
            var body = method.Body;
            if (body.Instructions.Take(4).Any(i => i.Operand is MethodReference m && m.FullName == getCaller.FullName)) continue;
            body.SimplifyMacros();
            var il = body.GetILProcessor();
            var first = body.Instructions[0];
            // Unlike FishNet, where the server passes the sending client's connection, a non-null
            // argument is kept here; only null is replaced by the attribute's Caller.
            il.InsertBefore(first, il.Create(OpCodes.Ldarg, last));
            il.InsertBefore(first, il.Create(OpCodes.Brtrue, first));
            il.InsertBefore(first, il.Create(OpCodes.Call, getCaller));
            il.InsertBefore(first, il.Create(OpCodes.Starg, last));
            body.OptimizeMacros();
            changed++;
        }
        if (changed > 0) module.Write(new WriterParameters { WriteSymbols = symbols });
        Console.WriteLine($"FishNet stand-in codegen: {changed} ServerRpc caller argument(s) in {Path.GetFileName(path)}");
        return 0;
    }
}
