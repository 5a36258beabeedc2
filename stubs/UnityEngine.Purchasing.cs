// Stand-in for Unity IAP (UnityEngine.Purchasing). The game never initialises it (its purchases go
// through the Android purchase plug-in), so only the types it names are here; a Product carries the
// id and price it is made with.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum PurchaseProcessingResult { Complete, Pending }

    public interface IExtensionProvider { }
    public interface IStoreListener { }
    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id) { this.id = id; storeSpecificId = id; }
        public string id { get; }
        public string storeSpecificId { get; }
    }
    public class ProductMetadata
    {
        public ProductMetadata(decimal price, string currency) { localizedPrice = price; isoCurrencyCode = currency; }
        public decimal localizedPrice { get; }
        public string isoCurrencyCode { get; }
    }
    public class Product
    {
        public Product(string id, decimal price, string currency)
        {
            definition = new ProductDefinition(id);
            metadata = new ProductMetadata(price, currency);
        }
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public bool availableToPurchase => true;
    }
    public class ProductCollection
    {
        readonly List<Product> m_all;
        public ProductCollection(IEnumerable<Product> all) { m_all = all.ToList(); }
        public Product WithID(string id) => m_all.FirstOrDefault(p => p.definition.id == id);
    }
    public class PurchaseEventArgs
    {
        public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
        public Product purchasedProduct { get; }
    }
}

namespace UnityEngine.Purchasing.Security
{
    /// <summary>Imported by one script; nothing in it is used.</summary>
    internal static class NamespaceMarker { }
}
