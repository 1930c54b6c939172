/*
 * Ids and English templates of Edge Drive activity messages. EVEventCppSharp.evPrintf casts its id
 * to CV_MSGS, looks the template up here and replaces each ^N%s or ^N%d with the N-th value pushed
 * before it, then clears the values. An id with no entry renders empty text, and a placeholder
 * numbered past the pushed values renders empty. The text stays right only while each template's
 * placeholders line up with what callers push.
 */
using System.Collections.Generic;

namespace EvEventManaged
{
    /// <summary>
    /// Ids of the Edge Drive activity messages.
    /// </summary>
    public enum CV_MSGS
    {
        /// <summary>
        /// Ids count from 1 and mostly pair a single activity with its summary, so FILE_ADDED is 1
        /// and FILE_ADDED_SUMMARY is 2; an id of 0 or above 33 has no template.
        /// </summary>
        CV_MSGS_ED_ACTIVITY_FILE_ADDED = 1,
        CV_MSGS_ED_ACTIVITY_FILE_ADDED_SUMMARY,
        CV_MSGS_ED_ACTIVITY_FOLDER_CREATED,
        CV_MSGS_ED_ACTIVITY_FOLDER_CREATED_SUMMARY,
        CV_MSGS_ED_ACTIVITY_FILE_RENAME,
        CV_MSGS_ED_ACTIVITY_FILE_RENAME_SUMMARY,
        CV_MSGS_ED_ACTIVITY_FOLDER_RENAME,
        CV_MSGS_ED_ACTIVITY_FOLDER_RENAME_SUMMARY,
        CV_MSGS_ED_ACTIVITY_FILE_MOVE,
        CV_MSGS_ED_ACTIVITY_FILE_MOVE_SUMMARY,
        CV_MSGS_ED_ACTIVITY_FOLDER_MOVE,
        CV_MSGS_ED_ACTIVITY_FOLDER_MOVE_SUMMARY,
        CV_MSGS_ED_ACTIVITY_FILE_DELETE,
        CV_MSGS_ED_ACTIVITY_FILE_DELETE_SUMMARY,
        CV_MSGS_ED_ACTIVITY_FOLDER_DELETE,
        CV_MSGS_ED_ACTIVITY_FOLDER_DELETE_SUMMARY,
        CV_MSGS_ED_ACTIVITY_FILE_DOWNLOAD,
        CV_MSGS_ED_ACTIVITY_FILE_DOWNLOAD_SUMMARY,
        CV_MSGS_ED_ACTIVITY_FOLDER_DOWNLOAD,
        CV_MSGS_ED_ACTIVITY_FOLDER_DOWNLOAD_SUMMARY,
        /// <summary>
        /// The sharing and preview ids, 21 to 25, have no summary form.
        /// </summary>
        CV_MSGS_ED_ACTIVITY_SHARE_FOLDER,
        CV_MSGS_ED_ACTIVITY_SHARE_FILE,
        CV_MSGS_ED_ACTIVITY_UPDATE_SHARE_SETTINGS,
        CV_MSGS_ED_ACTIVITY_DELETE_SHARE,
        CV_MSGS_ED_ACTIVITY_FILE_PREVIEW,
        /// <summary>
        /// From 26 the pairs resume: FOLDER_RESTORE_FROM_TRASH is 26, and
        /// FILE_DELETE_FROM_TRASH_SUMMARY, the last id, is 33.
        /// </summary>
        CV_MSGS_ED_ACTIVITY_FOLDER_RESTORE_FROM_TRASH,
        CV_MSGS_ED_ACTIVITY_FOLDER_RESTORE_FROM_TRASH_SUMMARY,
        CV_MSGS_ED_ACTIVITY_FILE_RESTORE_FROM_TRASH,
        CV_MSGS_ED_ACTIVITY_FILE_RESTORE_FROM_TRASH_SUMMARY,
        CV_MSGS_ED_ACTIVITY_FOLDER_DELETE_FROM_TRASH,
        CV_MSGS_ED_ACTIVITY_FOLDER_DELETE_FROM_TRASH_SUMMARY,
        CV_MSGS_ED_ACTIVITY_FILE_DELETE_FROM_TRASH,
        /// <summary>
        /// An id added after this one needs a matching Templates entry, or evPrintf renders it as
        /// empty text.
        /// </summary>
        CV_MSGS_ED_ACTIVITY_FILE_DELETE_FROM_TRASH_SUMMARY
    }

