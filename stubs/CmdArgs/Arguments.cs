// Stand-in for the CmdArgs command-line binding library, which no package registry serves: binds
// "-name value" arguments to the properties of an argument-set class and describes them, written
// from FindTouches' use of it.
using System.Reflection;
using System.Text;

namespace CmdArgs;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
public class DescriptionAttribute(string text) : Attribute
{
    public string Text { get; } = text;
}

[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
public class ArgAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}

/// <summary>
/// Marks a class whose properties are bound to command-line arguments.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class ArgSetAttribute : Attribute
{
}

public static class Arguments
{
    /// <summary>
    /// Each argument names a property by one of its [Arg] names: a bool property is set true, an
    /// int or string property takes the next argument.
    /// </summary>
    public static void Parse(string[] args, object target)
    {
        for (int i = 0; i < args.Length; i++)
        {
            PropertyInfo property = target.GetType().GetProperties()
                .FirstOrDefault(p => p.GetCustomAttributes<ArgAttribute>().Any(a => a.Name == args[i]))
                ?? throw new ArgumentException($"Unknown argument '{args[i]}'");
            if (property.PropertyType == typeof(bool))
            {
                property.SetValue(target, true);
                continue;
            }
            if (++i == args.Length)
                throw new ArgumentException($"Argument '{args[i - 1]}' needs a value");
            if (property.PropertyType == typeof(int))
            {
                if (!int.TryParse(args[i], out int number))
                    throw new ArgumentException($"Argument '{args[i - 1]}' needs a whole number, not '{args[i]}'");
                property.SetValue(target, number);
            }
            else
            {
                property.SetValue(target, args[i]);
            }
        }
    }

    /// <summary>
    /// The class description, then one line per property with its names and description.
    /// </summary>
    public static string Describe(object target)
    {
        StringBuilder sb = new();
        sb.AppendLine(target.GetType().GetCustomAttribute<DescriptionAttribute>()?.Text);
        foreach (PropertyInfo property in target.GetType().GetProperties())
        {
            string names = string.Join(", ", property.GetCustomAttributes<ArgAttribute>().Select(a => a.Name));
            sb.AppendLine($"  {names,-12} {property.GetCustomAttribute<DescriptionAttribute>()?.Text}");
        }
        return sb.ToString();
    }
}
