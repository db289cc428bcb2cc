// Stands in for Prime31's GPGPlayerInfo, the signed-in player of Google Play Game Services.
namespace Prime31
{
    public class GPGPlayerInfo
    {
        public string playerId;
        public string name;
        public string avatarUrl;
    }
}
