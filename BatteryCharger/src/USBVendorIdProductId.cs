/*
 * Holds a USB vendor and product id pair, formatting both once at construction as uppercase hex
 * and joining them, vendor first, into one string.
 */
namespace BatteryCharger
{
    public class USBVendorIdProductId
    {
        private int m_vendorId;
        private int m_productId;
        private string m_vendorIdStr;
        private string m_productIdStr;
        private string m_vendorIdProductIdStr;

        public USBVendorIdProductId(int vendorId, int productId)
        {
            m_vendorId = vendorId;
            m_productId = productId;

            // X4 pads to at least four digits, e.g. 0x4D8 gives 04D8; values above 0xFFFF give
            // longer strings.
            m_vendorIdStr = m_vendorId.ToString("X4");
            m_productIdStr = m_productId.ToString("X4");

            // No separator, e.g. 04D8 and 000A give 04D8000A.
            m_vendorIdProductIdStr = m_vendorIdStr + m_productIdStr;
        }

        public int ProductId
        {
            get { return m_productId; }
        }

        public int VendorId
        {
            get { return m_vendorId; }
        }

        public string VendorIdStr
        {
            get { return m_vendorIdStr; }
        }

        public string ProductIdStr
        {
            get { return m_productIdStr; }
        }

        public string VendorIdProductIdStr
        {
            get { return m_vendorIdProductIdStr; }
        }
    }
}
