/*
 * Runs the bridge end to end against the stub SDK: each test writes card lines to a temporary file
 * that acts as the pin pad, loads it, then sends transactions and inspects the JSON they return.
 * Codes 1, 2, 3 and 4 request a sale, a generic signal, a refund and a cancellation of the last
 * operation. Because the stub's ledger outlives each test, folios are only compared within one
 * test.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using EGlobal.TotalPosSDKNet.Interfaz.Exceptions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BBVAbridge.Tests
{
    // The pin pad and the ledger are process-wide: the tests stay in this class, run one at a time.
    public class BBVATests
    {
        private const string Credito = "4152313312345678,c,05";
        private const string Debito = "5579070012345678,d,05";
        private readonly BBVAbridge bbva = new BBVA();

        // Writes the cards the test swipes, in order, and starts the pin pad on them.
        private void Cargar(params string[] tarjetas)
        {
            // GetTempFileName already creates an empty file, which WriteAllLines overwrites.
            // Reloading makes the stub dispose the previous test's reader.
            string puerto = Path.GetTempFileName();
            File.WriteAllLines(puerto, tarjetas);
            CargarPuerto(puerto);
        }

        private void CargarPuerto(string puerto)
        {
            bbva.LoadPinPad(false, false, false, false, false, "", "USB", "60", puerto, "", "", "", "", "", "", "60",
                "1234567", "TERM01", "00:11:22:33:44:55", "PRUEBAS", "");
        }

        /// <summary>
        /// Fixes the ticket reference and the dollar and Amex flags, so only operation, amount,
        /// financial reference, months, interest flag and cashback vary between calls.
        /// </summary>
        private JObject Transaccion(int operacion, string importe, string referenciafinanciera = "", int meses = 0,
                bool intereses = false, string cashback = "")
        {
            return JObject.Parse(bbva.transaccionBBVA(operacion, importe, "TICKET1", referenciafinanciera, "1234567",
                false, "TERM01", "00:11:22:33:44:55", "CAJERO1", false, meses, intereses, cashback));
        }

        [Fact]
        public void HelloWorld()
        {
            Assert.Equal("Hello World;", bbva.helloWorld());
        }

        [Fact]
        public void VentaAprobadaConFolioNuevo()
        {
            Cargar(Credito, Credito);
            JObject anterior = Transaccion(1, "150.00");
            // The stub numbers folios from the ledger's size, so the second sale must get a folio
            // other than the first's and other than the -1 used for failures.
            JObject venta = Transaccion(1, "80.50");
            Assert.Equal("Venta", (string)venta["Operacion"]);
            Assert.Equal("80.50", (string)venta["Monto"]);
            Assert.NotEqual("-1", (string)venta["Folio"]);
            Assert.NotEqual((string)anterior["Folio"], (string)venta["Folio"]);
        }

        [Fact]
        public void DevolucionDeLaVenta()
        {
            Cargar(Credito, Credito);
            JObject venta = Transaccion(1, "150.00");
            JObject devolucion = Transaccion(3, "50.00", (string)venta["ReferenciaFinanciera"]);
            Assert.Equal("Devolucion", (string)devolucion["Operacion"]);
            Assert.Equal("50.00", (string)devolucion["Monto"]);
        }

        [Fact]
        public void SenalGenericaDeLaVenta()
        {
            // One card line suffices only because the signal is expected to read no card; a second
            // read from the exhausted file would fail.
            Cargar(Credito);
            JObject venta = Transaccion(1, "150.00");
            JObject senal = Transaccion(2, "", (string)venta["ReferenciaFinanciera"]);
            Assert.Equal("Venta", (string)senal["Operacion"]);
            Assert.Equal((string)venta["Folio"], (string)senal["Folio"]);
        }

        [Fact]
        public void AnulacionDeLaUltimaOperacion()
        {
            Cargar(Credito);
            JObject venta = Transaccion(1, "150.00");
            // The stub marks its last ledger entry, here the sale just made, as Anulada and
            // returns it, so the folio matches the sale's.
            JObject anulacion = Transaccion(4, "");
            Assert.Equal("Anulada", (string)anulacion["Estado"]);
            Assert.Equal((string)venta["Folio"], (string)anulacion["Folio"]);
        }

        [Fact]
        public void PromocionesDeMesesConTarjetaDeCredito()
        {
            Cargar(Credito, Credito, Credito);
            Assert.Equal("SubsidiarIntereses", (string)Transaccion(1, "300.00", "", 6, true)["Promocion"]);
            JObject sinIntereses = Transaccion(1, "300.00", "", 12, false);
            Assert.Equal("SinIntereses", (string)sinIntereses["Promocion"]);
            Assert.Equal(12, (int)sinIntereses["Meses"]);
            Assert.Equal(JTokenType.Null, Transaccion(1, "300.00")["Promocion"].Type);
        }

        [Fact]
        public void PagoConPuntosAlAceptarElDialogo()
        {
            Cargar("4152313312345678,c,12");
            // Polls every 50 ms for a form whose handle exists and answers Yes through Invoke, on
            // the form's own thread; setting DialogResult closes a modal form so the transaction
            // can return. As a background thread it cannot keep the process alive.
            new Thread(() =>
            {
                Form dialogo;
                while ((dialogo = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.IsHandleCreated)) == null)
                {
                    Thread.Sleep(50);
                }
                dialogo.Invoke((Action)(() => dialogo.DialogResult = DialogResult.Yes));
            }) { IsBackground = true }.Start();
            Assert.True((bool)Transaccion(1, "150.00")["PagarConPuntos"]);
        }

        [Fact]
        public void RetiroDeEfectivoConTarjetaDeDebito()
        {
            Cargar(Debito, Debito);
            Assert.Equal("200.00", (string)Transaccion(1, "150.00", cashback: "200.00")["RetiroEfectivo"]);
            // A blank cashback is expected to leave the withdrawal out, giving null, rather than
            // be rejected as an invalid amount.
            Assert.Equal(JTokenType.Null, Transaccion(1, "150.00", cashback: " ")["RetiroEfectivo"].Type);
        }

        [Fact]
        public void DevolucionSinMesesYOperacionDesconocidaComoVenta()
        {
            Cargar(Credito, Credito);
            // Operation 9 is expected to run as a sale. The refund passes six months yet must
            // report zero. Its 150.00 equals the sale, which the stub accepts since it rejects
            // only larger refunds.
            JObject venta = Transaccion(9, "150.00");
            Assert.Equal("Venta", (string)venta["Operacion"]);
            JObject devolucion = Transaccion(3, "150.00", (string)venta["ReferenciaFinanciera"], 6);
            Assert.Equal("Devolucion", (string)devolucion["Operacion"]);
            Assert.Equal(0, (int)devolucion["Meses"]);
        }

        [Fact]
        public void FolioMenosUnoConElMensajeDelPinPad()
        {
            Cargar(Credito, Credito);
            // Failures come back as JSON with folio -1 and the stub's exception message in
            // Comentarios, not as exceptions.
            JObject sinImporte = Transaccion(1, "");
            Assert.Equal("-1", (string)sinImporte["Folio"]);
            Assert.StartsWith("Importe inválido", (string)sinImporte["Comentarios"]);
            Assert.StartsWith("Referencia financiera desconocida", (string)Transaccion(3, "10.00", "RF-NINGUNA")["Comentarios"]);
            // The stub drops its old reader before trying the missing path, so the next
            // transaction reports the interface as not initialized; later tests recover by loading
            // a new card file.
            Assert.Throws<PeticionException>(() => CargarPuerto("/no/existe/pinpad"));
            JObject sinPinPad = Transaccion(1, "150.00");
            Assert.Equal("-1", (string)sinPinPad["Folio"]);
            Assert.Equal("La interfaz no está inicializada.", (string)sinPinPad["Comentarios"]);
        }
    }
}
