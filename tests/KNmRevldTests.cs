using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KNmRevldBD;
using Xunit;

namespace KNmRevldBD.Tests
{
    // Each test uses KNmRevld as the desktop client does, against the stand-in server in-process.
    public class KNmRevldTests
    {
        const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        static readonly int Port = KNmRevldServer.Program.Start(0, 0);
        /// <summary>
        /// A one-second idle limit lets a two-second sleep drop the session in
        /// DroppedSessionReconnectsOnlyWhereTheCallDoes.
        /// </summary>
        static readonly int IdlePort = KNmRevldServer.Program.Start(0, 1);

        static KNmRevld LoggedIn(int port)
        {
            var server = new KNmRevld();
            server.Set_Appserver("localhost", port.ToString());
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana" }, out _, out _));
            return server;
        }

        [Fact]
        public void ProgramLoginAnswersTheUserOrTheError()
        {
            using var server = new KNmRevld();
            server.Set_Appserver("localhost", Port.ToString());
            Assert.Equal(1, server.ProgramLogin(new object[] { "" }, out _, out string error));
            Assert.Equal("Falta el usuario", error);
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana" }, out object data, out error));
            Assert.Equal("ana", ((object[])data)[0]);
            // The second item counts logins across the whole process and depends on which tests
            // ran first, so only its type is checked.
            Assert.IsType<int>(((object[])data)[1]);
        }

        [Fact]
        public void ProviderReadsTurnNullIntoWhatTheServiceExpects()
        {
            using var server = LoggedIn(Port);
            object parameters = DBNull.Value;
            object owner = "dueño";
            object records = server.AS_GetRecords("lectura", -1, out int count, 0, null, ref parameters, ref owner);
            Assert.Empty((object[])records);
            Assert.Equal(0, count);
            Assert.Equal("", parameters);
            Assert.Equal("dueño", owner);
            // The read above created an empty list under "lectura", so its name is listed.
            Assert.Contains("lectura", (object[])server.AS_GetProviderNames());
            Assert.Equal(new object[] { "" }, server.AS_DataRequest("lectura", DBNull.Value));
            Assert.Equal("fila", server.AS_RowRequest("lectura", "fila", 0, ref owner));
            Assert.Equal("dueño", server.AS_GetParams("lectura", ref owner));
        }

        [Fact]
        public void ProviderWritesAreReadBack()
        {
            using var server = LoggedIn(Port);
            object owner = null;
            object parameters = null;
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("escritura", new object[] { "Ana", 7 }, 0, out int errors, ref owner));
            Assert.Equal(0, errors);
            server.AS_Execute("escritura", "insert", ref parameters, ref owner);
            object records = server.AS_GetRecords("escritura", -1, out int count, 0, "", ref parameters, ref owner);
            // The two delta items come first, then the command text that AS_Execute appended.
            Assert.Equal(new object[] { "Ana", 7, "insert" }, records);
            Assert.Equal(3, count);
            // The server holds the call past the timeout and then applies it: the delta is not sent again.
            object providers = typeof(KNmRevldServer.Program).Assembly.GetType("KNmRevldServer.Service").GetField("providers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Holding the server's providers lock for 3 s stalls any AS_ApplyUpdates that arrives
            // meanwhile. The 200 ms sleep lets this thread take the lock first.
            var busy = new Thread(() => { lock (providers) { Thread.Sleep(3000); } });
            busy.Start();
            Thread.Sleep(200);
            ((IContextChannel)typeof(KNmRevld).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server)).OperationTimeout = TimeSpan.FromMilliseconds(300);
            Assert.Throws<COMException>(() => server.AS_ApplyUpdates("lenta", new object[] { "Eva" }, 0, out _, ref owner));
            busy.Join();
            // A single "Eva" shows that the server applied the held call once after the lock was
            // freed, and that the delta was not sent again.
            Assert.Equal(new object[] { "Eva" }, server.AS_GetRecords("lenta", -1, out _, 0, "", ref parameters, ref owner));
        }

