// The host app's part: creates one runtime class of the library, prints its events, and calls the
// methods named on the command line in turn, printing each result.
//   dotnet run --project example -- <RuntimeClass> <method> [args...] [<method> [args...]]...
// Arguments: ints, uints, bools, chars, strings, hex:0A0B for byte arrays, k=v,k=v for an object.
// "sleep <ms>" waits for events.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Example
{
    public static class Program
    {
        static readonly Assembly Library = Assembly.Load("WinRT.EltaTix");

        public static async Task<int> Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: <RuntimeClass> <method> [args...] ...");
                return 2;
            }
            // The wrapper namespace is tried first, then the root one; for args[0] "Foo" the
            // lookups are WinRT.EltaTix.UwpWrapper.Foo, then WinRT.EltaTix.Foo.
            Type type = Library.GetType("WinRT.EltaTix.UwpWrapper." + args[0]) ?? Library.GetType("WinRT.EltaTix." + args[0]);
            if (type == null)
            {
                Console.WriteLine("no runtime class " + args[0]);
                return 2;
            }
            // Passing true allows a non-public parameterless constructor, and this one instance
            // serves every call that follows.
            object instance = Activator.CreateInstance(type, true);
            // Only events whose handler type is exactly EventHandler<string> or
            // EventHandler<object> get a printing handler; each lambda captures its own event's
            // name.
            foreach (EventInfo e in type.GetEvents(BindingFlags.Instance | BindingFlags.Public))
            {
                string name = e.Name;
                if (e.EventHandlerType == typeof(EventHandler<string>))
                    e.AddEventHandler(instance, new EventHandler<string>((s, message) => Console.WriteLine("event " + name + ": " + message)));
                else if (e.EventHandlerType == typeof(EventHandler<object>))
                    e.AddEventHandler(instance, new EventHandler<object>((s, value) => Console.WriteLine("event " + name + ": " + Show(value))));
            }

            int i = 1;
            while (i < args.Length)
            {
                string name = args[i++];
                if (name == "sleep")
                {
                    // sleep consumes the next argument as milliseconds, letting events raised
                    // meanwhile print; a missing or non-numeric count throws out of Main.
                    await Task.Delay(int.Parse(args[i++]));
                    continue;
                }
                // Overloads are picked by count only: among those that fit in the remaining
                // arguments, the one with the most parameters wins. With "Print a b c" left and
                // overloads of 1 and 3 parameters, the 3-parameter one takes a, b and c, even if
                // one of them was meant as the next method name.
                MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .Where(m => m.Name == name && m.GetParameters().Length <= args.Length - i)
                    .OrderByDescending(m => m.GetParameters().Length).FirstOrDefault();
                if (method == null)
                {
                    Console.WriteLine("no method " + name + " with that many arguments");
                    return 2;
                }
                ParameterInfo[] parameters = method.GetParameters();
                object[] values = parameters.Select((p, k) => Parse(args[i + k], p.ParameterType)).ToArray();
                i += parameters.Length;
                object result;
                try
                {
                    result = await Await(method.Invoke(instance, values));
                }
                catch (Exception ex)
                {
                    // Invoke wraps the method's own exception in TargetInvocationException;
                    // unwrapping shows the real type and message, and the loop goes on with the
                    // next method.
                    Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                    Console.WriteLine(name + " threw " + inner.GetType().Name + ": " + inner.Message);
                    continue;
                }
                Console.WriteLine(name + " -> " + (method.ReturnType == typeof(void) ? "done" : Show(result)));
            }
            // Zero even when some calls threw; only usage and lookup failures return 2, and
            // argument conversion failures throw.
            return 0;
        }

        /// <summary>
        /// For an IAsyncOperation&lt;T&gt;, the Task property is read and awaited, and its Result
        /// is fetched by reflection because T is known only at run time. An IAsyncAction yields
        /// "done", and any other value, null included, comes back unchanged.
        /// </summary>
        static async Task<object> Await(object result)
        {
            if (result == null) return null;
            Type op = result.GetType().GetInterfaces().FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Windows.Foundation.IAsyncOperation<>));
            if (op != null)
            {
                Task task = (Task)op.GetProperty("Task").GetValue(result);
                await task;
                return task.GetType().GetProperty("Result").GetValue(task);
            }
            if (result is Windows.Foundation.IAsyncAction action)
            {
                await action.AsTask();
                return "done";
            }
            return result;
        }

        /// <summary>
        /// Type checks run in this order. string comes first, so "null" stays a literal string for
        /// string parameters, and bool and char are handled before the general primitive case.
        /// </summary>
        static object Parse(string text, Type type)
        {
            if (type == typeof(string)) return text;
            if (type == typeof(byte[])) return Convert.FromHexString(text.StartsWith("hex:") ? text.Substring(4) : text);
            if (type == typeof(bool)) return bool.Parse(text);
            if (type == typeof(char)) return text[0];
            if (type.IsEnum) return Enum.Parse(type, text);
            // A 0x prefix is read as hexadecimal into a long and then converted, so "0x1F" gives
            // 31 for an int parameter; a value that doesn't fit the target type throws.
            if (type.IsPrimitive) return Convert.ChangeType(text.StartsWith("0x") ? Convert.ToInt64(text, 16) : (object)text, type, CultureInfo.InvariantCulture);
            if (text == "null") return null;
            // Any other type is built from k=v pairs. Property names match case-insensitively, and
            // each value is parsed recursively by the property's type, so "width=10,name=abc" sets
            // two properties; a value cannot contain a comma but may contain '='.
            object obj = Activator.CreateInstance(type, true);
            foreach (string pair in text.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split('=', 2);
                PropertyInfo p = type.GetProperty(kv[0], BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase)
                    ?? throw new ArgumentException(type.Name + " has no property " + kv[0]);
                p.SetValue(obj, Parse(kv[1], p.PropertyType));
            }
            return obj;
        }

        static string Show(object value)
        {
            if (value == null) return "null";
            if (value is string s) return s;
            // Strings are caught before this check because a string is itself enumerable; byte
            // arrays and other collections print as bracketed lists.
            if (value is IEnumerable list) return "[" + string.Join(", ", list.Cast<object>().Select(Show)) + "]";
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum) return Convert.ToString(value, CultureInfo.InvariantCulture);
            // Indexers are skipped because reading them needs arguments; the rest print as
            // {Name=value, ...}, recursing into each value.
            var props = t.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.GetIndexParameters().Length == 0);
            return "{" + string.Join(", ", props.Select(p => p.Name + "=" + Show(p.GetValue(value)))) + "}";
        }
    }
}
