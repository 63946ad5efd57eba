using OBLEVO.Entities.Models;
using System.Linq;
using System.Security.Cryptography;

namespace OBLEVO.Data.Business
{
    /// <summary>
    /// Issues new barcode codes. Each code is stored in CodigosDeBarras, so it is never issued
    /// twice.
    /// </summary>
    public class CodigoDeBarrasBusiness
    {
        /// <summary>
        /// Digits and upper-case letters only.
        /// </summary>
        private const string Caracteres = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        private DataContext.DataContext db;

        public CodigoDeBarrasBusiness()
        {
            db = new DataContext.DataContext();
        }

        /// <summary>
        /// Draws a random code of <paramref name="tamanho"/> characters not issued before, stores
        /// it and returns it.
        /// </summary>
        public string ObterUmNovo(int tamanho = 10)
        {
            string codigo;
            using (var aleatorio = new RNGCryptoServiceProvider())
            {
                do
                {
                    var bytes = new byte[tamanho];
                    aleatorio.GetBytes(bytes);
                    codigo = new string(bytes.Select(b => Caracteres[b % Caracteres.Length]).ToArray());
                } while (db.CodigosDeBarras.Any(c => c.Codigo == codigo));
            }

            db.CodigosDeBarras.Add(new CodigoDeBarras { Codigo = codigo });
            db.SaveChanges();
            return codigo;
        }
    }
}
