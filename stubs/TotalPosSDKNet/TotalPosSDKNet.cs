// Stand-in for the bank's pin pad SDK (EGlobal.TotalPosSDKNet), which can't be had here. Only what
// BBVAbridge calls: the pin pad is a card file read a line per swipe ("number,product,issuer"), and
// the authorizing host is a ledger in memory shared by the process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using EGlobal.TotalPosSDKNet.Interfaz.Catalog;
using EGlobal.TotalPosSDKNet.Interfaz.Exceptions;
using EGlobal.TotalPosSDKNet.Interfaz.Layout;
using EGlobal.TotalPosSDKNet.Interfaz.Util;

namespace EGlobal.TotalPosSDKNet.Interfaz.Catalog
{
    public enum Moneda { MXN, USD }
    public enum Operacion { Venta, SenalGenerica, Devolucion, AnulacionDeLaUltimaOperacion }
    public enum ParametroOperacion { Referencia, Monto, ReferenciaFinanciera, PagarConPuntos, RetiroEfectivo }
    public enum Promocion { SinIntereses, SubsidiarIntereses }
}

namespace EGlobal.TotalPosSDKNet.Interfaz.Exceptions
{
    public class PeticionException : Exception
    {
        public PeticionException(string mensaje) : base(mensaje)
        {
        }
    }
}

namespace EGlobal.TotalPosSDKNet.Interfaz.Util
{
    public class Configuracion
    {
        public bool Logs, FuncionalidadGaranti, FuncionalidadMoto, TecladoLiberado, PinPadContactless;
        public string ClaveLogs, PinPadConexion, PinPadTimeOut, PinPadPuerto, PinPadMensaje, ClaveBines, HostUrl,
            BinesUrl, TokenUrl, TelecargaUrl, HostTimeOut, ComercioAfiliacion, ComercioTerminal, ComercioMac,
            IdAplicacion, ClaveSecreta;
    }
}

namespace EGlobal.TotalPosSDKNet.Interfaz.Layout
{
    public class Tarjeta
    {
        public string Numero, Producto, Emisor;
    }

    public class Respuesta
    {
        public string Folio, Autorizacion, ReferenciaFinanciera, Operacion, Estado, Monto, Moneda, Tarjeta, Promocion;
        public int Meses;
        public bool PagarConPuntos;
        public string RetiroEfectivo, Comentarios;
    }
}

namespace EGlobal.TotalPosSDKNet.Interfaz.Authorizer
{
    public class Interfaz
    {
        public static Interfaz Instance { get; } = new Interfaz();
        public Configuracion Configuracion;
        internal StreamReader PinPad;
        internal readonly List<Respuesta> Bitacora = new List<Respuesta>();

        public void Inicializar()
        {
            PinPad?.Dispose();
            PinPad = null;
            if (Configuracion == null)
            {
                throw new PeticionException("No hay configuración para el pin pad.");
            }
            try
            {
                PinPad = new StreamReader(Configuracion.PinPadPuerto);
            }
            catch (Exception e)
            {
                throw new PeticionException("No se pudo abrir el puerto del pin pad: " + e.Message);
            }
        }

        internal static Interfaz Iniciada()
        {
            if (Instance.PinPad == null)
            {
                throw new PeticionException("La interfaz no está inicializada.");
            }
            return Instance;
        }
    }

    public class Peticion
    {
        private Moneda moneda;
        private Operacion operacion;
        private Dictionary<ParametroOperacion, Object> parametros = new Dictionary<ParametroOperacion, Object>();
        private Promocion? promocion;
        private int meses;
        private Tarjeta tarjeta;

        public string Operador { get; set; }
        public string Fecha { get; set; }
        public bool Amex { get; set; }

        public Peticion()
        {
            Interfaz.Iniciada();
        }

        public void SetAfiliacion(string afiliacion, Moneda moneda)
        {
            this.moneda = moneda;
        }

        public void SetTerminal(string terminal, string mac)
        {
            // The host stand-in doesn't check the terminal.
        }

