/*
 * Turns one Edge Drive activity, or a count of like activities, into a notification message.
 * GetShareNotificationMsg picks a message id by activity type and pushes the values for its
 * placeholders onto a fresh EVEventCppSharp in placeholder order. evPrintf then formats the text,
 * and the method records the id plus the same values as numbered name/value pairs. A summary
 * request with a count above one swaps the per-item message for a count-and-share message, but
 * only on the types that have a summary form. GetShareNotificationTitleString separately maps the
 * activity type and notification option to a fixed English title from the nested constants class,
 * and the two methods share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALLANIX.MQ.Processor
{
    using ApiMsg;
    using CvEntitiesMsg;
    using AppMgrCppSharp;

    /// <summary>
    /// Static helper with no fields, so nothing carries over between calls and the two methods can
    /// be called in any order.
    /// </summary>
    public class EdgeDriveNotificationHelper
    {
        #region Constants and Fields
            
        #region Public

        /// <summary>
        /// Gets Share Notification Message
        /// </summary>
        /// <returns>shareNotificationMsg</returns>
        public static ShareNotificationMsg GetShareNotificationMsg(ApiMsg.EdgeActivity activity, string shareName, bool IsSummary = false, int count = 0)
        {
            // A new message per call; for types the switch does not handle, only the empty
            // parameter list is ever set on it.
            ShareNotificationMsg shareNotificationMsg = new ShareNotificationMsg();
            // The list is created up front so every path, including the default case and the
            // summary block, can AddRange into it, and the caller never gets a null parameter list
            // back.
            shareNotificationMsg.messageParams = new List<CvEntitiesMsg.NameValue>();
            // Values pushed onto this per-call instance feed the following evPrintf in push order;
            // because it is never reused across calls, pushes made for one activity cannot reach
            // another activity's text.
            EVEventCppSharp eventMgr = new EVEventCppSharp();
            // Receives the formatted text by ref from evPrintf; paths that never call evPrintf,
            // such as the default case, also never copy it into the message.
            string contentStr = string.Empty;
           
            // Display name when one is set, otherwise the login name; for example userDisplayName
            // "" and userName "user1" give "user1".
            string originatorName = string.IsNullOrEmpty(activity.userDisplayName) ? activity.userName : activity.userDisplayName;
            // Zero means no summary message was chosen; only the summary-capable cases below set
            // it, and the block after the switch runs only when it is nonzero.
            uint summary_string_id = 0;

            // A summary over zero, one or a negative count falls back to the per-item message, so
            // IsSummary=true with count=1 builds exactly what IsSummary=false would.
            if (IsSummary && count <= 1)
            {
                IsSummary = false;
            }

            // Each case either records a summary id (summary mode) or formats the per-item message
            // at once; the sharing, settings, share-deletion and preview cases have no summary
            // form and always format the per-item message, even while IsSummary is still true.
            switch (activity.type)
            {
                // Added file: placeholders are ^1 file name, ^2 originator, ^3 share name.
                case ApiMsg.EdgeActivityType.CreateFile:
                    // In summary mode nothing is pushed here, because the block after the switch
                    // pushes the count first and any earlier push would shift its placeholders out
                    // of line.
                    if (IsSummary)
                    {
                        summary_string_id = Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_ADDED_SUMMARY);
                    }
                    else
                    {
                        // Push order must match the ^N numbering in messageParams below, since the
                        // formatted text and the parameter list describe the same message slot by
                        // slot.
                        eventMgr.push(activity.fileName);
                        eventMgr.push(originatorName);
                        eventMgr.push(shareName);

                        // Formats the pushed values into contentStr with the FILE_ADDED template;
                        // every evPrintf call in this file passes the same 1024 and 0 arguments.
                        eventMgr.evPrintf(Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_ADDED), ref contentStr, 1024, 0);

                        shareNotificationMsg.messageStr = contentStr;
                        // The enum value is converted to int for the id; the summary block instead
                        // casts the uint it stored.
                        shareNotificationMsg.messageId = Convert.ToInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_ADDED);
                        // Each name is the placeholder (^ with its index, then the printf type)
                        // and each value is the string pushed above, so the pairs mirror the
                        // formatted text one to one.
                        shareNotificationMsg.messageParams.AddRange(new List<NameValue> {
                        new NameValue() { name = "^1%s", value = activity.fileName },
                        new NameValue() { name = "^2%s", value = originatorName },
                        new NameValue() { name = "^3%s", value = shareName }
                            });
                    }
                    break;

                // A created folder uses the same three-value layout as an added file, with the
                // folder name taken from activity.fileName.
                case ApiMsg.EdgeActivityType.CreateFolder:
                    if (IsSummary)
                    {
                        summary_string_id = Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_CREATED_SUMMARY);
                    }
                    else
                    {
                        eventMgr.push(activity.fileName);
                        eventMgr.push(originatorName);
                        eventMgr.push(shareName);

                        eventMgr.evPrintf(Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_CREATED), ref contentStr, 1024, 0);

                        shareNotificationMsg.messageStr = contentStr;
                        shareNotificationMsg.messageId = Convert.ToInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_CREATED);
                        shareNotificationMsg.messageParams.AddRange(new List<NameValue> {
                        new NameValue() { name = "^1%s", value = activity.fileName },
                        new NameValue() { name = "^2%s", value = originatorName },
                        new NameValue() { name = "^3%s", value = shareName }
                            });
                    }
                    break;

                // A file rename carries four values: ^1 old name, ^2 new name, ^3 originator, ^4
                // share.
                case ApiMsg.EdgeActivityType.Rename:
                    if (IsSummary)
                    {
                        summary_string_id = Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_RENAME_SUMMARY);
                    }
                    else
                    {
                        // The old name is pushed before the new one to line up with ^1 and ^2;
                        // changing the order here alone would make the text and the parameter list
                        // disagree about which name is which.
                        eventMgr.push(activity.oldFileName);
                        eventMgr.push(activity.fileName);
                        eventMgr.push(originatorName);
                        eventMgr.push(shareName);

                        eventMgr.evPrintf(Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_RENAME), ref contentStr, 1024, 0);

                        shareNotificationMsg.messageStr = contentStr;
                        shareNotificationMsg.messageId = Convert.ToInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_RENAME);
                        shareNotificationMsg.messageParams.AddRange(new List<NameValue> {
                        new NameValue() { name = "^1%s", value = activity.oldFileName },
                        new NameValue() { name = "^2%s", value = activity.fileName },
                        new NameValue() { name = "^3%s", value = originatorName },
                        new NameValue() { name = "^4%s", value = shareName }
                            });
                    }
                    break;
                // A folder rename mirrors the file rename layout and order exactly and differs
                // only in its message ids.
                case ApiMsg.EdgeActivityType.RenameFolder:
                    if (IsSummary)
                    {
                        summary_string_id = Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_RENAME_SUMMARY);
                    }
                    else
                    {
                        eventMgr.push(activity.oldFileName);
                        eventMgr.push(activity.fileName);
                        eventMgr.push(originatorName);
                        eventMgr.push(shareName);

                        eventMgr.evPrintf(Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_RENAME), ref contentStr, 1024, 0);

                        shareNotificationMsg.messageStr = contentStr;
                        shareNotificationMsg.messageId = Convert.ToInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_RENAME);
                        shareNotificationMsg.messageParams.AddRange(new List<NameValue> {
                        new NameValue() { name = "^1%s", value = activity.oldFileName },
                        new NameValue() { name = "^2%s", value = activity.fileName },
                        new NameValue() { name = "^3%s", value = originatorName },
                        new NameValue() { name = "^4%s", value = shareName }
                            });
                    }
                    break;

                // A move carries the destination from activity.parentName in slot ^2, between the
                // item name and the originator.
                case ApiMsg.EdgeActivityType.FileMove:
                    if (IsSummary)
                    {
                        summary_string_id = Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_MOVE_SUMMARY);
                    }
                    else
                    {
                        eventMgr.push(activity.fileName);
                        // The destination goes second so the four pushes match ^1 through ^4 in
                        // the parameter list below.
                        eventMgr.push(activity.parentName);
                        eventMgr.push(originatorName);
                        eventMgr.push(shareName);

                        eventMgr.evPrintf(Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_MOVE), ref contentStr, 1024, 0);

                        shareNotificationMsg.messageStr = contentStr;
                        shareNotificationMsg.messageId = Convert.ToInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_MOVE);
                        shareNotificationMsg.messageParams.AddRange(new List<NameValue> {
                        new NameValue() { name = "^1%s", value = activity.fileName },
                        new NameValue() { name = "^2%s", value = activity.parentName },
                        new NameValue() { name = "^3%s", value = originatorName },
                        new NameValue() { name = "^4%s", value = shareName }
                            });
                    }
                    break;
                // A folder move uses the same four values in the same order as a file move.
                case ApiMsg.EdgeActivityType.FolderMove:
                    if (IsSummary)
                    {
                        summary_string_id = Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_MOVE_SUMMARY);
                    }
                    else
                    {
                        eventMgr.push(activity.fileName);
                        eventMgr.push(activity.parentName);
                        eventMgr.push(originatorName);
                        eventMgr.push(shareName);

                        eventMgr.evPrintf(Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_MOVE), ref contentStr, 1024, 0);

                        shareNotificationMsg.messageStr = contentStr;
                        shareNotificationMsg.messageId = Convert.ToInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_MOVE);
                        shareNotificationMsg.messageParams.AddRange(new List<NameValue> {
                        new NameValue() { name = "^1%s", value = activity.fileName },
                        new NameValue() { name = "^2%s", value = activity.parentName },
                        new NameValue() { name = "^3%s", value = originatorName },
                        new NameValue() { name = "^4%s", value = shareName }
                            });
                    }
                    break;

                // Deletes return to the three-value layout: item name, originator, share.
                case ApiMsg.EdgeActivityType.FileDelete:
                    if (IsSummary)
                    {
                        summary_string_id = Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_DELETE_SUMMARY);
                    }
                    else
                    {
                        eventMgr.push(activity.fileName);
                        eventMgr.push(originatorName);
                        eventMgr.push(shareName);

                        eventMgr.evPrintf(Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_DELETE), ref contentStr, 1024, 0);

                        shareNotificationMsg.messageStr = contentStr;
                        shareNotificationMsg.messageId = Convert.ToInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_DELETE);
                        shareNotificationMsg.messageParams.AddRange(new List<NameValue> {
                        new NameValue() { name = "^1%s", value = activity.fileName },
                        new NameValue() { name = "^2%s", value = originatorName },
                        new NameValue() { name = "^3%s", value = shareName }
                            });
                    }
                    break;

                // A folder delete uses the same layout as a file delete, with the folder message
                // ids.
                case ApiMsg.EdgeActivityType.FolderDelete:
                    if (IsSummary)
                    {
                        summary_string_id = Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_DELETE_SUMMARY);
                    }
                    else
                    {
                        eventMgr.push(activity.fileName);
                        eventMgr.push(originatorName);
                        eventMgr.push(shareName);

                        eventMgr.evPrintf(Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_DELETE), ref contentStr, 1024, 0);

                        shareNotificationMsg.messageStr = contentStr;
                        shareNotificationMsg.messageId = Convert.ToInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_DELETE);
                        shareNotificationMsg.messageParams.AddRange(new List<NameValue> {
                        new NameValue() { name = "^1%s", value = activity.fileName },
                        new NameValue() { name = "^2%s", value = originatorName },
                        new NameValue() { name = "^3%s", value = shareName }
                            });
                    }
                    break;

                // Downloads reuse the three-value layout; with IsSummary set and a count above
                // one, only the summary id is stored here.
                case ApiMsg.EdgeActivityType.FileDownload:
                    if (IsSummary)
                    {
                        summary_string_id = Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_DOWNLOAD_SUMMARY);
                    }
                    else
                    {
                        eventMgr.push(activity.fileName);
                        eventMgr.push(originatorName);
                        eventMgr.push(shareName);

                        eventMgr.evPrintf(Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_DOWNLOAD), ref contentStr, 1024, 0);

                        shareNotificationMsg.messageStr = contentStr;
                        shareNotificationMsg.messageId = Convert.ToInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_DOWNLOAD);
                        shareNotificationMsg.messageParams.AddRange(new List<NameValue> {
                        new NameValue() { name = "^1%s", value = activity.fileName },
                        new NameValue() { name = "^2%s", value = originatorName },
                        new NameValue() { name = "^3%s", value = shareName }
                            });
                    }
                    break;

                // A folder download uses the same layout as a file download.
                case ApiMsg.EdgeActivityType.FolderDownload:
                    if (IsSummary)
                    {
                        summary_string_id = Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_DOWNLOAD_SUMMARY);
                    }
                    else
                    {
                        eventMgr.push(activity.fileName);
                        eventMgr.push(originatorName);
                        eventMgr.push(shareName);

                        eventMgr.evPrintf(Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_DOWNLOAD), ref contentStr, 1024, 0);

                        shareNotificationMsg.messageStr = contentStr;
                        shareNotificationMsg.messageId = Convert.ToInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_DOWNLOAD);
                        shareNotificationMsg.messageParams.AddRange(new List<NameValue> {
                        new NameValue() { name = "^1%s", value = activity.fileName },
                        new NameValue() { name = "^2%s", value = originatorName },
                        new NameValue() { name = "^3%s", value = shareName }
                            });
                    }
                    break;

                // Sharing has no summary branch, so a summary request with a large count still
                // yields this per-item message and summary_string_id stays 0.
                case ApiMsg.EdgeActivityType.FolderShared:
                    // These cases push activity.shareName rather than the shareName parameter, so
                    // the caller's share name does not appear in the text; two values are pushed,
                    // matching ^1 and ^2.
                    eventMgr.push(activity.shareName);
                    eventMgr.push(originatorName);

                    eventMgr.evPrintf(Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_SHARE_FOLDER), ref contentStr, 1024, 0);

                    shareNotificationMsg.messageStr = contentStr;
                    shareNotificationMsg.messageId = Convert.ToInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_SHARE_FOLDER);
                    shareNotificationMsg.messageParams.AddRange(new List<NameValue> {
                    new NameValue() { name = "^1%s", value = activity.shareName },
                    new NameValue() { name = "^2%s", value = originatorName },
                        });
                    break;

                // A file share uses the same two values and order as a folder share, with the
                // share-file message id.
                case ApiMsg.EdgeActivityType.FileShared:
                    eventMgr.push(activity.shareName);
                    eventMgr.push(originatorName);

                    eventMgr.evPrintf(Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_SHARE_FILE), ref contentStr, 1024, 0);

                    shareNotificationMsg.messageStr = contentStr;
                    shareNotificationMsg.messageId = Convert.ToInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_SHARE_FILE);
                    shareNotificationMsg.messageParams.AddRange(new List<NameValue> {
                    new NameValue() { name = "^1%s", value = activity.shareName },
                    new NameValue() { name = "^2%s", value = originatorName },
                        });
                    break;

                // Folder and file settings updates fall through to one shared message id, so the
                // per-item text does not say which kind of item changed, though
                // GetShareNotificationTitleString gives them different titles.
                case ApiMsg.EdgeActivityType.FolderUpdateShareSettings:
                case ApiMsg.EdgeActivityType.FileUpdateShareSettings:
                    eventMgr.push(activity.shareName);
                    eventMgr.push(originatorName);

                    eventMgr.evPrintf(Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_UPDATE_SHARE_SETTINGS), ref contentStr, 1024, 0);

                    shareNotificationMsg.messageStr = contentStr;
                    shareNotificationMsg.messageId = Convert.ToInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_UPDATE_SHARE_SETTINGS);
                    shareNotificationMsg.messageParams.AddRange(new List<NameValue> {
                    new NameValue() { name = "^1%s", value = activity.shareName },
                    new NameValue() { name = "^2%s", value = originatorName },
                        });
                    break;

                // Folder and file share deletions likewise share one message and its two-value
                // layout.
                case ApiMsg.EdgeActivityType.FolderDeleteShare:
                case ApiMsg.EdgeActivityType.FileDeleteShare:
                    eventMgr.push(activity.shareName);
                    eventMgr.push(originatorName);

                    eventMgr.evPrintf(Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_DELETE_SHARE), ref contentStr, 1024, 0);

                    shareNotificationMsg.messageStr = contentStr;
                    shareNotificationMsg.messageId = Convert.ToInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_DELETE_SHARE);
                    shareNotificationMsg.messageParams.AddRange(new List<NameValue> {
                    new NameValue() { name = "^1%s", value = activity.shareName },
                    new NameValue() { name = "^2%s", value = originatorName },
                        });
                    break;

                // Preview has no summary form and uses the same two-value layout, share name then
                // originator, as the sharing cases.
                case ApiMsg.EdgeActivityType.FilePreview:
                    eventMgr.push(activity.shareName);
                    eventMgr.push(originatorName);

                    eventMgr.evPrintf(Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_PREVIEW), ref contentStr, 1024, 0);

                    shareNotificationMsg.messageStr = contentStr;
                    shareNotificationMsg.messageId = Convert.ToInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_PREVIEW);
                    shareNotificationMsg.messageParams.AddRange(new List<NameValue> {
                    new NameValue() { name = "^1%s", value = activity.shareName },
                    new NameValue() { name = "^2%s", value = originatorName },
                        });
                    break;

                // The trash restore and trash delete cases put activity.userName in slot ^2
                // instead of originatorName, so a set userDisplayName never shows in these
                // messages.
                case ApiMsg.EdgeActivityType.PutBackFolderFromTrash:
                    if (IsSummary)
                    {
                        summary_string_id = Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_RESTORE_FROM_TRASH_SUMMARY);
                    }
                    else
                    {
                        eventMgr.push(activity.fileName);
                        // Kept in slot ^2 to match the parameter list below, which also uses
                        // activity.userName.
                        eventMgr.push(activity.userName);
                        eventMgr.push(shareName);

                        eventMgr.evPrintf(Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_RESTORE_FROM_TRASH), ref contentStr, 1024, 0);

                        shareNotificationMsg.messageStr = contentStr;
                        shareNotificationMsg.messageId = Convert.ToInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_RESTORE_FROM_TRASH);
                        shareNotificationMsg.messageParams.AddRange(new List<NameValue> {
                        new NameValue() { name = "^1%s", value = activity.fileName },
                        new NameValue() { name = "^2%s", value = activity.userName },
                        new NameValue() { name = "^3%s", value = shareName }
                            });
                    }
                    break;

                // File restore from trash uses the same layout as folder restore, with the file
                // message ids.
                case ApiMsg.EdgeActivityType.PutBackFileFromTrash:
                    if (IsSummary)
                    {
                        summary_string_id = Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_RESTORE_FROM_TRASH_SUMMARY);
                    }
                    else
                    {
                        eventMgr.push(activity.fileName);
                        eventMgr.push(activity.userName);
                        eventMgr.push(shareName);

                        eventMgr.evPrintf(Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_RESTORE_FROM_TRASH), ref contentStr, 1024, 0);

                        shareNotificationMsg.messageStr = contentStr;
                        shareNotificationMsg.messageId = Convert.ToInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_RESTORE_FROM_TRASH);
                        shareNotificationMsg.messageParams.AddRange(new List<NameValue> {
                        new NameValue() { name = "^1%s", value = activity.fileName },
                        new NameValue() { name = "^2%s", value = activity.userName },
                        new NameValue() { name = "^3%s", value = shareName }
                            });
                    }
                    break;

                // Folder delete from trash uses the same three values as a restore: item name,
                // userName, share.
                case ApiMsg.EdgeActivityType.DeleteFolderFromTrash:
                    if (IsSummary)
                    {
                        summary_string_id = Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_DELETE_FROM_TRASH_SUMMARY);
                    }
                    else
                    {
                        eventMgr.push(activity.fileName);
                        eventMgr.push(activity.userName);
                        eventMgr.push(shareName);

                        eventMgr.evPrintf(Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_DELETE_FROM_TRASH), ref contentStr, 1024, 0);

                        shareNotificationMsg.messageStr = contentStr;
                        shareNotificationMsg.messageId = Convert.ToInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_DELETE_FROM_TRASH);
                        shareNotificationMsg.messageParams.AddRange(new List<NameValue> {
                        new NameValue() { name = "^1%s", value = activity.fileName },
                        new NameValue() { name = "^2%s", value = activity.userName },
                        new NameValue() { name = "^3%s", value = shareName }
                            });
                    }
                    break;

                // File delete from trash uses the same layout, with the file message ids.
                case ApiMsg.EdgeActivityType.DeleteFileFromTrash:
                    if (IsSummary)
                    {
                        summary_string_id = Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_DELETE_FROM_TRASH_SUMMARY);
                    }
                    else
                    {
                        eventMgr.push(activity.fileName);
                        eventMgr.push(activity.userName);
                        eventMgr.push(shareName);

                        eventMgr.evPrintf(Convert.ToUInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_DELETE_FROM_TRASH), ref contentStr, 1024, 0);

                        shareNotificationMsg.messageStr = contentStr;
                        shareNotificationMsg.messageId = Convert.ToInt32(EvEventManaged.CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_DELETE_FROM_TRASH);
                        shareNotificationMsg.messageParams.AddRange(new List<NameValue> {
                        new NameValue() { name = "^1%s", value = activity.fileName },
                        new NameValue() { name = "^2%s", value = activity.userName },
                        new NameValue() { name = "^3%s", value = shareName }
                            });
                    }
                    break;

                // Any other type, such as None, EmptyTrash or ConfigureEdgeDrive, leaves no text
                // or id assigned and an empty parameter list, and because summary_string_id stays
                // 0 the summary block is skipped too.
                default:
                    break;
            }

            // Both checks are needed: IsSummary can still be true for the sharing and preview
            // types, whose per-item message is already built, and only the nonzero id marks a type
            // that chose a summary.
            if (IsSummary && summary_string_id > 0)
            {
                // The count is pushed first as an integer for ^1%d, then the share name for ^2%s;
                // for count 5 on share "Docs" the params become (^1%d, "5") and (^2%s, "Docs").
                eventMgr.push(count);
                eventMgr.push(shareName);

                // Summary cases pushed nothing earlier, so these two values are the only ones on
                // the formatter when it runs.
                eventMgr.evPrintf(summary_string_id, ref contentStr, 1024, 0);

                shareNotificationMsg.messageStr = contentStr;
                // Cast back from the uint stored in the switch, so the message id names the
                // summary template rather than the per-item one.
                shareNotificationMsg.messageId = (int)summary_string_id;
                // The count goes in as its decimal string; on summary paths the list was still
                // empty until this point, so it ends up holding exactly these two pairs.
                shareNotificationMsg.messageParams.AddRange(new List<NameValue> {
                    new NameValue() { name = "^1%d", value = count.ToString() },
                    new NameValue() { name = "^2%s", value = shareName }
                        });
            }
            // Returned whether or not any case matched; a caller can spot an unhandled type only
            // by the missing text and id, never by a null.
            return shareNotificationMsg;
        }

        /// <summary>
        /// Gets Title for executing Edge Drive Notification Activtiy
        /// </summary>
        /// <returns>activityTitleString</returns>
        public static string GetShareNotificationTitleString(ApiMsg.EdgeActivity activity, ApiMsg.NotificationOption option)
        {
            // Types with a per-item and a summary form pick a singular or plural title by option;
            // types with one form return it whatever the option.
            switch (activity.type)
            {
                // None still yields a title rather than null.
                case ApiMsg.EdgeActivityType.None: return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_None_TITLE;
                // Only Single and Summary are checked; any other option value breaks out of the
                // switch and the method returns null.
                case ApiMsg.EdgeActivityType.CreateFolder:
                    if (option == ApiMsg.NotificationOption.Single)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_CreateFolder_TITLE;
                    }
                    else if (option == ApiMsg.NotificationOption.Summary)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_CreateFolders_TITLE;
                    }
                    break;
                case ApiMsg.EdgeActivityType.CreateFile:
                    if (option == ApiMsg.NotificationOption.Single)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_CreateFile_TITLE;
                    }
                    else if (option == ApiMsg.NotificationOption.Summary)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_CreateFiles_TITLE;
                    }
                    break;
                case ApiMsg.EdgeActivityType.RenameFolder:
                    if (option == ApiMsg.NotificationOption.Single)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_RenameFolder_TITLE;
                    }
                    else if (option == ApiMsg.NotificationOption.Summary)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_RenameFolders_TITLE;
                    }
                    break;
                case ApiMsg.EdgeActivityType.Rename:
                    if (option == ApiMsg.NotificationOption.Single)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_RenameFile_TITLE;
                    }
                    else if (option == ApiMsg.NotificationOption.Summary)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_RenameFiles_TITLE;
                    }
                    break;
                case ApiMsg.EdgeActivityType.FolderMove:
                    if (option == ApiMsg.NotificationOption.Single)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_MoveFolder_TITLE;
                    }
                    else if (option == ApiMsg.NotificationOption.Summary)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_MoveFolders_TITLE;
                    }
                    break;
                case ApiMsg.EdgeActivityType.FileMove:
                    if (option == ApiMsg.NotificationOption.Single)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_MoveFile_TITLE;
                    }
                    else if (option == ApiMsg.NotificationOption.Summary)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_MoveFiles_TITLE;
                    }
                    break;
                case ApiMsg.EdgeActivityType.FolderDelete:
                    if (option == ApiMsg.NotificationOption.Single)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_DeleteFolder_TITLE;
                    }
                    else if (option == ApiMsg.NotificationOption.Summary)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_DeleteFolders_TITLE;
                    }
                    break;
                case ApiMsg.EdgeActivityType.FileDelete:
                    if (option == ApiMsg.NotificationOption.Single)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_DeleteFile_TITLE;
                    }
                    else if (option == ApiMsg.NotificationOption.Summary)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_DeleteFiles_TITLE;
                    }
                    break;
                case ApiMsg.EdgeActivityType.FolderDownload:
                    if (option == ApiMsg.NotificationOption.Single)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_DownloadFolder_TITLE;
                    }
                    else if (option == ApiMsg.NotificationOption.Summary)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_DownloadFolders_TITLE;
                    }
                    break;
                case ApiMsg.EdgeActivityType.FileDownload:
                    if (option == ApiMsg.NotificationOption.Single)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_DownloadFile_TITLE;
                    }
                    else if (option == ApiMsg.NotificationOption.Summary)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_DownloadFiles_TITLE;
                    }
                    break;

                // Sharing, settings updates and preview have one title each and ignore option,
                // just as GetShareNotificationMsg never builds a summary message for them.
                case ApiMsg.EdgeActivityType.FolderShared: return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_ShareFolder_TITLE;
                case ApiMsg.EdgeActivityType.FileShared: return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_ShareFile_TITLE;
                // Folder and file settings updates get distinct titles here even though they share
                // one message id in GetShareNotificationMsg.
                case ApiMsg.EdgeActivityType.FolderUpdateShareSettings: return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_UpdateShareFolder_TITLE;
                case ApiMsg.EdgeActivityType.FileUpdateShareSettings: return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_UpdateShareFile_TITLE;

                // Share deletion has plural titles although GetShareNotificationMsg builds only a
                // per-item message for it, so under Summary a plural title goes with that per-item
                // text.
                case ApiMsg.EdgeActivityType.FolderDeleteShare:
                    if (option == ApiMsg.NotificationOption.Single)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_DeleteShareFolder_TITLE;
                    }
                    else if (option == ApiMsg.NotificationOption.Summary)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_DeleteShareFolders_TITLE;
                    }
                    break;
                case ApiMsg.EdgeActivityType.FileDeleteShare:
                    if (option == ApiMsg.NotificationOption.Single)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_DeleteShareFile_TITLE;
                    }
                    else if (option == ApiMsg.NotificationOption.Summary)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_DeleteShareFiles_TITLE;
                    }
                    break;
                // Preview returns its single title for every option.
                case ApiMsg.EdgeActivityType.FilePreview: return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_PreviewFile_TITLE;
                case ApiMsg.EdgeActivityType.PutBackFolderFromTrash:
                    if (option == ApiMsg.NotificationOption.Single)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_PutBackFolderFromTrash_TITLE;
                    }
                    else if (option == ApiMsg.NotificationOption.Summary)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_PutBackFoldersFromTrash_TITLE;
                    }
                    break;
                case ApiMsg.EdgeActivityType.PutBackFileFromTrash:
                    if (option == ApiMsg.NotificationOption.Single)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_PutBackFileFromTrash_TITLE;
                    }
                    else if (option == ApiMsg.NotificationOption.Summary)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_PutBackFilesFromTrash_TITLE;
                    }
                    break;
                case ApiMsg.EdgeActivityType.DeleteFolderFromTrash:
                    if (option == ApiMsg.NotificationOption.Single)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_DeleteFolderFromTrash_TITLE;
                    }
                    else if (option == ApiMsg.NotificationOption.Summary)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_DeleteFoldersFromTrash_TITLE;
                    }
                    break;
                case ApiMsg.EdgeActivityType.DeleteFileFromTrash:
                    if (option == ApiMsg.NotificationOption.Single)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_DeleteFileFromTrash_TITLE;
                    }
                    else if (option == ApiMsg.NotificationOption.Summary)
                    {
                        return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_DeleteFilesFromTrash_TITLE;
                    }
                    break;
                // EmptyTrash and ConfigureEdgeDrive have titles but no case in
                // GetShareNotificationMsg, which leaves their message text unset.
                case ApiMsg.EdgeActivityType.EmptyTrash: return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_EmptyTrash_TITLE;
                case ApiMsg.EdgeActivityType.ConfigureEdgeDrive: return EdgeDriveNotificationMsgTitleStrings.EDGE_ACTIVITY_ConfigureEdgeDrive_TITLE;
                default: break;
            }

            // Reached for a type with no case or for an option other than Single or Summary on a
            // two-form type, so callers must allow for a null title.
            return null;
        }

        /// <summary>
        /// Titles are fixed English literals, not produced through evPrintf like the message
        /// bodies, so each is the same for every receiver.
        /// </summary>
        internal static class EdgeDriveNotificationMsgTitleStrings
        {
            /// <summary>
            /// Two-form types come as a singular and plural pair, plural right after singular; the
            /// method above picks between them by option.
            /// </summary>
            public const string EDGE_ACTIVITY_None_TITLE = "None";
            public const string EDGE_ACTIVITY_CreateFolder_TITLE = "Folder created";
            public const string EDGE_ACTIVITY_CreateFolders_TITLE = "Folders created";
            public const string EDGE_ACTIVITY_CreateFile_TITLE = "File created";
            public const string EDGE_ACTIVITY_CreateFiles_TITLE = "Files created";
            public const string EDGE_ACTIVITY_RenameFolder_TITLE = "Folder renamed";
            public const string EDGE_ACTIVITY_RenameFolders_TITLE = "Folders renamed";
            public const string EDGE_ACTIVITY_RenameFile_TITLE = "File renamed";
            public const string EDGE_ACTIVITY_RenameFiles_TITLE = "Files renamed";
            public const string EDGE_ACTIVITY_MoveFolder_TITLE = "Folder moved";
            public const string EDGE_ACTIVITY_MoveFolders_TITLE = "Folders moved";
            public const string EDGE_ACTIVITY_MoveFile_TITLE = "File moved";
            public const string EDGE_ACTIVITY_MoveFiles_TITLE = "Files moved";
            public const string EDGE_ACTIVITY_DeleteFolder_TITLE = "Folder deleted";
            public const string EDGE_ACTIVITY_DeleteFolders_TITLE = "Folders deleted";
            public const string EDGE_ACTIVITY_DeleteFile_TITLE = "File deleted";
            public const string EDGE_ACTIVITY_DeleteFiles_TITLE = "Files deleted";
            public const string EDGE_ACTIVITY_DownloadFolder_TITLE = "Folder downloaded";
            public const string EDGE_ACTIVITY_DownloadFolders_TITLE = "Folders downloaded";
            public const string EDGE_ACTIVITY_DownloadFile_TITLE = "File Downloaded";
            public const string EDGE_ACTIVITY_DownloadFiles_TITLE = "Files Downloaded";
            public const string EDGE_ACTIVITY_ShareFolder_TITLE = "Folder shared";
            public const string EDGE_ACTIVITY_ShareFile_TITLE = "File shared";
            public const string EDGE_ACTIVITY_UpdateShareFolder_TITLE = "Share folder settings changed";
            public const string EDGE_ACTIVITY_UpdateShareFile_TITLE = "Share file settings changed";
            public const string EDGE_ACTIVITY_DeleteShareFolder_TITLE = "Folder share deleted";
            public const string EDGE_ACTIVITY_DeleteShareFolders_TITLE = "Folder shares deleted";
            public const string EDGE_ACTIVITY_DeleteShareFile_TITLE = "File share deleted";
            public const string EDGE_ACTIVITY_DeleteShareFiles_TITLE = "File shares deleted";
            public const string EDGE_ACTIVITY_PreviewFile_TITLE = "File previewed";
            public const string EDGE_ACTIVITY_PutBackFolderFromTrash_TITLE = "Folder restored from trash";
            public const string EDGE_ACTIVITY_PutBackFoldersFromTrash_TITLE = "Folders restored from trash";
            public const string EDGE_ACTIVITY_PutBackFileFromTrash_TITLE = "File restored from trash";
            public const string EDGE_ACTIVITY_PutBackFilesFromTrash_TITLE = "Files restored from trash";
            public const string EDGE_ACTIVITY_DeleteFolderFromTrash_TITLE = "Folder deleted from trash";
            public const string EDGE_ACTIVITY_DeleteFoldersFromTrash_TITLE = "Folders deleted from trash";
            public const string EDGE_ACTIVITY_DeleteFileFromTrash_TITLE = "File deleted from trash";
            public const string EDGE_ACTIVITY_DeleteFilesFromTrash_TITLE = "Files deleted from trash";
            public const string EDGE_ACTIVITY_EmptyTrash_TITLE = "Trash cleared";
            public const string EDGE_ACTIVITY_ConfigureEdgeDrive_TITLE = "Edge Drive configured";
        }
        #endregion

        #endregion
    }
}
