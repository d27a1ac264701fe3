/*
 * Loads the pin pad on the port named by the first argument, then turns each line of standard
 * input into one transaction and prints the bridge's answer until input ends.
 */
using System;
using Microsoft.VisualBasic;

namespace Ejemplo
{
    /// <summary>
    /// Does the point-of-sale program's part: creates BBVAbridge by its ProgId and calls it late-bound.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            dynamic bbva = Interaction.CreateObject("BBVAbridge.BBVA");
            Console.WriteLine(bbva.helloWorld());
            // The first argument must be given; with none, this indexing throws before any
            // transaction runs.
            bbva.LoadPinPad(false, false, false, false, false, "", "USB", "60", args[0], "Bienvenido", "",
                "https://localhost", "https://localhost", "https://localhost", "https://localhost", "60",
                "1234567", "TERM01", "00:11:22:33:44:55", "EJEMPLO", "");
            string linea;
            while ((linea = Console.ReadLine()) != null)
            {
                // operacion,importe,referencia,referenciafinanciera,dolar,amex,meses,intereses,cashback
                string[] c = linea.Split(',');
                // All nine fields must be present and parse. For example,
                // "1,150.00,T1,,false,false,0,false," splits into nine fields, the last being an
                // empty cashback.
                Console.WriteLine(bbva.transaccionBBVA(int.Parse(c[0]), c[1], c[2], c[3], "1234567", bool.Parse(c[4]),
                    "TERM01", "00:11:22:33:44:55", "CAJERO1", bool.Parse(c[5]), int.Parse(c[6]), bool.Parse(c[7]), c[8]));
            }
        }
    }
}
