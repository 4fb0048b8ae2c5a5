/*
 * Compiles small sources against the core assemblies and checks either that the result runs, or
 * that errors are listed and no assembly is produced.
 */
using DynamicCSharp;
using System.Text;

namespace Tests;

public class DynamicCSharpTests
{
    private static readonly string[] coreAssemblies = ["System.Runtime", "System.Private.CoreLib"];

    [Fact]
    public void CompiledSourceRuns()
    {
        ICompiler compiler = Compiler.Create();
        compiler.Source = "public static class Sums { public static int Add(int x, int y) => x + y; }";
        compiler.AddAssemblyReferences(coreAssemblies);

        compiler.Compile();

        Assert.False(compiler.HasErrors);
        Assert.Equal(5, compiler.Assembly!.GetType("Sums")!.GetMethod("Add")!.Invoke(null, [2, 3]));
    }

    [Fact]
    public void ErrorsGiveLineAndColumnAndNoAssembly()
    {
        ICompiler compiler = Compiler.Create();
        // Compiling before any source is set throws, and an unknown assembly name is refused at
        // once.
        Assert.Throws<InvalidOperationException>(() => compiler.Compile());
        Assert.Throws<ArgumentException>(() => compiler.AddAssemblyReference("No.Such.Assembly"));
        compiler.AddAssemblyReferences(coreAssemblies);
        compiler.SourceStream = new MemoryStream(Encoding.UTF8.GetBytes("public static class Bad\n{ static int F() => \"five\"; }"));

        compiler.Compile();

        Assert.True(compiler.HasErrors);
        Assert.Equal("     2(20): Cannot implicitly convert type 'string' to 'int'", Assert.Single(compiler.Errors));
        Assert.Null(compiler.Assembly);
    }

    [Fact]
    public void ErrorsOnlyFoundWhileEmittingAreListed()
    {
        ICompiler compiler = Compiler.Create();
        // dynamic needs runtime-binder members that these references do not supply, and that error
        // must still reach Errors and leave Assembly null.
        compiler.Source = "public static class Late { public static object F(dynamic d) => d.Length; }";
        compiler.AddAssemblyReferences([.. coreAssemblies, "System.Linq.Expressions"]);

        compiler.Compile();

        Assert.True(compiler.HasErrors);
        Assert.Contains("Missing compiler required member", Assert.Single(compiler.Errors));
        Assert.Null(compiler.Assembly);
    }
}
