// Stands in for Prime31's FacebookMeResult, the profile that Facebook.getMe answers.
namespace Prime31
{
    public class FacebookMeResult
    {
        public string id;
        public string name;
        public string gender;
        public string locale;
        public int timezone;
    }
}
