/*
 * Compiles and runs a valid source through reflection, then compiles one that returns a string as
 * an int and prints each error line.
 */
using DynamicCSharp;

ICompiler compiler = Compiler.Create();
compiler.Source = "public static class Sums { public static int Add(int x, int y) => x + y; }";
compiler.AddAssemblyReferences(["System.Runtime", "System.Private.CoreLib"]);
compiler.Compile();
Console.WriteLine($"HasErrors: {compiler.HasErrors}");
// This chain depends on the compile succeeding, since Assembly is null when there are errors;
// Invoke returns 5 boxed as object.
object? sum = compiler.Assembly!.GetType("Sums")!.GetMethod("Add")!.Invoke(null, [2, 3]);
Console.WriteLine($"Add(2, 3) = {sum}");

ICompiler broken = Compiler.Create();
broken.Source = "public static class Bad { static int F() => \"five\"; }";
broken.AddAssemblyReferences(["System.Runtime", "System.Private.CoreLib"]);
broken.Compile();
Console.WriteLine($"HasErrors: {broken.HasErrors}");
foreach (string error in broken.Errors)
    Console.WriteLine(error);
