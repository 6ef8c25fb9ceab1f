// Stand-in for the dongle (加密狗) vendor API. No dongle can be reached here: every check and
// every registration is refused, always. No key, setting or date changes that.
namespace Dongle
{
    public static class SoftDog
    {
        public const int NotFound = -1;

        public static int Check() => NotFound;

        public static int Register() => NotFound;
    }
}
