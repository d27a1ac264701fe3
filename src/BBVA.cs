/*
 * Exposes a payment terminal SDK to COM clients through the BBVAbridge dispatch interface.
 * LoadPinPad copies its arguments into a Configuracion, stores it on the shared Interfaz.Instance
 * and calls Inicializar. transaccionBBVA builds a Peticion and maps an integer code to an SDK
 * operation. It may read the card and add options, then authorizes and returns the Respuesta as
 * indented JSON. Errors inside transaccionBBVA come back as JSON with Folio "-1" rather than as
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EGlobal.TotalPosSDKNet.Interfaz.Authorizer;
using EGlobal.TotalPosSDKNet.Interfaz.Catalog;
using EGlobal.TotalPosSDKNet.Interfaz.Exceptions;
using EGlobal.TotalPosSDKNet.Interfaz.Layout;
using EGlobal.TotalPosSDKNet.Interfaz.Util;
using Newtonsoft.Json;

namespace BBVAbridge
{
    /// <summary>
    /// ClassInterfaceType.None exposes only the BBVAbridge interface to COM, so a new public method
    /// here is not callable by COM clients until it is also declared there.
    /// </summary>
    [Guid("5F5C5782-56C1-4C33-B575-23B5C380EA3A")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ProgId("BBVAbridge.BBVA")]
    public class BBVA : BBVAbridge
    {
        /// <summary>
        /// Returns a constant string and touches no SDK state.
        /// </summary>
        public string helloWorld()
        {
            return "Hello World;";
        }
        /// <summary>
        /// Codes: 1 sale, 2 generic signal, 3 refund, 4 cancel last operation; any other value is
        /// handled as a sale. Amounts and cashback stay strings and are passed to the SDK
        /// unchanged.
        /// </summary>
        public string transaccionBBVA(int operacion, string importe, string referencia, string referenciafinanciera,
                string afiliacion, bool dolar, string numterminal, string macterminal, string operador,
                bool amex,int meses,bool intereses,string cashback)
        {
            Peticion peticion;            
            try
            {
                // The reference is added for every operation code, before the switch adds
                // code-specific parameters.
                Dictionary<ParametroOperacion, Object> parametros = new Dictionary<ParametroOperacion, Object>();
                parametros.Add(ParametroOperacion.Referencia, referencia);
                peticion = new Peticion();
                peticion.SetAfiliacion(afiliacion, dolar ? Moneda.USD : Moneda.MXN);
                peticion.SetTerminal(numterminal, macterminal);
                peticion.Operador = operador;
                // Local clock time as 14 digits, year through seconds.
                peticion.Fecha = DateTime.Now.ToString("yyyyMMddHHmmss");
                peticion.Amex = amex;
                switch (operacion)
                {
                    case 1:
                        parametros.Add(ParametroOperacion.Monto, importe);
                        peticion.SetOperacion(Operacion.Venta, parametros);
                        break;
                    case 2:
                        parametros.Add(ParametroOperacion.ReferenciaFinanciera, referenciafinanciera);
                        peticion.SetOperacion(Operacion.SenalGenerica, parametros);
                        break;
                    case 3:
                        parametros.Add(ParametroOperacion.ReferenciaFinanciera, referenciafinanciera);
                        parametros.Add(ParametroOperacion.Monto, importe);                        
                        peticion.SetOperacion(Operacion.Devolucion, parametros);
                        break;
                    case 4:
                        peticion.SetOperacion(Operacion.AnulacionDeLaUltimaOperacion, parametros);
                        break;
                    // A code such as 7 builds a sale like code 1, but the card options below check
                    // operacion == 1, so code 7 reads the card and skips points, months and
                    // cashback.
                    default:
                        parametros.Add(ParametroOperacion.Monto, importe);
                        peticion.SetOperacion(Operacion.Venta, parametros);
                        break;
                }

                // Only codes 2 and 4 skip the card read; refunds and unknown codes still read the
                // card.
                if (operacion != 2 && operacion != 4)
                {
                    Tarjeta tarjeta = peticion.LeerTarjeta();
                    if (operacion == 1)
                    {
                        // Product codes "c" and "d" select which extra options apply; any other
                        // product adds nothing.
                        if (tarjeta.Producto == "c")
                        {
                            if (tarjeta.Emisor == "12")
                            {
                                // The dialog blocks the calling thread until answered. Button2 is
                                // the default, so pressing Enter declines paying with points.
                                if (MessageBox.Show("¿Desea pagar con puntos?",
                                "E-Global TotalPos.Net Demo", MessageBoxButtons.YesNo,
                                MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                                {
                                    peticion.AddParametroOperacion(ParametroOperacion.PagarConPuntos, true);
                                }
                                    
                            }
                            // When meses is 0 or negative no promotion is set, and intereses is
                            // ignored.
                            if (meses > 0)
                            {
                                if (intereses)
                                {
                                    peticion.SetPromocionMeses(Promocion.SubsidiarIntereses, 0, meses);
                                }
                                else
                                {
                                    peticion.SetPromocionMeses(Promocion.SinIntereses, 0, meses);
                                }                                
                            }                            
                        }
                        else if (tarjeta.Producto == "d")
                        {
                            // Null, empty or whitespace cashback adds no parameter.
                            if(!string.IsNullOrWhiteSpace(cashback)) {
                                peticion.AddParametroOperacion(ParametroOperacion.RetiroEfectivo, cashback);
                            }
                        }
                    }
                }
                Respuesta respuesta = peticion.Autorizar();
                return JsonConvert.SerializeObject(respuesta, Formatting.Indented);
            }
            catch (PeticionException pe)
            {
                // Both catch blocks return the same shape, e.g. {"Folio": "-1", "Comentarios":
                // "<message>"}, so callers detect failure by Folio "-1".
                var resp = new { Folio = "-1", Comentarios = pe.Message };
                return JsonConvert.SerializeObject(resp, Formatting.Indented);
            }
            catch (Exception e)
            {
                var resp = new { Folio = "-1", Comentarios = e.Message };
                return JsonConvert.SerializeObject(resp, Formatting.Indented);
            }
        }

        /// <summary>
        /// Maps each argument one-to-one onto Configuracion; comerciotermial feeds
        /// ComercioTerminal. Unlike transaccionBBVA, any exception from building the configuration
        /// or from Inicializar is rethrown to the COM caller.
        /// </summary>
        public void LoadPinPad(bool logs, bool fungaranti, bool funmoto, bool teclado, bool contactless, string clavelogs, string pinpadconexion, string pinpadtimeout,
                string pinpadpuerto, string pinpadmensaje,string clavebines,string hosturl,string binesurl,string tokenurl,
                string telecargaurl,string hosttimeout,string comercioafiliacion,string comerciotermial,string comercioMac, string idAplicacion, string clavesecreta)
        {
            try
            {
                Configuracion configuracion = new Configuracion()
                {
                    Logs = logs,
                    FuncionalidadGaranti = fungaranti,
                    FuncionalidadMoto = funmoto,
                    TecladoLiberado = teclado,
                    PinPadContactless = contactless,
                    ClaveLogs = clavelogs,
                    PinPadConexion = pinpadconexion,
                    PinPadTimeOut = pinpadtimeout,
                    PinPadPuerto = pinpadpuerto,
                    PinPadMensaje = pinpadmensaje,
                    ClaveBines = clavebines,
                    HostUrl = hosturl,
                    BinesUrl = binesurl,
                    TokenUrl = tokenurl,
                    TelecargaUrl = telecargaurl,
                    HostTimeOut = hosttimeout,
                    ComercioAfiliacion = comercioafiliacion,
                    ComercioTerminal = comerciotermial,
                    ComercioMac = comercioMac,
                    IdAplicacion = idAplicacion,
                    ClaveSecreta = clavesecreta
                };
                Interfaz.Instance.Configuracion = configuracion;
                Interfaz.Instance.Inicializar();
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
