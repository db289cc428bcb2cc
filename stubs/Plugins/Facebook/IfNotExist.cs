// Stands in for Facebook's Unity SDK IfNotExist: whether FBComponentFactory adds a missing component.
namespace Facebook
{
    public enum IfNotExist
    {
        AddNew,
        ReturnNull
    }
}
