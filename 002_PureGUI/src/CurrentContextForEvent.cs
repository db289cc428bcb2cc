/*
 * Works out which chat room a server event came from and pairs that room with its message list.
 * Callers check is_error before using sourceRoom or current_messages_queue.
 */
using System.Collections.Generic;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using static SyncData;

public class CurrentContextForEvent
{
    public SFSRoom sourceRoom;
    public List<ChatMessage> current_messages_queue; 
    public bool is_error;

    public CurrentContextForEvent(BaseEvent evt, SFSRoom squad_room, SFSRoom global_room, List<ChatMessage> squad_messages, List<ChatMessage> global_messages)
    {
        // -1 means no room id was found. The id comes from the first source that has one: the
        // event's sourceRoom param, then the Id of its room param, then sourceRoom inside its
        // params object.
        var sourceRoomId = -1;
        if (sourceRoomId == -1 && evt.Params.Contains(ChatConstants.sourceRoom))
        {
            sourceRoomId = (int)evt.Params[ChatConstants.sourceRoom];
        }

        if (sourceRoomId == -1 && evt.Params.Contains(ChatConstants.room))
        {
            sourceRoomId = ((SFSRoom)evt.Params[ChatConstants.room]).Id;
        }

        if (sourceRoomId == -1 && evt.Params.Contains(ChatConstants.params_) &&
            ((ISFSObject)evt.Params[ChatConstants.params_]).ContainsKey(ChatConstants.sourceRoom))
        {
            sourceRoomId = ((ISFSObject)evt.Params[ChatConstants.params_]).GetInt(ChatConstants.sourceRoom);
        }

        if (sourceRoomId == -1)
        {
            is_error = true;
            return;
        }

        is_error = false;
        
        // The squad room is checked before the global one, so the squad list wins if both share
        // the id. A null room is skipped.
        if (squad_room != null && squad_room.Id == sourceRoomId)
        {
            sourceRoom = squad_room;
            current_messages_queue = squad_messages;
        }
        else if (global_room != null && global_room.Id == sourceRoomId)
        {
            sourceRoom = global_room;
            current_messages_queue = global_messages;
        }
        else
        {
            // An id that matches neither room is logged and flagged as an error, and sourceRoom
            // and the queue stay null.
            zalleZo.Warn(this, "Unknown room id for history!: " + sourceRoomId + ". squad_room_id: " + (squad_room == null ? "N/A" : squad_room.Id.ToString()) + ". global_chat room id: " + (global_room == null ? "N/A" : global_room.Id.ToString()));
            is_error = true;
        }
    }
}
