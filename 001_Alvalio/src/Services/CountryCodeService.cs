using Alvalio.Models;

namespace Alvalio.Services
{
    /// <summary>
    /// A fixed list with one entry; the UI has only Senegal to offer.
    /// </summary>
    public static class CountryCodeService
    {
        public static List<CountryCode> GetCountryCodes()
        {
            // Pour le moment, on retourne uniquement le Sénégal
            return new List<CountryCode>
            {
                new CountryCode { Emoji = "🇸🇳", Name = "Sénégal", Code = "+221" }
            };
        }
    }
}
