// Stands in for Prime31's GPGMultiplayerManager (a game service that can't be had here): its event never fires.
using System;

namespace Prime31
{
    public static class GPGMultiplayerManager
    {
        public static event Action<bool> onInvitePlayersCompletedEvent;
    }
}
