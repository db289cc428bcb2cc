// Stands in for Prime31's GPGToastPlacement (where Google Play Game Services shows its toasts).
namespace Prime31
{
    public enum GPGToastPlacement
    {
        Top
    }
}
