// Stand-in for Android.Resource (Mono.Android): the ids of the platform's own resources that the
// app uses; their layouts are one text view with the id Text1.
namespace Android
{
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Text1 = 0x01020014;
            public const int Home = 0x0102002c;
            public const int Content = 0x01020002;
            public const int List = 0x0102000a;
        }

        public sealed class Layout
        {
            public const int SimpleSpinnerItem = 0x01090008;
            public const int SimpleSpinnerDropDownItem = 0x01090009;
            public const int SimpleDropDownItem1Line = 0x0109000a;
            public const int SimpleDropDownItemLine1 = 0x0109000a;
        }

        public sealed class Color
        {
            public const int Black = 0x0106000c;
            public const int White = 0x0106000b;
            public const int Transparent = 0x0106000d;
        }

        public sealed class Drawable
        {
        }

        public sealed class Style
        {
            public const int ThemeHoloLight = 0x0103006e;
        }
    }
}
