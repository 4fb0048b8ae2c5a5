using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;

namespace DynamicCSharp
{
    /// <summary>
    ///     Interface to CSharp Dynamic Compiler.
    /// </summary>
    public class Compiler : ICompiler
    {
        private string[]? trustedAssemblyPaths;
        private readonly List<MetadataReference> metaDataReferences;

        /// <summary>
        /// Create a CSharp Dynamic Compiler.
        /// </summary>
        /// <returns>An ICompiler instance</returns>
        public static ICompiler Create()
            => new Compiler();

        /// <summary>
        ///     Once the code has be successfully compiled, the assembly it returned from this function.
        /// </summary>
        public Assembly? Assembly { get; private set; }

        /// <summary>
        ///     Semantic model of the compiled code.
        /// </summary>
        public SemanticModel? SemanticModel { get; private set; }

        /// <summary>
        /// http://msdn.microsoft.com/en-us/library/system.codedom.compiler.icodecompiler.compileassemblyfromsource(v=vs.80).aspx
        /// </summary>
        public Compilation? Compilation { get; private set; }

        /// <summary>
        /// http://msdn.microsoft.com/en-us/library/z4c5ela7(v=VS.90).aspx
        /// https://roslyn.codeplex.com/discussions/541477
        /// </summary>
        public SyntaxTree? SyntaxTree { get; set; }

        /// <summary>
        ///     Source code.
        /// </summary>
        public string? Source { get; set; }

        /// <summary>
        ///     Source code stream.
        /// </summary>
        public Stream? SourceStream { get; set; }

        /// <summary>
        /// Name of compilation
        /// </summary>
        public string? AssemblyName { get; set; }

        /// <summary>
        /// Compilation diagnostics
        /// </summary>
        public IEnumerable<Diagnostic>? Diagnostics { get; private set; }

        /// <summary>
        ///     Add metadata reference for a type.
        /// </summary>
        /// <param name="t">Type </param>
        public void AddReference(Type t)
        {
            if (t == null)
            {
                // The reference is taken from the file behind the type's assembly, so a type from
                // an assembly with no file location cannot be added.
                throw new ArgumentException("Adding reference to null type");
            }

            var reference =
                MetadataReference.CreateFromFile(t.GetTypeInfo().Assembly.Location)
                ?? throw new ArgumentException("Metadata reference not found");

            metaDataReferences.Add(reference);
        }

        /// <summary>
        /// Metadata reference by typename
        /// </summary>
        /// <param name="typeName">Type name</param>
        public void AddReference(string typeName)
            => AddReference(Type.GetType(typeName, true)!);


        /// <summary>
        /// Metdata references by type name
        /// </summary>
        /// <param name="typeNames">Type name list</param>
        public void AddReferences(IEnumerable<string> typeNames)
        {
            if (typeNames != null)
            {
                foreach (var name in typeNames)
                {
                    // Type.GetType is called with throwOnError set to true, so one unknown name
                    // throws and the names before it stay added.
                    AddReference(name);
                }
            }
        }

        /// <summary>
        /// Add asembly by name. Must be trusted assembly
        /// </summary>
        /// <param name="assemblyName">Assembly Name</param>
        public void AddAssemblyReference(string assemblyName)
        {
            // Names like "System.Runtime.dll" and "System.Runtime" both match, and the comparison
            // ignores case.
            if (assemblyName.EndsWith(".dll", true, null))
            {
                assemblyName = Path.GetFileNameWithoutExtension(assemblyName);
            }

            if (trustedAssemblyPaths == null) 
            {
                // The trusted platform assembly list is read once and cached on first use, then
                // split on the platform path separator.
                trustedAssemblyPaths = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")!)
                    .Split(Path.PathSeparator);
            }
            string? assemblyPath
                = trustedAssemblyPaths.FirstOrDefault(p => string.Compare(assemblyName, Path.GetFileNameWithoutExtension(p), true) == 0);

            if (string.IsNullOrEmpty(assemblyPath))
            {
                throw new ArgumentException("Assembly path not found in trusted assmeblies");
            }

            var reference =
                MetadataReference.CreateFromFile(assemblyPath)
                ?? throw new ArgumentException("Metadata reference not found");

            metaDataReferences.Add(reference);
        }

        /// <summary>
        /// Add assemblies b y name
        /// </summary>
        /// <param name="assemblyNames">Names of assemlblies</param>
        public void AddAssemblyReferences(IEnumerable<string> assemblyNames)
        {
            if (assemblyNames != null)
            {
                foreach (var name in assemblyNames)
                {
                    AddAssemblyReference(name);
                }
            }
        }

