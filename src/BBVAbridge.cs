/*
 * Declares the late-bound COM interface that BBVA implements, so clients call helloWorld,
 * transaccionBBVA and LoadPinPad by name through IDispatch.
 */
using System;
using System.Runtime.InteropServices;

namespace BBVAbridge
{
    /// <summary>
    /// The fixed Guid identifies the interface to registered COM clients, so it and the member
    /// signatures must stay in step with BBVA.
    /// </summary>
    [Guid("E422D8CD-3E24-4425-B7A3-8A1D4EECEE8C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface BBVAbridge
    {
        string transaccionBBVA(int operacion, string importe, string referencia, string referenciafinanciera,
                string afiliacion, bool dolar, string numterminal, string macterminal, string operador,
                bool amex, int meses, bool intereses, string cashback);
        void LoadPinPad(bool logs, bool fungaranti, bool funmoto, bool teclado, bool contactless, string clavelogs, string pinpadconexion, string pinpadtimeout,
                string pinpadpuerto, string pinpadmensaje,string clavebines,string hosturl,string binesurl,string tokenurl,
                string telecargaurl,string hosttimeout,string comercioafiliacion,string comerciotermial,string comercioMac, string idAplicacion, string clavesecreta);
        string helloWorld();
    }
}
