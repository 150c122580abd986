using System;
using System.Security.Cryptography;
using System.Text;

namespace GARDANIXDataStructure.SPC
{
    /// <summary>A product made on an oven. Products are stored by name; the ID is derived from the name.</summary>
    public class ProductDataHeaderInfor
    {
        public Guid ProductID { get; set; }
        public string ProductName { get; set; }

        public static Guid ProductIDOf(string productName)
        {
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(productName ?? "")));
            }
        }
    }
}