        /// <summary>
        ///     Compile code in DLL mode
        /// </summary>
        /// <param name="dbgMode">If true, compiles with debugging</param>
        public void Compile(bool dbgMode = false)
        {
            // A SyntaxTree set by the caller wins over Source and SourceStream, which are then
            // ignored.
            if (SyntaxTree == null)
            {
                // Stream to string
                if (SourceStream != null)
                {
                     // The reader closes SourceStream, so a second Compile with the same stream
                     // and no SyntaxTree fails or reads nothing.
                     using (var streamReader = new StreamReader(SourceStream))
                     {
                        Source = streamReader.ReadToEnd();
                     }
                }

                // Whitespace-only source counts as no source.
                if (string.IsNullOrWhiteSpace(Source))
                {
                    throw new InvalidOperationException("No source code to compile");
                }

                GenerateSyntaxTree();
            }

            var options = new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary,
                optimizationLevel: dbgMode ? OptimizationLevel.Debug : OptimizationLevel.Release,
                allowUnsafe: true);

            // The references list is read as it stands at this call, so references added later
            // need another Compile.
            Compilation = CSharpCompilation.Create(this.AssemblyName,
                        new[] { SyntaxTree! },
                        references: metaDataReferences,
                        options: options);

            SemanticModel = Compilation.GetSemanticModel(SyntaxTree!, false);

            // The semantic model's diagnostics are kept. A failed emit replaces them with its own,
            // which add the errors reported only while emitting.
            Diagnostics = SemanticModel.GetDiagnostics();

            // The assembly is emitted and loaded only when there are no errors. On failure
            // Assembly keeps its value from any earlier successful compile.
            if (!HasErrors)
            {
                EmitAssembly(dbgMode);
            }
            
        }

        /// <summary>
        /// Get the errors.
        /// </summary>
        public IEnumerable<string> Errors
        {
            get
            {
                if (Diagnostics != null)
                {
                    foreach (var diagnostic in Diagnostics.Where(d => IsError(d)))
                    {
                        string lineAndColumn = string.Empty;

                        if (diagnostic.Location != Location.None && diagnostic.Location.IsInSource)
                        {

                            FileLinePositionSpan lineSpan = diagnostic.Location.GetLineSpan();
                            if (lineSpan.IsValid)
                            {
                                // The line is shifted to start at 1 and the column is left
                                // zero-based, so an error at the first character of the third line
                                // reads "3(0):".
                                int errorLine = lineSpan.StartLinePosition.Line + 1;
                                int errorChar = lineSpan.StartLinePosition.Character;
                                lineAndColumn = $"{errorLine}({errorChar}):";
                            }
                        }

                        // The location prefix is right-aligned in 11 characters, and errors with
                        // no source location get a blank prefix.
                        yield return $"{lineAndColumn,11} {diagnostic.GetMessage()}";
                    }
                }

            }
        }

        /// <summary>
        /// Indication if the compilation resulting in an errors   
        /// </summary>
        public bool HasErrors
            => Diagnostics != null && Diagnostics.Any(d => IsError(d));


        /// <summary>
        /// Warnings promoted to errors count as errors for both Errors and HasErrors.
        /// </summary>
        private static bool IsError(Diagnostic d) 
            => d.Severity == DiagnosticSeverity.Error || d.IsWarningAsError;
        

        private Compiler()
        {
            metaDataReferences = new List<MetadataReference>();
        }

        /// <summary>
        /// Generate Abstract Syntax Tree for C# code.
        /// </summary>
        private void GenerateSyntaxTree()
        {
            // The largest LanguageVersion value is taken so the parser accepts the newest syntax
            // the Roslyn package knows.
            var latestLanguageVersion = 
                Enum.GetValues<LanguageVersion>()
                .Max();

            var parseOptions = new CSharpParseOptions(latestLanguageVersion);

            SyntaxTree = CSharpSyntaxTree.ParseText(Source!, parseOptions);
        }

        /// <summary>
        /// Emit assembly from compilation unit
        /// </summary>
        /// <param name="dbgMode">Emit debugging symbols</param>
        private void EmitAssembly(bool dbgMode = false)
        {
            using (var dllStream = new MemoryStream())
            {
                using (var pdbStream = new MemoryStream())
                {
                    var emitResult = Compilation!.Emit(dllStream, pdbStream);
                    if (!emitResult.Success)
                    {
                        Diagnostics = emitResult.Diagnostics;
                        return;
                    }

                    dllStream.Flush();
                    // Both streams are rewound so loading reads them from the start.
                    dllStream.Seek(0, SeekOrigin.Begin);
                    pdbStream.Flush();
                    pdbStream.Seek(0, SeekOrigin.Begin);

                    if (dbgMode)
                    {
                        // Every compile loads into the default context, which cannot unload, so
                        // repeated compiles keep every assembly in memory.
                        Assembly = AssemblyLoadContext.Default
                            .LoadFromStream(dllStream, pdbStream);
                    }
                    else
                    {
                        Assembly = AssemblyLoadContext.Default
                            .LoadFromStream(dllStream);
                    }
                }
            }
        }



    }
}
