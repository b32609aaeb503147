/*
 * Action codes for WebSocket messages. Requests send the member name lowercased as their action
 * field, so LOGIN becomes "login", while WSResponse.toJson writes it unchanged. Renaming a member
 * therefore changes what goes over the wire.
 */
using System;

namespace Welvera.WSClient
{
    /// <summary>
    /// Action types
    /// </summary>
    public enum ActionType
    {
        LOGIN,
        ACCESS_TOKEN,
        NOTIFICATION,
        ADD_MAILBOX,
        GET_MAILBOX,
        DEL_MAILBOX,
        ADD_FOLDER,
        GET_FOLDER,
        DEL_FOLDER,
        GET_FILES,
        GET_MAILBOX_PASS,
        SET_MAILBOX_PASS,
        GET_RECIPIENT,
        GET_EMAIL_PROTOCOL,
        START_UPLOAD_FILES,
        FILE_UPLOADED,
        ATTACHMENTS,
        GET_ATTACHMENTRULE,
        DEL_FILES,
        ADD_FILE,
        MOVE_FILE,
        SIGNUP,
        ADD_FAVORITE,
        UPDATE_FIELD

    }
}
