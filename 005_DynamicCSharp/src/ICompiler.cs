using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace DynamicCSharp
{
    /// <summary>
    ///     Interface to CSharp Dynamic Compiler.
    /// </summary>
    public interface ICompiler
    {
        /// <summary>
        ///     Once the code has be successfully compiled, the assembly it returned from this function.
        /// </summary>
        Assembly? Assembly { get; }

        /// <summary>
        ///     Semantic model of the compiled code.
        /// </summary>
        SemanticModel? SemanticModel {  get; }

        /// <summary>
        /// http://msdn.microsoft.com/en-us/library/system.codedom.compiler.icodecompiler.compileassemblyfromsource(v=vs.80).aspx
        /// </summary>
        Compilation? Compilation { get; }

        /// <summary>
        /// http://msdn.microsoft.com/en-us/library/z4c5ela7(v=VS.90).aspx
        /// https://roslyn.codeplex.com/discussions/541477
        /// </summary>
        SyntaxTree? SyntaxTree { get; set; }

        /// <summary>
        /// Name assign to assembly
        /// </summary>
        string? AssemblyName { get; set; }

        /// <summary>
        /// Diagnostics fro compilation
        /// </summary>
        IEnumerable<Diagnostic>? Diagnostics {  get; }

        /// <summary>
        ///     Source code.
        /// </summary>
        string? Source { get; set; }

        /// <summary>
        ///     Source code stream.
        /// </summary>
        Stream? SourceStream { get; set; }

        /// <summary>
        ///     Add metadata reference by type name.
        /// </summary>
        /// <param name="typeName">Type name</param>
        void AddReference(string typeName);

        /// <summary>
        ///     Add metadata reference for a type.
        /// </summary>
        /// <param name="t">Type </param>
        void AddReference(Type t);

        /// <summary>
        /// Metdata references by type name
        /// </summary>
        /// <param name="typeNames">Type name list</param>
        void AddReferences(IEnumerable<string> typeNames);

        /// <summary>
        /// Add trusted assembly by name
        /// </summary>
        /// <param name="assemblyName">Assembly Name</param>
        void AddAssemblyReference(string assemblyName);

        /// <summary>
        /// Add trusted assemblies b y name
        /// </summary>
        /// <param name="assemblyNames">Names of assemlblies</param>
        void AddAssemblyReferences(IEnumerable<string> assemblyNames);

        /// <summary>
        ///     Compile code in DLL mode
        /// </summary>
        /// <param name="dbgMode">If true, compiles with debugging</param>
        void Compile(bool dbgMode = false);

        /// <summary>
        /// Get the errors.
        /// </summary>
        IEnumerable<string> Errors { get; }

        /// <summary>
        /// Indication if the compilation resulting in an errors   
        /// </summary>
        bool HasErrors { get; }
    }
}
