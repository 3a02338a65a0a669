// Example that plays the ERP's part for the COM classes: it creates the class whose [ProgId] is
// given (as the ERP's CreateObject would), calls the named method of the class's interface with
// the command-line arguments converted to the parameter types, and prints what comes back.
// Usage: ErpHost.exe <ProgId> <Method> [arguments...]   (an out parameter takes no argument)
using System;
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
                Console.Error.WriteLine("Użycie: ErpHost.exe <ProgId> <Metoda> [argumenty...]");
                return 2;
            }
            Type type = Assembly.GetEntryAssembly().GetReferencedAssemblies().Select(Assembly.Load)
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.GetCustomAttributes(typeof(ProgIdAttribute), false).Cast<ProgIdAttribute>().Any(p => p.Value == args[0]));
            if (type == null)
            {
                Console.Error.WriteLine("Nie znaleziono klasy o ProgId " + args[0]);
                return 2;
            }
            MethodInfo method = type.GetInterfaces().SelectMany(i => i.GetMethods())
                .FirstOrDefault(m => m.Name == args[1] && m.GetParameters().Count(p => !p.IsOut) == args.Length - 2);
            if (method == null)
            {
                Console.Error.WriteLine("Interfejs klasy " + type.FullName + " nie ma metody " + args[1] + " z " + (args.Length - 2) + " argumentami");
                return 2;
            }
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            for (int i = 0, a = 2; i < parameters.Length; i++)
            {
                Type parameterType = parameters[i].ParameterType.IsByRef ? parameters[i].ParameterType.GetElementType() : parameters[i].ParameterType;
                if (!parameters[i].IsOut)
                    values[i] = Convert.ChangeType(args[a++], parameterType, System.Globalization.CultureInfo.InvariantCulture);
            }
            try
            {
                object result = method.Invoke(Activator.CreateInstance(type), values);
                if (method.ReturnType != typeof(void))
                    Console.WriteLine("Wynik: " + Show(result));
                for (int i = 0; i < parameters.Length; i++)
                    if (parameters[i].ParameterType.IsByRef)
                        Console.WriteLine(parameters[i].Name + ": " + Show(values[i]));
                return 0;
            }
            catch (TargetInvocationException ex)
            {
                Console.WriteLine("Wyjątek: " + ex.InnerException.Message);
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
