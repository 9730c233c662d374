/*
 * Finds the WPF types that the scanned assemblies reference from PresentationFramework and
 * PresentationCore, and writes C# shells for those the hand-written stub files don't declare. Main
 * gathers "assembly|full name" keys from the type references of every .dll and .exe in the bin
 * directory, and reads the hand-written files with a regular expression to learn which keys
 * already exist. Gen then drains a work queue: for each key it finds the type in the reference
 * assemblies and queues its declaring type, its base type and every type named in the members it
 * will emit. Prov reports those types back through Gen.Dep while it turns signatures into C# text.
 * Run must finish before Emit, because Emit writes only the names Run put in chosen, and Emit can
 * still add to Missing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Text;

// Writes stubs/PresentationFramework/PresentationFramework.Generated.cs and stubs/PresentationCore/PresentationCore.Generated.cs:
// the types the assemblies of the tests' bin directory take from PresentationFramework and PresentationCore (WPF, which Mono
// lacks) and that the hand-written shells there don't declare, as empty shells with their real base types (read from the
// .NET Framework 4.8 reference assemblies), interface members, delegate signatures, enum values and attribute constructors.
// Run after a change brings new WPF types into Fiberizer.exe (the tests then fail with "Could not resolve type ... in
// assembly PresentationFramework"):
//   dotnet build stubs/ShellGenerator && mono stubs/ShellGenerator/bin/Debug/ShellGenerator.exe gen tests/Fiberizer.Tests/bin/Debug stubs
// "scan" instead of "gen" lists the WPF types named and those Mono's WindowsBase and System.Xaml lack.
static class P
{
    /// <summary>
    /// Path into the NuGet package cache, taken from NUGET_PACKAGES or else the user's
    /// .nuget/packages folder; when an assembly's file is not found there, Ref gives null, Index
    /// stays empty and every key of that assembly ends up in Missing.
    /// </summary>
    static string RefDir = Path.Combine(Environment.GetEnvironmentVariable("NUGET_PACKAGES")
        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget", "packages"),
        "microsoft.netframework.referenceassemblies.net48", "1.0.3", "build", ".NETFramework", "v4.8");
    /// <summary>
    /// Mono() looks for the assemblies of the runtime that runs this tool, so the "not in Mono"
    /// checks describe that runtime.
    /// </summary>
    static string MonoDir = Path.GetDirectoryName(typeof(object).Assembly.Location); // Mono's 4.5 profile when run under Mono
    /// <summary>
    /// Only keys of these two assemblies are emitted; references into the other WPF assemblies are
    /// only checked against Mono.
    /// </summary>
    static readonly string[] Shelled = { "PresentationFramework", "PresentationCore" };

    /// <summary>
    /// Caches per assembly name; a null reader is cached too, so an absent reference assembly is
    /// probed only once.
    /// </summary>
    static Dictionary<string, MetadataReader> refs = new();
    static Dictionary<string, HashSet<string>> monoTypes = new();

    /// <summary>
    /// The PEReader is left open because the returned MetadataReader reads from its image.
    /// </summary>
    static MetadataReader Open(string path)
    {
        var pe = new PEReader(File.OpenRead(path));
        return pe.GetMetadataReader();
    }

    static MetadataReader Ref(string asm)
    {
        if (!refs.TryGetValue(asm, out var r))
        {
            var p = Path.Combine(RefDir, asm + ".dll");
            r = File.Exists(p) ? Open(p) : null;
            refs[asm] = r;
        }
        return r;
    }

    /// <summary>
    /// Full names defined or type-forwarded by Mono's assembly of that name, looked up in both the
    /// profile folder and its Facades folder; if neither file exists the set is empty, so every
    /// name checked against it counts as absent.
    /// </summary>
    static HashSet<string> Mono(string asm)
    {
        if (!monoTypes.TryGetValue(asm, out var set))
        {
            set = new HashSet<string>();
            foreach (var p in new[] { Path.Combine(MonoDir, asm + ".dll"), Path.Combine(MonoDir, "Facades", asm + ".dll") })
            {
                if (!File.Exists(p)) continue;
                var r = Open(p);
                foreach (var h in r.TypeDefinitions) set.Add(FullName(r, h));
                foreach (var h in r.ExportedTypes) { var e = r.GetExportedType(h); set.Add(Join(r.GetString(e.Namespace), r.GetString(e.Name))); }
            }
            monoTypes[asm] = set;
        }
        return set;
    }

    /// <summary>
    /// An empty namespace gives the bare name, as for global types.
    /// </summary>
    static string Join(string ns, string n) => string.IsNullOrEmpty(ns) ? n : ns + "." + n;

    /// <summary>
    /// Builds reflection-style names, "Ns.Outer+Inner", by recursing up the declaring types; only
    /// the outermost carries the namespace.
    /// </summary>
    static string FullName(MetadataReader r, TypeDefinitionHandle h)
    {
        var t = r.GetTypeDefinition(h);
        var dt = t.GetDeclaringType();
        if (!dt.IsNil) return FullName(r, dt) + "+" + r.GetString(t.Name);
        return Join(r.GetString(t.Namespace), r.GetString(t.Name));
    }

    // (assembly, full name) of a type reference.
    static (string asm, string name) RefName(MetadataReader r, TypeReferenceHandle h)
    {
        var t = r.GetTypeReference(h);
        if (t.ResolutionScope.Kind == HandleKind.TypeReference)
        {
            var o = RefName(r, (TypeReferenceHandle)t.ResolutionScope);
            return (o.asm, o.name + "+" + r.GetString(t.Name));
        }
        string asm = t.ResolutionScope.Kind == HandleKind.AssemblyReference
            ? r.GetString(r.GetAssemblyReference((AssemblyReferenceHandle)t.ResolutionScope).Name) : "(self)";
        return (asm, Join(r.GetString(t.Namespace), r.GetString(t.Name)));
    }

    /// <summary>
    /// args[0] is "scan" or "gen", args[1] the bin directory, and args[2] the stubs directory, read
    /// only by gen.
    /// </summary>
    static void Main(string[] args)
    {
        var bin = args[1];
        // Executables are scanned as well as libraries, since the application's own assembly is an
        // .exe.
        var dlls = Directory.GetFiles(bin, "*.dll").Concat(Directory.GetFiles(bin, "*.exe")).ToList();
        // Ordinal sorting keeps the scan output and the order Gen processes keys in the same from
        // run to run.
        var needed = new SortedSet<string>(StringComparer.Ordinal); // "asm|name"
        var missingElsewhere = new SortedSet<string>();
        foreach (var d in dlls)
        {
            MetadataReader r;
            // Files that aren't managed assemblies, such as native libraries, throw here and are
            // skipped.
            try { r = Open(d); } catch { continue; }
            // Only type references are read, so only types an assembly takes from other assemblies
            // are collected, never those it defines.
            foreach (var h in r.TypeReferences)
            {
                var (asm, name) = RefName(r, h);
                if (Shelled.Contains(asm)) needed.Add(asm + "|" + name);
                else if (asm is "WindowsBase" or "System.Xaml" or "UIAutomationTypes" or "UIAutomationProvider" or "ReachFramework" or "System.Printing" or "PresentationFramework.Aero" or "PresentationFramework.Aero2" or "WindowsFormsIntegration" or "System.Windows.Controls.Ribbon" or "PresentationUI")
                {
                    // A nested name also counts as present when its outermost declaring type (the
                    // part before the first '+') is in Mono's set.
                    if (!Mono(asm).Contains(name.Split('+')[0].Replace('+', '.')) && !Mono(asm).Contains(name))
                        missingElsewhere.Add(asm + "|" + name + "  <- " + Path.GetFileName(d));
                }
            }
        }
        // Scan only prints and writes no file.
        if (args[0] == "scan")
        {
            foreach (var n in needed) Console.WriteLine(n);
            Console.WriteLine("--- not in Mono:");
            foreach (var n in missingElsewhere) Console.WriteLine(n);
            return;
        }
        // gen <bin> <stubsDir>: the hand-written shells are the stubs/<assembly>/*.cs files other than the generated one
        var existing = new HashSet<string>();
        // Group 1 catches a namespace, group 2 a public class, struct, enum or interface (with any
        // static, abstract or sealed modifiers), group 3 a public delegate; a declaration written
        // in any other form isn't recognised, so its type would be generated again.
        var decl = new System.Text.RegularExpressions.Regex(@"^\s*(?:namespace\s+([\w.]+)|public\s+(?:static\s+|abstract\s+|sealed\s+)*(?:class|struct|enum|interface)\s+(\w+)|public\s+delegate\s+\S+\s+(\w+))");
        foreach (var a in Shelled)
            foreach (var f in Directory.GetFiles(Path.Combine(args[2], a), "*.cs").Where(f => !f.EndsWith(".Generated.cs")))
            {
                // The namespace resets for each file, and each recognised declaration is keyed
                // under the last namespace line, e.g. "PresentationCore|System.Windows.UIElement".
                string ns = "";
                foreach (var line in File.ReadLines(f))
                {
                    var m = decl.Match(line);
                    if (!m.Success) continue;
                    if (m.Groups[1].Success) ns = m.Groups[1].Value;
                    else existing.Add(a + "|" + ns + "." + (m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value));
                }
            }
        // Every needed key is queued before Run, and Run must drain the queue before Emit reads
        // chosen.
        var g = new Gen(existing);
        foreach (var n in needed) g.Need(n);
        g.Run();
        foreach (var a in Shelled)
            File.WriteAllText(Path.Combine(args[2], a, a + ".Generated.cs"), g.Emit(a));
        Console.WriteLine("generated: " + string.Join(", ", Shelled.Select(a => a + " " + g.Count(a))));
        // Printed after Emit, because Emit adds the nested types it could not place.
        foreach (var m in g.Missing) Console.WriteLine("MISSING " + m);
        foreach (var m in missingElsewhere) Console.WriteLine("NOT IN MONO " + m);
    }

    /// <summary>
    /// Computes the closure of needed types: each key processed may queue more keys, until nothing
    /// new turns up.
    /// </summary>
    class Gen
    {
        readonly HashSet<string> existing;
        readonly Queue<string> queue = new();
        /// <summary>
        /// Every key ever queued; it stops cycles (a type naming itself or its declaring type) and
        /// duplicate work.
        /// </summary>
        readonly HashSet<string> seen = new();
        public readonly SortedSet<string> Missing = new();
        // asm -> full name -> definition handle
        readonly Dictionary<string, Dictionary<string, TypeDefinitionHandle>> index = new();
        /// <summary>
        /// Per assembly, the full names to emit: keys found in the reference assembly that the
        /// hand-written shells don't declare.
        /// </summary>
        readonly Dictionary<string, SortedSet<string>> chosen = new();

        public Gen(HashSet<string> existing) { this.existing = existing; }

        public int Count(string a) => chosen.TryGetValue(a, out var s) ? s.Count : 0;

        /// <summary>
        /// Maps full name to definition handle for a reference assembly, built once; an absent
        /// assembly gives an empty map.
        /// </summary>
        Dictionary<string, TypeDefinitionHandle> Index(string asm)
        {
            if (!index.TryGetValue(asm, out var d))
            {
                d = new();
                var r = Ref(asm);
                if (r != null) foreach (var h in r.TypeDefinitions) d[FullName(r, h)] = h;
                index[asm] = d;
            }
            return d;
        }

        public void Need(string key)
        {
            if (seen.Add(key)) queue.Enqueue(key);
        }

        /// <summary>
        /// Processing a key can queue more keys through Need and Prov, so the loop runs until the
        /// queue is empty.
        /// </summary>
        public void Run()
        {
            while (queue.Count > 0)
            {
                var key = queue.Dequeue();
                var (asm, name) = (key.Split('|')[0], key.Split('|')[1]);
                if (!Index(asm).TryGetValue(name, out var h))
                {
                    // forwarded elsewhere?
                    Missing.Add(key);
                    continue;
                }
                var r = Ref(asm);
                var td = r.GetTypeDefinition(h);
                // Nested types are written inside their declaring type, so that type is needed
                // too.
                if (!td.GetDeclaringType().IsNil) Need(asm + "|" + FullName(r, td.GetDeclaringType()));
                // Hand-written types are not emitted, but their base type and members are still
                // walked below, so what they name gets shells.
                if (!existing.Contains(key))
                {
                    if (!chosen.TryGetValue(asm, out var s)) chosen[asm] = s = new SortedSet<string>(StringComparer.Ordinal);
                    s.Add(name);
                }
                // dependencies: base type, and what the emitted members name
                var prov = new Prov(this, asm);
                if (!td.BaseType.IsNil) TypeName(r, td.BaseType, prov);
                var kind = Kind(r, td);
                // Only the members Emit writes are walked: every method of an interface (property
                // accessors included, so property types register), a delegate's Invoke, and an
                // attribute's public constructors and properties.
                if (kind == "interface")
                    foreach (var mh in td.GetMethods()) { var m = r.GetMethodDefinition(mh); m.DecodeSignature(prov, null); }
                if (kind == "delegate")
                    foreach (var mh in td.GetMethods()) { var m = r.GetMethodDefinition(mh); if (r.GetString(m.Name) == "Invoke") m.DecodeSignature(prov, null); }
                if (IsAttribute(r, td))
                {
                    foreach (var mh in td.GetMethods()) { var m = r.GetMethodDefinition(mh); if (r.GetString(m.Name) == ".ctor" && (m.Attributes & MethodAttributes.Public) != 0) m.DecodeSignature(prov, null); }
                    foreach (var ph in td.GetProperties()) { var p = r.GetPropertyDefinition(ph); p.DecodeSignature(prov, null); }
                }
            }
        }

        /// <summary>
        /// Called by Prov for each type it renders: a type of PresentationFramework or
        /// PresentationCore becomes new work, a WindowsBase or System.Xaml type Mono lacks is
        /// reported with the "dep" prefix, and types of any other assembly are passed over.
        /// </summary>
        public void Dep(string asm, string name)
        {
            if (Shelled.Contains(asm)) Need(asm + "|" + name);
            else if (asm is "WindowsBase" or "System.Xaml")
            {
                if (!Mono(asm).Contains(name) && !Mono(asm).Contains(name.Split('+')[0])) Missing.Add("dep " + asm + "|" + name);
            }
        }

        /// <summary>
        /// Shells are emitted as plain, non-abstract classes, so one deriving directly from one of
        /// these classes gets a dummy override of the base's abstract member.
        /// </summary>
        static readonly Dictionary<string, string> AbstractOfMonoBase = new()
        {
            ["System.Windows.Freezable"] = "protected override global::System.Windows.Freezable CreateInstanceCore() { return null; }",
            ["System.Windows.Markup.MarkupExtension"] = "public override object ProvideValue(global::System.IServiceProvider serviceProvider) { return null; }",
        };

        static bool IsAttribute(MetadataReader r, TypeDefinition td)
        {
            // name ends with Attribute (good enough for WPF's)
            return r.GetString(td.Name).EndsWith("Attribute");
        }

        /// <summary>
        /// An interface is recognised by its flag, enums, structs and delegates by their base type;
        /// a type with no base that isn't an interface counts as a class.
        /// </summary>
        public static string Kind(MetadataReader r, TypeDefinition td)
        {
            if ((td.Attributes & TypeAttributes.Interface) != 0) return "interface";
            if (td.BaseType.IsNil) return "class";
            var b = BaseFull(r, td.BaseType);
            return b switch { "System.Enum" => "enum", "System.ValueType" => "struct", "System.MulticastDelegate" => "delegate", _ => "class" };
        }

        /// <summary>
        /// A generic instantiation base is a TypeSpecification and gives "?", which Kind treats as
        /// a class.
        /// </summary>
        static string BaseFull(MetadataReader r, EntityHandle h)
        {
            if (h.Kind == HandleKind.TypeReference) return RefName(r, (TypeReferenceHandle)h).name;
            if (h.Kind == HandleKind.TypeDefinition) return FullName(r, (TypeDefinitionHandle)h);
            return "?";
        }

        /// <summary>
        /// Rendering goes through Prov, so naming a base type here also registers it as a
        /// dependency; a generic base such as Base&lt;T&gt; comes through the TypeSpecification
        /// case.
        /// </summary>
        public string TypeName(MetadataReader r, EntityHandle h, Prov prov)
        {
            switch (h.Kind)
            {
                case HandleKind.TypeReference: return prov.GetTypeFromReference(r, (TypeReferenceHandle)h, 0);
                case HandleKind.TypeDefinition: return prov.GetTypeFromDefinition(r, (TypeDefinitionHandle)h, 0);
                case HandleKind.TypeSpecification: return r.GetTypeSpecification((TypeSpecificationHandle)h).DecodeSignature(prov, null);
            }
            return "object";
        }

        public static string CsName(string full)
        {
            // Ns.Outer+Inner`1 -> global::Ns.Outer.Inner (arity stripped)
            var parts = full.Split('+').Select(StripArity);
            return "global::" + string.Join(".", parts);
        }

        static string StripArity(string n) { var i = n.IndexOf('`'); return i < 0 ? n : n.Substring(0, i); }

        /// <summary>
        /// The header is written even when nothing is chosen, so the file always exists.
        /// </summary>
        public string Emit(string asm)
        {
            var sb = new StringBuilder();
            sb.AppendLine("// Generated by stubs/ShellGenerator: shells of the " + asm + " types the assemblies under test");
            sb.AppendLine("// name that the hand-written shells do not cover, with their real base types, so that every type of Fiberizer.dll loads");
            sb.AppendLine("// under Mono. Empty but for interface members, delegate signatures, enum values and attribute constructors.");
            sb.AppendLine("#pragma warning disable CS0067, CS0108, CS0114, CS0618, CS0672, CS1591");
            if (!chosen.TryGetValue(asm, out var set)) return sb.ToString();
            var r = Ref(asm);
            var idx = Index(asm);
            // top-level types grouped by namespace; nested emitted inside their declaring type
            var tops = set.Where(n => !n.Contains("+")).ToList();
            // declaring types of chosen nested types that exist in hand-written shells can't be reopened: report
            foreach (var n in set.Where(n => n.Contains("+")))
                if (!set.Contains(n.Substring(0, n.LastIndexOf('+')))) Missing.Add("nested in hand-written: " + asm + "|" + n);
            // One namespace block per namespace (the text before the last '.'), ordered by key;
            // inside a block, names keep the ordinal order of chosen.
            foreach (var grp in tops.GroupBy(n => { var i = n.LastIndexOf('.'); return i < 0 ? "" : n.Substring(0, i); }).OrderBy(x => x.Key))
            {
                sb.AppendLine("namespace " + grp.Key);
                sb.AppendLine("{");
                // idx[n] always exists, because Run chooses only names it found in the index.
                foreach (var n in grp) EmitType(sb, r, asm, idx[n], n, set, "    ");
                sb.AppendLine("}");
            }
            return sb.ToString();
        }

        void EmitType(StringBuilder sb, MetadataReader r, string asm, TypeDefinitionHandle h, string full, SortedSet<string> set, string ind)
        {
            var td = r.GetTypeDefinition(h);
            var prov = new Prov(this, asm);
            var kind = Kind(r, td);
            var name = r.GetString(td.Name);
            var tick = name.IndexOf('`');
            var total = td.GetGenericParameters().Count;
            // nested generic types repeat the outer parameters: keep only their own (named by position, as in signatures)
            var own = tick < 0 ? 0 : int.Parse(name.Substring(tick + 1));
            var gps = Enumerable.Range(total - own, own).Select(i => "T" + i).ToList();
            if (tick >= 0) name = name.Substring(0, tick);
            var gen = gps.Count > 0 ? "<" + string.Join(", ", gps) + ">" : "";
            if (kind == "enum")
            {
                string under = "int";
                var members = new List<string>();
                foreach (var fh in td.GetFields())
                {
                    var f = r.GetFieldDefinition(fh);
                    var fn = r.GetString(f.Name);
                    // The hidden value__ field carries the underlying type; the other fields are
                    // the members.
                    if (fn == "value__") { under = f.DecodeSignature(prov, null); continue; }
                    var c = f.GetDefaultValue();
                    // Fields with no constant are skipped.
                    if (c.IsNil) continue;
                    var blob = r.GetBlobReader(r.GetConstant(c).Value);
                    // The constant's blob is read with the width its type code states; any other
                    // code gives 0.
                    object v = r.GetConstant(c).TypeCode switch
                    {
                        ConstantTypeCode.Int32 => blob.ReadInt32(), ConstantTypeCode.UInt32 => blob.ReadUInt32(),
                        ConstantTypeCode.Byte => blob.ReadByte(), ConstantTypeCode.SByte => blob.ReadSByte(),
                        ConstantTypeCode.Int16 => blob.ReadInt16(), ConstantTypeCode.UInt16 => blob.ReadUInt16(),
                        ConstantTypeCode.Int64 => blob.ReadInt64(), ConstantTypeCode.UInt64 => blob.ReadUInt64(), _ => 0
                    };
                    members.Add($"{fn} = unchecked(({under}){v})");
                }
                sb.AppendLine($"{ind}public enum {name} : {under}");
                sb.AppendLine($"{ind}{{");
                foreach (var m in members) sb.AppendLine($"{ind}    {m},");
                sb.AppendLine($"{ind}}}");
                return;
            }
            if (kind == "delegate")
            {
                var inv = td.GetMethods().Select(r.GetMethodDefinition).First(m => r.GetString(m.Name) == "Invoke");
                var sig = inv.DecodeSignature(prov, null);
                sb.AppendLine($"{ind}public delegate {sig.ReturnType} {name}{gen}({Params(r, inv, sig)});");
                return;
            }
            string head;
            if (kind == "interface") head = $"public interface {name}{gen}";
            else if (kind == "struct") head = $"public struct {name}{gen}";
            else
            {
                // A static class is abstract and sealed in metadata.
                bool isStatic = (td.Attributes & TypeAttributes.Abstract) != 0 && (td.Attributes & TypeAttributes.Sealed) != 0;
                var b = td.BaseType.IsNil ? "System.Object" : BaseFull(r, td.BaseType);
                // bases whose constructors are not public (System.Windows.Expression) are left out
                string baseName = (isStatic || b == "System.Object" || b == "System.Windows.Expression") ? "" : " : " + TypeName(r, td.BaseType, prov);
                head = isStatic ? $"public static class {name}{gen}" : $"public class {name}{gen}{baseName}";
            }
            sb.AppendLine(ind + head);
            sb.AppendLine(ind + "{");
            var inner = ind + "    ";
            // the abstract members of the real (Mono) base classes the shells derive from directly
            if (kind == "class" && !td.BaseType.IsNil && AbstractOfMonoBase.TryGetValue(BaseFull(r, td.BaseType), out var over))
                sb.AppendLine(inner + over);
            if (kind == "interface")
            {
                foreach (var ph in td.GetProperties())
                {
                    var p = r.GetPropertyDefinition(ph);
                    var acc = p.GetAccessors();
                    var sig = p.DecodeSignature(prov, null);
                    var pn = r.GetString(p.Name);
                    // A property with parameters is an indexer, written as this[...] with
                    // parameters p0, p1…; get and set appear only where the accessor exists.
                    if (sig.ParameterTypes.Length > 0) { sb.AppendLine($"{inner}{sig.ReturnType} this[{string.Join(", ", sig.ParameterTypes.Select((t, i) => t + " p" + i))}] {{ {(acc.Getter.IsNil ? "" : "get; ")}{(acc.Setter.IsNil ? "" : "set; ")}}}"); continue; }
                    sb.AppendLine($"{inner}{sig.ReturnType} {pn} {{ {(acc.Getter.IsNil ? "" : "get; ")}{(acc.Setter.IsNil ? "" : "set; ")}}}");
                }
                foreach (var eh in td.GetEvents())
                {
                    var e = r.GetEventDefinition(eh);
                    sb.AppendLine($"{inner}event {TypeName(r, e.Type, prov)} {r.GetString(e.Name)};");
                }
                foreach (var mh in td.GetMethods())
                {
                    var m = r.GetMethodDefinition(mh);
                    // Special-name methods, i.e. the property and event accessors, are already
                    // covered by the declarations above.
                    if ((m.Attributes & MethodAttributes.SpecialName) != 0) continue;
                    var sig = m.DecodeSignature(prov, null);
                    // Method type parameters are named M0, M1… by position, the names Prov gives
                    // them inside signatures.
                    var mgps = Enumerable.Range(0, m.GetGenericParameters().Count).Select(i => "M" + i).ToList();
                    var mgen = mgps.Count > 0 ? "<" + string.Join(", ", mgps) + ">" : "";
                    sb.AppendLine($"{inner}{sig.ReturnType} {r.GetString(m.Name)}{mgen}({Params(r, m, sig)});");
                }
            }
            else if (IsAttribute(r, td) && kind == "class")
            {
                foreach (var mh in td.GetMethods())
                {
                    var m = r.GetMethodDefinition(mh);
                    if (r.GetString(m.Name) != ".ctor" || (m.Attributes & MethodAttributes.Public) == 0) continue;
                    var sig = m.DecodeSignature(prov, null);
                    sb.AppendLine($"{inner}public {name}({Params(r, m, sig)}) {{ }}");
                }
                foreach (var ph in td.GetProperties())
                {
                    var p = r.GetPropertyDefinition(ph);
                    var sig = p.DecodeSignature(prov, null);
                    if (sig.ParameterTypes.Length > 0) continue;
                    sb.AppendLine($"{inner}public {sig.ReturnType} {r.GetString(p.Name)} {{ get; set; }}");
                }
            }
            // nested types chosen
            foreach (var nh in td.GetNestedTypes())
            {
                var nf = FullName(r, nh);
                if (set.Contains(nf)) EmitType(sb, r, asm, nh, nf, set, inner);
            }
            sb.AppendLine(ind + "}");
        }

        /// <summary>
        /// Parameter names that are C# keywords get an '@' prefix so the emitted signatures
        /// compile.
        /// </summary>
        static readonly HashSet<string> Keywords = new() { "object", "string", "event", "params", "ref", "out", "in", "base", "this", "class", "default", "fixed", "operator", "checked", "lock", "namespace", "delegate", "value", "internal", "public", "static", "new", "is", "as", "for", "foreach", "do", "while", "if", "else", "switch", "case", "return", "break", "continue", "char", "int", "long", "bool", "byte", "double", "float", "decimal", "short", "void", "uint", "ulong", "ushort", "sbyte", "null", "true", "false", "interface", "struct", "enum", "explicit", "implicit", "extern", "abstract", "sealed", "virtual", "override", "readonly", "const", "volatile", "unsafe", "goto", "try", "catch", "finally", "throw", "typeof", "sizeof", "stackalloc", "using", "virtual" };

        /// <summary>
        /// Names come from the parameter rows by sequence number (0 is the return value, so it is
        /// skipped); a missing name becomes p plus its position. A by-ref type ending in '&amp;'
        /// becomes out when flagged Out without In, else ref: bool&amp; with Out gives "out bool
        /// handled".
        /// </summary>
        static string Params(MetadataReader r, MethodDefinition m, MethodSignature<string> sig)
        {
            var names = new string[sig.ParameterTypes.Length];
            var outs = new bool[sig.ParameterTypes.Length];
            foreach (var ph in m.GetParameters())
            {
                var p = r.GetParameter(ph);
                if (p.SequenceNumber == 0 || p.SequenceNumber > names.Length) continue;
                var n = r.GetString(p.Name);
                names[p.SequenceNumber - 1] = Keywords.Contains(n) ? "@" + n : n;
                outs[p.SequenceNumber - 1] = (p.Attributes & ParameterAttributes.Out) != 0 && (p.Attributes & ParameterAttributes.In) == 0;
            }
            return string.Join(", ", sig.ParameterTypes.Select((t, i) =>
            {
                var n = names[i] ?? "p" + i;
                if (t.EndsWith("&")) return (outs[i] ? "out " : "ref ") + t.TrimEnd('&') + " " + n;
                return t + " " + n;
            }));
        }
    }

    /// <summary>
    /// Turns signature blobs into C# type text; each named type passes through Gen.Dep, so decoding
    /// a signature doubles as dependency discovery. The generic context is unused and passed as
    /// null.
    /// </summary>
    class Prov : ISignatureTypeProvider<string, object>
    {
        readonly Gen g; readonly string asm;
        public Prov(Gen g, string asm) { this.g = g; this.asm = asm; }
        public string GetPrimitiveType(PrimitiveTypeCode c) => c switch
        {
            PrimitiveTypeCode.Boolean => "bool", PrimitiveTypeCode.Byte => "byte", PrimitiveTypeCode.SByte => "sbyte", PrimitiveTypeCode.Char => "char",
            PrimitiveTypeCode.Int16 => "short", PrimitiveTypeCode.UInt16 => "ushort", PrimitiveTypeCode.Int32 => "int", PrimitiveTypeCode.UInt32 => "uint",
            PrimitiveTypeCode.Int64 => "long", PrimitiveTypeCode.UInt64 => "ulong", PrimitiveTypeCode.Single => "float", PrimitiveTypeCode.Double => "double",
            PrimitiveTypeCode.String => "string", PrimitiveTypeCode.Object => "object", PrimitiveTypeCode.Void => "void",
            PrimitiveTypeCode.IntPtr => "global::System.IntPtr", PrimitiveTypeCode.UIntPtr => "global::System.UIntPtr", PrimitiveTypeCode.TypedReference => "global::System.TypedReference", _ => "object"
        };
        public string GetTypeFromDefinition(MetadataReader r, TypeDefinitionHandle h, byte k)
        {
            var n = FullName(r, h);
            g.Dep(asm, n);
            return Gen.CsName(n);
        }
        public string GetTypeFromReference(MetadataReader r, TypeReferenceHandle h, byte k)
        {
            var (a, n) = RefName(r, h);
            g.Dep(a, n);
            return Gen.CsName(n);
        }
        /// <summary>
        /// A type specification is decoded recursively with this same provider, so types inside
        /// generic arguments register too.
        /// </summary>
        public string GetTypeFromSpecification(MetadataReader r, object c, TypeSpecificationHandle h, byte k) => r.GetTypeSpecification(h).DecodeSignature(this, c);
        public string GetSZArrayType(string e) => e + "[]";
        public string GetArrayType(string e, ArrayShape s) => e + "[" + new string(',', s.Rank - 1) + "]";
        public string GetByReferenceType(string e) => e + "&";
        public string GetPointerType(string e) => e + "*";
        public string GetGenericInstantiation(string t, ImmutableArray<string> a) => t + "<" + string.Join(", ", a) + ">";
        /// <summary>
        /// Type parameters are named T0, T1… by position, matching the names EmitType declares.
        /// </summary>
        public string GetGenericTypeParameter(object c, int i) => "T" + i;
        public string GetGenericMethodParameter(object c, int i) => "M" + i;
        /// <summary>
        /// Function pointers are written as IntPtr.
        /// </summary>
        public string GetFunctionPointerType(MethodSignature<string> s) => "global::System.IntPtr";
        /// <summary>
        /// Custom modifiers are dropped and only the underlying type is kept.
        /// </summary>
        public string GetModifiedType(string m, string u, bool req) => u;
        public string GetPinnedType(string e) => e;
    }
}
