// Stands in for Prime31's P31Error, the error its sign-in and share events carry.
namespace Prime31
{
    public class P31Error
    {
        public string message;

        public override string ToString()
        {
            return message;
        }
    }
}
