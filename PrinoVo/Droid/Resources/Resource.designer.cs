// The ids of the resources that the code uses, as aapt numbers the resources in Resources/.

namespace PrinoVo.Droid
{
    public partial class Resource
    {
        public partial class Layout
        {
            // aapt type 0x03 (layout), entries in name order.
            public const int Tabbar = 2130903040;
            public const int Toolbar = 2130903041;
        }
    }
}
