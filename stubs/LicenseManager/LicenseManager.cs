// Stands in for the client's licence manager (whether this program's product type may work with the server's licence): it refuses every comparison.
using Gardalor.Config;

namespace Gardalor
{
    /// <summary>The answer of a product type comparison: IsOk, or the message why not.</summary>
    public class ProductTypeCompareResult
    {
        public ProductTypeCompareResult(bool isOk, string message)
        {
            IsOk = isOk;
            Message = message;
        }

        public bool IsOk { get; private set; }

        public string Message { get; private set; }
    }

    public class LicenseManager
    {
        public static LicenseManager Instance { get; } = new LicenseManager();

        /// <summary>This program's product type: no licence names one here, so the enum's first.</summary>
        public static ProductTypes GetLocalProductType()
        {
            return ProductTypes.Brirarel;
        }

        /// <summary>Refused: no licence can be read here.</summary>
        public ProductTypeCompareResult CompareProductTypes(ProductTypes localProductType, string userName, string password,
            string encryptedPassword, string programName)
        {
            return new ProductTypeCompareResult(false, global::Localization.Strings.Common.MsgIncorrectProductType);
        }
    }
}
