using System;
using System.Configuration;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace RM.Lib.Interop.Tests
{
    public class Calculadora
    {
        public int Somar(int a, int b)
        {
            return a + b;
        }

        public void Falhar()
        {
            throw new InvalidOperationException("Falha dentro do método");
        }
    }

    public class RMSInteropTests
    {
        private const string ConnSql = "Provider=SQLOLEDB.1;Data Source=srv;Initial Catalog=Empresa";
        private RMSInterop _interop;

        public RMSInteropTests()
        {
            // As the example host: WinForms first, so Mono's own optional assemblies don't reach the resolver.
            Application.EnableVisualStyles();
            _interop = new RMSInterop();
        }

        [Fact]
        public void ResolverCarregaDaPastaLibPath()
        {
            string libPath = ConfigurationManager.AppSettings["LibPath"];
            Assert.Equal(Path.GetFullPath(Path.Combine(libPath, "RM.Lib.dll")), typeof(RMSContext).Assembly.Location);
        }

        [Fact]
        public void SyncContextEscolheDriverESincronizaUltimoContexto()
        {
            StringWriter trace = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(trace);
            Trace.Listeners.Add(listener);
            _interop.SyncContext(ConnSql, "teste", "CodColigada=1;CodFilial=2");
            _interop.SyncContext("Provider=OraOLEDB.Oracle;Data Source=orcl", "teste", "CodColigada=1;CodFilial=5");
            Trace.Listeners.Remove(listener);
            string ws = RMSInterop.GetWorkStationID();
            Assert.Contains("teste; Data Source=srv;Initial Catalog=Empresa; RM.Lib.Data.SqlDriver; " + ws, trace.ToString());
            Assert.Contains("teste; Data Source=orcl; RM.Lib.Data.OracleDriver; " + ws, trace.ToString());
            Assert.Equal("CodColigada=1;CodFilial=2", new RMSContext().ContextServer.GetLastContext("teste"));
            Assert.Contains("CodFilial=5", RMSSession.Context.ToString());

            _interop.SyncContext(ConnSql, "teste", "CodColigada=3");
            Assert.Equal("CodColigada=3", new RMSContext().ContextServer.GetLastContext("teste"));
        }

        [Fact]
        public void ExecuteMostraFormNosLimitesDoHostEFechaPeloFormClosed()
        {
            Form mdi = new Form();
            _interop.Execute("Teste", mdi.Handle.ToInt32(), 10, 20, 300, 200, ConnSql, "mestre", "CodColigada=1", typeof(Form).FullName, null);
            Form form = Application.OpenForms[Application.OpenForms.Count - 1];
            Assert.Equal(new Rectangle(10, 20, 300, 200), form.Bounds);
            EventHandlerList events = (EventHandlerList)typeof(Component).GetProperty("Events", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form, null);
            Delegate closed = events[typeof(Form).GetField("FormClosedEvent", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)];
            Assert.Same(_interop, closed.Target);
            form.Close();
            Assert.False(form.Visible);
            mdi.Dispose();
        }

        [Fact]
        public void ExecuteDeAcaoDesconhecidaChegaAoHost()
        {
            RMSApplicationException ex = Assert.Throws<RMSApplicationException>(() =>
                _interop.Execute("Teste", 1, 0, 0, 100, 100, ConnSql, "mestre", "CodColigada=1", "Acao.Inexistente", null));
            Assert.Contains("Acao.Inexistente", ex.Message);
        }

        [Fact]
        public void ExecuteMethodConverteValoresEDevolveTexto()
        {
            string tipo = typeof(Calculadora).FullName;
            Assert.Equal("5", _interop.ExecuteMethod("Teste", ConnSql, "mestre", "CodColigada=1", typeof(Calculadora).Assembly.Location, tipo, "Somar", "2;3"));
            Assert.Equal("7", _interop.ExecuteMethod("Teste", ConnSql, "mestre", "CodColigada=1", null, tipo, "Somar", "3;4"));
            Assert.Equal(RMSInterop.GetWorkStationID(), _interop.ExecuteMethod("Teste", ConnSql, "mestre", "CodColigada=1", "RM.Lib.dll", "RM.Lib.RMSUtils", "GetWorkStationID", null));
        }

        [Fact]
        public void ExecuteMethodDaCadaFalhaSuaMensagem()
        {
            string tipo = typeof(Calculadora).FullName;
            Assert.Contains("O tipo Tipo.Inexistente não foi encontrado", Falha("Tipo.Inexistente", "Somar", "1;2"));
            Assert.Contains("O método Dividir não foi encontrado", Falha(tipo, "Dividir", "1;2"));
            Assert.Contains("diferente do número de parâmetros do método Somar", Falha(tipo, "Somar", "1"));
            string conversao = Falha(tipo, "Somar", "x;y");
            Assert.Contains("parâmetro a não é válido", conversao);
            Assert.Contains("parâmetro b não é válido", conversao);
            Assert.Contains("Falha dentro do método", Falha(tipo, "Falhar", null));
        }

        private string Falha(string tipo, string metodo, string valores)
        {
            return Assert.Throws<RMSApplicationException>(() =>
                _interop.ExecuteMethod("Teste", ConnSql, "mestre", "CodColigada=1", null, tipo, metodo, valores)).Message;
        }

        [Fact]
        public void IdleChegaAoApplicationIdle()
        {
            bool chamado = false;
            EventHandler handler = delegate { chamado = true; };
            Application.Idle += handler;
            _interop.Idle();
            Application.Idle -= handler;
            Assert.True(chamado);
        }

        [Fact]
        public void CheckStartPswRecusaDepoisDeSincronizar()
        {
            Assert.Equal(0, _interop.CheckStartPsw("Teste", ConnSql, "mestre", "CodColigada=7"));
            Assert.Equal(7, RMSSession.Context.CodColigada);
        }
    }
}
