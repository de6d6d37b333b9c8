/*
 * Runs xUnit tests against KNmSrest objects that the shared AppServerFixture hands out through
 * Connect(user), each inside a using block so it is disposed at the end. Most tests first seed a
 * named provider with Fill, then check return values, out and ref parameters, the lines the
 * fixture collects in Printed, and the COMException messages that carry server faults. Fill must
 * run before any read of the same provider. The AfterADrop tests call Drop on the fixture to cut
 * the connection, then check which calls reconnect and answer and which throw.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmSrestBD.Tests
{
    /// <summary>
    /// xUnit gives every class in the "app server" collection one shared fixture instance and does
    /// not run them in parallel. Data filled here can outlive a test, so each test seeds its own
    /// provider name.
    /// </summary>
    [Collection("app server")]
    public class KNmSrestTests
    {
        readonly AppServerFixture app;

        public KNmSrestTests(AppServerFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Seeds a provider with records joined by '\n'. It discards the error count and owner, so
        /// a failed fill shows up only when a later read does not match.
        /// </summary>
        static void Fill(KNmSrest server, string provider, string records)
        {
            int errors;
            // The parameter is ref, so it needs a variable; the empty string is the neutral owner
            // the tests use throughout.
            object owner = "";
            server.AS_ApplyUpdates(provider, records, -1, out errors, ref owner);
        }

        [Fact]
        public void ProgramLogin_AnswersTheLoginOrItsRefusal()
        {
            using (var server = app.Connect("ana"))
            {
                object dataOut;
                string error;
                // A valid user returns 0 and echoes the user as a one-element array; an empty user
                // returns 1 and fills error with the refusal text.
                Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
                Assert.Equal(new object[] { "ana" }, (object[])dataOut);
                Assert.Equal(1, server.ProgramLogin(new object[] { "", "secret" }, out dataOut, out error));
                Assert.Equal("User is empty", error);
            }
        }

        [Fact]
        public void AppliedUpdates_AreReadBackByGetRecords()
        {
            using (var server = app.Connect("ana"))
            {
                int errors, recsOut;
                object owner = "";
                // Success returns DBNull.Value and zero errors; the three newline-separated lines
                // become three records.
                Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("clientes", "ana perez\nluis gomez\nana diaz", -1, out errors, ref owner));
                Assert.Equal(0, errors);
                // {"ana"} filters the records: of "ana perez", "luis gomez" and "ana diaz", the
                // two matches come back in insertion order, joined by '\n', and recsOut is 2.
                object pars = new object[] { "ana" };
                Assert.Equal("ana perez\nana diaz", server.AS_GetRecords("clientes", -1, out recsOut, 0, null, ref pars, ref owner));
                Assert.Equal(2, recsOut);
                // pars is ref and the call can replace it (see the "paises" test), so it is reset
                // before reuse. The count of 1 then limits the answer to the first match.
                pars = new object[] { "ana" };
                Assert.Equal("ana perez", server.AS_GetRecords("clientes", 1, out recsOut, 0, null, ref pars, ref owner));
                Assert.Equal(1, recsOut);
            }
        }

        [Fact]
        public void GetProviderNames_ListsTheProviders()
        {
            using (var server = app.Connect("ana"))
            {
                Fill(server, "proveedores", "acme");
                // Names arrive as one comma-separated string. Contains is used because the shared
                // fixture also holds providers seeded by other tests.
                Assert.Contains("proveedores", ((string)server.AS_GetProviderNames()).Split(','));
            }
        }

        [Fact]
        public void GetParams_AnswersTheProvidersCountAndOwnerData()
        {
            using (var server = app.Connect("ana"))
            {
                Fill(server, "bancos", "banco uno\nbanco dos");
                object owner = "dueño";
                // Returns the provider's record count, 2 here, and leaves owner unchanged.
                Assert.Equal(2, server.AS_GetParams("bancos", ref owner));
                Assert.Equal("dueño", owner);
            }
        }

        [Fact]
        public void RowRequest_AnswersTheRecordAtTheRow()
        {
            using (var server = app.Connect("ana"))
            {
                Fill(server, "cargos", "gerente\ncontador");
                object owner = "";
                // Rows are zero-based, so row 1 of "gerente", "contador" is "contador"; a row past
                // the end raises a fault, as the "areas" case shows.
                Assert.Equal("contador", server.AS_RowRequest("cargos", 1, 0, ref owner));
            }
        }

        [Fact]
        public void DataRequest_SendsTheData()
        {
            using (var server = app.Connect("ana"))
            {
                Fill(server, "sedes", "norte");
                // The request array is answered joined with commas: {"norte", 7} gives "norte,7".
                Assert.Equal("norte,7", server.AS_DataRequest("sedes", new object[] { "norte", 7 }));
            }
        }

        [Fact]
        public void Execute_ReturnsParamsFromTheServer()
        {
            using (var server = app.Connect("ana"))
            {
                Fill(server, "turnos", "turno noche\nturno dia\nnoche extra");
                // Of three records, two contain "noche", so pars comes back as 2. The count then
                // drops from 3 to 1, showing that Execute removed the matching records.
                object pars = "", owner = "";
                server.AS_Execute("turnos", "noche", ref pars, ref owner);
                Assert.Equal(2, pars);
                Assert.Equal(1, server.AS_GetParams("turnos", ref owner));
            }
        }

        [Fact]
        public void Generic_AnswersTheServersData()
        {
            using (var server = app.Connect("ana"))
            {
                object dataOut;
                // Generic returns the element count, 2, and echoes the array unchanged.
                Assert.Equal(2, server.Generic(new object[] { "uno", 2 }, out dataOut));
                Assert.Equal(new object[] { "uno", 2 }, (object[])dataOut);
            }
        }

        [Fact]
        public void BuscarFechaServidor_AnswersTheServersDate()
        {
            using (var server = app.Connect("ana"))
                Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_ReachesTheServer()
        {
            using (var server = app.Connect("ana"))
            {
                // The call returns nothing, so the only evidence is the "Name(argument)" line the
                // fixture records in Printed.
                server.ActualizarSalidas("NM0042");
                Assert.Contains("ActualizarSalidas(NM0042)", app.Printed);
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_AnswersAPathForEachProgram()
        {
            using (var server = app.Connect("ana"))
            {
                object dataOut;
                // Each program name gets ".exe" plus a space and the second argument; "A" and
                // "ana" do not appear in the answer.
                server.BuscarPathProgramaArreglo(new object[] { "NM01", "NM02" }, "-e 3", "A", "ana", out dataOut);
                Assert.Equal(new object[] { "NM01.exe -e 3", "NM02.exe -e 3" }, (object[])dataOut);
            }
        }

        [Fact]
        public void GenerarRMT_AnswersTheServersResult()
        {
            using (var server = app.Connect("ana"))
                Assert.Equal(3, server.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void AsignaEmpresa_ReachesTheServer()
        {
            using (var server = app.Connect("ana"))
            {
                // Array arguments are recorded in braces with ", " between items: {"EMP07", 2026}
                // prints as "{EMP07, 2026}".
                server.AsignaEmpresa(new object[] { "EMP07", 2026 });
                Assert.Contains("AsignaEmpresa({EMP07, 2026})", app.Printed);
            }
        }

        [Fact]
        public void EjecutarSQL_AnswersTheResultOrTheError()
        {
            using (var server = app.Connect("ana"))
            {
                object dataOut;
                string error;
                // Same pattern as ProgramLogin: 0 with the array echoed, or 1 with an error text
                // for an empty statement.
                Assert.Equal(0, server.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
                Assert.Equal(new object[] { "select 1" }, (object[])dataOut);
                Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out dataOut, out error));
                Assert.Equal("The statement is empty", error);
            }
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            // There is no using block because Dispose is the step under test; any call after it
            // must throw COMException.
            var server = app.Connect("ana");
            server.Dispose();
            Assert.Throws<COMException>(() => server.BuscarFechaServidor());
        }

        [Fact]
        public void ServerFaults_ReachTheCallerAsCOMExceptions()
        {
            using (var server = app.Connect("ana"))
            {
                Fill(server, "areas", "ventas");
                object owner = "", pars = "";
                int recsOut;
                // An unknown provider fails the same way for four calls, and the server's text
                // reaches Message unchanged. Row 5 of the one-record "areas" provider fails with
                // its own text.
                Assert.Equal("Provider nada does not exist", Assert.Throws<COMException>(() => server.AS_GetParams("nada", ref owner)).Message);
                Assert.Equal("Provider nada does not exist", Assert.Throws<COMException>(() => server.AS_GetRecords("nada", -1, out recsOut, 0, "", ref pars, ref owner)).Message);
                Assert.Equal("Provider nada does not exist", Assert.Throws<COMException>(() => server.AS_Execute("nada", "x", ref pars, ref owner)).Message);
                Assert.Equal("Provider nada does not exist", Assert.Throws<COMException>(() => server.AS_DataRequest("nada", new object[] { 1 })).Message);
                Assert.Equal("Row 5 is out of range in areas", Assert.Throws<COMException>(() => server.AS_RowRequest("areas", 5, 0, ref owner)).Message);
            }
        }

        [Fact]
        public void AfterADrop_GetRecordsAndEjecutarSQL_ReconnectAndAnswer()
        {
            using (var reader = app.Connect("ana"))
            using (var writer = app.Connect("luis"))
            {
                // Records are seeded before the drop, so they are still on the server afterwards.
                // Both the reader's AS_GetRecords and the writer's EjecutarSQL still answer
                // normally, which shows these calls reconnect after the drop.
                Fill(reader, "ciudades", "cali\nbogota");
                app.Drop();
                int recsOut;
                object pars = DBNull.Value, owner = "";
                Assert.Equal("cali\nbogota", reader.AS_GetRecords("ciudades", -1, out recsOut, 0, "", ref pars, ref owner));
                object dataOut;
                string error;
                Assert.Equal(0, writer.EjecutarSQL(new object[] { "delete" }, out dataOut, out error));
                Assert.Equal(new object[] { "delete" }, (object[])dataOut);
            }
        }

        [Fact]
        public void AfterADrop_ARefusedReplayedLogin_ReachesTheCaller()
        {
            // Connect accepts an empty user, but after the drop the replayed login is refused, and
            // its "User is empty" text surfaces as a COMException from AS_GetRecords.
            using (var server = app.Connect(""))
            {
                app.Drop();
                int recsOut;
                object pars = "", owner = "";
                Assert.Equal("User is empty", Assert.Throws<COMException>(() => server.AS_GetRecords("clientes", -1, out recsOut, 0, "", ref pars, ref owner)).Message);
            }
        }

        [Fact]
        public void AfterADrop_CallsWithNoRetry_AnswerTheInactivityMessage()
        {
            using (var generic = app.Connect("ana"))
            using (var date = app.Connect("ana"))
            {
                // Generic and BuscarFechaServidor do not retry after the drop. EndsWith is used
                // because only the tail of the message, the inactivity notice asking the user to
                // log in again, is fixed.
                app.Drop();
                object dataOut;
                Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente",
                    Assert.Throws<COMException>(() => generic.Generic(new object[] { 1 }, out dataOut)).Message);
                Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente",
                    Assert.Throws<COMException>(() => date.BuscarFechaServidor()).Message);
            }
        }

        [Fact]
        public void NullsAndSingleValues_AreSentAsArrays()
        {
            using (var server = app.Connect("ana"))
            {
                Fill(server, "paises", "peru\nchile\nchina");
                int recsOut;
                // The single string "ch" matches "chile" and "china", and pars comes back as "".
                object owner = "", pars = "ch";
                Assert.Equal("chile\nchina", server.AS_GetRecords("paises", -1, out recsOut, 0, null, ref pars, ref owner));
                Assert.Equal("", pars);
                // With DBNull.Value there is no filter, so all three records return. The recorded
                // line shows null as empty, the DBNull pars as {} and the empty owner as a
                // trailing blank.
                pars = DBNull.Value;
                server.AS_GetRecords("paises", -1, out recsOut, 0, null, ref pars, ref owner);
                Assert.Equal(3, recsOut);
                Assert.Contains("AS_GetRecords(paises, -1, 0, , {}, )", app.Printed);
                object dataOut;
                // For Generic, DBNull.Value instead becomes a one-element array holding an empty
                // string, so the count is 1.
                Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] { "" }, (object[])dataOut);
            }
        }
    }
}
