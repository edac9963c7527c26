// Example host: does the Win32 host program's part (see README).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using RM.Lib.Interop;

namespace ExampleHost
{
    public static class Program
    {
        // Command line: the name of a public call of RMSInterop, then its string arguments; "" reaches it as null.
        [STAThread]
        public static int Main(string[] args)
        {
            // As a WinForms host does first; under Mono it also loads WinForms' own optional assemblies before the interop's resolver is in place.
            Application.EnableVisualStyles();
            RMSInterop interop = new RMSInterop();
            Form mdi = new Form();
            mdi.Text = "ExampleHost";
            Queue<int> mdiValues = new Queue<int>(new int[] { mdi.Handle.ToInt32(), 0, 0, mdi.ClientSize.Width, mdi.ClientSize.Height });
            MethodInfo method = typeof(RMSInterop).GetMethod(args[0]);
            List<object> pars = new List<object>();
            int next = 1;
            foreach (ParameterInfo p in method.GetParameters())
            {
                if (p.ParameterType == typeof(int))
                    pars.Add(mdiValues.Dequeue());
                else
                {
                    string arg = next < args.Length ? args[next++] : "";
                    pars.Add(arg == "" ? null : arg);
                }
            }
            try
            {
                object result = method.Invoke(interop, pars.ToArray());
                if (result != null)
                    Console.WriteLine(result);
            }
            catch (TargetInvocationException ex)
            {
                Console.Error.WriteLine(ex.InnerException.Message);
                return 1;
            }
            if (method.Name == "Execute")
                Application.Run(mdi);
            return 0;
        }
    }
}
