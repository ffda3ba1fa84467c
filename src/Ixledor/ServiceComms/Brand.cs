namespace Ixledor.ServiceComms
{
    /// <summary>
    /// The product's names, as shown in captions and file names.
    /// </summary>
    public class Brand
    {
        private static Brand brand = new Brand();

        public static Brand GetBrand()
        {
            return brand;
        }

        public string NameShort
        {
            get { return "Ixledor NOW"; }
        }
    }
}
