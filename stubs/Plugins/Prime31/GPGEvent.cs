// Stands in for Prime31's GPGEvent, an event of Google Play Game Services.
namespace Prime31
{
    public class GPGEvent
    {
        public long count;
        public string eventDescription;
        public string eventId;
        public string imageUrl;
        public string name;
        public bool visible;
    }
}
