namespace SubwayClashRemastered
{
    public partial class Resource
    {
        public partial class Id
        {
            public const int adView = 0x7f080000;
            public const int fab = 0x7f080001;
            public const int fulllygameloadbtn = 0x7f080002;
            public const int spinner = 0x7f080003;
            public const int webView = 0x7f080004;
        }

        public partial class Layout
        {
            public const int activity_main = 0x7f0b0000;
        }

        public partial class String
        {
            public const int app_name = 0x7f0f0000;
            public const int back_admob_key = 0x7f0f0001;
        }
    }
}