    /// <summary>
    /// English template of each message id. ^N%s / ^N%d stand for the N-th pushed value; single
    /// messages take (item, originator, share), renames (old name, new name, originator, share),
    /// moves (item, destination, originator, share), sharing and preview (share, originator), and
    /// summaries (count, share).
    /// </summary>
    public static class CV_MSGS_Texts
    {
        /// <summary>
        /// Example: for FILE_RENAME, pushing "a.txt", "b.txt", "user1" and "Docs" renders "File
        /// a.txt was renamed to b.txt by user1 in Docs."; for FILE_ADDED_SUMMARY, push(3) then
        /// push("Docs") renders "3 files were added in Docs.". The renderer treats %s and %d alike,
        /// so only the position number matters. Pushing just two values for FILE_ADDED gives "File
        /// a.txt was added by user1 in .". A placeholder in any other form, such as ^1%u, is left
        /// in the text unchanged.
        /// </summary>
        public static readonly Dictionary<CV_MSGS, string> Templates = new Dictionary<CV_MSGS, string>
        {
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_ADDED, "File ^1%s was added by ^2%s in ^3%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_ADDED_SUMMARY, "^1%d files were added in ^2%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_CREATED, "Folder ^1%s was created by ^2%s in ^3%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_CREATED_SUMMARY, "^1%d folders were created in ^2%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_RENAME, "File ^1%s was renamed to ^2%s by ^3%s in ^4%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_RENAME_SUMMARY, "^1%d files were renamed in ^2%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_RENAME, "Folder ^1%s was renamed to ^2%s by ^3%s in ^4%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_RENAME_SUMMARY, "^1%d folders were renamed in ^2%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_MOVE, "File ^1%s was moved to ^2%s by ^3%s in ^4%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_MOVE_SUMMARY, "^1%d files were moved in ^2%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_MOVE, "Folder ^1%s was moved to ^2%s by ^3%s in ^4%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_MOVE_SUMMARY, "^1%d folders were moved in ^2%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_DELETE, "File ^1%s was deleted by ^2%s in ^3%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_DELETE_SUMMARY, "^1%d files were deleted in ^2%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_DELETE, "Folder ^1%s was deleted by ^2%s in ^3%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_DELETE_SUMMARY, "^1%d folders were deleted in ^2%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_DOWNLOAD, "File ^1%s was downloaded by ^2%s from ^3%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_DOWNLOAD_SUMMARY, "^1%d files were downloaded from ^2%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_DOWNLOAD, "Folder ^1%s was downloaded by ^2%s from ^3%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_DOWNLOAD_SUMMARY, "^1%d folders were downloaded from ^2%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_SHARE_FOLDER, "Folder ^1%s was shared by ^2%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_SHARE_FILE, "File ^1%s was shared by ^2%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_UPDATE_SHARE_SETTINGS, "Share settings of ^1%s were changed by ^2%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_DELETE_SHARE, "Share ^1%s was deleted by ^2%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_PREVIEW, "A file in share ^1%s was previewed by ^2%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_RESTORE_FROM_TRASH, "Folder ^1%s was restored from trash by ^2%s in ^3%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_RESTORE_FROM_TRASH_SUMMARY, "^1%d folders were restored from trash in ^2%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_RESTORE_FROM_TRASH, "File ^1%s was restored from trash by ^2%s in ^3%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_RESTORE_FROM_TRASH_SUMMARY, "^1%d files were restored from trash in ^2%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_DELETE_FROM_TRASH, "Folder ^1%s was deleted from trash by ^2%s in ^3%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_DELETE_FROM_TRASH_SUMMARY, "^1%d folders were deleted from trash in ^2%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_DELETE_FROM_TRASH, "File ^1%s was deleted from trash by ^2%s in ^3%s." },
            { CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_DELETE_FROM_TRASH_SUMMARY, "^1%d files were deleted from trash in ^2%s." }
        };
    }
}
