using System;
using System.Windows.Forms;
using System.Reflection;
using System.Xml.Serialization;
using System.Diagnostics;
using System.IO;
using System.Configuration;
using System.Text;
using System.Collections.Generic;
using System.Net.Sockets;
using RM.Lib.Interop.Properties;
using RM.Lib.Client;
using RM.Lib.WinForms;
using System.Runtime.InteropServices;
using System.Collections.Specialized;

namespace RM.Lib.Interop
{
    [ComVisible(true)]
    public class RMSInterop
    {
        public RMSInterop()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            Application.EnableVisualStyles();
            XmlSerializer serializer = new XmlSerializer(typeof(SerializableAttribute));
        }

        public void SyncContext(string connStr, string codUsuario, string contextStr)
        {
            SyncContextSt(connStr, codUsuario, contextStr);
        }

        public static void SyncContextSt(string connStr, string codUsuario, string contextStr)
        {
            string connStrAdoNet = ConvertToADONET(connStr);
            string driver = connStrAdoNet.ToLower().IndexOf("initial catalog") >= 0 ? "RM.Lib.Data.SqlDriver" : "RM.Lib.Data.OracleDriver";
            string workstationId = GetWorkStationID();
            RMSLoginClient.LoginWin32(codUsuario, "win32", connStrAdoNet, driver, workstationId, false, true);
            //Abre e verifica o último contexto armazenado no servidor
            //No caso de várias aplicações estarem sendo executadas ao mesmo tempo
            //se a coligada mudar na aplicação que está executando o comando o
            //último contexto do servidor também muda para sincronizar os
            //Ex: NetRM esta aberto no 001 e o 123(Baixa) executa. Quando o 123 volta
            //    o NetRm continua no 001, pois no servidor o contexto é do módulo 123
            RMSContext serverContext = new RMSContext();
            string sLastContext = serverContext.ContextServer.GetLastContext(codUsuario).ToString();
            serverContext.FromString(sLastContext);
            //Seta o contexto atual no RM.Lib, para comparar com o que esta armazenado no servidor
            RMSContext currentContext = new RMSContext();
            currentContext.SetValues(contextStr);

            if (serverContext.CodColigada != currentContext.CodColigada)
            {
                RMSSession.Context.ContextServer.SetLastContext(currentContext);
            }
            RMSSession.Context.SetValues(contextStr);
        }

        public void Execute(string productName, int mdiHandle, int mdiLeft, int mdiTop,
                            int mdiWidth, int mdiHeight, string connStr, string codUsuario,
                            string contextStr, string actionName, string actionParams)
        {
            try
            {
                RMSApplication.ProductName = productName;
                if (_mdiHandle == IntPtr.Zero)
                    RMSApplication.ShowForm = new ShowFormHandler(ShowForm);
                _mdiHandle = new IntPtr(mdiHandle);
                _mdiLeft = mdiLeft;
                _mdiTop = mdiTop;
                _mdiWidth = mdiWidth;
                _mdiHeight = mdiHeight;
                DoSyncContext(connStr, codUsuario, contextStr);
                if (string.IsNullOrEmpty(actionParams))
                    RMSApplication.Execute(actionName);
                else
                    RMSApplication.Execute(actionName, actionParams);
            }
            catch (Exception ex)
            {
                if (!(ex is RMSAbortException))
                    throw new RMSApplicationException(RMSException.GetExceptionText(ex), ex, null);
            }
        }

        public string ExecuteMethod(string productName, string connStr, string codUsuario, string contextStr, string assemblyName, string fullTypeName, string methodName, string methodParameters)
        {
            try
            {
                RMSApplication.ProductName = productName;
                DoSyncContext(connStr, codUsuario, contextStr);
                Type objType = null;
                if (string.IsNullOrEmpty(assemblyName))
                    objType = RMSBroker.GetObjectType(fullTypeName);
                else
                {
                    if (!assemblyName.Contains(Convert.ToString(Path.DirectorySeparatorChar)))
                        assemblyName = RMSBroker.GetAssemblyDir(assemblyName, RMSBroker.Params.ActionsPath);
                    Assembly objAss = Assembly.LoadFrom(assemblyName);
                    objType = objAss.GetType(fullTypeName);
                }
                if (objType == null)
                    throw new Exception(string.Format(Resources.SLibOTipo0NaoFoiEncontradoNoAssembly, fullTypeName));
                object obj = null;
                if (string.IsNullOrEmpty(assemblyName))
                    obj = RMSBroker.CreateLocalObject(fullTypeName);
                else
                    obj = Activator.CreateInstance(objType);
                try
                {
                    MethodInfo objMethod = objType.GetMethod(methodName);
                    if (objMethod == null)
                        throw new Exception(string.Format(Resources.SLibOMetodo0NaoFoiEncontradoNaClasse, methodName));
                    List<object> pars = new List<object>();
                    ParameterInfo[] pinfos = objMethod.GetParameters();
                    string[] arrParams = methodParameters == null ? new string[0] : methodParameters.Split(';');
                    if (pinfos.Length != arrParams.Length)
                        throw new Exception(string.Format(Resources.SLibONumeroDeParametrosInformadosEDiferenteDoNumeroDeParametrosDoMetodo0, methodName));
                    List<string> lstConvertException = new List<string>();
                    for (int i = 0; i < pinfos.Length; i++)
                    {
                        try
                        {
                            pars.Add(Convert.ChangeType(arrParams[i], pinfos[i].ParameterType));
                        }
                        catch
                        {
                            lstConvertException.Add(string.Format(Resources.SLibOValorInformadoDoParametros0NaoEValido, pinfos[i].Name));
                        }
                    }
                    if (lstConvertException.Count == 0)
                        return Convert.ToString(objMethod.Invoke(obj, pars.ToArray()));
                    else
                    {
                        StringBuilder sb = new StringBuilder(Resources.SLibUmOuMaisValoresDeParametrosInformadosNaoSaoValidos);
                        foreach (string s in lstConvertException)
                        {
                            sb.AppendLine();
                            sb.Append(s);
                        }
                        throw new Exception(sb.ToString());
                    }
                }
                finally
                {
                    if (obj != null && obj is IDisposable)
                        ((IDisposable)obj).Dispose();
                }
            }
            catch (Exception ex)
            {
                if (!(ex is RMSAbortException))
                    throw new RMSApplicationException(RMSException.GetExceptionText(ex), ex, null);
            }
            return "";
        }

