using System;
using System.Linq;
using System.Reflection;

/// <summary>
/// Plays the host's part: `dotnet run --project example -- Prop` runs that prop's scene and prints
/// what it logged and what it changed; `all` runs each; no argument lists them. Numbers after
/// BelririxBowlingGameManager are the game's pin counts.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        var propTypes = typeof(LowGravityValuable).Assembly.GetTypes().Select(t => t.Name).ToHashSet();
        var props = typeof(Scenes).GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => propTypes.Contains(m.Name)).ToList();
        if (args.Length == 0)
        {
            Console.WriteLine("Props: " + string.Join(", ", props.Select(m => m.Name)));
            Console.WriteLine("Run: dotnet run --project example -- <Prop> | all");
            return 0;
        }
        var chosen = props.Where(m => args[0] == "all" || m.Name == args[0]).ToList();
        if (chosen.Count == 0)
        {
            Console.Error.WriteLine("No prop named " + args[0]);
            return 1;
        }
        int[] pins = args.Skip(1).Select(int.Parse).ToArray();
        foreach (MethodInfo scene in chosen)
        {
            Console.WriteLine("== " + scene.Name);
            object[] input = scene.GetParameters().Select(p => p.ParameterType == typeof(int[]) && pins.Length > 0 ? pins : Type.Missing).ToArray();
            Console.WriteLine("=> " + scene.Invoke(null, input));
        }
        return 0;
    }
}