        public void SetOperacion(Operacion operacion, Dictionary<ParametroOperacion, Object> parametros)
        {
            this.operacion = operacion;
            this.parametros = parametros;
        }

        public void AddParametroOperacion(ParametroOperacion parametro, Object valor)
        {
            parametros[parametro] = valor;
        }

        public void SetPromocionMeses(Promocion promocion, int diferimiento, int meses)
        {
            this.promocion = promocion;
            this.meses = meses;
        }

        public Tarjeta LeerTarjeta()
        {
            string linea = Interfaz.Iniciada().PinPad.ReadLine();
            if (linea == null)
            {
                throw new PeticionException("No se leyó ninguna tarjeta.");
            }
            string[] campos = linea.Trim().Split(',');
            if (campos.Length != 3 || campos[0].Length < 4 || !campos[0].All(char.IsDigit))
            {
                throw new PeticionException("Lectura de tarjeta inválida.");
            }
            tarjeta = new Tarjeta { Numero = campos[0], Producto = campos[1], Emisor = campos[2] };
            return tarjeta;
        }

        public Respuesta Autorizar()
        {
            List<Respuesta> bitacora = Interfaz.Iniciada().Bitacora;
            Respuesta respuesta;
            switch (operacion)
            {
                case Operacion.SenalGenerica:
                    return Buscar(bitacora, Operacion.SenalGenerica);
                case Operacion.AnulacionDeLaUltimaOperacion:
                    respuesta = bitacora.LastOrDefault();
                    if (respuesta == null || respuesta.Estado == "Anulada")
                    {
                        throw new PeticionException("No hay operación que anular.");
                    }
                    respuesta.Estado = "Anulada";
                    return respuesta;
            }
            decimal monto = Importe(ParametroOperacion.Monto);
            if (operacion == Operacion.Devolucion && monto > decimal.Parse(Buscar(bitacora, Operacion.Venta).Monto, CultureInfo.InvariantCulture))
            {
                throw new PeticionException("El monto excede al de la venta.");
            }
            int folio = bitacora.Count + 1;
            object puntos;
            respuesta = new Respuesta
            {
                Folio = folio.ToString(),
                Autorizacion = (folio * 7919 % 1000000).ToString("D6"),
                ReferenciaFinanciera = "RF" + folio.ToString("D8"),
                Operacion = operacion.ToString(),
                Estado = "Aprobada",
                Monto = monto.ToString(CultureInfo.InvariantCulture),
                Moneda = moneda.ToString(),
                Tarjeta = tarjeta.Numero.Substring(tarjeta.Numero.Length - 4).PadLeft(tarjeta.Numero.Length, '*'),
                Promocion = promocion?.ToString(),
                Meses = meses,
                PagarConPuntos = parametros.TryGetValue(ParametroOperacion.PagarConPuntos, out puntos) && (bool)puntos,
                RetiroEfectivo = parametros.ContainsKey(ParametroOperacion.RetiroEfectivo)
                    ? Importe(ParametroOperacion.RetiroEfectivo).ToString(CultureInfo.InvariantCulture) : null,
                Comentarios = "Aprobada"
            };
            bitacora.Add(respuesta);
            return respuesta;
        }

        private Respuesta Buscar(List<Respuesta> bitacora, Operacion tipo)
        {
            object referencia;
            parametros.TryGetValue(ParametroOperacion.ReferenciaFinanciera, out referencia);
            Respuesta respuesta = bitacora.FirstOrDefault(r => r.ReferenciaFinanciera == referencia as string
                && (tipo != Operacion.Venta || r.Operacion == tipo.ToString()));
            if (respuesta == null)
            {
                throw new PeticionException("Referencia financiera desconocida: " + referencia);
            }
            return respuesta;
        }

        private decimal Importe(ParametroOperacion parametro)
        {
            object valor;
            decimal importe;
            parametros.TryGetValue(parametro, out valor);
            if (!decimal.TryParse(valor as string, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out importe)
                || importe <= 0)
            {
                throw new PeticionException("Importe inválido: " + valor);
            }
            return importe;
        }
    }
}
