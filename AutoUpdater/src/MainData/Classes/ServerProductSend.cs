using System;

namespace MainData.Classes
{
    /// <summary>
    /// What the update service is told of one installed product.
    /// </summary>
    public class ServerProductSend
    {
        public string Id { get; set; }
        public Guid CLSID { get; set; }
    }
}
