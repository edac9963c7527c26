// Stand-in for the framework library RM.Lib: only the members that RMSInterop calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace RM.Lib
{
    public class RMSContext
    {
        private Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void SetValues(string context)
        {
            foreach (string s in context.Split(';'))
            {
                int pos = s.IndexOf('=');
                if (pos > 0)
                    _values[s.Substring(0, pos).Trim()] = s.Substring(pos + 1);
            }
        }

        public void FromString(string context)
        {
            _values.Clear();
            SetValues(context);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> v in _values)
            {
                if (sb.Length > 0)
                    sb.Append(";");
                sb.Append(v.Key + "=" + v.Value);
            }
            return sb.ToString();
        }

        public int CodColigada
        {
            get
            {
                string s;
                int cod;
                return _values.TryGetValue("CodColigada", out s) && int.TryParse(s, out cod) ? cod : 0;
            }
        }

        public RMSContextServer ContextServer
        {
            get { return new RMSContextServer(); }
        }
    }

    // Stand-in for the host server's context store: a file per user in the temp folder.
    public class RMSContextServer
    {
        private static string FileName(string codUsuario)
        {
            return Path.Combine(Path.GetTempPath(), "RMSLastContext." + codUsuario);
        }

        public string GetLastContext(string codUsuario)
        {
            return File.Exists(FileName(codUsuario)) ? File.ReadAllText(FileName(codUsuario)) : "";
        }

        public void SetLastContext(RMSContext context)
        {
            File.WriteAllText(FileName(RMSSession.CodUsuario), context.ToString());
        }
    }

    public static class RMSSession
    {
        public static RMSContext Context = new RMSContext();
        public static IntPtr mdiHandle;
        internal static string CodUsuario;
    }

    public static class RMSBroker
    {
        public static readonly RMSBrokerParams Params = new RMSBrokerParams();

        public static Type GetObjectType(string name)
        {
            Type type = Type.GetType(name);
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; type == null && i < assemblies.Length; i++)
                type = assemblies[i].GetType(name);
            return type;
        }

        public static object CreateLocalObject(string name)
        {
            return Activator.CreateInstance(GetObjectType(name));
        }

        public static string GetAssemblyDir(string assemblyName, string folder)
        {
            string[] files = Directory.GetFiles(folder, assemblyName, SearchOption.AllDirectories);
            return files.Length > 0 ? files[0] : Path.Combine(folder, assemblyName);
        }

        // Stand-in: restarting the host server is not done here.
        public static void StartHost()
        {
            Trace.WriteLine("RMSBroker.StartHost");
        }
    }

    public class RMSBrokerParams
    {
        public string ActionsPath
        {
            get { return Path.GetDirectoryName(typeof(RMSBroker).Assembly.Location); }
        }
    }

    public class RMSException : Exception
    {
        public RMSException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public static string GetExceptionText(Exception ex)
        {
            StringBuilder sb = new StringBuilder(ex.Message);
            for (ex = ex.InnerException; ex != null; ex = ex.InnerException)
                sb.AppendLine().Append(ex.Message);
            return sb.ToString();
        }
    }

    public class RMSApplicationException : RMSException
    {
        public RMSApplicationException(string message, Exception innerException, object sender) : base(message, innerException)
        {
        }
    }

    public class RMSAbortException : RMSException
    {
        public RMSAbortException(string message) : base(message, null)
        {
        }
    }

    // Licence stand-in: always refuses.
    public static class RMSInitialKey
    {
        public static int CheckStartPsw()
        {
            return 0;
        }
    }

    public class RMSUtils
    {
        public static string GetWorkStationID()
        {
            return Environment.MachineName;
        }
    }
}
