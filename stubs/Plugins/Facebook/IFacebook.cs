// Stands in for Facebook's Unity SDK IFacebook, the platform implementation that a loader hands to FB.
namespace Facebook
{
    public interface IFacebook
    {
    }
}