        [Fact]
        public void ProgramCallsAnswerThroughTheSession()
        {
            using var server = LoggedIn(Port);
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            Assert.Equal(1, server.EjecutarSQL(new object[] { "select 1" }, out object rows, out _));
            Assert.Equal(new object[] { "select 1" }, rows);
            Assert.Equal(0, server.EjecutarSQL(new object[] { "" }, out _, out string error));
            Assert.Equal("Falta la sentencia", error);
            Assert.Equal(1, server.Procesar(new object[] { "nomina" }, out object process, out _));
            // Progreso gets back the number that Procesar handed out. The reply is {number,
            // original input}, and 100 means the process was found.
            Assert.Equal(100, server.Progreso(process, out object progress, out _));
            Assert.Equal(new object[] { "nomina" }, ((object[])progress)[1]);
            Assert.Equal(1, server.Generic(DBNull.Value, out object echo));
            Assert.Equal(new object[] { "" }, echo);
            server.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "-x", "A", "ana", out object paths);
            Assert.Equal(new object[] { "A/ana/P1 -x", "A/ana/P2 -x" }, paths);
            server.ActualizarSalidas("P1");
            Assert.Throws<COMException>(() => server.ActualizarSalidas(""));
            server.AsignaEmpresa(new object[] { "01" });
            Assert.Equal(2, server.GenerarRMT(new object[] { "a", "b" }));
        }

        [Fact]
        public void ServerFaultArrivesAsComExceptionWithItsText()
        {
            using var server = new KNmRevld();
            server.Set_Appserver("localhost", Port.ToString());
            var ex = Assert.Throws<COMException>(() => server.Generic(new object[] { 1 }, out _));
            Assert.Equal("La sesión no ha ingresado: llame primero a ProgramLogin", ex.Message);
        }

        [Fact]
        public void DroppedSessionReconnectsOnlyWhereTheCallDoes()
        {
            using var server = LoggedIn(IdlePort);
            server.Procesar(new object[] { "cierre" }, out object process, out _);
            // Two seconds is past the idle port's one-second limit, so the server drops the
            // connection.
            Thread.Sleep(2000);
            Assert.Contains(Inactividad, Assert.Throws<COMException>(() => server.Generic(new object[] { 1 }, out _)).Message);
            Assert.Contains(Inactividad, Assert.Throws<COMException>(() => server.BuscarFechaServidor()).Message);
            // Procesar reports the drop through its result instead of throwing: 0, an output of 0
            // and some error text.
            Assert.Equal(0, server.Procesar(new object[] { "x" }, out object output, out string error));
            Assert.Equal(0, output);
            Assert.NotEmpty(error);
            object parameters = DBNull.Value;
            object owner = null;
            // Reading records after the drop is expected to return without throwing.
            server.AS_GetRecords("caida", -1, out int count, 0, "", ref parameters, ref owner);
            Assert.Equal(0, count);
            Thread.Sleep(2000);
            Assert.Equal(1, server.EjecutarSQL(new object[] { "select 1" }, out _, out _));
            Thread.Sleep(2000);
            // The process started before the drop is still found, because processes live in a
            // static table shared by every session.
            Assert.Equal(100, server.Progreso(process, out _, out _));
        }

        [Fact]
        public void NoServerListening()
        {
            using var server = new KNmRevld();
            // Nothing listens on port 1.
            server.Set_Appserver("localhost", "1");
            Assert.Throws<COMException>(() => server.Generic(new object[] { 1 }, out _));
            // A login that cannot connect returns 0, which is also the success code. The 0 output
            // and the non-empty error are what mark the failure.
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana" }, out object output, out string error));
            Assert.Equal(0, output);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            var server = LoggedIn(Port);
            server.Dispose();
            // After Dispose, calls fail with a COMException.
            Assert.Throws<COMException>(() => server.Generic(new object[] { 1 }, out _));
        }
    }
}
