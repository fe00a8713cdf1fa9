using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace MainData.Classes
{
    /// <summary>
    /// The known products in notice order and the global notice hold, kept in Products.xml.
    /// </summary>
    [XmlRoot("Products")]
    public class Products
    {
        public Products()
        {
            FoundProducts = new List<ProductInfo>();
        }

        public List<ProductInfo> FoundProducts { get; set; }

        /// <summary>
        /// Notices are held until this date has passed; MinValue holds nothing.
        /// </summary>
        public DateTime NotifyAfter { get; set; }

        public int InstalledProductsCount
        {
            get { return FoundProducts.FindAll(p => p.Installed).Count; }
        }

        public List<ServerProductSend> GetInstalledProductsIds()
        {
            return FoundProducts.FindAll(p => p.Installed).ConvertAll(p => new ServerProductSend {Id = p.Id, CLSID = p.UserCLSID});
        }

        /// <summary>
        /// The product of this name, or null.
        /// </summary>
        public ProductInfo Exists(string name)
        {
            return FoundProducts.Find(p => p.Name == name);
        }

        public void MoveToEnd(string name)
        {
            ProductInfo product = Exists(name);
            if (product == null) return;
            FoundProducts.Remove(product);
            FoundProducts.Add(product);
        }

        public void SaveToXml(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var writer = new StreamWriter(path))
                new XmlSerializer(typeof(Products)).Serialize(writer, this);
        }

        public static Products LoadFromXml(string path)
        {
            using (var reader = new StreamReader(path))
                return (Products)new XmlSerializer(typeof(Products)).Deserialize(reader);
        }
    }
}
