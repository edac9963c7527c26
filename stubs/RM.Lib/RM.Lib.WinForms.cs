// Stand-in for the framework library RM.Lib.WinForms: only the members that RMSInterop calls.
using System;
using System.Windows.Forms;

namespace RM.Lib.WinForms
{
    public delegate void ShowFormHandler(Form form);

    public static class RMSApplication
    {
        public static string ProductName;
        public static ShowFormHandler ShowForm;

        public static void Execute(string actionName)
        {
            Execute(actionName, null);
        }

        public static void Execute(string actionName, string actionParams)
        {
            Type type = RMSBroker.GetObjectType(actionName);
            if (type == null)
                throw new Exception("Ação não encontrada: " + actionName);
            ShowForm((Form)(actionParams == null ? Activator.CreateInstance(type) : Activator.CreateInstance(type, actionParams)));
        }

        public static void DoIdle()
        {
            Application.RaiseIdle(EventArgs.Empty);
        }
    }
}
