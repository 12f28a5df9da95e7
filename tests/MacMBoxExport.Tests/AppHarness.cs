using System;
using System.IO;
using System.Reflection;
using AppKit;
using HarmonyLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MacMBoxExport.Tests
{
    // Starts the program as Main.cs does, feeding the host's commands on standard input.
    internal static class AppHarness
    {
        /// <summary>
        /// Created once per test process. Every run of the program and the saving report's path
        /// resolve under this folder.
        /// </summary>
        internal static string Home { get; } = MakeHome();

        static string MakeHome()
        {
            string home = Path.Combine(Path.GetTempPath(), "mbx-home-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Directory.CreateDirectory(Path.Combine(home, "Desktop"));
            Directory.CreateDirectory(Path.Combine(home, ".config"));
            // HOME is set before the entry point first runs, so the program's Documents, Desktop
            // and .config paths land in the temporary folder.
            Environment.SetEnvironmentVariable("HOME", home);
            return home;
        }

        internal static string Run(string commands, out ViewController controller)
        {
            // Reading Home forces MakeHome to run, and so sets HOME, before the entry point
            // starts.
            _ = Home;
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            var output = new StringWriter();
            Console.SetIn(new StringReader(commands));
            Console.SetOut(output);
            try
            {
                // The empty array stands for no command-line arguments. Run returns only when the
                // entry point returns, and the finally restores the console even if the entry
                // point throws.
                typeof(ViewController).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            // Null when the program leaves no main window or its content is another controller.
            controller = NSApplication.SharedApplication.MainWindow?.ContentViewController as ViewController;
            return output.ToString();
        }

        static int forcedType = -1;
        static Harmony harmony;

        /// <summary>
        /// Harmony postfix: assigning __result replaces the patched method's return value. Negative
        /// means leave the real answer.
        /// </summary>
        static void ForceType(ref int __result) { if (forcedType >= 0) __result = forcedType; }

        // Run, with MailExporter.GetSelectedExportType answering type for the menu's titles (hidden
        // values, so that every title gives PST otherwise).
        internal static string RunAsType(int type, string commands, out ViewController controller)
        {
            // Patched only once per process, so repeated calls don't stack postfixes. forcedType
            // is static and shared, and the assembly attribute keeps tests from running at once.
            if (harmony == null)
            {
                harmony = new Harmony("MacMBoxExport.Tests");
                harmony.Patch(AccessTools.Method(typeof(MailExporter), nameof(MailExporter.GetSelectedExportType)), postfix: new HarmonyMethod(typeof(AppHarness), nameof(ForceType)));
            }
            forcedType = type;
            try { return Run(commands, out controller); }
            finally { forcedType = -1; }
        }

        // The controller's outlets and fields are private, as the designer makes them.
        internal static T Get<T>(object owner, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            Type type = owner as Type ?? owner.GetType();
            // A Type as owner reads a static member, which needs a null target.
            object target = owner is Type ? null : owner;
            FieldInfo field = type.GetField(name, flags);
            return (T)(field != null ? field.GetValue(target) : type.GetProperty(name, flags).GetValue(target));
        }
    }
}