        public void Idle()
        {
            RMSApplication.DoIdle();
        }

        public int CheckStartPsw(string productName, string connStr, string codUsuario, string contextStr)
        {
            RMSApplication.ProductName = productName;
            DoSyncContext(connStr, codUsuario, contextStr);
            return RMSInitialKey.CheckStartPsw();
        }

        private void DoSyncContext(string connStr, string codUsuario, string contextStr)
        {
            try
            {
                SyncContextSt(connStr, codUsuario, contextStr);
                RMSSession.mdiHandle = _mdiHandle;
            }
            catch (SocketException sex)
            {
                Trace.Write(sex.Message);
                Trace.Write("Host.exe será re-iniciado.");
                RMSBroker.StartHost();
            }
        }

        #region tratamento de ConnStr Win32

        private static string ConvertToADONET(string connStrWin32)
        {
            StringBuilder sbAdoNet = new StringBuilder();
            foreach (string s in connStrWin32.Split(';'))
            {
                if (!s.ToUpper().StartsWith("PROVIDER"))
                {
                    if (sbAdoNet.Length > 0)
                        sbAdoNet.Append(";");
                    sbAdoNet.Append(s);
                }
            }
            return sbAdoNet.ToString();
        }

        public static string GetWorkStationID()
        {
            return RMSUtils.GetWorkStationID();
        }

        #endregion


        /// <summary>
        /// NÃO APAGAR!
        /// Segundo a microsoft os delegates não devem ser utilizados fora do bloco de execução, pois eles serão removidos e nunca serão chamados quando utilizado fora.
        /// Assim, o code abaixo é necessário!
        /// </summary>
        private Assembly NOVO_CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string thisDir = System.IO.Path.GetDirectoryName(GetType().Assembly.Location);
            string searchPath = System.IO.Path.Combine(thisDir, "..\\RM.NET");
            string assemblyDir = GetAssemblyDir(args.Name, searchPath);
            if (string.IsNullOrEmpty(assemblyDir))
            {
                MessageBox.Show(string.Format(Resources.SLibValidDllNaoEncontrada, searchPath, args.Name));
                return null;
            }
            else
                return Assembly.LoadFrom(assemblyDir);
        }

        private IntPtr _mdiHandle;
        private int _mdiLeft;
        private int _mdiTop;
        private int _mdiWidth;
        private int _mdiHeight;

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string searchPath = null;
            NameValueCollection appSettings = ConfigurationManager.AppSettings;
            if (appSettings != null && appSettings.Count > 0)
                searchPath = appSettings["LibPath"];
            if (string.IsNullOrEmpty(searchPath))
            {
                string thisDir = GetType().Assembly.Location;
                searchPath = "..\\RM.NET";
                string interopDir = Path.GetDirectoryName(thisDir);
                searchPath = Path.Combine(interopDir, searchPath);
            }
            string assemblyDir = GetAssemblyDir(args.Name, searchPath);
            if (!string.IsNullOrEmpty(assemblyDir))
                return Assembly.LoadFrom(assemblyDir);
            else
            {
                if (!args.Name.Contains(".XmlSerializers"))
                    MessageBox.Show(string.Format(Resources.SLibValidDllNaoEncontrada, searchPath, args.Name));
                return null;
            }
        }

        private string GetAssemblyDir(string assemblyName, string searchPath)
        {
            string shortAssemblyName = assemblyName;
            int pos = assemblyName.IndexOf(",");
            if (pos > -1)
                shortAssemblyName = assemblyName.Substring(0, pos);
            if (!shortAssemblyName.ToLower().EndsWith(".dll"))
                shortAssemblyName = shortAssemblyName + ".dll";
            string[] dirs = Directory.GetFiles(
                                        searchPath,
                                        shortAssemblyName,
                                        SearchOption.AllDirectories);
            if (dirs.Length > 0)
                return dirs[0];
            else
                return "";
        }

        [DllImport("user32.dll")]
        private static extern IntPtr SetParent(IntPtr clientHandle, IntPtr parentHandle);
        [DllImport("user32.dll")]
        private static extern IntPtr SetFocus(IntPtr handle);

        private void ShowForm(Form form)
        {
            if (Form.ActiveForm == null || (string.Compare(Convert.ToString(form.Tag), "MDIParent") == 0))
            {
                form.TopMost = false;
                form.StartPosition = FormStartPosition.Manual;
                form.SetBounds(_mdiLeft, _mdiTop, _mdiWidth, _mdiHeight);
                SetParent(form.Handle, _mdiHandle);
                form.FormClosed += new FormClosedEventHandler(FormClosed);
                form.Show();
            }
            else
            {
                if (Form.ActiveForm.Modal)
                    form.ShowDialog();
                else
                    form.Show();
            }
        }

        private void FormClosed(object sender, FormClosedEventArgs e)
        {
            Form form = (Form)sender;
            SetParent(form.Handle, new IntPtr(0));
            SetFocus(_mdiHandle);
        }
    }
}
