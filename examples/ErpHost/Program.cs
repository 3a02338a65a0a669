// Example that plays the ERP's part for the COM classes: it creates the class whose [ProgId] is
// given (as the ERP's CreateObject would), calls the named methods of the class's interfaces with
// the command-line arguments converted to the parameter types, and prints what comes back.
// Usage: ErpHost.exe <ProgId> <Method> [arguments...] [+ <Method> [arguments...]]...
// Calls joined by '+' go to the same object, in order; an out parameter takes no argument.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ErpHost
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Użycie: ErpHost.exe <ProgId> <Metoda> [argumenty...] [+ <Metoda> [argumenty...]]...");
                return 2;
            }
            // The hosted assemblies stand in for the registered COM servers.
            Type type = new[] { typeof(FenlaVexClient.FenlaVexClient).Assembly, typeof(Dalnerix.LORDAVEL.Offline.Synchro.XLSynchro).Assembly }
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.GetCustomAttributes(typeof(ProgIdAttribute), false).Cast<ProgIdAttribute>().Any(p => p.Value == args[0]));
            if (type == null)
            {
                Console.Error.WriteLine("Nie znaleziono klasy o ProgId " + args[0]);
                return 2;
            }
            object instance = Activator.CreateInstance(type);
            List<string> call = new List<string>();
            foreach (string arg in args.Skip(1).Concat(new[] { "+" }))
            {
                if (arg != "+")
                {
                    call.Add(arg);
                    continue;
                }
                int result = Call(instance, call[0], call.Skip(1).ToArray());
                if (result != 0)
                    return result;
                call.Clear();
            }
            return 0;
        }

        static int Call(object instance, string name, string[] args)
        {
            Type type = instance.GetType();
            MethodInfo method = type.GetInterfaces().SelectMany(i => i.GetMethods())
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Count(p => !p.IsOut) == args.Length);
            if (method == null)
            {
                Console.Error.WriteLine("Interfejs klasy " + type.FullName + " nie ma metody " + name + " z " + args.Length + " argumentami");
                return 2;
            }
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            for (int i = 0, a = 0; i < parameters.Length; i++)
            {
                Type parameterType = parameters[i].ParameterType.IsByRef ? parameters[i].ParameterType.GetElementType() : parameters[i].ParameterType;
                if (!parameters[i].IsOut)
                    values[i] = Convert.ChangeType(args[a++], parameterType, System.Globalization.CultureInfo.InvariantCulture);
            }
            try
            {
                object result = method.Invoke(instance, values);
                if (method.ReturnType != typeof(void))
                    Console.WriteLine(name + ": " + Show(result));
                else
                    Console.WriteLine(name + ": wykonano");
                for (int i = 0; i < parameters.Length; i++)
                    if (parameters[i].ParameterType.IsByRef)
                        Console.WriteLine(parameters[i].Name + ": " + Show(values[i]));
                return 0;
            }
            catch (TargetInvocationException ex)
            {
                Console.WriteLine(name + ": wyjątek: " + ex.InnerException.Message);
                return 1;
            }
        }

        static string Show(object value)
        {
            if (value == null) return "(null)";
            byte[] bytes = value as byte[];
            return bytes != null ? bytes.Length + " bajtów" : value.ToString();
        }
    }
}
