// Stand-in for the in-house WB debug console (not available here).
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class)]
public sealed class WBClassAliasAttribute : Attribute
{
    public WBClassAliasAttribute(string alias)
    {
    }
}

[AttributeUsage(AttributeTargets.Method)]
public sealed class WBCommandAttribute : Attribute
{
    internal readonly string name;

    public WBCommandAttribute(string name, string description) : this(name, description, true)
    {
    }

    public WBCommandAttribute(string name, string description, bool flag)
    {
        this.name = name;
    }
}

public static class WBConsole
{
    public static void LogError(object message)
    {
        Debug.LogError(message);
    }

    // Runs a typed line: the command gets all its words, args[0] being the command's name.
    public static void Execute(string line)
    {
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }
        MethodInfo command = Find(words[0]);
        if (command == null)
        {
            LogError("Unknown command: " + words[0]);
            return;
        }
        try
        {
            command.Invoke(null, new object[] { words.Cast<object>().ToArray() });
        }
        catch (TargetInvocationException e)
        {
            LogError(e.InnerException);
        }
    }

    static MethodInfo Find(string name)
    {
        Assembly own = typeof(WBConsole).Assembly;
        foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (asm != own && !asm.GetReferencedAssemblies().Any(r => r.Name == own.GetName().Name))
            {
                continue;
            }
            Type[] types;
            try
            {
                types = asm.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types;
            }
            foreach (Type type in types.Where(t => t != null))
            {
                foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var attr = (WBCommandAttribute)Attribute.GetCustomAttribute(m, typeof(WBCommandAttribute));
                    if (attr != null && string.Equals(attr.name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return m;
                    }
                }
            }
        }
        return null;
    }
}
